<%@ Page Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dialogs.createFormFromDataSourceDialog" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server"><title>Create a form from a data source</title></head>
<body>
<form id="form1" runat="server">
  <asp:ScriptManager ID="ScriptManager1" runat="server" />
  <asp:Panel ID="pnlStep1" runat="server">
    <h3>Step 1: name and fields</h3>
    <p>Form name <asp:TextBox ID="txtName" runat="server" /></p>
    <asp:CheckBoxList ID="cblFields" runat="server" />
    <asp:Button ID="Button1" runat="server" Text="Next" OnClick="Button1_Click" />
    <asp:Button ID="cancel1" runat="server" Text="Cancel" OnClick="cancelClick" />
  </asp:Panel>
  <asp:Panel ID="pnlStep2" runat="server" Visible="false">
    <h3>Step 2: value fields of the related tables</h3>
    <asp:PlaceHolder ID="phForeigKeys" runat="server" />
    <asp:Button ID="Button3" runat="server" Text="Back" OnClick="Button3_Click" />
    <asp:Button ID="Button2" runat="server" Text="Next" OnClick="Button2_Click" />
  </asp:Panel>
  <asp:Panel ID="pnlFinal" runat="server" Visible="false">
    <h3>Step 3: field types</h3>
    <asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
      <asp:PlaceHolder ID="phTypeSelect" runat="server" />
    </ContentTemplate></asp:UpdatePanel>
    <asp:Button ID="Button4" runat="server" Text="Back" OnClick="Button4_Click" />
    <asp:Button ID="btnCreate" runat="server" Text="Create form" OnClick="btnCreate_Click" />
  </asp:Panel>
</form>
</body>
</html>
