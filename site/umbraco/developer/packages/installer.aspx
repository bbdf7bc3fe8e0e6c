<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Web.BackOffice.PackageInstallPage" %>
<!DOCTYPE html>
<html>
<head runat="server"><title>Package installed</title></head>
<body>
  <form id="form1" runat="server"><asp:PlaceHolder ID="installer" runat="server" /></form>
</body>
</html>
