namespace Umbraco.Forms.UI.Pages
{
    public partial class editForm
    {
        protected global::umbraco.uicontrols.TabView TabView1;
        protected global::umbraco.uicontrols.Pane DesignerPane;
        protected global::umbraco.uicontrols.Pane MainSettingsPane;
        protected global::umbraco.uicontrols.PropertyPanel ppName;
        protected global::System.Web.UI.WebControls.TextBox txtName;
        protected global::umbraco.uicontrols.PropertyPanel ppGuid;
        protected global::umbraco.uicontrols.PropertyPanel ppManualApproval;
        protected global::System.Web.UI.WebControls.CheckBox cbManualApproval;
        protected global::umbraco.uicontrols.Pane SubmitSettingsPane;
        protected global::umbraco.uicontrols.PropertyPanel ppMessage;
        protected global::System.Web.UI.WebControls.TextBox txtMessage;
        protected global::umbraco.uicontrols.PropertyPanel ppPage;
        protected global::System.Web.UI.WebControls.PlaceHolder phContentPicker;
        protected global::umbraco.uicontrols.Pane MandatoryIndicationSettingsPage;
        protected global::umbraco.uicontrols.PropertyPanel ppMarkFields;
        protected global::System.Web.UI.WebControls.RadioButton rbMandatoryOnly;
        protected global::System.Web.UI.WebControls.RadioButton rbOptionalFieldsOnly;
        protected global::System.Web.UI.WebControls.RadioButton rbNoIndicator;
        protected global::umbraco.uicontrols.PropertyPanel ppIndicator;
        protected global::System.Web.UI.WebControls.TextBox txtIndicator;
        protected global::umbraco.uicontrols.Pane ValidationSettingsPane;
        protected global::umbraco.uicontrols.PropertyPanel ppRequiredErrorMessage;
        protected global::System.Web.UI.WebControls.TextBox txtRequiredErrorMessage;
        protected global::umbraco.uicontrols.PropertyPanel ppInvalidErrorMessage;
        protected global::System.Web.UI.WebControls.TextBox txtInvalidErrorMessage;
        protected global::umbraco.uicontrols.PropertyPanel ppShowValidationSummary;
        protected global::System.Web.UI.WebControls.CheckBox cbShowValidationSummary;
        protected global::umbraco.uicontrols.PropertyPanel ppHideFieldValidation;
        protected global::System.Web.UI.WebControls.CheckBox cbHideFieldValidation;
        protected global::umbraco.uicontrols.Pane StylingSettingsPane;
        protected global::umbraco.uicontrols.PropertyPanel ppDisableDefaultStylesheet;
        protected global::System.Web.UI.WebControls.CheckBox cbDisableDefaultStylesheet;
        protected global::umbraco.uicontrols.Pane RecordStoragePane;
        protected global::umbraco.uicontrols.PropertyPanel ppStoreRecordslocally;
        protected global::System.Web.UI.WebControls.CheckBox cbStoreRecordslocally;
        protected global::System.Web.UI.WebControls.PlaceHolder phModals;
    }
}
