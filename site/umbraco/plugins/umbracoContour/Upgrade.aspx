<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Pages.Upgrade" %>
<!DOCTYPE html>
<html><head><title>Upgrade</title></head>
<body><p>Forms upgraded: the schema is current and the macro umbracoContour.RazorRenderForm exists.</p><asp:Literal ID="litStatus" runat="server" /></body></html>
