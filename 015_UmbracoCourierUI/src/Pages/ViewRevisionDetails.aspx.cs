/*
 * Shows the contents of one revision, named by the "revision" request parameter. Items are grouped
 * by provider, and each item is paired with its dependencies that exist inside the revision and
 * with the items that depend on it. The result is bound to a nested repeater. A "from" parameter
 * picks a confirmation bubble. A compare menu is built from "Local" plus every repository that has
 * a provider. The static DownloadFile sends a file from disk as an attachment.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using umbraco.BasePages;
using umbraco.uicontrols;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Configuration;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.UI.Trees;

namespace Umbraco.Courier.UI.Pages
{
    public class ViewRevisionDetails : CourierBaseLicensedPage
    {

        string _name;
        Revision _revision;

        protected Literal lt_revisionName;
        protected UmbracoPanel panel;
        protected Pane ActionsPanel;
        protected Literal lt_compareOptions;
        protected Repeater RevisionProviderRepeater;

        protected override void OnInit(EventArgs e)
        {
            // The name is read before base.OnInit, so it is available to Page_Load; Request.Params
            // also searches form, cookie and server values, not only the query string.
            _name = Request.Params["revision"];
            
            base.OnInit(e);
        }
        protected void Page_Load(object sender, System.EventArgs e)
        {
            if (!IsPostBack)
            {
                ClientTools.SetActiveTreeType("revisions");
                ClientTools.SyncTree(Trees.LoadRevisions.CreateRevisionPath(Request["revision"]), false);

                if (Request.Params["from"] == "package")
                {
                    // The name comes from the request, so it is HTML-encoded before it goes into
                    // the bubble.
                    DisplayActionMessage("Packaging was successfull", "All items packaged to directory: " + Server.HtmlEncode(_name));
                }

                if (Request.Params["from"] == "uploadPackage")
                {
                    DisplayActionMessage("Package upload successfull", "All items uploaded from page to directory: " + Server.HtmlEncode(_name));
                }

                if (Request.Params["from"] == "deploy")
                {
                    DisplayActionMessage("Package deploy successfull", "Revision was successfully deployed to this umbraco instance.");
                }

                using (var ctx = new ExecutionContext())
                {
                    using (var revisionStorage = new RevisionStorage(ctx))
                    {
                        _revision = revisionStorage.GetFromDirectory(_name, Request.QueryString["revision"]);

                        // Each item is deserialized once and keyed by its ItemId string, so
                        // dependency ids can be looked up; ToDictionary throws if two entries
                        // share an ItemId string.
                        var revisionItems = _revision.RevisionCollection.ToDictionary(ri => ri.Value.ItemId.ToString(), ri => ri.Value.Deserialize(ctx));

                        // Item1 is the item. Item2 holds its dependencies that are themselves in
                        // this revision, each paired with that item; dependencies outside the
                        // revision are dropped. Item3 holds every (dependency, owner) pair where
                        // another item depends on this one. Example: if A depends on B and both
                        // are present, A's Item2 is [(B-dep, B)] and B's Item3 is [(B-dep, A)].
                        // Item3 rescans every item's dependencies, so the work grows with items
                        // times total dependencies.
                        var items = from item in revisionItems
                                    select Tuple.Create(item.Value,
                                                        (from d in item.Value.Dependencies
                                                         let deserialized = revisionItems.ContainsKey(d.ItemId.ToString()) ? revisionItems[d.ItemId.ToString()] : null
                                                         where deserialized != null
                                                         select Tuple.Create(d, deserialized)).ToArray(),
                                                        (from ri in revisionItems
                                                         from d in ri.Value.Dependencies
                                                         where d.ItemId.ToString() == item.Value.ItemId.ToString()
                                                         select Tuple.Create(d, ri.Value)).ToArray());
                        // GroupBy never yields empty groups, so the first element always supplies
                        // the provider; items inside each group are ordered by name.
                        var providers = from rigroup in items.GroupBy(ri => ri.Item1.ItemId.ProviderId)
                                        select Tuple.Create(rigroup.FirstOrDefault().Item1.Provider, rigroup.ToArray().OrderBy(item => item.Item1.Name).ToArray());

                        // ToArray forces the deferred queries while the storage and context are
                        // still open.
                        RevisionProviderRepeater.DataSource = providers.ToArray();
                        RevisionProviderRepeater.DataBind();
                    }

                    // Each entry's rel attribute carries a repository alias; the Local entry uses
                    // an empty rel.
                    var options = "<span id='compareOptions'><ul>";
                    options += "<li><a href='#' rel=''>Local</a></li>";
                    var repoStorage = new RepositoryStorage(ctx);
                    var repos = repoStorage.GetAll().Where(x=>x.Provider != null);
                    foreach (var repo in repos)
                    {
                        options += "<li><a href='#' rel='" + repo.Alias + "'>" + repo.Name + "</a></li>";
                    }

                    options += "</ul></span>";

                    lt_compareOptions.Text = options;
                }
            }
        }


        /// <summary>
        /// Expects an object[], such as the Item2 or Item3 arrays above, and reports whether it has
        /// any elements.
        /// </summary>
        public bool IsVisible(object list)
        {
            return (list as object[]).Length > 0;
        }

        void DisplayActionMessage(string title, string message)
        {
            this.ClientTools.ShowSpeechBubble(BasePage.speechBubbleIcon.info, title, message);
        }

        /// <summary>
        /// Reads the whole file into memory, with its length cast to int, before writing anything.
        /// The filename is sent URL-encoded as UTF-8 in the attachment header. Any exception during
        /// reading or writing is replaced by a plain "Downloading Error!" HTML response.
        /// </summary>
        public static void DownloadFile(string filename, string filepath, string contentType)
        {
            FileStream myFile;
            long FileSize;
            try
            {
                myFile = new FileStream(filepath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
                FileSize = myFile.Length;
                byte[] FileBuffer = new byte[(int)FileSize];
                myFile.Read(FileBuffer, 0, (int)myFile.Length);
                myFile.Close();

                HttpContext.Current.Response.ContentType = contentType;
                HttpContext.Current.Response.AddHeader("Content-Disposition", "attachment;filename=" + HttpUtility.UrlEncode(filename, System.Text.Encoding.UTF8));
                HttpContext.Current.Response.BinaryWrite(FileBuffer);
            }
            catch
            {
                HttpContext.Current.Response.ContentType = "text/html";
                HttpContext.Current.Response.Write("Downloading Error!");
            }

            // This sits outside the try, so the request ends on both the success path and the
            // error path.
            HttpContext.Current.Response.End();
        }
    }
}
