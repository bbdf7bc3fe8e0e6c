<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Web.BackOffice.CreatePage" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Create</title>
  <script type="text/javascript" src="lib/jquery/jquery.min.js"></script>
  <script type="text/javascript" src="js/umbracoClient.js"></script>
</head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" />
    <asp:PlaceHolder ID="UI" runat="server" />
  </form>
</body>
</html>
