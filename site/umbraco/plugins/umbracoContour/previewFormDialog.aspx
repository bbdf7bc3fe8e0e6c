<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dialogs.previewFormDialog" ValidateRequest="false" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Preview form</title></head>
<body>
<form id="form1" runat="server">
  <div id="uformNotice" runat="server" class="notice">This is a preview: a submitted entry is stored as any other.</div>
  <asp:PlaceHolder ID="PlaceHolder1" runat="server" />
</form>
</body>
</html>
