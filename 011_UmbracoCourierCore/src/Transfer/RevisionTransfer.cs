namespace Umbraco.Courier.Core.Transfer
{
    using System;

    using Umbraco.Courier.Core.Common.Extensions;
    using Umbraco.Courier.Core.Logging;

    /// <summary>
    /// The revision transfer performs a tranfer of items to and from different repositories
    /// </summary>
    public class RevisionTransfer : BaseRevisionHandler
    {
        /// <summary>
        /// Holds the revision fetched by GetRevision. Transfer fetches only when this is null, so
        /// calling GetRevision first lets Transfer reuse that result.
        /// </summary>
        private Revision _downloaded;

        /// <summary>
        /// Filled by the Revision property and kept apart from _downloaded, so reading Revision and
        /// running Transfer each fetch from the source once.
        /// </summary>
        private Revision _revision;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevisionTransfer"/> class.
        /// </summary>
        /// <param name="executionContext">The execution context.</param>
        /// <param name="source">The source.</param>
        /// <param name="destination">The destination.</param>
        /// <param name="revision">The revision.</param>
        public RevisionTransfer(ExecutionContext executionContext, Repository source, Repository destination, string revision)
            : base(executionContext, source, destination, revision)
        {
        }

        /// <summary>
        /// Transfers this instance.
        /// </summary>
        public void Transfer()
        {
            // Subscribed before CommitRevision so that every item and resource committed during
            // the call is relayed through this transfer's own events.
            Destination.Provider.RevisionItemCommitted += this.Provider_RevisionItemCommitted;
            Destination.Provider.RevisionResourceCommitted += this.Provider_RevisionResourceCommitted;

            if (_downloaded == null)
            {
                this.GetRevision();
            }

            // The destination session is keyed by the execution context's UniqueId and must be
            // open before the commit.
            Destination.Provider.OpenSession(UniqueId);
            Destination.Provider.CommitRevision(_downloaded);
        }

        public void GetRevision()
        {
            _downloaded = Source.Provider.GetRevision(this.RevisionAlias);
            // Logs the resource count of the downloaded revision, formatted with the invariant
            // culture.
            CourierLogHelper.Debug<RevisionTransfer>("Downloaded revision {0}", () => _downloaded.ResourceCollection.Count.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }


        /// <summary>
        /// Handles the RevisionResourceCommitted event of the Provider control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RevisionFileEventArgs" /> instance containing the event data.</param>
        private void Provider_RevisionResourceCommitted(object sender, RevisionFileEventArgs e)
        {
            // Re-raised with this transfer as sender, so subscribers see the transfer rather than
            // the destination provider.
            this.TransferedResource.Raise(this, e);
        }

        /// <summary>
        /// Handles the RevisionItemCommitted event of the Provider control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RevisionFileEventArgs" /> instance containing the event data.</param>
        private void Provider_RevisionItemCommitted(object sender, RevisionFileEventArgs e)
        {
            this.TransferedItem.Raise(this, e);
        }

        /// <summary>
        /// Gets the revision.
        /// </summary>
        /// <value>The revision.</value>
        public Revision Revision
        {
            get
            {
                if (_revision != null)
                {
                    return _revision;
                }

                _revision = Source.Provider.GetRevision(this.RevisionAlias);

                return _revision;
            }
        }

        /// <summary>
        /// Occurs when [transfered item].
        /// </summary>
        public event EventHandler<RevisionFileEventArgs> TransferedItem;

        /// <summary>
        /// Occurs when [transfered resource].
        /// </summary>
        public event EventHandler<RevisionFileEventArgs> TransferedResource;
    }
}
