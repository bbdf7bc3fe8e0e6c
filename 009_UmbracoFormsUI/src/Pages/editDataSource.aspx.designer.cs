namespace Umbraco.Forms.UI.Pages
{
    public partial class editDataSource
    {
        protected global::umbraco.uicontrols.TabView TabView1;
        protected global::System.Web.UI.WebControls.ValidationSummary valSum;
        protected global::umbraco.uicontrols.Pane paneMainSettings;
        protected global::umbraco.uicontrols.PropertyPanel ppName;
        protected global::System.Web.UI.WebControls.TextBox txtName;
        protected global::umbraco.uicontrols.PropertyPanel ppType;
        protected global::System.Web.UI.WebControls.DropDownList ddType;
        protected global::umbraco.uicontrols.Pane paneDynamicSettings;
        protected global::umbraco.uicontrols.Pane paneCreateForm;
        protected global::System.Web.UI.WebControls.Button btnCreateFormFrom;
        protected global::umbraco.uicontrols.Pane paneForms;
        protected global::System.Web.UI.WebControls.Repeater rptForms;
    }
}
