<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.CompareRevision" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Compare revision">
    <p>Revision <strong><asp:Literal ID="lt_name" runat="server" /></strong> compared with location <strong><asp:Literal ID="lt_target" runat="server" /></strong>.
      Untick what should not be deployed from <asp:Literal ID="lt_name2" runat="server" />.</p>
    <asp:Repeater ID="RevisionProviderRepeater" runat="server">
      <ItemTemplate>
        <h3><%# Server.HtmlEncode((string)Eval("Name")) %></h3>
        <table>
          <tr><th></th><th>Name</th><th>Changed</th><th>State</th><th>Here</th><th>There</th></tr>
          <asp:Repeater ID="rp" runat="server">
            <ItemTemplate>
              <tr>
                <td><input type="checkbox" class="deployItem" checked="checked" value="<%# Server.HtmlEncode(Eval("ItemId").ToString()) %>" /></td>
                <td><%# Server.HtmlEncode((string)Eval("Name")) %></td>
                <td><%# Eval("Timestamp") %></td>
                <td><%# ((Umbraco.Courier.Core.Collections.Compare)Container.DataItem).State() %></td>
                <td class="sourceHash"><%# Eval("SourceHash") %></td>
                <td class="destinationHash" data-id="<%# Server.HtmlEncode(Eval("ItemId").ToString()) %>"><%# Eval("DestinationHash") %></td>
              </tr>
            </ItemTemplate>
          </asp:Repeater>
        </table>
      </ItemTemplate>
    </asp:Repeater>
    <p><button type="button" onclick="refreshHashes();">Check the location again</button>
      <button type="button" onclick="deploy();">Deploy</button></p>
  </umb:UmbracoPanel>
  <script type="text/javascript">
    var revision = courierQuery('revision'), target = courierQuery('target');
    function refreshHashes() {
      jQuery('td.destinationHash').each(function () {
        var cell = jQuery(this);
        courierCall('compareRevision.aspx/GetHash', { id: cell.attr('data-id'), destination: target }, function (hash) { cell.text(hash || ''); },
          function (error) { cell.text('?'); });
      });
    }
    function deploy() {
      var ignored = jQuery('input.deployItem').not(':checked').map(function () { return this.value; }).get().join('|');
      courierCall('compareRevision.aspx/Deploy', { revision: revision, ignoreIds: ignored, destination: target }, function (taskId) {
        location.href = 'ViewTaskManager.aspx?taskId=' + taskId;
      }, function (error) { alert(error); });
    }
  </script>
</asp:Content>
