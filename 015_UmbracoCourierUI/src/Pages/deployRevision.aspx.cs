/*
 * Shows what deploying a named revision would change and queues its extraction. On the first
 * request the code loads the revision into an ExtractionManager and matches it against the server.
 * It binds the same provider list into three nested repeaters for created, updated and matched
 * items, then unloads the engine and hides empty groups. On the deploy postback the posted
 * checkboxes are read back, and an ExtractionTask that ignores every unchecked item is added to
 * the TaskManager before redirecting to the task view. The engine field is only set during that
 * first load, so all engine reads happen inside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Interfaces;
using umbraco.uicontrols;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.DataResolution;
using Umbraco.Courier.Core.Tasks;
using Umbraco.Courier.Core.ExtensionMethods;
using umbraco.cms.presentation;

namespace Umbraco.Courier.UI.Pages
{
    public class deployRevision : CourierBaseLicensedPage
    {
        protected UmbracoPanel panel;
        protected Pane p_done;
        protected Pane p_intro;
        protected global::System.Web.UI.WebControls.Button deployButton;
        protected CheckBox cb_overwriteExistingItems;
        protected CheckBox cb_overwriteExistingDependencies;
        protected CheckBox cb_overwriteExistingResources;
        protected Panel p_updates;
        protected Repeater rp_providers_updates;
        protected Panel p_new;
        protected Repeater rp_providers_created;
        protected Panel p_match;
        protected Repeater rp_providers_match;

        /// <summary>
        /// Read from the query string on every request, because the deploy postback needs it for
        /// the task and the redirect.
        /// </summary>
        private string revision;
        public Guid StatusId;
        /// <summary>
        /// Only assigned when the page is not a postback; the row-bound handlers that read it run
        /// during the DataBind calls of that first load.
        /// </summary>
        private ExtractionManager engine;

        protected void Page_Load(object sender, EventArgs e)
        {
            // Read on each load, postbacks included, so the revision alias is available to deploy.
            revision = Request.QueryString["revision"].Trim();

            p_intro.Text = Server.HtmlEncode(revision);
            // The comparison and binding run only on the first request; on postback the repeaters
            // are rebuilt from view state, so the posted checkbox states stay readable by
            // GetUnchecked.
            if(!Page.IsPostBack)
            {
                engine = new ExtractionManager();
                using (Application.StatusMonitor monitor = new Application.StatusMonitor(engine, Request.Params["statusId"]))
                {
                    engine.Load(revision);
                    engine.MatchRevisonWithServer();

                    // merge items from revision that have not been "matched" with items in the Revision Manager
                    foreach (RevisionItem item in engine.Revision.RevisionCollection.Values)
                    {
                        // Revision items that MatchRevisonWithServer left without an entry are
                        // recorded as Changed under their id string, so an item with no match
                        // shows up as an update rather than being dropped.
                        var key = item.ItemId.ToString();
                        if (!engine.RevisionMatches.ContainsKey(key))
                            engine.RevisionMatches.Add(key, Core.Enums.ItemMatch.Changed);
                    }

                    // All three repeaters get the same provider list; their item handlers decide
                    // per provider and per item which entries stay visible.
                    rp_providers_updates.DataSource = ItemProviderCollection.Instance.GetProviders();
                    rp_providers_updates.DataBind();

                    rp_providers_created.DataSource = ItemProviderCollection.Instance.GetProviders();
                    rp_providers_created.DataBind();

                    rp_providers_match.DataSource = ItemProviderCollection.Instance.GetProviders();
                    rp_providers_match.DataBind();
                }

                // Unload comes after all DataBind calls, since binding raises the row events whose
                // handlers read the engine's matches, conflicts and extraction graph.
                engine.Unload();

                // This must follow binding, because the row handlers are what mark individual rows
                // invisible; each panel then mirrors its repeater's visibility.
                hideEmptyProviders(rp_providers_created);
                p_new.Visible = rp_providers_created.Visible;

                hideEmptyProviders(rp_providers_updates);
                p_updates.Visible = rp_providers_updates.Visible;

                hideEmptyProviders(rp_providers_match);
                p_match.Visible = rp_providers_match.Visible;

                // With all three groups hidden there is nothing to select, so the button is
                // disabled instead of queuing an empty task.
                if(!p_new.Visible && !p_updates.Visible && !p_match.Visible)
                {
                    deployButton.Enabled = false;
                    deployButton.Text = "Nothing to deploy";
                }
            }
        }

        protected void deploy(object sender, EventArgs e)
        {
            p_done.Visible = true;
            p_intro.Visible = false;

            p_new.Visible = false;
            p_updates.Visible = false;
            p_match.Visible = false;

            // Unchecked keys are the strings written into hf_key during binding, turned back into
            // ItemIdentifier values for the ignore list.
            var ignoredItems = GetUnchecked();
            ExtractionTask extractionTask = new ExtractionTask();
            foreach (var item in ignoredItems)
	            {
                extractionTask.IgnoredItems.Add(new ItemIdentifier(item));
	            }
            // Set to false first so the flag has a value even when the resource checkbox cannot be
            // found below.
            extractionTask.OverwriteExistingResources = false;
            extractionTask.RevisionAlias = revision;
            extractionTask.TaskDescription = "Extracting " + extractionTask.RevisionAlias;


            // Each option checkbox is looked up by ID inside p_updates; when a lookup returns null
            // the task keeps its existing value for that flag.
            var cb = p_updates.FindControl("cb_overwriteExistingItems") as CheckBox;
            if (cb != null)
                extractionTask.OverwriteExistingitems = cb.Checked;

            var cb1 = p_updates.FindControl("cb_overwriteExistingDependencies") as CheckBox;
            if (cb1 != null)
                extractionTask.OverwriteExistingDependencies = cb1.Checked;

            var cbResources = p_updates.FindControl("cb_overwriteExistingResources") as CheckBox;
            if (cbResources != null)
                extractionTask.OverwriteExistingResources = cbResources.Checked;


            TaskManager.Instance.Add(extractionTask);
            // The task's UniqueId is passed in the query string along with the revision, so the
            // task view can pick up the queued task.
            Response.Redirect(Configuration.UIConfiguration.TaskManagerView + "?revision=" + revision + "&from=package&taskId=" + extractionTask.UniqueId.ToString());

            // Ends the response right after the redirect so no further page processing happens.
            Response.End();
        }

        /// <summary>
        /// Walks the created, updated and matched repeaters and collects hf_key for each row whose
        /// cb_transfer box is unchecked; rows without that checkbox are skipped, so they are never
        /// added to the ignore list.
        /// </summary>
        private List<string> GetUnchecked()
        {
            List<string> items = new List<string>();

            foreach(RepeaterItem provider in rp_providers_created.Items)
            {
                Repeater rp = (Repeater)provider.FindControl("rp_changes");

                foreach(RepeaterItem change in rp.Items)
                {
                    CheckBox cb = (CheckBox)change.FindControl("cb_transfer");
                    HiddenField key = (HiddenField)change.FindControl("hf_key");
                    if(cb != null)
                        if(!cb.Checked)
                            items.Add(key.Value);
                }
            }

            foreach (RepeaterItem provider in rp_providers_updates.Items)
            {
                Repeater rp = (Repeater)provider.FindControl("rp_changes");

                foreach (RepeaterItem change in rp.Items)
                {
                    CheckBox cb = (CheckBox)change.FindControl("cb_transfer");
                    HiddenField key = (HiddenField)change.FindControl("hf_key");
                    if (cb != null)
                        if (!cb.Checked)
                            items.Add(key.Value);
                }
            }

            foreach (RepeaterItem provider in rp_providers_match.Items)
            {
                Repeater rp = (Repeater)provider.FindControl("rp_changes");

                foreach (RepeaterItem change in rp.Items)
                {
                    CheckBox cb = (CheckBox)change.FindControl("cb_transfer");
                    HiddenField key = (HiddenField)change.FindControl("hf_key");
                    if (cb != null)
                        if (!cb.Checked)
                            items.Add(key.Value);
                }
            }

            return items;
        }

        /// <summary>
        /// Collects the keys of checked rows, but only from the matched-items repeater.
        /// </summary>
        private List<string> GetChecked()
        {
            List<string> items = new List<string>();

            foreach (RepeaterItem provider in rp_providers_match.Items)
            {
                Repeater rp = (Repeater)provider.FindControl("rp_changes");

                foreach (RepeaterItem change in rp.Items)
                {
                    CheckBox cb = (CheckBox)change.FindControl("cb_transfer");
                    HiddenField key = (HiddenField)change.FindControl("hf_key");
                    if (cb != null)
                        if (cb.Checked)
                            items.Add(key.Value);
                }
            }

            return items;
        }

        /// <summary>
        /// Hides providers that have no new/changed items
        /// </summary>
        /// <param name="rp"></param>
        private void hideEmptyProviders(Repeater rp)
        {
            int visibleProviders = 0;

            // A provider row stays visible only if at least one nested change row is visible; for
            // example, a provider with two New entries in the updates repeater has both rows
            // hidden by the changes handler, so the provider row is hidden too.
            for (int i = 0; i < rp.Items.Count; i++)
            {
                RepeaterItem item = rp.Items[i];
                Repeater rp_i = (Repeater)item.FindControl("rp_changes");

                // A provider row without an rp_changes control keeps its current visibility and is
                // not counted.
                if(rp_i != null)
                {
                    bool visible = false;

                    // check if there are any visible children
                    for (int z = 0; z < rp_i.Items.Count; z++)
                        if(rp_i.Items[z].Visible)
                        {
                            visible = true;
                            break;
                        }

                    item.Visible = visible;

                    if(visible)
                        visibleProviders++;


                }
            }

            // Hiding the whole repeater is what the caller uses to hide the matching panel.
            if(visibleProviders == 0)
                rp.Visible = false;
        }

        protected void bindProvider(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                ItemProvider provider = (ItemProvider)e.Item.DataItem;

                Literal lt_name = (Literal)e.Item.FindControl("lt_name");

                // ChangedItems returns this provider's entries from the match table; an empty
                // result hides the provider row, otherwise the entries bind to the nested
                // repeater, whose row handlers keep either New or non-New entries.
                Dictionary<ItemIdentifier, Core.Enums.ItemMatch> changes = engine.RevisionMatches.ChangedItems(provider.Id);

                if (changes.Count == 0)
                    e.Item.Visible = false;
                else
                {
                    Repeater rp_changes = (Repeater)e.Item.FindControl("rp_changes");

                    lt_name.Text = provider.Name;
                    rp_changes.DataSource = changes;
                    rp_changes.DataBind();
                }
            }
        }

        protected void bindMatchProvider(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                ItemProvider provider = (ItemProvider)e.Item.DataItem;
                Literal lt_name = (Literal)e.Item.FindControl("lt_name");
                lt_name.Text = provider.Name;
                
                // Conflicts are only read on the first request, while the engine is loaded; on
                // postback this value is null.
                var providerConflicts = (!Page.IsPostBack ? engine.RevisionConflicts : null);

                Dictionary<ItemIdentifier, Core.Enums.ItemMatch> matches
                    = engine.RevisionMatches.MatchedItems(provider.Id);
                
                if (matches.Count == 0)
                    e.Item.Visible = false;
                else
                {
                    Repeater rp_changes = (Repeater)e.Item.FindControl("rp_changes");

                    // Each matched entry becomes an ItemCompare; its conflicts are the values of
                    // every conflict entry whose key equals the item key's string form, flattened
                    // into one array.
                    rp_changes.DataSource = matches.Select(m => new ItemCompare
                    {
                        Key = m.Key,
                        Match = m.Value,
                        Conflicts = providerConflicts.IfNotNull(pc1 => pc1.Where(pc => pc.Key == m.Key.ToString()).SelectMany(c => c.Value).ToArray())
                    }).ToArray();

                    rp_changes.DataBind();
                }
            }
        }

        protected void bindChanges(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                // Rows from the nested change repeater carry a match entry keyed by item
                // identifier.
                KeyValuePair<ItemIdentifier, Core.Enums.ItemMatch> change = (KeyValuePair<ItemIdentifier, Core.Enums.ItemMatch>)e.Item.DataItem;

                var itemConflicts = engine.RevisionConflicts.GetItemConflicts(change.Key);

                // Only non-New entries are shown here; New entries are hidden so they appear only
                // in the created group.
                if(change.Value != Core.Enums.ItemMatch.New)
                {
                    Literal lt_item = (Literal)e.Item.FindControl("lt_item");
                    Literal lt_desc = (Literal)e.Item.FindControl("lt_desc");
                    HiddenField hf_key = (HiddenField)e.Item.FindControl("hf_key");

                    // The display name comes from the extraction graph, and hf_key stores the
                    // identifier string that GetUnchecked later reads back.
                    QueueItemGraph.LoadedItem item = engine.ExtractionGraph.GetItem(change.Key);
                    hf_key.Value = change.Key.ToString();
                    lt_item.Text = Server.HtmlEncode(item.Item.Name);
                    lt_desc.Text = desc(item, change.Value);
                     // Each conflict description is HTML-encoded and appended on its own line
                     // below the item description.
                     if(itemConflicts != null)
                        {
                         foreach (var ic in itemConflicts)
                         {
                             lt_desc.Text += "<br/> - " + Server.HtmlEncode(ic.ConflictDescription); 
                         }
                        }
                }
                else
                    e.Item.Visible = false;
            }
        }

        protected void bindMatches(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                ItemCompare change = (ItemCompare)e.Item.DataItem;

                Literal lt_item = (Literal)e.Item.FindControl("lt_item");
                HiddenField hf_key = (HiddenField)e.Item.FindControl("hf_key");

                // Matched rows show only the encoded name and keep the key for the checkbox
                // round-trip; no description or conflicts are written.
                QueueItemGraph.LoadedItem item = engine.ExtractionGraph.GetItem(change.Key);
                hf_key.Value = change.Key.ToString();
                lt_item.Text = Server.HtmlEncode(item.Item.Name);
            }
        }

        /// <summary>
        /// Builds a comma-separated sentence; for a New item that is a dependency with 3
        /// dependencies it returns "Item will be &lt;strong&gt;created&lt;/strong&gt;, Item is a
        /// dependency, Item depends on 3 dependencies".
        /// </summary>
        private string desc(QueueItemGraph.LoadedItem item, ItemMatch match)
        {
            string ret = "";

            if (match == ItemMatch.New)
            {
                ret += "Item will be <strong>created</strong>, ";
            }
            else
            {
                ret += "Item will be <strong>updated</strong>, ";
            }

            if (item.IsDependency)
                ret += "Item is a dependency, ";

            if (item.Dependencies.Count > 0)
                ret += "Item depends on " + item.Dependencies.Count + " dependencies, ";

            // Trim removes the trailing space first, so Trim(',') can then remove the final comma
            // left by the last phrase.
            return ret.Trim().Trim(',');
        }

        protected void bindCreated(object sender, RepeaterItemEventArgs e)
        {
            if (e.Item.ItemType == ListItemType.AlternatingItem || e.Item.ItemType == ListItemType.Item)
            {
                KeyValuePair<ItemIdentifier, Core.Enums.ItemMatch> change = (KeyValuePair<ItemIdentifier, Core.Enums.ItemMatch>)e.Item.DataItem;

                var itemConflicts = engine.RevisionConflicts.GetItemConflicts(change.Key);

                // This is the counterpart of bindChanges: only New entries are shown here, and all
                // others are hidden.
                if (change.Value == Core.Enums.ItemMatch.New)
                {
                    Literal lt_item = (Literal)e.Item.FindControl("lt_item");
                    Literal lt_desc = (Literal)e.Item.FindControl("lt_desc");
                    HiddenField hf_key = (HiddenField)e.Item.FindControl("hf_key");

                    QueueItemGraph.LoadedItem item = engine.ExtractionGraph.GetItem(change.Key);

                    // A New entry with no loaded item in the graph stops binding with an exception
                    // that names the item id.
                    if (item == null || item.Item == null)
                        throw new Exception("Item with ID " + change.Key.Id + " Is null");

                    hf_key.Value = change.Key.ToString();
                    lt_item.Text = Server.HtmlEncode(item.Item.Name);
                    lt_desc.Text = desc(item, change.Value);
                    if(itemConflicts != null)
                        {
                         foreach (var ic in itemConflicts)
                         {
                           lt_desc.Text += "<br/> - " + Server.HtmlEncode(ic.ConflictDescription); 
                         }
                        }
                }
                else
                    e.Item.Visible = false;
                
            }
        }
    }
}
