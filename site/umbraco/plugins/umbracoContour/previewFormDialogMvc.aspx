<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dialogs.previewFormDialogMvc" ValidateRequest="false" %>
<%@ Register TagPrefix="umbraco" Namespace="umbraco.presentation.templateControls" Assembly="umbraco" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Preview form</title></head>
<body>
  <div id="uformNotice" runat="server" class="notice">This is a preview: a submitted entry is stored as any other.</div>
  <umbraco:Macro ID="Macro1" runat="server" Alias="umbracoContour.RazorRenderForm" FormGuid="[@guid]" />
</body>
</html>
