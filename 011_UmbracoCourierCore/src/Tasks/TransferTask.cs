/*
 * Transfers a stored revision from the source to the destination repository. Progress comes from
 * the transfer's item and resource events, and ByPassQueue is true for this task.
 */
using Umbraco.Courier.Core.Interfaces;
using Umbraco.Courier.Core.Transfer;

namespace Umbraco.Courier.Core.Tasks
{
    public class TransferTask : BaseRevisionTask, IRevisionTaskExtended
    {
        public TransferTask(ExecutionContext ctx, Repository source, Repository destination, string revisionAlias)
            : base(ctx, source, destination)
        {
            RevisionAlias = revisionAlias;
            TaskDescription = "Transferring Courier data";
            CurrentActivity = "Initializing...";
            ByPassQueue = true;
        }

        public string FormattedTaskDescription
        {
            get { return "Transferring revision id: {0}"; }
        }

        public bool DisableFormattedTaskDescription { get; set; }

        public override void Run()
        {
            // Both handlers are attached before Transfer runs, so every event raised during the
            // transfer updates progress.
            using (RevisionTransfer re = new RevisionTransfer(ExecutionContext, Source, Destination, RevisionAlias))
            {
                TotalRevisionItems = 100; //We don't have the total amount until the binary is downloaded
                re.TransferedItem += rt_TransferedItem;
                re.TransferedResource += rt_TransferedResource;
                CurrentActivity = "Loading revision...";
                re.Transfer();
            }
        }

        void rt_TransferedResource(object sender, RevisionFileEventArgs e)
        {
            CurrentActivity = "Transferring: " + e.Name;
            CompletedRevisionItems++;
            // The total stays five ahead of the completed count, so after 3 transfers it reads 8
            // and progress stays below complete while events keep arriving.
            TotalRevisionItems = CompletedRevisionItems + 5;
        }

        void rt_TransferedItem(object sender, RevisionFileEventArgs e)
        {
            CurrentActivity = "Transferring: " + e.Name;
            CompletedRevisionItems++;
            // Items and resources update progress the same way and share one counter.
            TotalRevisionItems = CompletedRevisionItems + 5;
        }
    }
}
