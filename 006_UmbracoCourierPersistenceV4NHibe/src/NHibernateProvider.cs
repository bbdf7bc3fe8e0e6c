/*
 * Implements an item persistence provider that reaches the Umbraco database through NHibernate,
 * with one session and one transaction per provider instance on top of a static, lazily built
 * session factory. The factory is chosen from the configured connection string (MySQL, SQL CE or
 * SQL Server). It loads fluent mappings from each assembly holding an ItemCrud type whose
 * ItemCrudAttribute names this provider. Sessions are stored in a shared dictionary under
 * SessionKey, so OpenSession reuses one already stored for that key. Persisters reach the session
 * through the static GetCurrentSession, which looks the provider up by its fixed id; CloseSession
 * tears down the transaction, session and factory, so the next use rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core;
using System.Reflection;
using NHibernate;
using System.Xml.Linq;
using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;
using System.Data;
using Umbraco.Courier.Core.Helpers;

using ProviderModel = Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Persistence.V4.NHibernate.Helpers;
using Umbraco.Courier.Core.Diagnostics.Logging;

namespace Umbraco.Courier.Persistence.V4.NHibernate
{
	public class NHibernateProvider : ItemCrudProvider
	{
        /// <summary>
        /// Fixed id under which the provider is registered; Instance() looks the provider up by
        /// this value.
        /// </summary>
        private static Guid m_providerID = new Guid("e0474ca8-e73b-11df-9492-0800200c9a66");
		private ISession m_session = null;
		/// <summary>
		/// Static, so every instance shares one factory; it is built on first read of
		/// SessionFactory and set back to null by CloseSession.
		/// </summary>
		private static ISessionFactory m_sessionfactory = null;
		private ITransaction m_transaction = null;
        /// <summary>
        /// Sessions keyed by SessionKey: OpenSession adds entries and CloseSession removes them.
        /// Static, yet each constructor call assigns a new empty dictionary.
        /// </summary>
        private static Dictionary<string, ISession> sessions;

        /// <summary>
        /// Taken around adds to and removes from the sessions dictionary.
        /// </summary>
        private object m_sessionLockObj = new object();
        
		public NHibernateProvider()
		{
			Name = "Umbraco 4.x NHibernate persistence layer";
            Id = m_providerID;
			Description = "Uses NHibernate to interact with the Umbraco 4 database, to bypass the event model as well as provide support for transactions";
            RequiresHttpContext = false;
            sessions = new Dictionary<string, ISession>();
		}

        /// <summary>
        /// Holds the current NHibernate Session
        /// </summary>
        public ISession Session
        {
            // Reading the property opens a session when none is held, so callers need not call
            // OpenSession first.
            get
            {
                if (m_session == null)
                    OpenSession();
                return m_session;
            }
            set
            {
                m_session = value;
            }
        }

        /// <summary>
        /// Gets the current NHibernate Session Factory
        /// </summary>
        public ISessionFactory SessionFactory
        {
            get
            {
                if (m_sessionfactory == null)
                    m_sessionfactory = CreateSessionFactory();
                return m_sessionfactory;
            }
            set
            {
                m_sessionfactory = value;
            }
        }

        /// <summary>
        /// Gets the current NHibernate Transaction
        /// </summary>
        public ITransaction Transaction
        {
            // Reading this begins a transaction on demand, which may in turn open a session
            // through the Session getter.
            get
            {
                if (m_transaction == null)
                    BeginTransaction();

                return m_transaction;
            }
            set
            {
                m_transaction = value;
            }
        }


        /// <summary>
        /// Creates a new instance of an NHibernate Transaction
        /// </summary>
        public override void BeginTransaction()
        {
            // Only one transaction is held at a time; a call while one exists returns without
            // change.
            if (m_transaction == null)
            {
                m_transaction = Session.BeginTransaction();
            }
        }
        /// <summary>
        /// Shuts down the NHibernate Session
        /// </summary>
        public override void CloseSession()
        {
            // Teardown order is transaction, session, factory, then the dictionary entry, so
            // nothing is disposed while something built on it is still open.
            if (m_transaction != null)
            {
                m_transaction.Dispose();
                m_transaction = null;
                
            }
            // Each read of Session goes through its getter, which opens a session when the field
            // is null.
            if (Session != null && Session.IsOpen)
            {
                Session.Close();
            }
            if (Session != null)
            {
                Session.Dispose();
                Session = null;
            }

            SessionOpened = false;

            // The factory is static, so closing it here affects every instance that shares it.
            if (!SessionFactory.IsClosed)
                SessionFactory.Close();


            // Dropping the entry means a later OpenSession with the same key opens a fresh session
            // instead of getting back the closed one.
            if (sessions.ContainsKey(SessionKey))
            {
                lock (m_sessionLockObj)
                {
                    sessions.Remove(SessionKey);
                }
            }

            // Cleared so the SessionFactory getter builds a new factory on next use.
            SessionFactory = null;
        }

        /// <summary>
        /// Commits the NHibernate Transaction
        /// </summary>
        public override void CommitTransaction()
        {
            // Does nothing when no transaction was begun. The field is cleared afterwards, so a
            // later BeginTransaction starts a new transaction.
            if (m_transaction != null)
            {
                m_transaction.Commit();
                m_transaction.Dispose();
                m_transaction = null;
            }
        }

        /// <summary>
        /// Gets the current NHibernate Session
        /// </summary>
        /// <returns></returns>
        public static ISession GetCurrentSession()
        {
            // Uses the provider registered under m_providerID, not necessarily the instance a
            // caller holds.
            return NHibernateProvider.Instance().Session;
        }

        /// <summary>
        /// If they layer is correctly implemented Initialize SHOULD only be called once.
        /// </summary>
        public override void Initialize()
        {
            // Initialized is set before base.Initialize runs, so repeated calls reach the base
            // only once.
            if (!Initialized)
            {
                Initialized = true;
                base.Initialize();
            }
        }

        /// <summary>
        /// Rolls back the current NHibernate Transaction
        /// </summary>
        public override void Rollback()
        {
            // Does nothing unless both a session and a transaction are held; the field is cleared
            // so BeginTransaction can start a new one.
            if (m_session != null)
            {
                if (m_transaction != null)
                {
                    m_transaction.Rollback();
                    m_transaction.Dispose();
                    m_transaction = null;
                }
            }
        }

        /// <summary>
        /// Gets an instance of the NHibernateProvider
        /// </summary>
        /// <returns></returns>
        public static NHibernateProvider Instance()
        {
            // The as cast yields null if the provider registered under this id is not an
            // NHibernateProvider.
            return ((ProviderCollection<ItemCrudProvider>)ProviderModel.ItemPersistenceProviderCollection.Instance).GetProvider(m_providerID) as NHibernateProvider;
        }

        /// <summary>
        /// Opens a new NHibernate Session
        /// </summary>
        public override void OpenSession()
        {
            // Runs when SessionOpened is false or no session is held; otherwise the current
            // session is kept.
            if (!SessionOpened || m_session == null)
            {
                // Configure the logging
                log4net.Config.XmlConfigurator.Configure();

                SessionOpened = true;
                lock (m_sessionLockObj)
                {
                    // Under the lock, a session stored for SessionKey is reused, so providers with
                    // the same key share one ISession; otherwise a new one is opened from the
                    // factory, which is built here if absent.
                    if (!sessions.ContainsKey(SessionKey))
                    {
                        sessions.Add(SessionKey, SessionFactory.OpenSession());
                        Session = sessions[SessionKey];
                    }
                    else
                    {
                        Session = sessions[SessionKey];
                    }
                }
            }
        }


		/// <summary>
        /// Creates an instance of an NHibernate Session Factory
		/// </summary>
		/// <returns></returns>
		private static ISessionFactory CreateSessionFactory()
		{
			// Chosen by case-insensitive substring. For "server=x;datalayer=MySql;database=y",
			// "datalayer=mysql;" is removed and "server=x;database=y" goes to MySQL. A string
			// containing "sqlce4umbraco" is not used at all; the fixed Umbraco.sdf in the data
			// directory is opened. Anything else is treated as SQL Server.
			string connectionstring = Umbraco.Courier.Core.Settings.dbConn;

			if (connectionstring.ToLower().Contains("datalayer=mysql"))
                return GetMySqlSessionFactory(Umbraco.Courier.Core.Extensions.Replace(connectionstring, "datalayer=mysql;", "", StringComparison.OrdinalIgnoreCase));
            else if (connectionstring.ToLower().Contains("sqlce4umbraco"))
                return GetMSSqlCESessionFactory("Data Source=|DataDirectory|Umbraco.sdf");
            else
				return GetMSSqlSessionFactory(connectionstring);
		}
		/// <summary>
		/// Gets a MySql compatible NHibernate Session Factory
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
		private static ISessionFactory GetMySqlSessionFactory(string connectionString)
		{
			// Like the other builders it uses the Castle proxy factory and the mappings from
			// getProviderAssemblies; only this one adds the hbm2ddl.keywords property.
			return Fluently.Configure()
                    .Database(MySQLConfiguration.Standard
                      .ConnectionString(c => c.Is(connectionString)))
                       .ProxyFactoryFactory("NHibernate.ByteCode.Castle.ProxyFactoryFactory, NHibernate.ByteCode.Castle")
                   .Mappings(m => {
                       foreach (System.Reflection.Assembly a in getProviderAssemblies())
                           m.FluentMappings.AddFromAssembly(a);
                       })
                   .ExposeConfiguration(c => c.Properties.Add("hbm2ddl.keywords", "none")) // To support MySql keywords
                   .BuildSessionFactory();
		}

		/// <summary>
		/// Gets a MSSql compatible NHibernate Session Factory.This can also be used with 2008 instances if required.
		/// </summary>
		/// <param name="connectionString"></param>
		/// <returns></returns>
        private static ISessionFactory GetMSSqlSessionFactory(string connectionString)
		{
			// SQL Server 2005 dialect with read-committed isolation; ShowSql makes NHibernate
			// output every SQL statement it issues.
			return Fluently.Configure()
                    .Database(MsSqlConfiguration.MsSql2005
                    .IsolationLevel(IsolationLevel.ReadCommitted)
                      .ConnectionString(c => c.Is(connectionString))
                    .ShowSql())
                       .ProxyFactoryFactory("NHibernate.ByteCode.Castle.ProxyFactoryFactory, NHibernate.ByteCode.Castle")
                   .Mappings(m => 
                   {
                       foreach (System.Reflection.Assembly a in getProviderAssemblies())
                           m.FluentMappings.AddFromAssembly(a);
                           
                   })
                   .BuildSessionFactory();
		}
        
        /// <summary>
        /// Gets an SqlServerCE compatible NHibernate Session Factory
        /// </summary>
        /// <param name="connectionString"></param>
        /// <returns></returns>
        private static ISessionFactory GetMSSqlCESessionFactory(string connectionString)
        {
            // Receives the fixed data-directory path from CreateSessionFactory, not the configured
            // connection string.
            return Fluently.Configure()
                    .Database(MsSqlCeConfiguration.Standard
                      .ConnectionString(c => c.Is(connectionString)))
                       .ProxyFactoryFactory("NHibernate.ByteCode.Castle.ProxyFactoryFactory, NHibernate.ByteCode.Castle")
                   .Mappings(m =>
                   {
                       foreach (System.Reflection.Assembly a in getProviderAssemblies())
                           m.FluentMappings.AddFromAssembly(a);

                   })
                   .BuildSessionFactory();
        }



        /// <summary>
        /// Scans the AppDomain for any Assemblies that have a ItemProvider that uses the NHibernateProvider
        /// This is to allow other Teams to extend the NHibernateProvider by adding in new ItemProviders
        /// </summary>
        /// <returns>List of Assemblies to scan for mappings</returns>
        static List<System.Reflection.Assembly> getProviderAssemblies()
        {
            // Each assembly is added once, in the order its first matching ItemCrud type is found;
            // the persisters in this project carry such attributes, so their assembly is included.
            List<System.Reflection.Assembly> assemblies = new List<System.Reflection.Assembly>();

            foreach (Type itemType in TypeFinder.FindClassesOfType<ItemCrud>(false, false))
            {
                // Only the ItemCrudAttribute is asked for, wherever it stands among the attributes.
                object[] attrs = itemType.GetCustomAttributes(typeof(ItemCrudAttribute), false);
                // Only the first returned attribute is checked; the is test guards the cast below.
                if (attrs.Length > 0 && attrs[0] is ItemCrudAttribute)
                {
                    ItemCrudAttribute attr = (ItemCrudAttribute)attrs[0];
                    if (attr.ItemPersistenceProvider == typeof(NHibernateProvider))
                    {
                        if (!assemblies.Contains(itemType.Assembly))
                            assemblies.Add(itemType.Assembly);
                    }
                }
            }
            return assemblies;
        }

        public override int GetNodeId(Guid uniqueId)
        {
            // A failed lookup is logged to RevisionLog and returned as 0 instead of thrown, so
            // callers must treat 0 as not found.
            EntityClasses.UmbracoNode node = CmsNodeHelper.GetNode(uniqueId, GetCurrentSession());
            if (node == null)
            {
                RevisionLog.Instance.Error(this, "PersistenceManager", "Could not resolve: " + uniqueId.ToString() + " To a nodeId");
                return 0;
            }
            return node.Id;
        }

        public override int GetNodeId(Guid uniqueId, Guid nodeObjectType)
        {
            // Same as the overload above, with the lookup also filtered by node object type.
            EntityClasses.UmbracoNode node = CmsNodeHelper.GetNode(uniqueId, nodeObjectType, GetCurrentSession());
            if (node == null)
            {
                RevisionLog.Instance.Error(this, "PersistenceManager", "Could not resolve: " + uniqueId.ToString() + " To a nodeId");
                return 0;
            }
            return node.Id;
        }

        public override Guid GetUniqueId(int nodeId)
        {
            // Guid.Empty is returned both for a missing node and for a node with no unique id,
            // after logging.
            EntityClasses.UmbracoNode node = CmsNodeHelper.GetNode(nodeId, GetCurrentSession());
            if (node == null || node.UniqueId == null)
            {
                RevisionLog.Instance.Error(this, "PersistenceManager", "Could not resolve: " + nodeId.ToString() + " To a uniqueID");
                return Guid.Empty;
            }
            return node.UniqueId.Value;
        }

        public override Guid GetUniqueId(int nodeId, Guid nodeObjectType)
        {
            // Same as the overload above, with the lookup also filtered by node object type.
            EntityClasses.UmbracoNode node = CmsNodeHelper.GetNode(nodeId, nodeObjectType, GetCurrentSession());
            if (node == null || node.UniqueId == null)
            {
                RevisionLog.Instance.Error(this, "PersistenceManager", "Could not resolve: " + nodeId.ToString() + " To a uniqueID");
                return Guid.Empty;
            }
            return node.UniqueId.Value;
        }

        /// <summary>
        /// Empty body: log calls made through this provider record nothing.
        /// </summary>
        public override void Log(string type, string comment)
        {
            
        }

	}
}
