namespace Umbraco.Forms.UI.Pages
{
    public partial class Analyzer
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.WebControls.DataGrid grid;
        protected global::System.Web.UI.WebControls.DataGrid grid2;
    }
}
