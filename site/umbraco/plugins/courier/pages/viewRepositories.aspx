<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.ViewRepositories" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Locations">
    <umb:Pane ID="paneResult" runat="server" Visible="false"><asp:Literal ID="txtResult" runat="server" /></umb:Pane>
    <umb:Pane ID="paneRepoRevisions" runat="server" Text="Locations">
      <ul>
        <asp:Repeater ID="rp_revisions" runat="server">
          <ItemTemplate>
            <li><a href="editRepository.aspx?repo=<%# Server.UrlEncode((string)Eval("Alias")) %>"><%# Server.HtmlEncode((string)Eval("Name")) %></a>
              (<%# Server.HtmlEncode((string)Eval("Provider.Name")) %>)</li>
          </ItemTemplate>
        </asp:Repeater>
      </ul>
    </umb:Pane>
  </umb:UmbracoPanel>
</asp:Content>
