namespace Umbraco.Courier.UI.Dialogs
{
    public partial class addItemsToLocalRevision
    {
        protected System.Web.UI.WebControls.DropDownList ddProviders;
        protected Umbraco.Courier.UI.Usercontrols.SystemItemSelector SystemItemSelector;
    }
}
