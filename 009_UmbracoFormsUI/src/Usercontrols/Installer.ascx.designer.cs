namespace Umbraco.Forms.UI.Usercontrols
{
	public partial class Installer
	{
		protected global::System.Web.UI.WebControls.Literal header;

		protected global::System.Web.UI.WebControls.Literal status;
	}
}
