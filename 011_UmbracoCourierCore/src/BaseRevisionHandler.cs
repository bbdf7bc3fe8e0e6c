using System;

namespace Umbraco.Courier.Core
{

    /// <summary>
    /// Base for handlers that work on one revision between two repositories. Disposing the handler
    /// also disposes both repositories, so they cannot be used after this handler is disposed.
    /// </summary>
    public class BaseRevisionHandler : IDisposable
    {
        protected bool IsDisposed;

        public BaseRevisionHandler(ExecutionContext executionContext, Repository source, Repository destination, string revision)
        {
            if (executionContext == null) throw new ArgumentNullException("executionContext");
            if (source == null) throw new ArgumentNullException("source");
            if (destination == null) throw new ArgumentNullException("destination");
            // A null or empty revision alias throws before any state is set.
            if (string.IsNullOrEmpty(revision)) throw new Exception("revision cannot be empty:" + revision);
            RevisionAlias = revision;
            Context = executionContext;
            // The context is stamped with the revision name and given to both providers, so later
            // provider calls run under this handler's context. A repository with no provider is
            // skipped.
            Context.RevisionName = revision;
            Source = source;
            if (Source.Provider != null) Source.Provider.ExecutionContext = Context;
            Destination = destination;
            if (Destination.Provider != null) Destination.Provider.ExecutionContext = Context;
        }

        /// <summary>
        ///     Repository where items are sourced. For example "Development" repository
        /// </summary>
        public Repository Source { get; private set; }

        /// <summary>
        ///     Repository where items will be deployed to. For example "Live" repository
        /// </summary>
        public Repository Destination { get; private set; }

        /// <summary>
        ///     Revision alias this handler is for
        /// </summary>
        internal string RevisionAlias { get; private set; }


        /// <summary>
        ///     The unique id for this activity
        /// </summary>
        internal string UniqueId { get { return Context.UniqueId; } }

        /// <summary>
        ///     When executing a revision the current activity, this contains the status
        /// </summary>
        public Item CurrentItem { get; protected set; }
        public Item CurrentPostProcessingItem { get; protected set; }
        public int ProcessedItems { get; protected set; }

        /// <summary>
        ///     Gets or sets the execution context.
        /// </summary>
        /// <value>
        ///     The execution context.
        /// </value>
        public ExecutionContext Context { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~BaseRevisionHandler()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            // This guard makes repeated Dispose calls a no-op.
            if (IsDisposed) return;
            // Repositories are disposed only on an explicit Dispose, not from the finalizer, where
            // other managed objects may already be finalized.
            if (disposing)
            {
                if (Source != null) Source.Dispose();
                if (Destination != null) Destination.Dispose();
            }
            IsDisposed = true;
        }
    }
}
