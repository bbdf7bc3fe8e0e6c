<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierDialog.master" Inherits="Umbraco.Courier.UI.Dialogs.CommitItem" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:Pane ID="paneNoRepositoriesAvailable" runat="server" Visible="false">
    <p>There are no locations to deploy to. Add one in /config/courier.config.</p>
  </umb:Pane>
  <umb:Pane ID="paneSelectItems" runat="server" Text="Deploy">
    <asp:Panel ID="phSelectDestination" runat="server" Visible="false">
      <p>Deploy to: <asp:DropDownList ID="stepOneDDl" runat="server" />
        <asp:RequiredFieldValidator ID="validatorForStepOneDDl" runat="server" ControlToValidate="stepOneDDl" ErrorMessage="Choose a location" /></p>
    </asp:Panel>
    <asp:PlaceHolder ID="phdefaultDestination" runat="server" Visible="false">
      <p>Deploy to: <asp:Literal ID="ltDestination" runat="server" /></p>
    </asp:PlaceHolder>
    <asp:PlaceHolder ID="phChildSelection" runat="server" Visible="false">
      <p><asp:CheckBox ID="cbTransferAllChildren" runat="server" Text="Include all children" /></p>
    </asp:PlaceHolder>
    <asp:Button runat="server" Text="Next" OnClick="oneSteptransfer" />
  </umb:Pane>
  <asp:Panel ID="paneConfirm" runat="server" Visible="false">
    <p id="packagingState">Packaging the item...</p>
    <asp:Panel ID="ph_revision" runat="server"><ul id="revisionItems"></ul></asp:Panel>
    <asp:Panel ID="ph_resources" runat="server"><ul id="revisionResources"></ul></asp:Panel>
    <asp:TextBox ID="tb_uncheckedItems" runat="server" style="display:none" />
    <asp:TextBox ID="tb_uncheckedResources" runat="server" style="display:none" />
    <asp:Button runat="server" ID="deployButton" Text="Deploy" OnClick="startDeploy" OnClientClick="return collectUnchecked();" />
    <script type="text/javascript">
      var revisionId = '<%= SnapShotDirectory %>', target = '<%= HttpUtility.JavaScriptStringEncode(Target) %>';
      function box(value, css, mandatory) {
        return '<input type="checkbox" checked="checked" class="' + css + '" value="' + courierText(value) + '"' + (mandatory ? ' disabled="disabled"' : '') + ' /> ';
      }
      function showRevision() {
        courierCall('CommitItem.aspx/GetRevision', { id: revisionId }, function (providers) {
          jQuery.each(providers, function (i, p) {
            var li = jQuery('<li/>').html(courierText(p.Name) + ' (' + p.Items + ')' + (p.Status == 'blocked' ? ' blocked' : '')).appendTo('#revisionItems');
            var ul = jQuery('<ul/>').appendTo(li);
            courierCall('CommitItem.aspx/GetProviderItems', { providerId: p.Id, revision: revisionId }, function (items) {
              jQuery.each(items, function (j, item) {
                var row = jQuery('<li/>').html(box(item.id, 'revisionItem', p.Mandatory == 'true') + courierText(item.n)).appendTo(ul);
                courierCall('CommitItem.aspx/GetHash', { id: item.id, source: target }, function (hash) {
                  jQuery('<small/>').text(hash ? ' (exists at the location)' : ' (new at the location)').appendTo(row);
                });
              });
            });
          });
        });
        courierCall('CommitItem.aspx/GetResources', { id: revisionId }, function (providers) {
          jQuery.each(providers[0].Resources || [], function (i, r) {
            jQuery('<li/>').html(box(r.Path, 'revisionResource', false) + courierText(r.Path)).appendTo('#revisionResources');
          });
        });
      }
      function poll() {
        courierCall('CommitItem.aspx/GetTask', { id: revisionId }, function (tasks) {
          var t = tasks[0];
          if (t) jQuery('#packagingState').text(t.TaskType + ': ' + (t.FriendlyName || '') + ' ' + (t.State || '') + ' ' + (t.Progress || 0) + '%');
          if (t && t.Progress == 100) { jQuery('#packagingState').text('Packaged. Untick what should not be deployed.'); showRevision(); }
          else setTimeout(poll, 1500);
        });
      }
      function collectUnchecked() {
        jQuery('#<%= tb_uncheckedItems.ClientID %>').val(jQuery('input.revisionItem').not(':checked').map(function () { return this.value; }).get().join(';'));
        jQuery('#<%= tb_uncheckedResources.ClientID %>').val(jQuery('input.revisionResource').not(':checked').map(function () { return this.value; }).get().join(';'));
        return true;
      }
      jQuery(poll);
    </script>
  </asp:Panel>
</asp:Content>
