<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dashboard.FormsDashboard" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<%-- No ScriptManager here: the dashboard host page holds the page's one ScriptManager. --%>
<umb:Pane ID="register" runat="server" Text="Licence">
  <asp:UpdatePanel ID="UpdatePanel1" runat="server"><ContentTemplate>
    <umb:Feedback ID="licenseFeedback" runat="server" />
    <asp:Panel ID="licensingLogin" runat="server">
      <p>The forms are running in trial mode. Sign in to your licence shop profile to fetch a licence.</p>
      <umb:PropertyPanel ID="PropertyPanel1" runat="server" Text="Login"><asp:TextBox ID="login" runat="server" /></umb:PropertyPanel>
      <umb:PropertyPanel ID="PropertyPanel2" runat="server" Text="Password"><asp:TextBox ID="password" runat="server" TextMode="Password" /></umb:PropertyPanel>
      <asp:Button ID="getLicensesButton" runat="server" Text="List my licences" OnClick="getLicensesButton_Click" />
    </asp:Panel>
    <asp:Panel ID="listLicenses" runat="server" Visible="false">
      <asp:RadioButtonList ID="licensesList" runat="server" />
      <asp:Button ID="chooseLicense" runat="server" Text="Use this licence" OnClick="chooseLicense_Click" />
    </asp:Panel>
    <asp:Panel ID="configureLicense" runat="server" Visible="false">
      <umb:PropertyPanel ID="PropertyPanel7" runat="server" Text="Domain or IP"><asp:TextBox ID="domainOrIp" runat="server" />
        <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="domainOrIp" ErrorMessage="*" ValidationGroup="configure" /></umb:PropertyPanel>
      <asp:Button ID="generateLicenseButton" runat="server" Text="Configure licence" OnClick="Button1_Click" ValidationGroup="configure" />
    </asp:Panel>
  </ContentTemplate></asp:UpdatePanel>
</umb:Pane>
<umb:Pane ID="bugreportpane" runat="server" Text="Report a bug" Visible="false" />
<umb:Pane ID="createpane" runat="server" Text="Create a form">
  <umb:PropertyPanel ID="PropertyPanel3" runat="server" Text="Name"><asp:TextBox ID="txtCreate" runat="server" /></umb:PropertyPanel>
  <umb:PropertyPanel ID="PropertyPanel4" runat="server" Text="Template"><asp:ListBox ID="formTemplate" runat="server" Rows="5"><asp:ListItem Text="" Value="" /></asp:ListBox></umb:PropertyPanel>
  <umb:PropertyPanel ID="PropertyPanel5" runat="server"><asp:Button ID="btnCreate" runat="server" Text="Create" OnClick="btnCreate_Click" /></umb:PropertyPanel>
</umb:Pane>
<umb:Pane ID="pane_browse" runat="server" Text="Your forms">
  <umb:PropertyPanel ID="PropertyPanel6" runat="server">
  <asp:Repeater ID="Repeater1" runat="server"><ItemTemplate>
    <p><a href="../plugins/umbracoContour/editForm.aspx?guid=<%# Eval("Id") %>"><%# Server.HtmlEncode((string)Eval("Name")) %></a></p>
  </ItemTemplate></asp:Repeater>
  </umb:PropertyPanel>
</umb:Pane>
