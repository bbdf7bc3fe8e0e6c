<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Courier.UI.Usercontrols.RevisionContentsOverview" %>
<h4>Items <asp:Literal ID="litRevisionInfo" runat="server" /></h4>
<asp:GridView ID="GridView2" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:TemplateField HeaderText="Name"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("Value.Name"))) %></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Id"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("Value.ItemId"))) %></ItemTemplate></asp:TemplateField>
  </Columns>
</asp:GridView>
<h4>Resources <asp:Literal ID="litResourceInfo" runat="server" /></h4>
<asp:GridView ID="GridView1" runat="server" AutoGenerateColumns="false">
  <Columns>
    <asp:BoundField DataField="Key" HeaderText="Key" />
    <asp:TemplateField HeaderText="Name"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("Value.Name"))) %></ItemTemplate></asp:TemplateField>
    <asp:TemplateField HeaderText="Path"><ItemTemplate><%# Server.HtmlEncode(Convert.ToString(Eval("Value.FilePath"))) %></ItemTemplate></asp:TemplateField>
  </Columns>
</asp:GridView>
