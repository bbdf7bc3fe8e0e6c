<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoDialog.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dialogs.formPickerDialog" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<umb:Pane ID="dummy" runat="server" Text="Choose a form">
  <asp:Repeater ID="Repeater1" runat="server"><ItemTemplate>
    <p><a href="#" onclick="UmbClientMgr.closeModalWindow('<%# Eval("Id") %>'); return false;"><%# Server.HtmlEncode((string)Eval("Name")) %></a><br />
    <small><%# Server.HtmlEncode(getFormFields((Umbraco.Forms.Core.Form)Container.DataItem)) %></small></p>
  </ItemTemplate></asp:Repeater>
</umb:Pane>
</asp:Content>
