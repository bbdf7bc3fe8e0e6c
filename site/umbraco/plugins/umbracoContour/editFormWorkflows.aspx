<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoPage.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Pages.editFormWorkflows" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<script type="text/javascript" src="scripts/contour.js"></script>
<script type="text/javascript">
    function ShowUpdateWorkFlowDialog(id, state) {
        ContourOpenDialog('editWorkflowDialog.aspx?form=<%= Request["guid"] %>&state=' + state + (id != '' ? '&guid=' + id : ''), 600, 450);
    }
    function DeleteWorkFlow(id) {
        if (confirm('Delete this workflow?'))
            UmbracoContour.Webservices.Workflows.DeleteWorkflow(id, function () { document.location.href = document.location.href; });
    }
</script>
<umb:UmbracoPanel ID="Panel1" runat="server" Text="Workflows">
  <umb:Pane ID="pane1" runat="server">
    <umb:PropertyPanel ID="PropertyPanel1" runat="server" Text="Workflows run when a form's entry reaches a state">
      <asp:PlaceHolder ID="phStates" runat="server" />
    </umb:PropertyPanel>
  </umb:Pane>
</umb:UmbracoPanel>
</asp:Content>
