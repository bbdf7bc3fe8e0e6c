<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.transferRevision" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Remote revision">
    <umb:Pane ID="pane" runat="server" Text="Revision at a location">
      <p>Revision <strong id="revisionName"></strong> at location <strong id="repoName"></strong>.</p>
      <umb:PropertyPanel ID="ppFolder" runat="server" Text="Folder"><span id="folderName"></span></umb:PropertyPanel>
      <button id="bt_transfer" runat="server" type="button" onclick="openTransfer(); return false;">Transfer to this site</button>
    </umb:Pane>
  </umb:UmbracoPanel>
  <script type="text/javascript">
    jQuery(function () {
      jQuery('#revisionName').text(courierQuery('revision'));
      jQuery('#repoName').text(courierQuery('repo'));
      jQuery('#folderName').text(courierQuery('folder'));
    });
    function openTransfer() {
      UmbClientMgr.openModalWindow('plugins/courier/dialogs/transferRevision.aspx?revision=' + encodeURIComponent(courierQuery('revision'))
        + '&repo=' + encodeURIComponent(courierQuery('repo')) + '&folder=' + encodeURIComponent(courierQuery('folder')), 'Transfer revision', true, 500, 300);
    }
  </script>
</asp:Content>
