/*
 * Runs a revision comparison for the task's revision alias, first setting the destination and
 * source repositories, each looked up by alias in repository storage when given, and then calling
 * Compare.
 */
using System;
using Umbraco.Courier.Core.Storage;

namespace Umbraco.Courier.Core.Tasks
{
    public class CompareTask : BaseRevisionTask
    {
        public CompareTask()
        {
            TaskDescription = "Comparing revision: {0}";
            CurrentActivity = "Awaiting processing...";
        }

        public override void Run()
        {
            
            var compare = new Comparison.RevisionComparison(RevisionAlias);
            // A null or empty alias leaves the destination unset on the comparison.
            if (!String.IsNullOrEmpty(DestinationRepository))
            {
                var fileProvider = new RepositoryStorage();
                Repository fileRepository = fileProvider.GetByAlias(DestinationRepository);
                // The storage is disposed right after the lookup; only the returned repository is
                // kept.
                fileProvider.Dispose();
                compare.Destination = fileRepository;
            }
            if (!String.IsNullOrEmpty(SourceRepository))
            {
                var fileProvider = new RepositoryStorage();
                Repository fileRepository = fileProvider.GetByAlias(SourceRepository);
                fileProvider.Dispose();
                compare.Source = fileRepository;
            }

            compare.Compare();
        }
    }
}
