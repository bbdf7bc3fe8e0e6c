<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Web.BackOffice.DashboardPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
  <title>Dashboard</title>
  <script type="text/javascript" src="../lib/jquery/jquery.min.js"></script>
  <script type="text/javascript" src="../js/umbracoClient.js"></script>
</head>
<body>
  <form id="form1" runat="server">
    <asp:ScriptManager ID="ScriptManager1" runat="server" EnablePageMethods="true" />
    <asp:PlaceHolder ID="dashboard" runat="server" />
  </form>
</body>
</html>
