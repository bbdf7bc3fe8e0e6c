<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.ViewRevisions" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Revisions">
    <umb:Pane ID="paneRepoRevisions" runat="server" Text="Local revisions">
      <ul>
        <asp:Repeater ID="rp_revisions" runat="server">
          <ItemTemplate>
            <li><input type="checkbox" name="actionRevisions" value="<%# Server.HtmlEncode((string)Container.DataItem) %>" />
              <a href="viewRevisionDetails.aspx?revision=<%# Server.UrlEncode((string)Container.DataItem) %>"><%# Server.HtmlEncode((string)Container.DataItem) %></a></li>
          </ItemTemplate>
        </asp:Repeater>
      </ul>
      <asp:Button ID="DeleteSelectedRevisions" runat="server" Text="Delete selected" OnClientClick="return confirm('Delete the selected revisions?');" />
    </umb:Pane>
  </umb:UmbracoPanel>
</asp:Content>
