/*
 * Shared base for Courier back-office pages. On load it runs the license validation and, unless
 * HideTrialNotice is set, injects a trial banner and any pending PageError into the page.
 * Unhandled page errors are cached and sent to the license error page. A lazily built map from
 * provider id to icon serves icon lookups.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core.Licensing;
using Umbraco.Courier.Core.ProviderModel;

using umbraco.cms.presentation.Trees;
using umbraco.uicontrols;


namespace Umbraco.Courier.UI.Pages
{
    public class CourierBasePage : umbraco.BasePages.UmbracoEnsuredPage
    {
        /// <summary>
        /// Built once per page instance, on the first icon lookup; pages that never ask for an icon
        /// never query the providers.
        /// </summary>
        protected System.Lazy<Dictionary<Guid, string>> _icons = new Lazy<Dictionary<Guid, string>>(() =>
        {            
            using (var ctx = new Courier.Core.ExecutionContext())
            {
                var providers = ItemProviderCollection.Instance.GetProviders(ctx);

                // ToDictionary throws when two providers share an id, and that exception surfaces
                // at the first lookup.
                return providers.ToDictionary(x => x.Id, x => x.ProviderIcon);
            }
        });

        private bool _hideTrial;

        public bool HideTrialNotice
        {
            get { return _hideTrial; }
            set { _hideTrial = value; }
        }

        protected bool HasProviderIcon(Guid providerId)
        {
            return _icons.Value.ContainsKey(providerId);
        }

        protected string GetProviderIcon(Guid providerId)
        {
            // Returns null for an unknown provider instead of throwing.
            return _icons.Value.ContainsKey(providerId) ? _icons.Value[providerId] : null;
        }

        protected override void OnLoad(EventArgs e)
        {
            // The base load runs first, so a Page_Load that sets HideTrialNotice takes effect
            // before the check below.
            base.OnLoad(e);

            //Run the license validation
            InfralutionLicensing.IsInvalid();

            //Find the correct placement and inject trial notice if in trial mode.
            //Let user know they are in trial mode. Need to pas page object so message can be injected.
            if(!_hideTrial)
            {
                
                // InjectTrialMessage itself checks trial mode, so outside trial this adds nothing.
                InjectTrialMessage("Courier is running in Trial Mode", "You can only run Courier on your local machine, and only transfer to other local instances, non-local locations cannot be used<br/>If you need assistance please contact Vendor via your vendor.example profile:  http://vendor.example/profile/options/manage-licenses/license-support.aspx  You may also send a request to Vendor at: support@vendor.example",this.Page);

                if (!string.IsNullOrEmpty(this.PageError))
                {
                    InjectErrorMessage(this.PageError, this.Page);
                    // Cleared once injected, so a pending error is shown a single time;
                    // InjectErrorMessage adds it only while the validator reports the license
                    // invalid.
                    this.PageError = string.Empty;
                }
            }
        }

        public string PageError { get; set; }

        protected void Page_Error(object sender, EventArgs e)
        {
            // The error goes into the application-wide cache under one fixed key, so a later error
            // replaces it.
            HttpRuntime.Cache.Insert("CourierAppError", Server.GetLastError());
            // The current URL travels URL-encoded, for example /a.aspx?id=5 becomes
            // %2fa.aspx%3fid%3d5.
            Response.Redirect(UIConfiguration.LicenseErrorPage + "?referer=" + HttpUtility.UrlEncode(Request.RawUrl));            
        }
        
        /// <summary>
        /// This method will automatically inject a warning box (alert-warn) indicating that you are using a trial
        /// </summary>
        /// <param name="trialMessage"><p>message to display about use of trial code</p></param>
        /// <param name="page">Object of calling page to find dialog id through recursion</param>
        [Obsolete("Use the other overload instead")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static void InjectTrialMessage(string trialMessage, Page page)
        {
            if (InfralutionLicensing.IsTrial())
            { 
            //HTML addition
            var message = string.Format("<div><div class=\"{0}\"><div style='height: 20px; overflow: hidden;' class='courier-dialog-msg'>{1}</div><em><a onclick=\"jQuery(this).closest('div.courier-dialog-msg').css('height','auto'); jQuery(this).hide();\" href='#'>...Expand...</a></em></div></div>", "alert alert-warn", trialMessage);
            // Shows the message in a box collapsed to 20px, with a link that expands it through
            // jQuery.
            InjectMessage(message, page);
            }
        }

        public static void InjectTrialMessage(string header, string message, Page page)
        {
            if (InfralutionLicensing.IsTrial())
            { 
            // Header and message go into the HTML unencoded, so any markup in them renders; the
            // box starts at 40px high until "read more" expands it.
            var messageHtml = String.Format("<div class='control-group umb-control-group'><div class='courier-dialog-msg' style='height: 40px; overflow: hidden;'><em class='pull-right' style='padding-top:15px;'><a class='text-warning' onclick=\"jQuery(this).closest('div.courier-dialog-msg').css('height','auto'); jQuery(this).hide();\" href='#'><small>...read more</small></a></em><h5 class='text-warning'>{0}</h5><p class='courierModal'>{1}</p></div></div>", header, message);
            InjectMessage(messageHtml, page);
            }
        }

        public static void InjectErrorMessage(string errorMessage, Page page)
        {
            //update the reference to now get the validator and check if errors exist
            if (InfralutionLicensing.getValidator().IsInvalid())
            {  
            //HTML addition
            var message = string.Format("<div><div class=\"{0}\"><div style='height: 20px; overflow: hidden;' class='courier-dialog-msg'>{1}</div><em><a onclick=\"jQuery(this).closest('div.courier-dialog-msg').css('height','auto'); jQuery(this).hide();\" href='#'>...Expand...</a></em></div></div>", "alert alert-error", errorMessage);
            InjectMessage(message, page);
            }
        }

        private static void InjectMessage(string messageHtml, Page page)
        {
            //Find top level tabview to inject message
            var foundControl = FindControlRecursive(page, "TabView1");
            // Placement order: every tab of TabView1 if it exists, otherwise the control with ID
            // "panel", otherwise the form itself.
            if (foundControl != null)
            {
                var tabView1 = (TabView)foundControl;
                //Add message to each tabview panel so it appears on each tab
                foreach (var tabPage in tabView1.GetPanels())
                {
                    // Each tab gets its own LiteralControl, because one control instance cannot
                    // sit in two parents.
                    var literalControl = new LiteralControl(messageHtml);
                    // Index 0 puts the message above the tab's existing content.
                    tabPage.Controls.AddAt(0, literalControl);
                }
            }
            else
            {
                //Find the correct placement and inject message.
                var literalControl = new LiteralControl(messageHtml);
                Control panel = FindControlRecursive(page, "panel");
                if (panel != null)
                {
                    panel.Controls.AddAt(0, literalControl);
                }
                else
                {
                    // This last fallback needs the page to have a server form.
                    page.Form.Controls.AddAt(0, literalControl);
                }
            }
        }

        private static Control FindControlRecursive(Control Root, string Id)
        {
            // Depth-first and pre-order: the root is tested before its children, and the first
            // match found is returned.
            if (Root.ID == Id)
                return Root;

            foreach (Control Ctl in Root.Controls)
            {
                Control FoundCtl = FindControlRecursive(Ctl, Id);
                if (FoundCtl != null)
                    return FoundCtl;
            }

            return null;
        }
    }
}
