<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierDialog.master" Inherits="Umbraco.Courier.UI.Dialogs.transferItem" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:Pane ID="paneNoRepositoriesAvailable" runat="server" Visible="false">
    <p>There are no locations to deploy to. Add one in /config/courier.config.</p>
  </umb:Pane>
  <umb:Pane ID="paneSelectItems" runat="server" Text="Courier">
    <% var query = "?providerguid=" + Server.UrlEncode(Request["providerguid"]) + "&itemid=" + Server.UrlEncode(Request["itemid"]) + "&itemname=" + Server.UrlEncode(Request["itemname"]); %>
    <p><a href="CommitItem.aspx<%= Server.HtmlEncode(query) %>">Deploy this item to a location</a></p>
    <p><a href="UpdateItem.aspx<%= Server.HtmlEncode(query) %>">Update this item from a location</a></p>
  </umb:Pane>
</asp:Content>
