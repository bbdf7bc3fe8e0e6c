<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoDialog.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dialogs.editWorkflowDialog" ValidateRequest="false" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<asp:ValidationSummary ID="valSum" runat="server" />
<asp:PlaceHolder ID="phVals" runat="server" />
<umb:Pane ID="paneMainSettings" runat="server" Text="Workflow">
  <umb:PropertyPanel ID="PropertyPanel1" runat="server" Text="Name"><asp:TextBox ID="txtName" runat="server" /></umb:PropertyPanel>
  <umb:PropertyPanel ID="PropertyPanel2" runat="server" Text="Active"><asp:CheckBox ID="cbActive" runat="server" Checked="true" /></umb:PropertyPanel>
  <umb:PropertyPanel ID="PropertyPanel3" runat="server" Text="Type"><asp:DropDownList ID="ddType" runat="server" AutoPostBack="true" /></umb:PropertyPanel>
  <asp:Button ID="Button1" runat="server" Text="Update" OnClick="Button1_Click" />
</umb:Pane>
<umb:Pane ID="settingsHolder" runat="server" Text="Settings">
  <asp:PlaceHolder ID="PlaceHolder1" runat="server" />
  <asp:Button ID="Button2" runat="server" Text="Update" OnClick="Button1_Click" />
</umb:Pane>
</asp:Content>
