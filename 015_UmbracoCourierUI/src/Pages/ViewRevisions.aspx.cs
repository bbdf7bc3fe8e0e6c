/*
 * Lists local revisions and deletes the selected ones. ActionRevisions holds the affected revision
 * names, taken from the form on postback and from the query string otherwise. The delete button
 * removes each name, then redirects back with action=delete and the names in the query string.
 * That follow-up GET shows a summary bubble, resyncs the revisions tree and rebinds the list.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Configuration;
using System.Web.UI;
using System.Web.UI.WebControls;
using umbraco.BasePages;
using umbraco.uicontrols;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Configuration;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.UI.Trees;

namespace Umbraco.Courier.UI.Pages
{
    public class ViewRevisions : CourierBaseLicensedPage
    {
        private string[] _actionRevisions;

        protected UmbracoPanel panel;
        protected Pane paneRepoRevisions;
        protected Repeater rp_revisions;
        protected Button DeleteSelectedRevisions;

        public string[] ActionRevisions
        {
            get
            {
                // Parsed once and cached. Entries are split on commas with empty ones dropped, so
                // "a,,b" gives ["a","b"]; a missing value gives an empty array rather than null.
                return _actionRevisions ?? (_actionRevisions = (IsPostBack ? Request.Form["actionRevisions"] : Request.QueryString["actionRevisions"]).IfNotNull(ar => ar.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)) ?? new string[0]);
            }
        }

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // The handler is attached in OnInit, so it is in place when the button's postback
            // event is raised.
            DeleteSelectedRevisions.Click += DeleteSelectedRevisionsClick;

            ExpressVersionPage = UIConfiguration.SimpleRevisionsPage;

            if (!IsPostBack)
            {
                if (ActionRevisions.Any())
                {
                    var action = "";
                    // An unrecognised or missing action leaves the verb empty in the message.
                    switch (Request["action"])
                    {
                        case "delete":
                            action = "Deleted";
                            break;
                        case "merge":
                            action = "Merged";
                            break;
                        case "transfer":
                            action = "Transfered";
                            break;
                    }

                    ClientTools.ShowSpeechBubble(BasePage.speechBubbleIcon.info, "Successfully {0} {1} revisions".InvariantFormat(action, ActionRevisions.Length), string.Join("<br/>", ActionRevisions.Select(r => Server.HtmlEncode(r)).ToArray()));
                    ClientTools.SyncTree("-1,init", true); // The revisions root id is "init"
                }

                using (var ctx = new ExecutionContext())
                {
                    using (var revisionStorage = new RevisionStorage(ctx))
                    {
                        // OrderBy(r => r) sorts the revisions with their default comparer;
                        // DataBind runs inside the using, while the storage is still open.
                        rp_revisions.DataSource = revisionStorage.GetAllLocalRevisions().OrderBy(r => r);
                        rp_revisions.DataBind();
                    }
                }
            }
        }

        void DeleteSelectedRevisionsClick(object sender, EventArgs e)
        {
            using (var ctx = new ExecutionContext())
            {
                using (var revisionStorage = new RevisionStorage(ctx))
                {
                    foreach (var actionRevision in ActionRevisions)
                    {
                        revisionStorage.Delete(actionRevision);
                    }
                    // Strips an earlier "?action=...&actionRevisions=..." suffix, so repeated
                    // deletes do not stack query strings. For example,
                    // "...ViewRevisions.aspx?action=delete&actionRevisions=a,b" becomes
                    // "...ViewRevisions.aspx". This only matches when action is the first query
                    // parameter.
                    var redirect = new Regex(@"\?action=[a-zA-Z]+&actionRevisions=[a-zA-Z-_0-9,]+").Replace(Request.Url.AbsoluteUri, "");
                    // The redirect ends the response here, so no further page processing runs
                    // after the deletes.
                    Response.Redirect(redirect + "?action=delete&actionRevisions=" + string.Join(",", ActionRevisions), true);
                }
            }
        }
    }
}
