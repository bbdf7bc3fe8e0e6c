namespace Umbraco.Forms.UI.Dialogs
{
    public partial class previewFormDialogMvc
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl uformNotice;
        protected global::umbraco.presentation.templateControls.Macro Macro1;
    }
}
