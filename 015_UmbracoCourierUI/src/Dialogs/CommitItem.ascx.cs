/*
 * Deploys one tree item, and optionally its descendants, to a chosen repository through two queued
 * tasks. When the request carries both a provider guid and an item id, OnInit builds the item and
 * fills the destination dropdown from the repositories that have a provider. oneSteptransfer
 * stores the user's choices in ViewState and queues a PackagingTask that writes a revision into a
 * per-dialog snapshot directory. startDeploy then queues an ExtractionTask over that same
 * revision, skipping any items and resources the user unchecked, and redirects to the task view.
 * The static web methods let client script poll task progress and read the revision's providers,
 * items, resources and hashes, all keyed by the snapshot directory name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Script.Services;
using System.Web.Services;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Collections.Manifests;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Storage;
using Umbraco.Courier.Core.Tasks;
using Umbraco.Courier.UI.Models;
using Umbraco.Courier.UI.Pages;
using Umbraco.Courier.UI.Security;
using ExecutionContext = Umbraco.Courier.Core.ExecutionContext;

namespace Umbraco.Courier.UI.Dialogs
{
    public class CommitItem : CourierBasePage
    {
        /// <summary>
        /// Parsed from the providerguid query value in OnInit, and left as Guid.Empty when
        /// providerguid or itemid is missing.
        /// </summary>
        public Guid ProviderGuid;
        /// <summary>
        /// Null unless both query values are present, yet RenderSummary, RenderConfirm and
        /// BuildManifest dereference it without a check.
        /// </summary>
        public SystemItem SystemItem;
        /// <summary>
        /// The name is generated once and kept in ViewState, so packaging and extraction on later
        /// postbacks use the same folder. It also serves as the revision alias the web methods
        /// receive. RenderSummary trims the two leading underscores to get back the bare guid,
        /// which becomes the task's UniqueId.
        /// </summary>
        public string SnapShotDirectory
        {
            get
            {
                // This runs only on the first read in the dialog's life; later reads return the
                // stored string.
                if (ViewState["SnapShotDirectory"] == null)
                {
                    ViewState["SnapShotDirectory"] = "__" + Guid.NewGuid().ToString();
                }
                return ViewState["SnapShotDirectory"].ToString();
            }
        }
        #region Page Controls
        /// <summary>
        /// Shown when no repositories are available
        /// </summary>
        protected umbraco.uicontrols.Pane paneNoRepositoriesAvailable;

        /// <summary>
        /// Initial display - item and destination selection
        /// </summary>
        protected umbraco.uicontrols.Pane paneSelectItems;

        protected Panel phSelectDestination;
        protected DropDownList stepOneDDl;
        protected RequiredFieldValidator validatorForStepOneDDl;

        /// <summary>
        /// Shown instead of the dropdown when it holds one entry or none; ltDestination then names
        /// the single repository.
        /// </summary>
        protected PlaceHolder phdefaultDestination;
        protected Literal ltDestination;

        /// <summary>
        /// Made visible by OnInit only when an item was passed in the query string; RenderConfirm
        /// checks its checkbox's Visible before using it.
        /// </summary>
        protected PlaceHolder phChildSelection;
        protected CheckBox cbTransferAllChildren;


        protected Panel paneConfirm;
        protected Panel ph_revision;
        protected Panel ph_resources;
        /// <summary>
        /// RenderConfirm reads this as a semicolon-separated list of item identifiers to leave out
        /// of the extraction; tb_uncheckedResources is read the same way for resource paths.
        /// </summary>
        protected TextBox tb_uncheckedItems;
        protected TextBox tb_uncheckedResources;
        #endregion


        #region steps
        /// <summary>
        /// Handles determining which step we are on.
        /// Tries to get its value back from ViewState, if not found will start at 0.
        /// </summary>
        protected int Step
        {
            get
            {
                // TryParse writes 0 to result when the stored text doesn't parse, so both a
                // missing and a malformed value give step 0.
                var result = 0;
                if (ViewState["CurrentStep"] != null)
                {
                    int.TryParse(ViewState["CurrentStep"].ToString(), out result);
                }
                return result;
            }
            set { ViewState["CurrentStep"] = value; }
        }

        /// <summary>
        /// Flag used if a file exists and we want to ensure we overwrite (defaults to whatever the user has)
        /// </summary>
        protected bool OverrideFiles
        {
            get
            {
                // The user's setting is only the default. A stored ViewState value wins, but if
                // that value fails to parse, TryParse overwrites value with false rather than
                // keeping the setting. The setter stores a bool, whose "True" or "False" text
                // always parses.
                var value = CourierSecurity.ValidateSetting(UserSettings.DefaultReplaceFiles);
                if (ViewState["DefaultReplaceFiles"] != null)
                {
                    bool.TryParse(ViewState["DefaultReplaceFiles"].ToString(), out value);
                }
                return value;
            }
            set { ViewState["DefaultReplaceFiles"] = value; }
        }

        /// <summary>
        /// Flag used if a dependency exists and we want to ensure we overwrite (defaults to whatever the user has)
        /// </summary>
        protected bool OverrideDependencies
        {
            get
            {
                // Same fallback rules as OverrideFiles, read by RenderConfirm for
                // OverwriteExistingDependencies.
                var value = CourierSecurity.ValidateSetting(UserSettings.DefaultReplaceDependencies);
                if (ViewState["DefaultReplaceDependencies"] != null)
                {
                    bool.TryParse(ViewState["DefaultReplaceDependencies"].ToString(), out value);
                }
                return value;
            }
            set { ViewState["DefaultReplaceDependencies"] = value; }
        }

        /// <summary>
        /// Flag used if an item exists and we want to ensure we overwrite (defaults to whatever the user has)
        /// </summary>
        protected bool OverrideItems
        {
            get
            {
                // Same fallback rules as OverrideFiles, read by RenderConfirm for
                // OverwriteExistingitems.
                var value = CourierSecurity.ValidateSetting(UserSettings.DefaultReplaceItems);
                if (ViewState["DefaultReplaceItems"] != null)
                {
                    bool.TryParse(ViewState["DefaultReplaceItems"].ToString(), out value);
                }
                return value;
            }
            set { ViewState["DefaultReplaceItems"] = value; }
        }

        protected bool SkipCompare
        {
            get
            {
                // False unless set. When true, RenderSummary uses the PackagingTask constructor
                // that takes no deployment target.
                bool value = false;
                if (ViewState["SkipCompare"] != null)
                {
                    bool.TryParse(ViewState["SkipCompare"].ToString(), out value);
                }
                return value;
            }
            set { ViewState["SkipCompare"] = value; }
        }


        protected bool IncludeAllChildren
        {
            get
            {
                // Recorded from the checkbox in oneSteptransfer. It feeds BuildManifest's
                // IncludeChildren and the packaging task's description.
                bool value = false;
                if (ViewState["IncludeAllChildren"] != null)
                {
                    bool.TryParse(ViewState["IncludeAllChildren"].ToString(), out value);
                }
                return value;
            }
            set { ViewState["IncludeAllChildren"] = value; }
        }

        /// <summary>
        /// If multiple repositories are available, this is the chosen one
        /// </summary>
        protected string Target
        {
            get
            {
                // An unset target reads as an empty string, not null.
                if (ViewState["Target"] == null) return string.Empty;
                return ViewState["Target"].ToString();
            }
            set { ViewState["Target"] = value; }
        }
        #endregion

        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // OnInit runs on every request, including postbacks, so the dropdown is rebuilt each
            // time. Without both query values nothing is bound, and Page_Load then shows the
            // no-repositories pane.
            if (!string.IsNullOrEmpty(Request["providerguid"]) && !string.IsNullOrEmpty(Request["itemid"]))
            {
                // The Guid constructor throws FormatException on a malformed providerguid, which
                // fails the whole page.
                ProviderGuid = new Guid(Request["providerguid"]);
                var itemId = new ItemIdentifier(Request["itemid"], ProviderGuid);
                SystemItem = new SystemItem() { Name = Request["itemName"], ItemId = itemId };
                phChildSelection.Visible = true;

                var options = new Dictionary<string,string>();
                using (var ctx = new ExecutionContext())
                {
                    var storage = new RepositoryStorage(ctx);
                    // Repositories with no provider are dropped before counting, so the
                    // one-repository default below counts only usable ones.
                    var orderedRepos = storage.GetAll().Where(x => (!Equals(x.Provider, null))).ToArray();

                    // Throwing here means a request with an item but zero repositories never
                    // reaches the empty-dropdown branch in Page_Load.
                    if (orderedRepos.Length == 0) throw new InvalidOperationException("There are no repositories defined in /Config/Courier.config");

                    //If we've only got one repo in the config, set the destination to it
                    if (orderedRepos.Length == 1)
                    {
                        ltDestination.Text = orderedRepos[0].Name;
                        Target = orderedRepos[0].Alias;
                    }
                    foreach (var repo in orderedRepos)
                    {
                        // Each repository is disposed as soon as its alias and name are copied
                        // into options; orderedRepos[0] was read above, before this loop disposes
                        // it.
                        using (repo)
                        {
                            // The ContainsKey check keeps the first repository for any repeated
                            // alias, because Dictionary.Add would otherwise throw on a duplicate
                            // key.
                            if (!Equals(repo.Provider, null) && !options.ContainsKey(repo.Alias)) options.Add(repo.Alias, repo.Name);
                        }
                    }
                }
                // The option values are repository aliases, the value later stored in Target, and
                // the option text is the display name.
                stepOneDDl.DataSource = options;
                stepOneDDl.DataValueField = "Key";
                stepOneDDl.DataTextField = "Value";

                stepOneDDl.DataBind();
                //We've got a default destination, and we should set this as the default in the dropdown.
                if (!string.IsNullOrEmpty(Target))
                {
                    stepOneDDl.SelectedValue = Target;
                }
            }
        }

        /// <summary>
        /// Handler for the Page Load event.
        /// Will determine which render method to trigger, and what controls to show/hide.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void Page_Load(object sender, EventArgs e)
        {
            // The pane choice is made only on the first request; postbacks go through the button
            // handlers instead.
            if (!Page.IsPostBack)
            {
                RenderItemSelector();

                //if we don't have any repositories in the drop down list, make sure they can't hit the next step...
                if (stepOneDDl.Items.Count == 0)
                {
                    paneNoRepositoriesAvailable.Visible = true;
                    paneSelectItems.Visible = false;
                }
            }
        }

        /// <summary>
        /// Handler for the 'Next' button from the first view
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void oneSteptransfer(object sender, EventArgs e)
        {
            // Validators run first; the explicit check below then marks the dropdown's validator
            // invalid and redraws the selector when nothing is selected.
            Page.Validate();

            // we must have a destination to be able to proceed!
            if (string.IsNullOrWhiteSpace(stepOneDDl.SelectedValue))
            {
                validatorForStepOneDDl.IsValid = false;
                RenderItemSelector();
                return;
            }
            IncludeAllChildren = cbTransferAllChildren.Checked;
            paneSelectItems.Visible = false;
            // The user's choice replaces any default Target set in OnInit; RenderConfirm later
            // reads this value from ViewState.
            if (!string.IsNullOrEmpty(stepOneDDl.SelectedValue)) Target = stepOneDDl.SelectedValue;

            RenderSummary(Target);
        }

        protected void startDeploy(object sender, EventArgs e)
        {
            // Extraction reuses the Target and SnapShotDirectory stored during packaging, so both
            // tasks work on the same revision and destination.
            RenderConfirm(Target);
        }


        /// <summary>
        /// Renders the initial view, getting collection of items for selection - could be one or all
        /// </summary>
        private void RenderItemSelector()
        {
            paneSelectItems.Visible = true;

            // With two or more destinations the dropdown is shown; with one or none, only the
            // fixed destination literal is shown.
            if (stepOneDDl.Items.Count > 1) // The selector shows with two locations or more
            {
                phSelectDestination.Visible = true;
            }
            else
            {
                phdefaultDestination.Visible = true;
            }
        }


        /// <summary>
        /// Queues the packaging of the selected item and shows the confirmation panel
        /// </summary>
        /// <param name="target"></param>
        private void RenderSummary(string target)
        {
            // The context is handed to the task and is not disposed in this method.
            var ctx = new ExecutionContext();
            var storage = new RepositoryStorage(ctx);
            // The working copy and the archive are two Repository objects built over the same
            // default provider.
            var workingCopyRepo = new Repository(RepositoryProviderCollection.Instance.GetDefault(ctx));
            var archive = new Repository(RepositoryProviderCollection.Instance.GetDefault(ctx));
            var deploymentTarget = storage.GetByAlias(target);

            // When SkipCompare is false, the deployment target is passed in as well; otherwise the
            // task is built without it.
            var task = !SkipCompare ?
                new PackagingTask(ctx, workingCopyRepo, archive, deploymentTarget, SnapShotDirectory, User) :
                new PackagingTask(ctx, workingCopyRepo, archive, SnapShotDirectory, User);

            // The task id is the guid inside SnapShotDirectory. For example, "__" followed by a
            // guid trims to that guid, so the task and its revision folder share one identifier.
            task.UniqueId = Guid.Parse(SnapShotDirectory.Trim('_'));
            task.TaskDescription = "Packaging " + SystemItem.Name;

            if (IncludeAllChildren)
            {
                task.TaskDescription += " and its descendants";
            }

            //create defining task
            task.Manifest = BuildManifest();
            // Providers the user is blocked from are set as the filter, and RenderConfirm sets the
            // same filter on extraction.
            task.Filter = ProviderSecurity.GetBlockedProviders();

            // After queuing, the dialog swaps to the confirm panel, where GetRevision,
            // GetProviderItems and GetResources can read the packaged revision by its alias.
            TaskManager.Instance.Add(task);
            paneSelectItems.Visible = false;
            paneConfirm.Visible = true;
        }

        /// <summary>
        /// Queues the extraction of the packaged revision to the chosen repository and redirects to the task view
        /// </summary>
        /// <param name="repo"></param>
        private void RenderConfirm(string repo)
        {
            // Trimming first drops edge separators, so ";a;b;" splits to "a" and "b". An empty box
            // yields a single empty string, which the loops skip.
            var ignoredItems = tb_uncheckedItems.Text.Trim(';');
            var ignoredArr = ignoredItems.Split(';');
            
            var ignoredResources = tb_uncheckedResources.Text.Trim(';');
            var ignResArr = ignoredResources.Split(';');

            var ctx = new ExecutionContext();
            var archive = new Repository(RepositoryProviderCollection.Instance.GetDefault(ctx));
            var storage = new RepositoryStorage(ctx);
            var deploymentTarget = storage.GetByAlias(repo);

            // The revision is extracted from the archive into the chosen repository, and
            // DeleteWhenDone is set on the task.
            var task = new ExtractionTask(ctx, archive, deploymentTarget, SnapShotDirectory, User) { DeleteWhenDone = true };

            foreach (var s in ignoredArr)
            {
                if (!string.IsNullOrEmpty(s)) task.IgnoredItems.Add(new ItemIdentifier(s));
            }

            foreach (var s in ignResArr)
            {
                if (!string.IsNullOrEmpty(s)) task.IgnoredResources.Add(s);
            }

            task.TaskDescription = "Extracting " + SystemItem.Name;
            task.Filter = ProviderSecurity.GetBlockedProviders();

            // This reads the checkbox on the current postback rather than the stored
            // IncludeAllChildren. Visible is false when its parent placeholder was hidden, so
            // unchecked-but-hidden and checked-but-hidden both skip the suffix.
            if (cbTransferAllChildren.Checked && cbTransferAllChildren.Visible)
            {
                task.TaskDescription += " and its children";
            }
            // Set default override flags
            task.OverwriteExistingResources = OverwriteMode.Queued;

            // Without the user's "replace" setting items and dependencies are compared, not left at Always.
            task.OverwriteExistingitems = OverrideItems ? OverwriteMode.Force : OverwriteMode.Compare;
            task.OverwriteExistingDependencies = OverrideDependencies ? OverwriteMode.Force : OverwriteMode.Compare;
            if (OverrideFiles) task.OverwriteExistingResources = OverwriteMode.Force;

            TaskManager.Instance.Add(task);
            // Passing true ends the response, so nothing after this runs. The query carries the
            // snapshot alias and the task id for the task view.
            Response.Redirect(UIConfiguration.TaskManagerView + "?revision=" + SnapShotDirectory + "&dialog=true&taskId=" + task.UniqueId, true);
        }

        /// <summary>
        /// Creates the manifest that will be passed off to PackagingTask
        /// </summary>
        /// <returns></returns>
        private RevisionManifest BuildManifest()
        {
            var manifest = new RevisionManifest();

            // One provider entry holding one item is the whole manifest. DependecyLevel is
            // int.MaxValue, and the type is fully qualified because Provider alone resolves to the
            // struct declared below.
            var provider = new Umbraco.Courier.Core.Collections.Manifests.Provider()
            {
                DependecyLevel = int.MaxValue,
                Id = SystemItem.ItemId.ProviderId
            };

            // The item's children are packaged only when the user ticked the checkbox in the first
            // step.
            var item = new Umbraco.Courier.Core.Collections.Manifests.Item
            {
                Id = SystemItem.ItemId.Id,
                ProviderId = SystemItem.ItemId.ProviderId,
                IncludeChildren = IncludeAllChildren
            };

            provider.Items.Add(item);
            manifest.Providers.Add(provider);

            return manifest;
        }

        #region WebMethods

        [WebMethod, ScriptMethod]
        public static List<TaskEntryModel> GetTask(string id)
        {
            var list = new List<TaskEntryModel>();

            // The parsed result is discarded; the call only throws FormatException when id, minus
            // underscores, isn't a guid.
            Guid.Parse(id.Trim('_'));

            //check Current Running Tasks
            var runningTask = TaskManager.Instance.CurrentTasks.Values.FirstOrDefault(x => x.RevisionAlias == id);
            if (runningTask != null)
            {
                var entry = new TaskEntryModel
                {
                    State = runningTask.CurrentActivity,
                    TaskType = runningTask.GetType().Name.Replace("Task", ""),
                    TimeStamp = runningTask.TimeStamp,
                    UniqueId = runningTask.UniqueId,
                    RevisionAlias = runningTask.RevisionAlias
                };

                var alias = entry.RevisionAlias;

                // Snapshot aliases start with "__", so they show as "revision" wherever the task
                // description has a {0} placeholder.
                if (alias.StartsWith("__"))
                    alias = "revision";

                entry.FriendlyName = string.Format(runningTask.TaskDescription, alias);

                if (runningTask.TotalRevisionItems > 0)
                {
                    // Progress is a whole percentage. For 3 of 8 items, 0.375 times 100 gives
                    // 37.5, which Convert.ToInt32 rounds to the even 38. With zero total items,
                    // Progress is left at its default.
                    entry.Progress =
                        Convert.ToInt32(((double)runningTask.CompletedRevisionItems / runningTask.TotalRevisionItems) *
                                        100);
                }

                list.Add(entry);
            }
            else
            {
                //check Processed Tasks
                var processed = TaskManager.Instance.GetSuccessfulProcessedTasks().Where(x => x.RevisionAlias == id).ToList();
                if (processed.Any())
                {
                    var entry = processed[0];
                    // A processed task is reported as fully complete whatever progress it last
                    // held.
                    entry.Progress = 100;
                    list.Add(TaskEntryModel.FromTaskEntry(entry));
                }
                else
                {
                    //Check Queued Tasks
                    var tasks =
                        TaskManager.Instance.QueuedTasks.Values.Where(
                            x => x.RevisionAlias == id).ToArray();

                    if (tasks.Any())
                    {
                        list.Add(TaskEntryModel.FromTaskEntry(tasks[0]));
                    }
                }
            }
            return list;
        }

        [WebMethod, ScriptMethod]
        public static List<Provider> GetRevision(string id)
        {
            var list = new List<Provider>();

            var revision = __getRevision(id);

            //if revision isn' here, return an empty list
            if (revision == null)
            {
                CourierLogHelper.Warn<CommitItem>("No revision found for ID {0}", () => id);
                return new List<Provider>();
            }

            var crucialItemProviders = ProviderSecurity.GetCrucialItemProviders();
            var blocked = ProviderSecurity.GetBlockedProviders();

            using (var context = new ExecutionContext())
            {
                //foreach available item provider, lets see if it has items to list and store it
                foreach (var provider in ItemProviderCollection.Instance.GetProviders(context))
                {
                    // Blocked providers are still listed, marked "blocked", so the client sees
                    // them with that status.
                    var status = "ok";
                    // Selectively set provider load status
                    if (blocked.IsMatch(provider)) status = "blocked";

                    // Providers with no items in this revision are omitted from the result.
                    var count = revision.GetAllRevisionItems(provider.Id).Count;
                    if (count > 0)
                    {
                        var model = new Provider
                        {
                            Id = provider.Id,
                            Mandatory = "false",
                            Name = provider.Name,
                            Status = status,
                            Icon = provider.ProviderIcon
                        };
                        // Mandatory travels as the string "true" or "false", not a bool.
                        if (crucialItemProviders.Contains(provider.Id)) model.Mandatory = "true";
                        model.Items = count;
                        list.Add(model);
                    }
                }
            }

            return list;
        }

        [WebMethod, ScriptMethod]
        public static List<i> GetProviderItems(string providerId, string revision)
        {
            var items = new List<i>();

            var revisionItem = __getRevision(revision);

            //if revision isnt' here, return an empty list
            if (revisionItem == null)
            {
                CourierLogHelper.Warn<CommitItem>("No revision found for ID {0}", () => revision);
                return new List<i>();
            }

            // Guid.Parse throws FormatException when providerId isn't a guid.
            var resourceItems = revisionItem.GetAllRevisionItems(Guid.Parse(providerId));
            if (resourceItems.Count > 0)
            {
                foreach (var item in resourceItems)
                {
                    // Each entry carries the item's identifier text and its display name.
                    var res = new i() { id = item.Value.ItemId.ToString(), n = item.Value.Name };
                    items.Add(res);
                }
            }

            return items;
        }

        [WebMethod, ScriptMethod]
        public static List<Provider> GetResources(string id)
        {
            var list = new List<Provider>();

            var revision = __getRevision(id);

            //if revision isn' here, return an empty list
            if (revision == null)
            {
                CourierLogHelper.Warn<CommitItem>("No revision found for ID {0}", () => id);
                return new List<Provider>();
            }

            var items =
                revision.ResourceCollection.Values.Select(
                    res => new r() { Name = res.Name, Path = res.FilePath, Type = "File" }).ToList();

            // All resource files are returned under one pseudo-provider named "__resources", with
            // Type always set to "File".
            var prov = new Provider { Name = "__resources" };
            prov.Resources = items;

            list.Add(prov);
            return list;
        }

        /// <summary>
        /// Return the hash for an item or resource in the given repository
        /// </summary>
        /// <param name="id"></param>
        /// <param name="source"></param>
        /// <returns></returns>
        [WebMethod, ScriptMethod]
        public static string GetHash(string id, string source)
        {
            // Whitespace counts as missing here, and still raises ArgumentNullException.
            if (id.IsNullOrWhiteSpace()) throw new ArgumentNullException("id");
            if (source.IsNullOrWhiteSpace()) throw new ArgumentNullException("source");

            var provider = __getHashTarget(source);

            if (provider == null) return null;

            // An id starting with "/" is hashed as a resource path; any other id is hashed as an
            // item identifier.
            return id.StartsWith("/")
                       ? provider.Hash(new Resource { ExtractToPath = id })
                       : provider.Hash(new ItemIdentifier(id));
        }

        /// <summary>
        /// Returns null when no repository has this alias; otherwise the repository's provider is
        /// returned after the context is disposed.
        /// </summary>
        private static IExtractionTarget __getHashTarget(string source)
        {
            if (source.IsNullOrWhiteSpace()) throw new ArgumentNullException("source");

            using (var context = new ExecutionContext())
            {
                var storage = new RepositoryStorage(context);
                var repo = storage.GetByAlias(source);
                if (repo == null)
                    return null;

                return repo.Provider;
            }
        }

        private static Revision __getRevision(string id)
        {
            // The id must be non-blank, and after trimming underscores it must parse as a guid, or
            // an exception is thrown.
            if (id.IsNullOrWhiteSpace()) throw new ArgumentNullException("id");

            Guid.Parse(id.Trim('_'));

            using (var context = new ExecutionContext())
            {
                using (var storage = new RevisionStorage(context))
                {
                    // The same alias is passed as both arguments; a null result is logged and
                    // turned into an empty list by each caller.
                    return storage.GetFromDirectory(id, id);
                }
            }
        }

        #endregion
    }

    #region Ignore items
    /// <summary>
    /// A row in GetResources' output, holding a resource's name, file path and a type string.
    /// </summary>
    public struct r
    {
        public string Name { get; set; }
        public string Path { get; set; }
        public string Type { get; set; }
    }

    /// <summary>
    /// The JSON shape returned by GetRevision and GetResources. Provider rows fill Id, Status,
    /// Icon, Mandatory and Items, while the "__resources" row fills Name and Resources.
    /// </summary>
    public struct Provider
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public string Status { get; set; }
        public string Icon { get; set; }
        public string Mandatory { get; set; }
        public int Items { get; set; }
        public List<r> Resources { get; set; }
    }

    /// <summary>
    /// The row shape returned by GetProviderItems: n holds the item name and id holds its
    /// identifier text.
    /// </summary>
    public struct i
    {
        public string n { get; set; }
        public string id { get; set; }
    }
    #endregion
}
