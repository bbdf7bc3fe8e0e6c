<%@ Page Language="C#" AutoEventWireup="true" MasterPageFile="../masterpages/CourierPage.master" Inherits="Umbraco.Courier.UI.Pages.LicenseError" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
  <umb:UmbracoPanel ID="panel1" runat="server" Text="License error">
    <umb:Pane ID="pane1" runat="server" Text="Courier license">
      <asp:PlaceHolder ID="licenseIntro" runat="server">
        <p>Courier could not validate its license, so this page cannot be shown. Add a valid license through the Courier dashboard.</p>
      </asp:PlaceHolder>
      <asp:Literal ID="errorHeader" runat="server" />
      <asp:PlaceHolder ID="licenseInfo" runat="server" Visible="false">
        <p>Licensed to: <asp:Literal ID="company" runat="server" /></p>
        <p>Product: <asp:Literal ID="product" runat="server" /></p>
        <p>Serial: <asp:Literal ID="serial" runat="server" /></p>
        <ul><asp:Literal ID="rest" runat="server" /></ul>
      </asp:PlaceHolder>
      <asp:PlaceHolder ID="errorInfo" runat="server" Visible="false">
        <div class="errorDetails"><asp:Literal ID="errorMsg" runat="server" /></div>
      </asp:PlaceHolder>
      <% if (!string.IsNullOrEmpty(Request["referer"])) { %><p><a href="<%= Server.HtmlEncode(Request["referer"]) %>">Back</a></p><% } %>
    </umb:Pane>
  </umb:UmbracoPanel>
</asp:Content>
