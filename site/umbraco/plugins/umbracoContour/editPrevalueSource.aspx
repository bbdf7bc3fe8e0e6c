<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoPage.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Pages.editPrevalues" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<umb:UmbracoPanel ID="Panel1" runat="server" Text="Prevalue source" hasMenu="true">
  <asp:ValidationSummary ID="valsum" runat="server" />
  <umb:Pane ID="paneMainSettings" runat="server" Text="Prevalue source">
    <umb:PropertyPanel ID="ppName" runat="server" Text="Name"><asp:TextBox ID="txtName" runat="server" /></umb:PropertyPanel>
    <umb:PropertyPanel ID="ppType" runat="server" Text="Type"><asp:DropDownList ID="ddType" runat="server" AutoPostBack="true" /></umb:PropertyPanel>
  </umb:Pane>
  <umb:Pane ID="paneDynamicSettings" runat="server" Text="Settings" Visible="false" />
  <umb:Pane ID="panePrevalues" runat="server" Text="Values" Visible="false">
    <asp:Repeater ID="rptPrevalues" runat="server"><ItemTemplate><p><%# Server.HtmlEncode(Convert.ToString(Eval("Value"))) %></p></ItemTemplate></asp:Repeater>
  </umb:Pane>
</umb:UmbracoPanel>
</asp:Content>
