// Stand-in for the SQL CE 4 provider (System.Data.SqlServerCe), which no registry serves, working over SQLite
// (Mono.Data.Sqlite); written from its callers (012 UmbracoDbHelper creates the database file with it).
using System;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine : IDisposable
    {
        public SqlCeEngine() { }

        public SqlCeEngine(string connectionString)
        {
            LocalConnectionString = connectionString;
        }

        public string LocalConnectionString { get; set; }

        // Creates the empty database file; its folder must exist and the file must not.
        public void CreateDatabase()
        {
            var path = SqlCeConnection.ResolvePath(LocalConnectionString ?? "");
            if (File.Exists(path)) throw new SqlCeException("The database file already exists: " + path);
            using (var c = new SqliteConnection(SqlCeConnection.SqliteConnectionString(LocalConnectionString, failIfMissing: false)))
                SqlCeException.Wrap(() => { c.Open(); return 0; });
        }

        public void Dispose() { }
    }
}
