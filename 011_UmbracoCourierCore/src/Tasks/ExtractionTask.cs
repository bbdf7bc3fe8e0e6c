/*
 * Extracts a stored revision into the destination repository as a revision task. Run creates a
 * RevisionExtraction and hooks its item events to move the progress counter and activity text. It
 * then populates the graph, hands over the ignore lists, filter and overwrite modes, queues an
 * event for DeploymentComplete and extracts. Settings must be assigned before Run, because they
 * are copied into the extraction only once. When DeleteWhenDone is set, a revision whose alias
 * starts with two underscores is deleted afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Common.Extensions;
using Umbraco.Courier.Core.Diagnostics.Logging;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Extraction;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.Storage;

namespace Umbraco.Courier.Core.Tasks
{
    public class ExtractionTask : BaseRevisionTask, IRevisionTaskExtended
    {
        /// <summary>
        /// Used only to name the user in the start log line, and may be null.
        /// </summary>
        private readonly IPrincipal _currentUser;

        public OverwriteMode OverwriteExistingDependencies
        {
            get;
            set;
        }

        public OverwriteMode OverwriteExistingitems
        {
            get;
            set;
        }

        public OverwriteMode OverwriteExistingResources
        {
            get;
            set;
        }

        public ItemIdentifierFilterCollection Filter
        {
            get;
            set;
        }
        public bool DeleteWhenDone
        {
            get;
            set;
        }
        /// <summary>
        /// Public lists that start empty and are handed to the extraction by reference in Run.
        /// </summary>
        public List<ItemIdentifier> IgnoredItems = new List<ItemIdentifier>();
        public List<string> IgnoredResources = new List<string>();

        public bool CopyResourcesFromTempFolder { get; set; }

        /// <summary>
        /// Copying resources from the temp folder is on by default, while the overwrite modes and
        /// the filter keep their defaults until a caller sets them.
        /// </summary>
        public ExtractionTask(ExecutionContext ctx, Repository source, Repository destination, string revisionAlias, IPrincipal currentUser)
            : base(ctx, source, destination)
        {
            _currentUser = currentUser;
            RevisionAlias = revisionAlias;
            TaskDescription = "Processing Courier data";
            CurrentActivity = "Awaiting processing";
            CopyResourcesFromTempFolder = true;
        }

        public string FormattedTaskDescription
        {
            get { return "Extracting revision id: {0}"; }
        }

        public bool DisableFormattedTaskDescription { get; set; }

        public override void Run()
        {
            // A null user or a null identity is logged as NULL instead of causing an exception.
            CourierLogHelper.Info<ExtractionTask>(string.Format("ExtractionTask running by user {0}", _currentUser == null || _currentUser.Identity == null ? "NULL" : _currentUser.Identity.Name));

            CurrentActivity = "Connecting to destination, please wait";

            using (RevisionExtraction re = new RevisionExtraction(ExecutionContext, Source, Destination, RevisionAlias))
            {
                re.ExtractedItem += ((sender, args) =>
                {
                    // Each extracted item adds one here, so progress reads as
                    // CompletedRevisionItems over TotalRevisionItems.
                    CompletedRevisionItems++;
                    CurrentActivity = "Deploying : " + args.Item.Name;
                });

                re.ExtractedItemResources += ((sender, args) =>
                {
                    // One resource names its file, and several are joined with commas, for example
                    // "Deploying files: a.css,b.js". Zero resources leave the activity unchanged.
                    if (args.Item.Resources.Count == 1)
                        CurrentActivity = "Deploying file: " + args.Item.Resources.First().Name;
                    if (args.Item.Resources.Count > 1)
                        CurrentActivity = "Deploying files: " + string.Join(",", args.Item.Resources.Select(x => x.Name));
                });


                CurrentActivity = "Collecting all changes for deployment";
                // The graph must be populated before CountUnique is read below for the total.
                re.PopulateGraph();

                CurrentActivity = "Filtering unneeded and ignored items";
                re.IgnoredItems = IgnoredItems;
                re.IgnoredResources = IgnoredResources;
                re.CopyResourcesFromTempFolder = CopyResourcesFromTempFolder;
                re.Filter = Filter;

                TotalRevisionItems = re.ExtractionGraph.CountUnique();
                
                CurrentActivity = TotalRevisionItems + " queued for deployment";
                re.DependencyOverwritemode = OverwriteExistingDependencies;
                re.ItemOverwritemode = OverwriteExistingitems;
                re.ResourceOverwritemode = OverwriteExistingResources;

                // Queued on the DeploymentComplete queue, so it runs when that stage finishes
                // instead of right away.
                re.Context.QueueEvent("DeleteContentAndMedia", null, null, EventManagerSystemQueues.DeploymentComplete);

                CurrentActivity = "Starting deployment";
                re.Extract();
                // Only aliases that begin with two underscores qualify, so "__temp" is deleted and
                // "temp" is not. A null or blank alias is rejected first, so StartsWith is never
                // called on null.
                if (DeleteWhenDone && !RevisionAlias.IsNullOrWhiteSpace() && RevisionAlias.StartsWith("__"))
                {
                    // Delete the revision
                    using (RevisionStorage repo = new RevisionStorage(re.Context))
                    {
                        // A failed delete is logged and swallowed, so Run still returns normally.
                        try
                        {   repo.Delete(RevisionAlias); }
                        catch (Exception e)
                        {
                            CourierLogHelper.Error<ExtractionTask>("Could not clean up revisions directory", e);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// This only changes the activity text; nothing here stops an extraction that is already
        /// running.
        /// </summary>
        public override void Cancel()
        {
            CurrentActivity = "Cancelled by user";
        }

    }
}
