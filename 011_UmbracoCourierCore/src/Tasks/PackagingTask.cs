/*
 * Packages the items named in a manifest from the source repository into a revision, and can
 * compare each item against a third repository. Run creates a RevisionPackaging, enables instant
 * compare when a compare repository exists, queues the manifest, applies the filter and packages.
 * Progress is updated as each item is packaged. Manifest and Filter must be set before Run.
 * Dispose releases the compare repository after the base repositories and the context.
 */
using System;
using System.Security.Principal;
using Umbraco.Courier.Core.Collections;
using Umbraco.Courier.Core.Collections.Manifests;
using Umbraco.Courier.Core.Diagnostics.Logging;
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Logging;
using Umbraco.Courier.Core.Packaging;
using Umbraco.Courier.Core.Storage;

namespace Umbraco.Courier.Core.Tasks
{
    public class PackagingTask : BaseRevisionTask, IRevisionTaskExtended
    {
        private readonly IPrincipal _currentUser;

        public PackagingTask(ExecutionContext ctx, Repository source, Repository destination, string revisionAlias, IPrincipal currentUser)
            : base(ctx, source, destination)
        {
            _currentUser = currentUser;
            RevisionAlias = revisionAlias;
            TaskDescription = "Packaging Courier data";
            CurrentActivity = "Initializing...";
            // Unlike the base default, ByPassQueue is true for packaging.
            ByPassQueue = true;
            CopyResourcesToTempFolder = true;
        }

        public PackagingTask(ExecutionContext ctx, Repository source, Repository destination, Repository compareRepository, string revisionAlias, IPrincipal currentUser)
            : base(ctx, source, destination)
        {
            // The base constructor checks only the other three arguments, so this one is checked
            // here. The first constructor leaves CompareRepository null, and Run then skips the
            // compare.
            if (compareRepository == null)
                throw new ArgumentNullException("compareRepository");
            _currentUser = currentUser;
            CompareRepository = compareRepository;
            RevisionAlias = revisionAlias;
            TaskDescription = "Packaging Courier data";
            CurrentActivity = "Initializing...";
            ByPassQueue = true;
            CopyResourcesToTempFolder = true;
        }


        public RevisionManifest Manifest
        {
            get; 
            set;
        }

        public ItemIdentifierFilterCollection Filter
        {
            get;
            set;
        }
        public Repository CompareRepository { get; private set; }

        /// <summary>
        /// Gets the Queue.
        /// </summary>
        public ItemIdentifierCollection Packaged
        {
            get; 
            private set;
        }
        public bool CopyResourcesToTempFolder { get; set; }

        public string FormattedTaskDescription
        {
            get { return "Packaging revision id: {0}"; }
        }

        public bool DisableFormattedTaskDescription { get; set; }

        public override void Run()
        {
            CourierLogHelper.Info<PackagingTask>(string.Format("PackagingTask running by user {0}", _currentUser == null || _currentUser.Identity == null ? "NULL" : _currentUser.Identity.Name));

            CurrentActivity = "Loading packager...";

            using (RevisionPackaging re = new RevisionPackaging(ExecutionContext, Source, Destination, RevisionAlias))
            {
                if (CompareRepository != null)
                {
                    // Overwrite with provided as it should be 'set' 
                    CompareRepository.Provider.ExecutionContext = ExecutionContext;
                    // The compare repository's provider is given this task's context before
                    // compare is enabled.
                    re.EnableInstantCompare(CompareRepository);
                }

                re.PackagedItem += manager_PackagedItem;
                re.CopyResourcesToTempFolder = CopyResourcesToTempFolder;
                CurrentActivity = "Adding items to queue...";
                // The filter is assigned after the manifest is queued, and only when it is not
                // null, so a null Filter never replaces the packager's own filter.
                re.AddToQueue(Manifest);
                if (Filter != null)
                    re.Filter = Filter;

                CurrentActivity = "Connecting to database...";
                Packaged = re.Queue;
                // This is only a starting total. The handler below recomputes it with
                // GetTotalItems after each item is packaged.
                TotalRevisionItems = re.Queue.Count;

                re.Package();
            }
        }

        public override void Cancel()
        {
            CurrentActivity = "Cancelled by user"; 
        }
        void manager_PackagedItem(object sender, ItemEventArgs e)
        {
            // The sender is cast to RevisionPackaging, so this handler fits only events raised by
            // that class.
            TotalRevisionItems = ((RevisionPackaging) sender).Queue.GetTotalItems();
            CurrentActivity = "Packaging: " + e.Item.Name;
            CompletedRevisionItems++;
        }

        public override void Dispose()
        {
            base.Dispose();
            // Base disposal runs first. The compare repository is disposed last, and only when the
            // second constructor supplied one.
            if (CompareRepository != null)
            {
                CompareRepository.Dispose();
            }
        }
    }
}
