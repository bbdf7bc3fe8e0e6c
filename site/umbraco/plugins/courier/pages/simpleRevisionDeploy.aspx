<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.SimpleRevisionDeploy" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<%@ Register TagPrefix="courier" TagName="SystemItemSelector" Src="../usercontrols/SystemItemSelector.ascx" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel" runat="server" Text="Deploy">
    <umb:Pane ID="p_info" runat="server" Text="Deploy an item">
      <p>Choose an item type, then the item to deploy.</p>
    </umb:Pane>
    <umb:Pane ID="p_deploy" runat="server" Text="Items">
      <asp:DropDownList ID="ddl_types" runat="server" AutoPostBack="true" OnSelectedIndexChanged="ddProviders_SelectedIndexChanged" />
      <asp:PlaceHolder ID="ph_items" runat="server" Visible="false">
        <courier:SystemItemSelector ID="systemItemSelector" runat="server" />
      </asp:PlaceHolder>
    </umb:Pane>
  </umb:UmbracoPanel>
</asp:Content>
