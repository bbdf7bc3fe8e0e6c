using System;
using System.Configuration;
using System.IO;
using Umbraco.Core;
using Umbraco.Core.Persistence;
using Umbraco.Courier.Core;

namespace Umbraco.Courier.Persistence.V6.NHibernate.Tests
{
    /// <summary>
    /// Two environments: A is the stand-in host's own database (HostFixture), B a second new database
    /// with the host's schema. Each has its own session manager; work runs in one session + transaction.
    /// </summary>
    public class Environments : IDisposable
    {
        public readonly HostFixture Host = new HostFixture();
        public readonly NHibernateSessionManager A, B;

        public Environments()
        {
            var site = Path.Combine(Host.Folder, "site");
            Directory.CreateDirectory(Path.Combine(site, "config"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "site", "config", "courier.config"), Path.Combine(site, "config", "courier.config"));
            Context.Current.BaseDirectory = site;

            var fileB = Path.Combine(Host.Folder, "B.sdf");
            new UmbracoDatabase("Data Source=" + fileB, "System.Data.SqlServerCe.4.0").CreateDatabaseSchema(false);
            A = new NHibernateSessionManager(Settings("Umbraco.sdf"));
            B = new NHibernateSessionManager(Settings("B.sdf"));
        }

        private ConnectionStringSettings Settings(string file)
        {
            return new ConnectionStringSettings("umbracoDbDSN", "Data Source=" + Path.Combine(Host.Folder, file), "System.Data.SqlServerCe.4.0");
        }

        /// <summary>Runs the work in a new execution context over the environment's provider, then commits.</summary>
        public T Run<T>(NHibernateSessionManager env, Func<NHibernateProvider, T> work)
        {
            var provider = new NHibernateProvider(env);
            new ExecutionContext(Context.Current.Settings, provider);
            var key = Guid.NewGuid().ToString();
            provider.OpenSession(key);
            provider.BeginTransaction(key);
            try
            {
                var result = work(provider);
                provider.CommitTransaction(key);
                return result;
            }
            catch
            {
                provider.Rollback(key);
                throw;
            }
            finally
            {
                provider.CloseSession(key);
            }
        }

        public void Dispose() { Host.Dispose(); }
    }
}
