<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Courier.UI.Usercontrols.ProviderSecurity" %>
<h4><asp:Literal ID="name" runat="server" /></h4>
<asp:PlaceHolder ID="paneProvider" runat="server" />
