<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoPage.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Pages.editFormEntries" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<script type="text/javascript" src="scripts/contour.js"></script>
<script type="text/javascript">
    var formGuid = '<%= formGuid %>';
    // the 5 leading columns (record, state, created, ip, page) then one per field
    var columns = [{}, {}, {}, {}, {} <asp:Literal ID="colSettings" runat="server" />];
    var start = 0, length = 20, sortDir = 'desc', hidden = {}, selectedContextGuid = '';
</script>
<script type="text/javascript" src="scripts/entries.js"></script>
<umb:UmbracoPanel ID="Panel1" runat="server" Text="Entries" hasMenu="true">
  <umb:Pane ID="Pane1" runat="server">
    State <asp:DropDownList ID="dd_state" runat="server" />
    since <asp:DropDownList ID="dd_timespan" runat="server" />
    Records: <select id="recordsetactions" onchange="if (this.value != '') eval(this.value); this.value = '';"><option value="">With the checked entries...</option><asp:Literal ID="lt_renderedRSActions" runat="server" /></select>
  </umb:Pane>
  <umb:Pane ID="p_toggleColoumns" runat="server" Text="Columns">
    <ul class="columntoggler"><asp:Literal ID="lt_columnToggler" runat="server" /></ul>
  </umb:Pane>
  <table id="entries" class="entries">
    <thead><tr><th><input type="checkbox" onclick="$('#entries tbody .select').prop('checked', this.checked);" /></th><th>State</th><th><a href="#" onclick="ToggleSort(); return false;">Created</a></th><th>IP</th><th>Page</th><asp:Literal ID="colHeaders" runat="server" /></tr></thead>
    <tbody></tbody>
  </table>
  <div id="pager"><a href="#" onclick="Page(-1); return false;">previous</a> <span id="pageinfo"></span> <a href="#" onclick="Page(1); return false;">next</a></div>
  <ul id="recordactions" style="display:none; position:absolute; background:#fff; border:1px solid #888; list-style:none; padding:4px"><asp:Literal ID="lt_renderedRActions" runat="server" /></ul>
</umb:UmbracoPanel>
</asp:Content>
