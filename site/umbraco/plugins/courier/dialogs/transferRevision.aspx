<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierDialog.master" Inherits="Umbraco.Courier.UI.Dialogs.transferRevision" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <asp:PlaceHolder ID="settings" runat="server">
    <umb:Pane ID="paneTransfer" runat="server" Text="Transfer revision">
      <p><asp:Literal ID="litTransferHelp" runat="server" /></p>
      <umb:PropertyPanel ID="ppRevision" runat="server" Text="Revision"><%= Server.HtmlEncode(Revision ?? "") %></umb:PropertyPanel>
      <umb:PropertyPanel ID="ppRepo" runat="server" Text="From location" Visible="false"><%= Server.HtmlEncode(Request["repo"] ?? "") %></umb:PropertyPanel>
      <umb:PropertyPanel ID="ppFolder" runat="server" Text="Folder"><%= Server.HtmlEncode(Request["folder"] ?? "") %></umb:PropertyPanel>
      <umb:PropertyPanel ID="ppReposelection" runat="server" Text="Location">
        <asp:DropDownList ID="ddRepo" runat="server" />
      </umb:PropertyPanel>
      <asp:Button ID="transfer" runat="server" Text="Transfer" OnClick="inittransfer" />
    </umb:Pane>
  </asp:PlaceHolder>
  <asp:PlaceHolder ID="success" runat="server" Visible="false">
    <p>The transfer has been queued.</p>
  </asp:PlaceHolder>
</asp:Content>
