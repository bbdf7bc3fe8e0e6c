<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Courier.UI.Dashboard.CourierDashboard" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<umb:Feedback ID="expressNotice" runat="server" />
<umb:Pane ID="welcome" runat="server" Text="Courier">
  <p>Courier moves content, settings and files between this site and the locations in /config/courier.config:
    create a revision in the Revisions tree, package items into it and transfer it to a location, or deploy one item from its tree menu.</p>
</umb:Pane>
<umb:Pane ID="installation" runat="server" Text="Installation">
  <p>The Courier database table is missing; install it to use the security settings, the trees and the dialogs.</p>
  <asp:Button runat="server" Text="Install" OnClick="OnInstallDatabaseTablesClick" />
</umb:Pane>
<umb:Pane ID="register" runat="server" Text="License">
  <p>Courier is running in trial mode. Fetch a license from your profile at the vendor.</p>
  <asp:UpdatePanel ID="UpdatePanel1" runat="server">
    <ContentTemplate>
      <umb:Feedback ID="licenseFeedback" runat="server" />
      <asp:Panel ID="licensingLogin" runat="server">
        <p>Login: <asp:TextBox ID="login" runat="server" /></p>
        <p>Password: <asp:TextBox ID="password" runat="server" TextMode="Password" /></p>
        <asp:Button ID="getLicensesButton" runat="server" Text="Get licenses" OnClick="getLicensesButton_Click" />
      </asp:Panel>
      <asp:Panel ID="listLicenses" runat="server" Visible="false">
        <asp:RadioButtonList ID="licensesList" runat="server" />
        <asp:Button ID="chooseLicense" runat="server" Text="Use this license" OnClick="chooseLicense_Click" />
      </asp:Panel>
      <asp:Panel ID="configureLicense" runat="server" Visible="false">
        <umb:PropertyPanel ID="PropertyPanel7" runat="server" Text="Domain or IP">
          <asp:TextBox ID="domainOrIp" runat="server" />
          <asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="domainOrIp" ErrorMessage="Enter a domain or IP" />
        </umb:PropertyPanel>
        <asp:Button ID="generateLicenseButton" runat="server" Text="Generate license" OnClick="generateLicense_Click" />
      </asp:Panel>
    </ContentTemplate>
  </asp:UpdatePanel>
</umb:Pane>
<umb:Pane ID="bugreportpane" runat="server" Text="Problems">
  <p>Courier writes its log to App_Data/courier/logs.</p>
</umb:Pane>
