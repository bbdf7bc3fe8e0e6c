<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.editRepository" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Location">
    <umb:Pane ID="paneRepoDetails" runat="server" Text="Location">
      <umb:PropertyPanel ID="ppName" runat="server" Text="Name"><%= Server.HtmlEncode(Repository.Name) %></umb:PropertyPanel>
      <umb:PropertyPanel ID="ppType" runat="server" Text="Type"><%= Server.HtmlEncode(Repository.Provider.Name) %></umb:PropertyPanel>
      <umb:PropertyPanel ID="ppFolder" runat="server" Text="Folder"><%= Server.HtmlEncode(Folder) %></umb:PropertyPanel>
    </umb:Pane>
    <umb:Pane ID="paneRepoRevisions" runat="server" Text="Revisions at this location">
      <ul>
        <asp:Repeater ID="rp_revisions" runat="server">
          <ItemTemplate>
            <li><%# ((string)Container.DataItem).StartsWith("/")
              ? "<a href=\"editRepository.aspx?repo=" + Server.UrlEncode(Repo) + "&amp;folder=" + Server.UrlEncode(Folder + "\\" + ((string)Container.DataItem).Substring(1)) + "\">" + Server.HtmlEncode((string)Container.DataItem) + "</a>"
              : "<input type=\"checkbox\" name=\"revisionsToTransfer\" value=\"" + Server.HtmlEncode((string)Container.DataItem) + "\" /> "
                + "<a href=\"#\" onclick=\"UmbClientMgr.openModalWindow('plugins/courier/dialogs/transferRevision.aspx?revision=" + Server.UrlEncode((string)Container.DataItem) + "&amp;repo=" + Server.UrlEncode(Repo) + "&amp;folder=" + Server.UrlEncode(JsEscape(Folder)) + "', 'Transfer revision', true, 500, 300); return false;\">" + Server.HtmlEncode((string)Container.DataItem) + "</a>" %></li>
          </ItemTemplate>
        </asp:Repeater>
      </ul>
      <asp:Button ID="TransferSelectedRevisions" runat="server" Text="Transfer selected to this site" />
    </umb:Pane>
  </umb:UmbracoPanel>
</asp:Content>
