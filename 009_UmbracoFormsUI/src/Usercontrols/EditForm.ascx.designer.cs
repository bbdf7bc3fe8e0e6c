namespace Umbraco.Forms.UI.Usercontrols
{
    public partial class EditForm
    {
        protected global::System.Web.UI.WebControls.PlaceHolder phMain;

        protected global::System.Web.UI.HtmlControls.HtmlGenericControl notification;

        protected global::System.Web.UI.WebControls.Literal litNotificationCopy;

        protected global::System.Web.UI.WebControls.Repeater rptPages;

        protected global::System.Web.UI.WebControls.Repeater rptFieldTypeSettings;

        protected global::System.Web.UI.WebControls.PlaceHolder phModals;

        protected global::System.Web.UI.WebControls.Repeater rptFieldTypes;

        protected global::System.Web.UI.WebControls.Repeater rptPrevalueTypes;

        protected global::System.Web.UI.WebControls.Repeater rptFieldConditionActionTypes;

        protected global::System.Web.UI.WebControls.Repeater rptFieldConditionLogicTypes;

        protected global::System.Web.UI.WebControls.Repeater rptFieldConditionRuleOperators;
    }
}
