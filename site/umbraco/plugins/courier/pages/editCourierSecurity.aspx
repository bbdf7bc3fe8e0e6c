<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.editCourierSecurity" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Courier security" hasMenu="true">
    <umb:Pane ID="paneSettings" runat="server" Text="What the user may do" />
    <umb:Pane ID="phProviderSettings" runat="server" Text="Per item type" />
  </umb:UmbracoPanel>
</asp:Content>
