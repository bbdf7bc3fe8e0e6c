<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierDialog.master" Inherits="Umbraco.Courier.UI.Dialogs.addItemsToLocalRevision" %>
<%@ Register TagPrefix="courier" TagName="SystemItemSelector" Src="../usercontrols/SystemItemSelector.ascx" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <p>Item type: <asp:DropDownList ID="ddProviders" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddProviders_SelectedIndexChanged" /></p>
  <courier:SystemItemSelector ID="SystemItemSelector" runat="server" Visible="false" />
  <p><a href="#" onclick="UmbClientMgr.closeModalWindow(); return false;">Done</a></p>
  <script type="text/javascript">
    // Ticked items go to the manifest of the revision page in the content frame.
    function courierItemChecked(key, name, checked) {
      var page = top.frames['right'];
      if (page && page.courierManifestSet) page.courierManifestSet(key, name, checked);
    }
  </script>
</asp:Content>
