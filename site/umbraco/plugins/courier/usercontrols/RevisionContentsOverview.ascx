<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Courier.UI.Usercontrols.RevisionContentsOverview" %>
<h4>Items <asp:Literal ID="litRevisionInfo" runat="server" /></h4>
<asp:GridView ID="GridView2" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:BoundField DataField="Value.Name" HeaderText="Name" />
    <asp:BoundField DataField="Value.ItemId" HeaderText="Id" />
  </Columns>
</asp:GridView>
<h4>Resources <asp:Literal ID="litResourceInfo" runat="server" /></h4>
<asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:BoundField DataField="Key" HeaderText="Key" />
    <asp:BoundField DataField="Value.Name" HeaderText="Name" />
    <asp:BoundField DataField="Value.FilePath" HeaderText="Path" />
  </Columns>
</asp:GridView>
