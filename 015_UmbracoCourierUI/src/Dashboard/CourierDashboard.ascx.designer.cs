namespace Umbraco.Courier.UI.Dashboard
{
    public partial class CourierDashboard
    {
        protected umbraco.uicontrols.Pane bugreportpane;
        protected umbraco.uicontrols.Feedback expressNotice;
        protected umbraco.uicontrols.Pane register;
        protected umbraco.uicontrols.Pane installation;
        protected System.Web.UI.UpdatePanel UpdatePanel1;
        protected umbraco.uicontrols.Feedback licenseFeedback;
        protected System.Web.UI.WebControls.Panel licensingLogin;
        protected System.Web.UI.WebControls.TextBox login;
        protected System.Web.UI.WebControls.TextBox password;
        protected System.Web.UI.WebControls.Button getLicensesButton;
        protected System.Web.UI.WebControls.Panel listLicenses;
        protected System.Web.UI.WebControls.RadioButtonList licensesList;
        protected System.Web.UI.WebControls.Button chooseLicense;
        protected System.Web.UI.WebControls.Panel configureLicense;
        protected umbraco.uicontrols.PropertyPanel PropertyPanel7;
        protected System.Web.UI.WebControls.TextBox domainOrIp;
        protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
        protected System.Web.UI.WebControls.Button generateLicenseButton;
        protected umbraco.uicontrols.Pane welcome;
    }
}
