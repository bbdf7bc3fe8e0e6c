<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Pages.tinymce3.insertForm" %>
<!DOCTYPE html>
<html><head><title>Insert form</title></head>
<body>
<form id="form1" runat="server">
  <p>Form id <asp:TextBox ID="tb_guid" runat="server" /></p>
  <asp:Button ID="insert" runat="server" Text="Insert" OnClick="InsertFormMacro" />
</form>
</body></html>
