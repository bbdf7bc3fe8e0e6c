using System.Configuration;
using System.Runtime.Remoting.Messaging;
using System.Web;
using NHibernate;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Persistence.V6.NHibernate
{
    /// <summary>
    /// Provides NHibernate ISession and ITransaction for the current context
    /// </summary>
    public sealed class NHibernateSessionManager : NHibernateSessionManagerBase
    {
        /// <summary>
        /// Keys under which the session and transaction are stored in the call context or in the
        /// request items.
        /// </summary>
        private const string TRANSACTION_KEY = "CONTEXT_TRANSACTION";
        private const string SESSION_KEY = "CONTEXT_SESSION";

        #region instance
        /// <summary>
        /// Singleton NHibernateSessionManager instance.
        /// </summary>
        public static NHibernateSessionManager Instance
        {
            get { return Nested.NHibernateNHibernateSessionManager; }
        }
        /// <summary>
        /// Helper class to ensure static instance is created in a thread safe mannger
        /// </summary>
        private class Nested
        {
            /// <summary>
            /// Explicit static constructor to tell C# compiler not to mark type as beforefieldinit
            /// </summary>
            static Nested()
            { }

            /// <summary>
            /// Created on first access of Nested, which the static constructor makes lazy and the
            /// runtime makes thread safe.
            /// </summary>
            internal static readonly NHibernateSessionManager NHibernateNHibernateSessionManager = new NHibernateSessionManager();
        }
        #endregion

        #region Constructor (singleton)
        /// <summary>
        /// Creates a new instance of NHibernateSessionManager.
        /// </summary>
        private NHibernateSessionManager()
        {
            InitSessionFactory();
        }
        /// <summary>
        /// Creates a new instance of NHibernateSessionManager using a
        /// specific connection string.
        /// </summary>
        /// <param name="connectionString">Connection string settings</param>
        internal NHibernateSessionManager(ConnectionStringSettings connectionString)
            : base(connectionString)
        {
            InitSessionFactory();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the NHibernate transaction for the current context.
        /// </summary>
        protected override ITransaction ThreadTransaction
        {
            // The call context value wins over the request item, so a session set outside a
            // request stays visible when a request is also present.
            get
            {
                var transaction = CallContext.GetData(TRANSACTION_KEY) as ITransaction;
                if (IsInWebContext)
                {
                    return transaction ?? (ITransaction)HttpContext.Current.Items[TRANSACTION_KEY];
                }
                return transaction;
            }
            set
            {
                // Clearing null resets both stores so a stale value cannot survive in either.
                if (value == null)
                {
                    CallContext.SetData(TRANSACTION_KEY, null);
                    if (IsInWebContext)
                        HttpContext.Current.Items[TRANSACTION_KEY] = null;
                }
                else
                {
                    // A non-null value goes into the request items only when in a web request,
                    // otherwise into the call context.
                    if (IsInWebContext)
                    {
                        HttpContext.Current.Items[TRANSACTION_KEY] = value;
                    }
                    else
                        CallContext.SetData(TRANSACTION_KEY, value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the NHibernate session for the current context.
        /// </summary>
        protected override ISession ThreadSession
        {
            get
            {
                // Same lookup order as the transaction: call context first, then the current
                // request.
                var session = CallContext.GetData(SESSION_KEY) as ISession;
                if (IsInWebContext)
                {
                    return session ?? (ISession)HttpContext.Current.Items[SESSION_KEY];
                }
                return session;
            }
            set
            {
                if (value == null)
                {
                    CallContext.SetData(SESSION_KEY, null);
                    if (IsInWebContext)
                        HttpContext.Current.Items[SESSION_KEY] = null;
                }
                else
                {
                    if (IsInWebContext)
                    {
                        HttpContext.Current.Items[SESSION_KEY] = value;
                    }
                    else
                        CallContext.SetData(SESSION_KEY, value);
                }
            }
        }

        /// <summary>
        /// Verifies is there's an open session with the database.
        /// The session must be valid and the database connection estabilished.
        /// </summary>
        /// <returns>
        /// True if the session is estabilished and database connection opened.
        /// </returns>
        public bool HasOpenSession
        {
            // A session that exists but has been closed counts as not open.
            get { return (ThreadSession != null) && ThreadSession.IsOpen; }
        }



        #endregion

        #region Public methods
        public override void CommitTransaction()
        {
            CourierLogHelper.Debug<NHibernateGlobalSessionManager>("Committing transaction, IsInWebContext: {0}", () => IsInWebContext);
            base.CommitTransaction();
        }
        public override void CloseSession()
        {
            CourierLogHelper.Debug<NHibernateGlobalSessionManager>("Closing session, IsInWebContext: {0}", () => IsInWebContext);
            base.CloseSession();
        }

        private static bool IsInWebContext
        {
            // True whenever there is a current HttpContext, which decides which store is written.
            get { return (HttpContext.Current != null); }
        }
        #endregion
    }
}
