<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Dialogs.createForm" %>
<p>Name<br /><asp:TextBox ID="rename" runat="server" />
<asp:RequiredFieldValidator ID="RequiredFieldValidator1" runat="server" ControlToValidate="rename" ErrorMessage="*" /></p>
<p>Template<br /><asp:ListBox ID="formTemplate" runat="server" Rows="5"><asp:ListItem Text="" Value="" /></asp:ListBox></p>
<asp:TextBox ID="Textbox1" runat="server" Visible="false" />
<p><asp:Button ID="sbmt" runat="server" OnClick="sbmt_Click" />
<asp:Button ID="Button1" runat="server" Text="Cancel" CausesValidation="false" OnClientClick="UmbClientMgr.closeModalWindow(''); return false;" /></p>
