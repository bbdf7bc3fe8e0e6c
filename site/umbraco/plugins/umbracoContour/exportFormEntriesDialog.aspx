<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoDialog.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dialogs.exportFormEntriesDialog" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<umb:UmbracoPanel ID="Panel1" runat="server" Text="Export entries">
  <umb:Pane ID="pane1" runat="server">
    <umb:PropertyPanel ID="paneExportType" runat="server" Text="Export type"><asp:DropDownList ID="dd_exportTypes" runat="server" AutoPostBack="true" /></umb:PropertyPanel>
  </umb:Pane>
  <umb:Pane ID="paneAddSettings" runat="server" Text="Settings">
    <p><asp:Literal ID="lt_export_description" runat="server" /></p>
    <asp:PlaceHolder ID="ph_Settings" runat="server" />
    <asp:Button ID="bt_export" runat="server" Text="Export" OnClick="Export" />
  </umb:Pane>
</umb:UmbracoPanel>
</asp:Content>
