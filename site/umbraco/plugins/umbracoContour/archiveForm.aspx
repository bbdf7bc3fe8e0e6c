<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoDialog.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dialogs.archiveForm" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<asp:Literal ID="FeedBackMessage" runat="server" />
<asp:Panel ID="archive" runat="server">
  <table id="Table1" runat="server"><tr><td>
    <p><%= Request["unarchive"] != null ? "Unarchive this form? It goes back to the list of forms." : "Archive this form? It is kept, but listed under Archive." %></p>
    <asp:Button ID="submit" runat="server" Text="Archive" OnClick="submit_Click" />
    <a href="#" onclick="UmbClientMgr.closeModalWindow(); return false;">Cancel</a>
  </td></tr></table>
</asp:Panel>
<asp:Panel ID="done" runat="server" Visible="false">
  <p>Done: <asp:Literal ID="nameConfirm" runat="server" /></p>
  <a href="#" onclick="top.location.reload(); return false;">Close</a>
</asp:Panel>
</asp:Content>
