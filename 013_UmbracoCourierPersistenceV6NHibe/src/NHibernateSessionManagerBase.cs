/*
 * Builds one NHibernate session factory from the umbracoDbDSN connection string and serves
 * sessions and transactions from it, leaving it to subclasses to decide where the current session
 * and transaction are kept. The connection string comes from a constructor argument or
 * ConfigurationManager; if the configured value is the literal empty default, web.config is read
 * directly instead. The provider name selects an MS SQL, MySQL or SQL CE configuration, with
 * mappings loaded from the assemblies of ItemCrud classes bound to NHibernateProvider. GetSession
 * opens a session lazily and stores it in ThreadSession. Commit clears the stored transaction,
 * while Rollback clears it and also closes the session.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using NHibernate;
using NHibernate.Connection;
using Umbraco.Core;
using Umbraco.Core.Persistence;
using Umbraco.Courier.Core;
using Umbraco.Courier.Core.Diagnostics;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Persistence.V6.NHibernate
{
    public abstract class NHibernateSessionManagerBase
    {

        #region constants and variables
        public const string UmbracoConnectionStringName = "umbracoDbDSN";
        /// <summary>
        /// This is the default connection string value that Umbraco usually installs with
        /// </summary>
        private const string EmptyConnectionString = "Server=;Database=;User ID=;Password=";
        /// <summary>
        /// Stays null until EnsureConnectionString resolves it, unless the constructor supplied it;
        /// once it is non-null, no further lookup happens.
        /// </summary>
        private ConnectionStringSettings _connectionString = null;
        /// <summary>
        /// Passed to every session opened after registration; sessions that are already stored keep
        /// being reused without it.
        /// </summary>
        private IInterceptor _interceptor = null;

        /// <summary>
        /// Subclasses choose the storage behind these two slots; the base class treats null in a
        /// slot as "none yet" and writes null to clear it.
        /// </summary>
        protected abstract ITransaction ThreadTransaction { get; set; }
        protected abstract ISession ThreadSession { get; set; }
        #endregion

        #region public properties

        /// <summary>
        /// Null until InitSessionFactory builds it or a subclass assigns it; GetSession
        /// dereferences it whenever no session is stored.
        /// </summary>
        protected ISessionFactory SessionFactory { get; set; }
        #endregion


        #region constructor
        protected NHibernateSessionManagerBase()
        {

        }
        /// <summary>
        /// With a settings object supplied here, EnsureConnectionString returns true straight away
        /// and skips the configuration lookup.
        /// </summary>
        protected NHibernateSessionManagerBase(ConnectionStringSettings connectionString)
        {
            _connectionString = connectionString;
        }
        #endregion

        #region public methods


        /// <summary>
        /// Does nothing once a factory exists or when no connection string is found, so
        /// SessionFactory can stay null. A provider name other than the three handled throws.
        /// </summary>
        protected void InitSessionFactory()
        {
            // The null check and the factory build are timed together as one debug benchmark
            // scope.
            using (CourierBenchmark.DebugDuration<NHibernateSessionManager>("Loading factory"))
            {
                //this sessionFactory is 'null' when instantiated from the database upgrade helper context since it is not
                // possible sometimes to create a sessionFactory until an upgrade occurs
                if (SessionFactory == null && EnsureConnectionString())
                {
                    // Provider names are matched exactly, with case-sensitive string equality.
                    if (_connectionString.ProviderName == "System.Data.SqlClient")
                    {
                        SessionFactory = GetMsSqlSessionFactory(_connectionString.ConnectionString);
                    }
                    else if (_connectionString.ProviderName == "MySql.Data.MySqlClient")
                    {
                        SessionFactory = GetMySqlSessionFactory(_connectionString.ConnectionString);
                    }
                    else if (_connectionString.ProviderName == "System.Data.SqlServerCe.4.0")
                    {
                        SessionFactory = GetMsSqlCeSessionFactory(_connectionString.ConnectionString);
                    }
                    else
                    {
                        // an unknown provider would leave no factory and fail later at the first GetSession
                        throw new InvalidOperationException("Unsupported providerName for umbracoDbDSN: " + _connectionString.ProviderName);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false only when ConfigurationManager has no entry under the name; a supplied or
        /// resolved value returns true without checking its content.
        /// </summary>
        private bool EnsureConnectionString()
        {
            if (_connectionString == null)
            {
                // First try to get the connection string from the global ConfigurationManager
                _connectionString = ConfigurationManager.ConnectionStrings[UmbracoConnectionStringName];

                // If the app is not configured yet, settings will be empty - go read the settings from the config file
                if (_connectionString != null)
                {
                    // This is an ordinal, exact comparison, so only the literal default string
                    // triggers reading web.config; any variation in spacing counts as a configured
                    // value.
                    if (_connectionString.ConnectionString.Equals(EmptyConnectionString))
                        _connectionString = GetConnectionStringFromConfig();
                }
                else
                {
                    CourierLogHelper.Warn<NHibernateSessionManager>("No connection string found by name umbracoDbDSN");
                    return false;
                }
            }

            // At this point, we should have a connection string
            return true;
        }

        private ConnectionStringSettings GetConnectionStringFromConfig()
        {
            string fileName;

            // The path is built from the AppDomain base directory, so web.config must sit in the
            // application root.
            fileName = string.Format("{0}/web.config", AppDomain.CurrentDomain.BaseDirectory);

            // Open web.config
            var xdoc = XDocument.Load(fileName, LoadOptions.PreserveWhitespace);
            // Single throws if the document contains no connectionStrings element or more than
            // one.
            var connectionStrings = xdoc.Root.DescendantsAndSelf("connectionStrings").Single();

            // Find umbracoDbDSN key
            var setting =
                connectionStrings.Descendants("add")
                                 .FirstOrDefault(s => s.Attribute("name").Value == UmbracoConnectionStringName);

            // If no add element carries the name, setting is null and this line throws; a missing
            // connectionString or providerName attribute throws the same way.
            var connectionString = setting.Attribute("connectionString").Value;
            string providerName = setting.Attribute("providerName").Value;

            return new ConnectionStringSettings(UmbracoConnectionStringName, connectionString, providerName);
        }

        public void RegisterInterceptor(IInterceptor interceptor)
        {
            // A second registration throws, but registering null first leaves the field null, so a
            // later call can still register a real interceptor.
            if (_interceptor != null)
            {
                throw new InvalidOperationException("An interceptor has already been registered");
            }

            _interceptor = interceptor;
        }






        /// <summary>
        /// Virtual so a subclass can add work around each retrieval; the global manager resets its
        /// idle timer here.
        /// </summary>
        public virtual ISession GetSession()
        {
            return GetSession(_interceptor);
        }

        private ISession GetSession(IInterceptor interceptor)
        {
            // Only null triggers a new session; a stored session that has been closed is returned
            // as it is.
            ISession session = ThreadSession;

            if (session == null)
            {
                if (interceptor != null)
                {
                    session = SessionFactory.OpenSession(interceptor);
                }
                else
                {
                    session = SessionFactory.OpenSession();
                }
                // Explicitly set flush mode on session
                session.FlushMode = FlushMode.Commit;
                ThreadSession = session;
            }

            return session;
        }

        public virtual void CloseSession()
        {
            // Both slots are cleared before Close, so a later GetSession opens a fresh session
            // even if Close throws; the stored transaction is dropped without rollback or dispose.
            ISession session = ThreadSession;
            ThreadSession = null;
            ThreadTransaction = null;

            if (session != null && session.IsOpen)
            {
                session.Close();
            }
        }

        public virtual void BeginTransaction()
        {
            ITransaction transaction = ThreadTransaction;

            // An existing transaction is kept regardless of its state, so a second
            // BeginTransaction does not start a new one.
            if (transaction == null)
            {
                // Goes through GetSession, so the session is opened and stored first when none
                // exists.
                transaction = GetSession().BeginTransaction();
                ThreadTransaction = transaction;
            }
        }

        public virtual void CommitTransaction()
        {
            ITransaction transaction = ThreadTransaction;
            // Does nothing if there is no transaction or it is inactive; an inactive transaction
            // stays in the slot.
            if (transaction != null && transaction.IsActive)
            {
                try
                {
                    if (transaction != null && !transaction.WasCommitted && !transaction.WasRolledBack)
                    {
                        transaction.Commit();
                        // The slot is cleared only after a successful commit, so the next
                        // BeginTransaction starts a new transaction.
                        ThreadTransaction = null;
                    }
                }
                catch (Exception)
                {
                    // On a commit failure this rolls back, clears the transaction and closes the
                    // session, then rethrows the original exception.
                    RollbackTransaction();
                    throw;
                }
            }  
        }

        public virtual void RollbackTransaction()
        {
            ITransaction transaction = ThreadTransaction;

            try
            {
                // The slot is cleared before the rollback attempt, so even a failing rollback
                // leaves no transaction stored.
                ThreadTransaction = null;
                if (transaction != null && !transaction.WasCommitted && !transaction.WasRolledBack && transaction.IsActive)
                {
                    transaction.Rollback();
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // The session is closed whether or not rollback succeeded, so work after a
                // rollback runs in a new session.
                CloseSession();
            }
        }
      
        /// <summary>
        /// Used only by the MS SQL factory; each connection is opened through OpenWithRetry instead
        /// of a plain open.
        /// </summary>
        private class DriverConnectionRetryProvider : DriverConnectionProvider
        {
            public override System.Data.Common.DbConnection GetConnection()
            {
                var conn = Driver.CreateConnection();

                try
                {
                    // open connection with retry
                    conn.ConnectionString = ConnectionString;
                    conn.OpenWithRetry();
                }
                catch (Exception)
                {
                    // If setting the string or opening fails, the connection is disposed before
                    // the exception propagates, so no half-open connection leaks.
                    if (conn != null)
                        conn.Dispose();
                    throw;
                }

                return conn;
            }
        }

        private static ISessionFactory GetMySqlSessionFactory(string connectionString)
        {
            // Batches up to 50 statements, and setting hbm2ddl.keywords to none stops NHibernate
            // from reading database keywords for automatic quoting.
            ISessionFactory factory = Fluently.Configure()
                .Database(
                    MySQLConfiguration.Standard.ConnectionString(c => c.Is(connectionString))
                        .AdoNetBatchSize(50)
                ).Mappings(m =>
                {
                    foreach (Assembly providerAssembly in GetProviderAssemblies())
                        m.FluentMappings.AddFromAssembly(providerAssembly);
                }
                ).ExposeConfiguration(c =>
                {
                    c.Properties.Add("hbm2ddl.keywords", "none");
                })
                .BuildSessionFactory();

            return factory;
        }

        private static ISessionFactory GetMsSqlSessionFactory(string connectionString)
        {
            // SQL Server 2008 dialect with ReadCommitted isolation and the retrying connection
            // provider.
            ISessionFactory factory = Fluently.Configure()
                    .Database(
                        MsSqlConfiguration.MsSql2008
                            .IsolationLevel(System.Data.IsolationLevel.ReadCommitted)
                            .ConnectionString(c => c.Is(connectionString))
                            .Provider<DriverConnectionRetryProvider>()   
                            .AdoNetBatchSize(50)
                    ).Mappings(m =>
                    {
                        foreach (Assembly providerAssembly in GetProviderAssemblies())
                            m.FluentMappings.AddFromAssembly(providerAssembly);

                    }).BuildSessionFactory();

            return factory;
        }

        private static ISessionFactory GetMsSqlCeSessionFactory(string connectionString)
        {
            // Unlike the MS SQL factory, this one sets neither an isolation level nor the retrying
            // provider.
            ISessionFactory factory = Fluently.Configure()
                .Database(
                    MsSqlCeConfiguration.Standard.ConnectionString(c => c.Is(connectionString))
                        .AdoNetBatchSize(50)
                ).Mappings(m =>
                {
                    foreach (Assembly providerAssembly in GetProviderAssemblies())
                        m.FluentMappings.AddFromAssembly(providerAssembly);
                })
                .BuildSessionFactory();

            return factory;
        }

        /// <summary>
        /// Collects, without duplicates, the assemblies of ItemCrud classes whose ItemCrudAttribute
        /// names NHibernateProvider. Fluent mappings are loaded
        /// only from these assemblies.
        /// </summary>
        private static IEnumerable<Assembly> GetProviderAssemblies()
        {
            var providerAssemblies = new List<Assembly>();

            foreach (var itemCrud in TypeFinder.FindClassesOfType<ItemCrud>())
            {
                object[] attributes = itemCrud.GetCustomAttributes(typeof(ItemCrudAttribute), false);
                // Only the first attribute is examined, and inherit is false, so attributes
                // declared on base classes are ignored.
                if (attributes.Length > 0 && attributes[0] is ItemCrudAttribute)
                {
                    ItemCrudAttribute att = (ItemCrudAttribute)attributes[0];
                    // This is exact type equality, so an attribute that names a subclass of
                    // NHibernateProvider does not match.
                    if (att.ItemPersistenceProvider == (typeof(NHibernateProvider)))
                    {
                        // Contains keeps entries unique: three matching ItemCrud classes in one
                        // assembly yield a single entry, so its mappings are added once.
                        if (providerAssemblies.Contains(itemCrud.Assembly) == false)
                            providerAssemblies.Add(itemCrud.Assembly);
                    }

                }
            }

            return providerAssemblies;
        } 
        #endregion

    }
}
