<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Courier.UI.Usercontrols.Installer" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<umb:Feedback ID="fb1" runat="server" />
<h2><asp:Literal ID="header" runat="server" /></h2>
<asp:Literal ID="status" runat="server" />
<asp:PlaceHolder ID="ph" runat="server">
  <p>Add a location to deploy to: the address of the other site.</p>
  <asp:TextBox ID="tb_domain" runat="server" />
  <asp:Button runat="server" Text="Add location" OnClick="addLocation" />
  <asp:Button runat="server" Text="Skip" OnClick="skipLocation" />
</asp:PlaceHolder>
<asp:PlaceHolder ID="done" runat="server" Visible="false">
  <p>Courier is ready; open the Courier section.</p>
</asp:PlaceHolder>
