<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Usercontrols.Installer" %>
<h2><asp:Literal ID="header" runat="server" /></h2>
<asp:Literal ID="status" runat="server" />
