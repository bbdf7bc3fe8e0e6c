namespace Umbraco.Forms.UI.Pages {
    
    
    public partial class editPrevalues {
        protected umbraco.uicontrols.UmbracoPanel Panel1;
        protected System.Web.UI.WebControls.ValidationSummary valsum;
        protected umbraco.uicontrols.Pane paneMainSettings;
        protected umbraco.uicontrols.PropertyPanel ppName;
        protected System.Web.UI.WebControls.TextBox txtName;
        protected umbraco.uicontrols.PropertyPanel ppType;
        protected System.Web.UI.WebControls.DropDownList ddType;
        protected umbraco.uicontrols.Pane paneDynamicSettings;
        protected umbraco.uicontrols.Pane panePrevalues;
        protected System.Web.UI.WebControls.Repeater rptPrevalues;
    }
}
