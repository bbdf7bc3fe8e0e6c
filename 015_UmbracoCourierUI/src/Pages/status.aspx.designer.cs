namespace Umbraco.Courier.UI.Pages
{
    public partial class status
    {
        protected global::System.Web.UI.HtmlControls.HtmlGenericControl StatusLines;
    }
}
