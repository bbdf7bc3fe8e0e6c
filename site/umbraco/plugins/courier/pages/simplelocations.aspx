<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.SimpleLocations" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Locations">
    <umb:Pane ID="p_info" runat="server" Text="Locations">
      <p>The locations this site can deploy to, as set in /config/courier.config.</p>
    </umb:Pane>
    <umb:Pane ID="p_deploy" runat="server" Text="Configured locations">
      <asp:Repeater ID="rp_revisions" runat="server">
        <ItemTemplate>
          <h3><asp:Literal ID="lt_name" runat="server" /></h3>
          <p><asp:Literal ID="lt_desc" runat="server" /></p>
          <asp:Literal ID="lt_config" runat="server" />
        </ItemTemplate>
      </asp:Repeater>
    </umb:Pane>
  </umb:UmbracoPanel>
</asp:Content>
