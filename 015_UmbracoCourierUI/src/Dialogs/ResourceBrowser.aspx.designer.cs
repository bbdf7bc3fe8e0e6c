namespace Umbraco.Courier.UI.Dialogs
{
    public partial class ResourceBrowser
    {
        protected global::System.Web.UI.WebControls.Repeater rp_files;
    }
}
