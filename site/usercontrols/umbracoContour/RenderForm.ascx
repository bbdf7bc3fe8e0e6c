<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Usercontrols.RenderForm" %>
<%@ Register TagPrefix="uf" Namespace="Umbraco.Forms.Core.Controls.Validation" Assembly="Umbraco.Forms.Core" %>
<asp:PlaceHolder ID="ph_noFormWarning" runat="server" Visible="false"><p class="contourErrorMessage">The form must be placed inside a server form (runat="server").</p></asp:PlaceHolder>
<asp:PlaceHolder ID="ph_styles" runat="server" />
<asp:PlaceHolder ID="placeholder" runat="server">
<div id="contour" <asp:Literal ID="pageCssClass" runat="server" />>
  <asp:Literal ID="pageName" runat="server" />
  <asp:ValidationSummary ID="validationsummary" runat="server" Enabled="false" CssClass="contourValidationSummary" />
  <asp:Repeater ID="rpFieldsets" runat="server" OnItemDataBound="RenderFieldset"><ItemTemplate>
    <fieldset class="contourFieldSet <asp:Literal ID="cssClass" runat="server" />">
      <asp:Literal ID="legend" runat="server" />
      <asp:Repeater ID="rpFields" runat="server" OnItemDataBound="RenderField"><ItemTemplate>
        <div class="contourField <asp:Literal ID="cssClass" runat="server" />">
          <asp:Label ID="label" runat="server" CssClass="fieldLabel" />
          <div><asp:PlaceHolder ID="placeholder" runat="server" /><asp:Literal ID="tooltip" runat="server" />
          <uf:RequiredValidator ID="mandatory" runat="server" Visible="false" Display="Dynamic" CssClass="contourError" />
          <uf:RegexValidator ID="regex" runat="server" Visible="false" Display="Dynamic" CssClass="contourError" /></div>
        </div>
      </ItemTemplate></asp:Repeater>
    </fieldset>
  </ItemTemplate></asp:Repeater>
  <div class="contourNavigation">
    <asp:Button ID="b_prev" runat="server" CssClass="contourButton contourPrev" OnClick="prevPage" CausesValidation="false" />
    <asp:Button ID="b_next" runat="server" CssClass="contourButton contourNext" OnClick="nextPage" />
  </div>
</div>
</asp:PlaceHolder>
<asp:PlaceHolder ID="ph_messageOnSubmit" runat="server" Visible="false"><div class="contourMessageOnSubmit"><asp:Literal ID="lt_message" runat="server" /></div></asp:PlaceHolder>
