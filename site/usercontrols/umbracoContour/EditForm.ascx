<%@ Control Language="C#" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Usercontrols.EditForm" %>
<%@ Import Namespace="Umbraco.Forms.Core" %>
<div id="notification" runat="server" visible="false" class="notification">
  <asp:Literal ID="litNotificationCopy" runat="server" Text="This form is linked to a data source: fields can be edited but not added or removed" />
</div>
<asp:PlaceHolder ID="phMain" runat="server">
<div id="formdesigner"><asp:Repeater ID="rptPages" runat="server" OnItemDataBound="RenderPage"><ItemTemplate>
<div class="page" rel="<%# Eval("Id") %>">
  <h2><span class="pagename"><%# Server.HtmlEncode(GetEditableCaption((string)Eval("Caption"))) %></span> <span class="actions"></span></h2>
  <div class="fieldsets"><asp:Repeater ID="rptFieldsets" runat="server" OnItemDataBound="RenderFieldset"><ItemTemplate>
  <div class="fieldset" rel="<%# Eval("Id") %>">
    <h3><span class="fieldsetname"><%# Server.HtmlEncode(GetEditableCaption((string)Eval("Caption"))) %></span> <span class="actions"></span></h3>
    <div class="fields"><asp:Repeater ID="rptFields" runat="server" OnItemDataBound="RenderField"><ItemTemplate>
    <div class="field" rel="<%# Eval("Id") %>" fieldcaption="<%# HttpUtility.HtmlAttributeEncode(((Field)Container.DataItem).Caption) %>"
         fieldtype="<%# ((Field)Container.DataItem).FieldTypeId %>" fieldmandatory="<%# ((Field)Container.DataItem).Mandatory.ToString().ToLower() %>"
         fieldregex="<%# HttpUtility.HtmlAttributeEncode(((Field)Container.DataItem).RegEx) %>" fieldtooltip="<%# HttpUtility.HtmlAttributeEncode(((Field)Container.DataItem).ToolTip) %>"
         <%# ((Field)Container.DataItem).DataSourceFieldKey != null ? "fielddatasourcefield=\"" + HttpUtility.HtmlAttributeEncode(((Field)Container.DataItem).DataSourceFieldKey.ToString()) + "\"" : "" %>
         fieldrequirederrormessage="<%# HttpUtility.HtmlAttributeEncode(((Field)Container.DataItem).RequiredErrorMessage) %>" fieldinvaliderrormessage="<%# HttpUtility.HtmlAttributeEncode(((Field)Container.DataItem).InvalidErrorMessage) %>"
         fieldenablecondition="<%# ((Field)Container.DataItem).Condition.Enabled.ToString().ToLower() %>" fieldconditionactiontype="<%# (int)((Field)Container.DataItem).Condition.ActionType %>"
         fieldconditionlogictype="<%# (int)((Field)Container.DataItem).Condition.LogicType %>">
      <div class="fieldheader"><span class="fieldcaption"><%# Server.HtmlEncode(((Field)Container.DataItem).Caption) %></span><asp:Label ID="lblFieldMandatory" runat="server" CssClass="mandatory" /> <span class="actions"></span></div>
      <div class="fieldpreview"><%# RenderFieldPreview((Field)Container.DataItem) %></div>
      <div class="fieldprevalues"<%# GetPrevalueAttributes((Field)Container.DataItem) %><%# PreValueEdit((Field)Container.DataItem) %>><asp:Repeater ID="rptPrevalues" runat="server"><ItemTemplate><div class="prevalue" rel="<%# Eval("Id") %>"><%# Server.HtmlEncode(Convert.ToString(Eval("Value"))) %></div></ItemTemplate></asp:Repeater></div>
      <div class="additionalsettings" style="display:none"><asp:Repeater ID="rptAdditionalSettings" runat="server"><ItemTemplate><div class="additionalsetting" rel="<%# Eval("Key") %>"><%# Server.HtmlEncode(Convert.ToString(Eval("Value"))) %></div></ItemTemplate></asp:Repeater></div>
      <div class="conditionrules" style="display:none"><asp:Repeater ID="rptConditionRules" runat="server"><ItemTemplate><div class="conditionrule" id="<%# Eval("Id") %>" field="<%# Eval("Field") %>" operator="<%# (int)((FieldConditionRule)Container.DataItem).Operator %>"><%# Server.HtmlEncode(Convert.ToString(Eval("Value"))) %></div></ItemTemplate></asp:Repeater></div>
    </div>
    </ItemTemplate></asp:Repeater></div>
  </div>
  </ItemTemplate></asp:Repeater></div>
</div>
</ItemTemplate></asp:Repeater></div>
<div id="designeractions"></div>
<div id="fieldtypesettings" style="display:none"><asp:Repeater ID="rptFieldTypeSettings" runat="server" OnItemDataBound="RenderFieldTypeSettings"><ItemTemplate>
  <div class="fieldtypesettings" rel="<%# Eval("Id") %>"><asp:Repeater ID="rptFieldTypeSpecificSettings" runat="server" OnItemDataBound="RenderFieldTypeSpecificSettings"><ItemTemplate>
    <div class="fieldtypesetting" rel="<%# Eval("Key") %>"><asp:Label ID="label" runat="server" /> <asp:PlaceHolder ID="placeholder" runat="server" /></div>
  </ItemTemplate></asp:Repeater></div>
</ItemTemplate></asp:Repeater></div>
</asp:PlaceHolder>
<asp:PlaceHolder ID="phModals" runat="server">
<div id="fielddialog" class="contourdialog" style="display:none">
  <h3>Field</h3>
  <p><label>Caption <input type="text" id="fd_caption" /></label></p>
  <p><label>Type <select id="fd_type"><asp:Repeater ID="rptFieldTypes" runat="server"><ItemTemplate><option value="<%# Eval("Id") %>" prevalues="<%# Eval("SupportsPrevalues").ToString().ToLower() %>"><%# Eval("Name") %></option></ItemTemplate></asp:Repeater></select></label></p>
  <div id="fd_prevaluesblock">
    <p><label>Prevalue source <select id="fd_prevaluesource"><option value="" crud="1">None (values below)</option><asp:Repeater ID="rptPrevalueTypes" runat="server"><ItemTemplate><option value="<%# Eval("Id") %>" crud="<%# SupportsCrud((FieldPreValueSource)Container.DataItem) ? 1 : 0 %>"><%# Eval("Name") %></option></ItemTemplate></asp:Repeater></select></label></p>
    <p><label>Values (one a line)<br /><textarea id="fd_prevalues" rows="5" cols="40"></textarea></label></p>
  </div>
  <p><label><input type="checkbox" id="fd_mandatory" /> Mandatory</label></p>
  <p><label>Validation (regular expression) <input type="text" id="fd_regex" /></label></p>
  <p><label>Tool tip <input type="text" id="fd_tooltip" /></label></p>
  <p><label>Mandatory error message <input type="text" id="fd_requirederrormessage" /></label></p>
  <p><label>Invalid error message <input type="text" id="fd_invaliderrormessage" /></label></p>
  <div id="fd_settings"></div>
  <fieldset><legend><label><input type="checkbox" id="fd_condition" /> Conditions</label></legend>
    <select id="fd_actiontype"><asp:Repeater ID="rptFieldConditionActionTypes" runat="server"><ItemTemplate><option value="<%# (int)Container.DataItem %>"><%# Container.DataItem %></option></ItemTemplate></asp:Repeater></select>
    this field if
    <select id="fd_logictype"><asp:Repeater ID="rptFieldConditionLogicTypes" runat="server"><ItemTemplate><option value="<%# (int)Container.DataItem %>"><%# Container.DataItem %></option></ItemTemplate></asp:Repeater></select>
    of these rules match:
    <div id="fd_rules"></div>
    <select id="fd_operators" style="display:none"><asp:Repeater ID="rptFieldConditionRuleOperators" runat="server"><ItemTemplate><option value="<%# (int)Container.DataItem %>"><%# Container.DataItem %></option></ItemTemplate></asp:Repeater></select>
    <a href="#" onclick="AddConditionRule('', 0, '', ''); return false;">Add rule</a>
  </fieldset>
  <p><button type="button" onclick="SaveFieldDialog()">Update</button> <button type="button" onclick="CloseFieldDialog()">Cancel</button></p>
</div>
</asp:PlaceHolder>
