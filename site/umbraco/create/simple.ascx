<%@ Control Language="C#" AutoEventWireup="true" Inherits="umbraco.cms.presentation.create.controls.simple" %>
<p>
  <label for="<%= rename.ClientID %>"><%= umbraco.ui.Text("name") %></label>
  <asp:TextBox ID="rename" runat="server" />
  <asp:RequiredFieldValidator ID="renameRequired" runat="server" ControlToValidate="rename" ErrorMessage="*" />
</p>
<asp:Button ID="sbmt" runat="server" Text="OK" OnClick="sbmt_Click" />
