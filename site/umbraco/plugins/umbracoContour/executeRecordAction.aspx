<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoDialog.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dialogs.executeRecordAction" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<umb:Feedback ID="fb" runat="server" />
<asp:PlaceHolder ID="placeholder" runat="server">
  <umb:Pane ID="settingsHolder" runat="server" Text="Settings">
    <asp:PlaceHolder ID="PlaceHolder1" runat="server" />
  </umb:Pane>
  <asp:Button ID="Button1" runat="server" Text="Execute" OnClick="Button1_Click" />
</asp:PlaceHolder>
</asp:Content>
