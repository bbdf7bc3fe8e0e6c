<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoPage.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Pages.editDataSource" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<umb:TabView ID="TabView1" runat="server" />
<asp:ValidationSummary ID="valSum" runat="server" />
<umb:Pane ID="paneMainSettings" runat="server" Text="Data source">
  <umb:PropertyPanel ID="ppName" runat="server" Text="Name"><asp:TextBox ID="txtName" runat="server" /></umb:PropertyPanel>
  <umb:PropertyPanel ID="ppType" runat="server" Text="Type"><asp:DropDownList ID="ddType" runat="server" AutoPostBack="true" /></umb:PropertyPanel>
</umb:Pane>
<umb:Pane ID="paneDynamicSettings" runat="server" Text="Settings" Visible="false" />
<umb:Pane ID="paneCreateForm" runat="server" Text="Create a form" Visible="false">
  <asp:Button ID="btnCreateFormFrom" runat="server" Text="Create a form from this data source" OnClientClick="document.location.href = 'createFormFromDataSourceDialog.aspx' + document.location.search; return false;" />
</umb:Pane>
<umb:Pane ID="paneForms" runat="server" Text="Forms using this data source" Visible="false">
  <asp:Repeater ID="rptForms" runat="server"><ItemTemplate>
    <p><a href="editForm.aspx?guid=<%# Eval("Id") %>"><%# Server.HtmlEncode((string)Eval("Name")) %></a></p>
  </ItemTemplate></asp:Repeater>
</umb:Pane>
</asp:Content>
