<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.editCourierProviderAccess" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Item types" hasMenu="true">
    <umb:Pane ID="phProviderSettings" runat="server" Text="Item types denied to the user">
      <asp:CheckBoxList ID="cbl_providers" runat="server" />
    </umb:Pane>
  </umb:UmbracoPanel>
</asp:Content>
