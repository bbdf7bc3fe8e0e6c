using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using Umbraco.Core;
using Umbraco.Courier.Core;
using Umbraco.Courier.Persistence.V6.NHibernate;
using ExecutionContext = Umbraco.Courier.Core.ExecutionContext;

namespace Umbraco.Courier.RepositoryProviders.Tests
{
    /// <summary>
    /// Two environments on the test site: A is the shared stand-in host's database (HostFixture),
    /// B a second database with the host's schema. An environment is the host's ApplicationContext
    /// (what the event providers act on) plus an NHibernate session manager over its connection
    /// string (what the persisters act on) — the 013 tests' way, through the same internal
    /// constructors (NHibernateSessionManager(ConnectionStringSettings), NHibernateProvider(manager)),
    /// reached by reflection as they are internal to 013. Both site folders are the one TestSite.
    /// </summary>
    public class TwoEnvironments
    {
        public readonly Env A, B;

        public TwoEnvironments(HostFixture host)
        {
            TestSite.Init();
            var fileB = Path.Combine(host.Folder, "B.sdf");
            var dbB = new DatabaseContext("Data Source=" + fileB, "System.Data.SqlServerCe.4.0");
            dbB.Database.CreateDatabaseSchema(false);
            A = new Env("A", ApplicationContext.Current, Path.Combine(host.Folder, "Umbraco.sdf"));
            B = new Env("B", new ApplicationContext(dbB), fileB);
        }

        public class Env
        {
            public readonly string Name;
            public readonly ApplicationContext Host;
            private readonly NHibernateSessionManager _sessions;

            public Env(string name, ApplicationContext host, string file)
            {
                Name = name;
                Host = host;
                _sessions = (NHibernateSessionManager)Activator.CreateInstance(typeof(NHibernateSessionManager), BindingFlags.Instance | BindingFlags.NonPublic, null,
                    new object[] { new ConnectionStringSettings("umbracoDbDSN", "Data Source=" + file, "System.Data.SqlServerCe.4.0") }, null);
            }

            public global::Umbraco.Core.Persistence.Database Db { get { return Host.DatabaseContext.Database; } }

            /// <summary>
            /// Switches the host to this environment and returns a new execution context over its
            /// database. Dispose the context before switching to the other environment.
            /// </summary>
            public ExecutionContext Enter()
            {
                ApplicationContext.Current = Host;
                var provider = (NHibernateProvider)Activator.CreateInstance(typeof(NHibernateProvider), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { _sessions }, null);
                // both managers keep the session in the same call-context slot: a session still
                // open here would make this provider "nested" in the other environment's session
                if (provider.IsNested)
                    throw new InvalidOperationException("a session of the other environment is still open");
                return new ExecutionContext(Context.Current.Settings, provider);
            }

            /// <summary>Runs the work on this environment in one session and transaction.</summary>
            public T Run<T>(Func<ItemCrudProvider, T> work)
            {
                var host = ApplicationContext.Current;
                try
                {
                    return RunIn(work);
                }
                finally
                {
                    ApplicationContext.Current = host;
                }
            }

            private T RunIn<T>(Func<ItemCrudProvider, T> work)
            {
                using (var ctx = Enter())
                {
                    var p = ctx.DatabasePersistence;
                    var key = Guid.NewGuid().ToString();
                    p.OpenSession(key);
                    p.BeginTransaction(key);
                    try
                    {
                        var result = work(p);
                        p.CommitTransaction(key);
                        return result;
                    }
                    catch
                    {
                        p.Rollback(key);
                        throw;
                    }
                    finally
                    {
                        p.CloseSession(key);
                    }
                }
            }

            /// <summary>The persister's RetrieveItem for the runtime type of the item.</summary>
            public Item Retrieve(Item like)
            {
                var retrieve = typeof(ItemCrudProvider).GetMethod("RetrieveItem").MakeGenericMethod(like.GetType());
                return Run(p => (Item)retrieve.Invoke(p, new object[] { like.ItemId }));
            }
        }
    }
}
