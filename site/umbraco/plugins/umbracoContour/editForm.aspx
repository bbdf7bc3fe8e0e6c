<%@ Page Language="C#" MasterPageFile="~/umbraco/masterpages/umbracoPage.Master" AutoEventWireup="true" Inherits="Umbraco.Forms.UI.Pages.editForm" ValidateRequest="false" %>
<%@ Register TagPrefix="umb" Namespace="umbraco.uicontrols" Assembly="controls" %>
<asp:Content ContentPlaceHolderID="body" runat="server">
<script type="text/javascript" src="scripts/contour.js"></script>
<script type="text/javascript" src="scripts/designer.js"></script>
<asp:PlaceHolder ID="phScript" runat="server"><script type="text/javascript">
    var formGuid = '<%= Request["guid"] %>';
    function indicationType() {
        if (document.getElementById('<%= rbMandatoryOnly.ClientID %>').checked) return 1;
        if (document.getElementById('<%= rbOptionalFieldsOnly.ClientID %>').checked) return 2;
        return 0;
    }
    function nodeId() {
        var id = document.getElementById('<%= ContentPickerID %>_nodeId').value;
        var xpath = document.getElementById('<%= ContentPickerID %>_xpath');
        return id != '' ? id : (xpath ? xpath.value : '');
    }
    function val(id) { return document.getElementById(id).value; }
    function chk(id) { return document.getElementById(id).checked; }
    // the storage choice is shown only for a form with a data source; other forms always store their records
    function storeLocally() { var cb = document.getElementById('<%= cbStoreRecordslocally.ClientID %>'); return cb ? cb.checked : true; }
    function SaveDesign() {
        UmbracoContour.Webservices.Designer.Save(formGuid, val('<%= txtName.ClientID %>'), chk('<%= cbManualApproval.ClientID %>'),
            val('<%= txtMessage.ClientID %>'), nodeId(), val('<%= txtRequiredErrorMessage.ClientID %>'), val('<%= txtInvalidErrorMessage.ClientID %>'),
            chk('<%= cbShowValidationSummary.ClientID %>'), chk('<%= cbHideFieldValidation.ClientID %>'), DesignerHtml(), indicationType(),
            val('<%= txtIndicator.ClientID %>'), chk('<%= cbDisableDefaultStylesheet.ClientID %>'), storeLocally(),
            function (ok) {
                if (ok) document.location.href = 'editForm.aspx?guid=' + formGuid + '&save=1&r=<%= Random %>';
                else alert('The form could not be saved');
            }, function (e) { alert(e.get_message()); });
    }
    function SetDefaultSettings() {
        UmbracoContour.Webservices.Designer.SetDefaultSettings(chk('<%= cbManualApproval.ClientID %>'), chk('<%= cbDisableDefaultStylesheet.ClientID %>'),
            indicationType(), val('<%= txtIndicator.ClientID %>'), val('<%= txtRequiredErrorMessage.ClientID %>'), val('<%= txtInvalidErrorMessage.ClientID %>'),
            chk('<%= cbShowValidationSummary.ClientID %>'), chk('<%= cbHideFieldValidation.ClientID %>'), val('<%= txtMessage.ClientID %>'), nodeId(),
            function (ok) { alert(ok ? 'Settings saved as default' : 'Settings could not be saved'); });
    }
    function ShowPreviewFormDialog() {
        UmbClientMgr.openModalWindow('plugins/umbracoContour/previewFormDialog.aspx?guid=' + formGuid, 'Preview form', true, 700, 500);
    }
    function ShowFormWorkflows() {
        document.location.href = 'editFormWorkflows.aspx?guid=' + formGuid;
    }
</script></asp:PlaceHolder>
<umb:TabView ID="TabView1" runat="server" />
<umb:Pane ID="DesignerPane" runat="server"><p><a href="#" onclick="ShowPreviewFormDialog(); return false;">Preview the form</a></p></umb:Pane>
<umb:Pane ID="MainSettingsPane" runat="server" Text="Form">
  <umb:PropertyPanel ID="ppName" runat="server" Text="Name"><asp:TextBox ID="txtName" runat="server" /></umb:PropertyPanel>
  <umb:PropertyPanel ID="ppGuid" runat="server" Text="Id"><%= Request["guid"] %></umb:PropertyPanel>
  <umb:PropertyPanel ID="ppManualApproval" runat="server" Text="Manual approval"><asp:CheckBox ID="cbManualApproval" runat="server" /></umb:PropertyPanel>
</umb:Pane>
<umb:Pane ID="SubmitSettingsPane" runat="server" Text="Submitting the form">
  <umb:PropertyPanel ID="ppMessage" runat="server" Text="Message on submit"><asp:TextBox ID="txtMessage" runat="server" TextMode="MultiLine" Rows="3" /></umb:PropertyPanel>
  <umb:PropertyPanel ID="ppPage" runat="server" Text="Send to page"><asp:PlaceHolder ID="phContentPicker" runat="server" /></umb:PropertyPanel>
</umb:Pane>
<umb:Pane ID="MandatoryIndicationSettingsPage" runat="server" Text="Field indicators">
  <umb:PropertyPanel ID="ppMarkFields" runat="server" Text="Mark fields">
    <asp:RadioButton ID="rbNoIndicator" runat="server" GroupName="indication" Text="No indicator" />
    <asp:RadioButton ID="rbMandatoryOnly" runat="server" GroupName="indication" Text="Mandatory fields" />
    <asp:RadioButton ID="rbOptionalFieldsOnly" runat="server" GroupName="indication" Text="Optional fields" />
  </umb:PropertyPanel>
  <umb:PropertyPanel ID="ppIndicator" runat="server" Text="Indicator"><asp:TextBox ID="txtIndicator" runat="server" /></umb:PropertyPanel>
</umb:Pane>
<umb:Pane ID="ValidationSettingsPane" runat="server" Text="Validation">
  <umb:PropertyPanel ID="ppRequiredErrorMessage" runat="server" Text="Mandatory error message"><asp:TextBox ID="txtRequiredErrorMessage" runat="server" /></umb:PropertyPanel>
  <umb:PropertyPanel ID="ppInvalidErrorMessage" runat="server" Text="Invalid error message"><asp:TextBox ID="txtInvalidErrorMessage" runat="server" /></umb:PropertyPanel>
  <umb:PropertyPanel ID="ppShowValidationSummary" runat="server" Text="Show validation summary"><asp:CheckBox ID="cbShowValidationSummary" runat="server" /></umb:PropertyPanel>
  <umb:PropertyPanel ID="ppHideFieldValidation" runat="server" Text="Hide field validation labels"><asp:CheckBox ID="cbHideFieldValidation" runat="server" /></umb:PropertyPanel>
</umb:Pane>
<umb:Pane ID="StylingSettingsPane" runat="server" Text="Styling">
  <umb:PropertyPanel ID="ppDisableDefaultStylesheet" runat="server" Text="Disable default stylesheet"><asp:CheckBox ID="cbDisableDefaultStylesheet" runat="server" /></umb:PropertyPanel>
</umb:Pane>
<umb:Pane ID="RecordStoragePane" runat="server" Text="Record storage" Visible="false">
  <umb:PropertyPanel ID="ppStoreRecordslocally" runat="server" Text="Store records locally"><asp:CheckBox ID="cbStoreRecordslocally" runat="server" /></umb:PropertyPanel>
</umb:Pane>
<asp:PlaceHolder ID="phModals" runat="server" />
</asp:Content>
