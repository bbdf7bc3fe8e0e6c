<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.EditRevisions" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<%@ Register TagPrefix="courier" TagName="RevisionContentsOverview" Src="../usercontrols/RevisionContentsOverview.ascx" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Edit revision">
    <umb:Pane ID="addPane" runat="server" Text="Add items to the revision">
      <asp:Panel ID="pnlProviderContents" runat="server">
        <ul>
          <asp:Repeater ID="rp_providers" runat="server">
            <ItemTemplate>
              <li class="<%# Eval("ProviderIcon") %>">
                <a href="#" onclick="return addItems('<%# Eval("Id") %>');"><%# Server.HtmlEncode((string)Eval("Name")) %></a>
              </li>
            </ItemTemplate>
          </asp:Repeater>
        </ul>
        <p>Selected items:</p>
        <ul id="selectedItems"></ul>
        <asp:TextBox ID="txtSelectedContentIDs" runat="server" style="display:none" />
      </asp:Panel>
      <input type="hidden" name="manifestJson" id="manifestJson" value="" />
      <asp:Button ID="packageSelectedButton" runat="server" Text="Package selected" />
      <asp:Button ID="packageAllButton" runat="server" Text="Package all" />
    </umb:Pane>
    <umb:Pane ID="paneContents" runat="server" Text="Contents of the revision">
      <courier:RevisionContentsOverview ID="RevisionContents" runat="server" />
    </umb:Pane>
  </umb:UmbracoPanel>
  <script type="text/javascript">
    var manifest = <%= string.IsNullOrEmpty(ManifestJson) ? "{\"providers\":[]}" : ManifestJson %>;
    function addItems(providerId) {
      UmbClientMgr.openModalWindow('plugins/courier/dialogs/addItemsToLocalRevision.aspx?providerId=' + providerId, 'Add items', true, 600, 500);
      return false;
    }
    // Adds (or removes) an item "<id>_<providerGuid>" to the manifest.
    function courierManifestSet(key, name, checked) {
      var at = key.lastIndexOf('_'), id = key.substring(0, at), providerId = key.substring(at + 1);
      var provider = jQuery.grep(manifest.providers, function (p) { return p.Id.toLowerCase() == providerId.toLowerCase(); })[0];
      if (!provider) {
        provider = { DependecyLevel: 0, Id: providerId, IncludeAll: false, Items: [] };
        manifest.providers.push(provider);
      }
      provider.Items = jQuery.grep(provider.Items, function (i) { return i.Id != id; });
      if (checked) provider.Items.push({ Id: id, IncludeChildren: false, Items: [], Name: name, ProviderId: providerId });
      showSelected();
    }
    function showSelected() {
      var html = '';
      jQuery.each(manifest.providers, function (i, p) {
        jQuery.each(p.Items, function (j, item) { html += '<li>' + courierText(item.Name || item.Id) + '</li>'; });
      });
      jQuery('#selectedItems').html(html);
    }
    function packageSelected() {
      jQuery('#manifestJson').val(JSON.stringify(manifest));
      return true;
    }
    function packageAll() {
      return confirm('Package every item of this site into the revision?');
    }
    jQuery(showSelected);
  </script>
</asp:Content>
