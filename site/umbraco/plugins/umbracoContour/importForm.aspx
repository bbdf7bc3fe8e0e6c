<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoDialog.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dialogs.importForm" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<script type="text/javascript">$(function () { $('form').attr('enctype', 'multipart/form-data'); });</script>
<input type="hidden" id="tempFile" runat="server" />
<asp:Literal ID="FeedBackMessage" runat="server" />
<asp:Panel ID="Wizard" runat="server">
  <table id="Table1" runat="server"><tr><td>
    <p>Choose a form file (.ucf) to import</p>
    <input type="file" id="documentTypeFile" runat="server" />
    <asp:Button ID="submit" runat="server" Text="Load" OnClick="submit_Click" />
  </td></tr></table>
</asp:Panel>
<asp:Panel ID="Confirm" runat="server" Visible="false">
  <p>Form: <strong><asp:Literal ID="name" runat="server" /></strong></p>
  <p>Fields: <asp:Literal ID="fields" runat="server" /></p>
  <asp:Button ID="import" runat="server" Text="Import" OnClick="import_Click" />
</asp:Panel>
<asp:Panel ID="done" runat="server" Visible="false">
  <p>Imported: <asp:Literal ID="nameConfirm" runat="server" /></p>
  <a href="#" onclick="top.location.reload(); return false;">Close</a>
</asp:Panel>
</asp:Content>
