<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Pages.Analyzer" %>
<!DOCTYPE html>
<html><head><title>Analyzer</title></head>
<body><form id="form1" runat="server"><asp:DataGrid ID="grid" runat="server" /><asp:DataGrid ID="grid2" runat="server" /></form></body></html>
