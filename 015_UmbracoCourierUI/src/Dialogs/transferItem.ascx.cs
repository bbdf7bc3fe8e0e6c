using System;

using Umbraco.Courier.Core;
using Umbraco.Courier.UI.Pages;
using Umbraco.Courier.UI.Security;

namespace Umbraco.Courier.UI.Dialogs
{
    /// <summary>
    /// Routes a context-menu request to the extract or update dialog according to the user's
    /// per-provider permissions.
    /// </summary>
    public class transferItem : CourierBasePage
    {
        protected umbraco.uicontrols.Pane paneNoRepositoriesAvailable;
        protected umbraco.uicontrols.Pane paneSelectItems;

        /// <summary>
        /// At this step - the item has been selected from the tree
        /// 
        /// Check to see whether they are able to update or deploy this item
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // Throws when providerguid is missing or malformed. Query keys are matched
            // case-insensitively, so "providerGuid" and "itemname" still reach dialogs that read
            // "providerguid" and "itemName".
            var providerGuid = Guid.Parse(Request["providerguid"]);
            var itemId = Request["itemid"];
            var itemName = Request["itemname"];
            var param = "?providerGuid="+providerGuid+"&itemid="+itemId+"&itemname="+itemName;

            if (!Settings.enableUpdateContextMenu)
            {
                // Response.Redirect(url) ends the response, so the permission checks below are
                // skipped when the update menu is disabled.
                Response.Redirect(UIConfiguration.ExtractDialog+param);
            }

            var hasExtractPermission = CourierSecurity.ValidateSetting(CourierSecurity.BuildKey(providerGuid, UserProviderSettings.DeployThroughContextMenu));
            var hasUpdatePermission = CourierSecurity.ValidateSetting(CourierSecurity.BuildKey(providerGuid, UserProviderSettings.UpdateThroughContextMenu));

            //if the user has neither permission, throw an exception
            if (!hasExtractPermission && !hasUpdatePermission)
                throw new Exception("You cannot view this dialog, as you do not have permission to use this part of Courier");

            //if they have extract permission, but not update, go to the extract dialog
            if (hasExtractPermission && !hasUpdatePermission)
                Response.Redirect(UIConfiguration.ExtractDialog + param);

            //if they have update permission but not extract, go the the update dialog
            if (hasUpdatePermission && !hasExtractPermission)
                Response.Redirect(UIConfiguration.UpdateDialog + param);
       }
    }
}
