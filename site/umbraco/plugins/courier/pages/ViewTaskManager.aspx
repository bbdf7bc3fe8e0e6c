<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.ViewTaskManager" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="pagePanel" runat="server" Text="Task manager">
    <h3>Running</h3><ul id="currentTasks"></ul>
    <h3>Queued</h3><ul id="queuedTasks"></ul>
    <h3>Processed</h3><ul id="processedTasks"></ul>
  </umb:UmbracoPanel>
  <asp:PlaceHolder ID="dialogPanel" runat="server" Visible="false">
    <p id="taskState">Waiting for the task...</p>
    <p id="taskDone" style="display:none">The task has finished. <a href="#" onclick="UmbClientMgr.closeModalWindow(); return false;">Close</a></p>
  </asp:PlaceHolder>
  <script type="text/javascript">
    var taskId = courierQuery('taskId');
    function taskLine(t) {
      return '<li data-id="' + t.UniqueId + '">' + courierText(t.TaskType) + ': ' + courierText(t.FriendlyName || t.RevisionAlias)
        + ' (' + courierText(t.State) + (t.Progress ? ', ' + t.Progress + '%' : '') + ')' + (t.Message ? ' ' + courierText(t.Message) : '') + '</li>';
    }
    function fill(id, list) { jQuery('#' + id).html(jQuery.map(list, taskLine).join('') || '<li>none</li>'); }
    function poll() {
      courierCall('ViewTaskManager.aspx/GetCurrentTask', {}, function (current) {
        fill('currentTasks', current);
        courierCall('ViewTaskManager.aspx/GetQueue', {}, function (queued) {
          fill('queuedTasks', queued);
          courierCall('ViewTaskManager.aspx/GetProcessed', {}, function (processed) {
            fill('processedTasks', processed);
            var mine = jQuery.grep(current.concat(queued), function (t) { return t.UniqueId == taskId; })[0];
            var done = jQuery.grep(processed, function (t) { return t.UniqueId == taskId; })[0];
            if (mine) jQuery('#taskState').html(taskLine(mine));
            if (taskId && done) {
              jQuery('#taskState').html(taskLine(done));
              jQuery('#taskDone').show();
              if (courierQuery('redirWhenDone') == 'true')
                location.href = 'viewRevisionDetails.aspx?revision=' + encodeURIComponent(courierQuery('revision')) + '&from=' + encodeURIComponent(courierQuery('from'));
              return;
            }
            setTimeout(poll, 2000);
          }, function (error) {
            // a failed task: the task manager answers with its error
            var message = error;
            try { message = JSON.parse(error).Message; } catch (e) { }
            jQuery('#processedTasks').html('<li>' + courierText(message) + '</li>');
            jQuery('#taskState').text(message);
            setTimeout(poll, 2000);
          });
        });
      });
    }
    jQuery(poll);
  </script>
</asp:Content>
