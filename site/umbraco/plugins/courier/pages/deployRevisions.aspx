<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.deployRevisions" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <asp:HiddenField ID="StatusIdField" runat="server" />
  <umb:UmbracoPanel ID="panel2" runat="server" Text="Install revisions">
    <umb:Pane ID="p_intro" runat="server" Text="Install on this site" Visible="false">
      <p>The revisions below are installed on this site; existing items, dependencies and files are overwritten.</p>
    </umb:Pane>
    <umb:Pane ID="p_start" runat="server" Text="Revisions" Visible="false">
      <ul>
        <asp:Repeater ID="rRevisionSort" runat="server">
          <ItemTemplate><li><%# Server.HtmlEncode((string)Container.DataItem) %></li></ItemTemplate>
        </asp:Repeater>
      </ul>
      <p style="display:none">
        <asp:CheckBox ID="cb_overwriteExistingItems" runat="server" Text="Overwrite existing items" />
        <asp:CheckBox ID="cb_overwriteExistingDependencies" runat="server" Text="Overwrite existing dependencies" />
        <asp:CheckBox ID="cb_overwriteExistingResources" runat="server" Text="Overwrite existing files" />
      </p>
      <asp:Button ID="deployButton" runat="server" Text="Install" />
    </umb:Pane>
    <umb:Pane ID="p_done" runat="server" Text="Installed" Visible="false">
      <ul>
        <asp:Repeater ID="rRevision" runat="server">
          <ItemTemplate><li><%# Server.HtmlEncode((string)Container.DataItem) %></li></ItemTemplate>
        </asp:Repeater>
      </ul>
    </umb:Pane>
  </umb:UmbracoPanel>
</asp:Content>
