<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoPage.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Pages.editFormsSecurity" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<umb:UmbracoPanel ID="Panel1" runat="server" Text="Forms security" hasMenu="true">
  <umb:Pane ID="paneMainSettings" runat="server" Text="Rights">
    <umb:PropertyPanel ID="ppManageForms" runat="server" Text="Manage forms"><asp:CheckBox ID="cbManageForms" runat="server" /></umb:PropertyPanel>
    <umb:PropertyPanel ID="ppManageDataSources" runat="server" Text="Manage data sources"><asp:CheckBox ID="cbManageDataSources" runat="server" /></umb:PropertyPanel>
    <umb:PropertyPanel ID="ppManagePreValueSources" runat="server" Text="Manage prevalue sources"><asp:CheckBox ID="cbManagePreValueSources" runat="server" /></umb:PropertyPanel>
    <umb:PropertyPanel ID="ppManageWorkflows" runat="server" Text="Manage workflows"><asp:CheckBox ID="cbManageWorkflows" runat="server" /></umb:PropertyPanel>
  </umb:Pane>
  <asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
    <asp:PlaceHolder ID="phFormSettings" runat="server" />
  </ContentTemplate></asp:UpdatePanel>
</umb:UmbracoPanel>
</asp:Content>
