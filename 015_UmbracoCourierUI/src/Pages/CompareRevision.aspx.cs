/*
 * Shows how a revision compares against a target. It loads a compare report XML from the path
 * CompareList suggests for the revision name, then groups the report's compare entries per item
 * provider in nested repeaters and hides providers that have no entries. Two script-callable web
 * methods back the page. GetHash returns the hash of a file path or item id in the default
 * repository or in a named one. Deploy queues an ExtractionTask from the default repository into
 * the default or named repository, skipping the ignored ids, and returns the task id.
 */
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Collections;
using System;
using System.Collections.Generic;
using System.IO;

namespace Umbraco.Courier.UI.Pages
{
    using System.Web.UI.HtmlControls;

    using Umbraco.Courier.Core.Interfaces;
    using Umbraco.Courier.Core.ProviderModel;
    using Umbraco.Courier.Core.Storage;

    public class CompareRevision : CourierBaseLicensedPage
    {

        public string _name;
        public string _target;
        /// <summary>
        /// Starts as an empty document so ProviderComparable still has something to query when no
        /// report file exists. Every provider row is then hidden.
        /// </summary>
        private System.Xml.XmlDocument _compareSource = new System.Xml.XmlDocument();

        protected void Page_Load(object sender, EventArgs e)
        {
          // Both the revision and target parameters are required. A missing one is null, and Trim
          // then throws NullReferenceException.
          _name = Request.Params["revision"].Trim();
          _target = Request.Params["target"].Trim();

          var _path = Umbraco.Courier.Core.Collections.CompareList.SuggestedFilepath(_name);
          // The names come from the request and go into Literals, so they are HTML-encoded first.
          lt_name.Text = Server.HtmlEncode(_name);
          lt_name2.Text = Server.HtmlEncode(_name);
          lt_target.Text = Server.HtmlEncode(_target);

          if (File.Exists(_path))
          {
            _compareSource = new System.Xml.XmlDocument();
            _compareSource.Load(_path); // load refactoring report

          }

          using (var ctx = new ExecutionContext())
          {     
            RevisionProviderRepeater.DataSource = Core.ProviderModel.ItemProviderCollection.Instance.GetProviders(ctx);
            // The handler is attached before DataBind so that it runs for each provider row as
            // that row is bound.
            RevisionProviderRepeater.ItemDataBound += new System.Web.UI.WebControls.RepeaterItemEventHandler(RevisionProviderRepeater_ItemDataBound);
            RevisionProviderRepeater.DataBind();
          }
        }

        void RevisionProviderRepeater_ItemDataBound(object sender, System.Web.UI.WebControls.RepeaterItemEventArgs e)
        {
            // DataItem is the ItemProvider bound to this row. Its compare entries come from the
            // loaded report.
            var items = ProviderComparable((ItemProvider)e.Item.DataItem);
            if (items.Count == 0)
            {
                e.Item.Visible = false;
            }
            else
            {
                // The item template contains a nested repeater with id "rp" that lists this
                // provider's compare entries.
                var repeater = (System.Web.UI.WebControls.Repeater)e.Item.FindControl("rp");
                repeater.DataSource = items;
                repeater.DataBind();
            }
          
        }

        List<Umbraco.Courier.Core.Collections.Compare> ProviderComparable(ItemProvider provider)
          {
            var result = new List<Compare>();

            // Selects every compare element, at any depth, that has a provider child whose text
            // equals this provider's Id.
            var comparable = _compareSource.SelectNodes("//compare [provider = '" + provider.Id + "']");
            foreach (System.Xml.XmlNode comparison in comparable)
            {
              result.Add(Core.Collections.Compare.FromXml(comparison));
            }
            return result;
          }



        #region Service Methods
        [System.Web.Services.WebMethod]
        [System.Web.Script.Services.ScriptMethod]
        public static string GetHash(string id, string destination)
        {
            using (var ctx = new ExecutionContext())
            {
                var defaultRepo = RepositoryProviderCollection.Instance.GetDefault(ctx);
                IExtractionTarget target = null;
                // An empty destination hashes against the default repository provider. Otherwise
                // the provider of the repository with that alias is used. Either way, the target
                // is disposed after hashing.
                using (target = string.IsNullOrEmpty(destination) ? defaultRepo : __getHashTarget(destination, ctx))
                {
                    // An id starting with "/" is treated as a file path and hashed as a Resource.
                    // Any other id is hashed as an item identifier.
                    if (id.StartsWith("/"))
                    {
                        return target.Hash(new Resource() { ExtractToPath = id });
                    }
                    else
                    {
                        return target.Hash(new ItemIdentifier(id));
                    }
                }
            }
        }

        [System.Web.Services.WebMethod]
        [System.Web.Script.Services.ScriptMethod]
        public static string Deploy(string revision, string ignoreIds, string destination)
        {
            var context = new ExecutionContext();

            // The revision is always read from the default repository. The destination starts as
            // the default too and is replaced only when an alias is given.
            var repo = new Repository(RepositoryProviderCollection.Instance.GetDefault(context));

            var to = new Repository(RepositoryProviderCollection.Instance.GetDefault(context));

            if (!string.IsNullOrEmpty(destination))
            {
                var rStore = new RepositoryStorage(context);

                // Repo type is singular
                to = rStore.GetByAlias(destination);
            }
            
            
            var task = new Umbraco.Courier.Core.Tasks.ExtractionTask(context, repo, to, revision, System.Web.HttpContext.Current.User);

            // ignoreIds is pipe-separated. For example, "|a|b|" is trimmed to "a|b" and yields the
            // ignored items "a" and "b".
            var ignored = ignoreIds.Trim(new char[] { '|' }).Trim();
            if (!string.IsNullOrEmpty(ignored))
            {
                foreach (var i in ignored.Split(new char[] { '|' }))
                {
                    task.IgnoredItems.Add(new ItemIdentifier(i));
                }
            }

            // Existing resources and existing items at the destination are set to always be
            // overwritten.
            task.OverwriteExistingResources = Courier.Core.Enums.OverwriteMode.Always;
            task.OverwriteExistingitems = Courier.Core.Enums.OverwriteMode.Always;
            task.OverwriteExistingResources = Courier.Core.Enums.OverwriteMode.Always;
          
            task.TaskDescription = "Extracting " + task.RevisionAlias;
        
            Umbraco.Courier.Core.TaskManager.Instance.Add(task);
            // The task runs through TaskManager, so the caller gets its id rather than a result.
            return task.UniqueId.ToString();
        }
        #endregion

        #region Support Methods
        /// <summary>
        /// Resolves a repository alias to its provider, which is used as the hash target.
        /// </summary>
        private static IExtractionTarget __getHashTarget(string source, ExecutionContext ctx)
        {
            var rs = new RepositoryStorage(ctx);
            var repo = rs.GetByAlias(source);

            return repo.Provider;
        }
        #endregion

        #region Designer Declarations
        protected global::System.Web.UI.WebControls.Literal lt_target;

        protected global::System.Web.UI.WebControls.Literal lt_name;

        protected global::umbraco.uicontrols.UmbracoPanel panel;

        protected global::System.Web.UI.WebControls.Literal lt_name2;

        protected global::System.Web.UI.WebControls.Repeater RevisionProviderRepeater;
        #endregion
    }
}
