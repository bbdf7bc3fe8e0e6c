<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.ViewRevisionDetails" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Revision">
    <h2><asp:Literal ID="lt_revisionName" runat="server" /><span id="revisionName"></span></h2>
    <umb:Pane ID="ActionsPanel" runat="server" Text="What to do with this revision">
      <ul>
        <li><a class="revisionLink" href="editlocalrevision.aspx?revision=">Add items and package them</a></li>
        <li><a class="revisionLink" href="deployRevisions.aspx?action=directDeploy&amp;actionRevisions=">Install this revision on this site</a></li>
        <li><a class="revisionLink" href="ViewRevision.aspx?revision=">Files, upload and download</a></li>
      </ul>
      <p>Compare with:</p>
      <asp:Literal ID="lt_compareOptions" runat="server" />
    </umb:Pane>
    <asp:Repeater ID="RevisionProviderRepeater" runat="server">
      <ItemTemplate>
        <h3 class="<%# GetProviderIcon((Guid)Eval("Item1.Id")) %>"><%# Server.HtmlEncode((string)Eval("Item1.Name")) %></h3>
        <ul>
          <asp:Repeater runat="server" DataSource='<%# Eval("Item2") %>'>
            <ItemTemplate>
              <li><%# Server.HtmlEncode((string)Eval("Item1.Name")) %>
                <asp:PlaceHolder runat="server" Visible='<%# IsVisible(Eval("Item2")) %>'>
                  <br />Depends on:
                  <asp:Repeater runat="server" DataSource='<%# Eval("Item2") %>'><ItemTemplate><%# Server.HtmlEncode((string)Eval("Item2.Name")) %>; </ItemTemplate></asp:Repeater>
                </asp:PlaceHolder>
                <asp:PlaceHolder runat="server" Visible='<%# IsVisible(Eval("Item3")) %>'>
                  <br />Used by:
                  <asp:Repeater runat="server" DataSource='<%# Eval("Item3") %>'><ItemTemplate><%# Server.HtmlEncode((string)Eval("Item2.Name")) %>; </ItemTemplate></asp:Repeater>
                </asp:PlaceHolder>
              </li>
            </ItemTemplate>
          </asp:Repeater>
        </ul>
      </ItemTemplate>
    </asp:Repeater>
  </umb:UmbracoPanel>
  <script type="text/javascript">
    jQuery(function () {
      jQuery('#revisionName').text(courierQuery('revision'));
      jQuery('a.revisionLink').each(function () { this.href += encodeURIComponent(courierQuery('revision')); });
      jQuery('#compareOptions a[rel]').click(function () {
        location.href = 'compareRevision.aspx?revision=' + encodeURIComponent(courierQuery('revision')) + '&target=' + encodeURIComponent(jQuery(this).attr('rel'));
        return false;
      });
    });
  </script>
</asp:Content>
