// Stand-in for the SQL CE 4 provider (System.Data.SqlServerCe), which no registry serves, working over SQLite
// (Mono.Data.Sqlite); written from its callers. The database file named by Data Source is a SQLite file.
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private string _connectionString = "";
        private SqliteConnection _inner;

        public SqlCeConnection() { }

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        internal SqliteConnection Inner => _inner;

        public override string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                if (State != ConnectionState.Closed) throw new InvalidOperationException("The connection is open.");
                _connectionString = value ?? "";
            }
        }

        public override string Database => "";

        public override string DataSource => _connectionString.Length == 0 ? "" : ResolvePath(_connectionString);

        public override string ServerVersion => Open(this)._inner.ServerVersion;

        public override ConnectionState State => _inner == null ? ConnectionState.Closed : _inner.State;

        protected override DbProviderFactory DbProviderFactory => SqlCeProviderFactory.Instance;

        public override void Open()
        {
            if (State != ConnectionState.Closed) throw new InvalidOperationException("The connection is already open.");
            _inner = new SqliteConnection(SqliteConnectionString(_connectionString, failIfMissing: true));
            try
            {
                _inner.Open();
            }
            catch (SqliteException e)
            {
                _inner.Dispose();
                _inner = null;
                throw new SqlCeException("The database file cannot be opened: " + DataSource + ". " + e.Message, e);
            }
            OnStateChange(new StateChangeEventArgs(ConnectionState.Closed, ConnectionState.Open));
        }

        public override void Close()
        {
            if (_inner == null) return;
            _inner.Dispose();
            _inner = null;
            OnStateChange(new StateChangeEventArgs(ConnectionState.Open, ConnectionState.Closed));
        }

        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException("SQL CE has one database per file.");
        }

        public new SqlCeTransaction BeginTransaction() => (SqlCeTransaction)BeginDbTransaction(IsolationLevel.Unspecified);

        public new SqlCeTransaction BeginTransaction(IsolationLevel isolationLevel) => (SqlCeTransaction)BeginDbTransaction(isolationLevel);

        // Serializable takes the write lock at once (BEGIN IMMEDIATE); every other level is SQL CE's default
        // read committed, a deferred transaction, so readers on other connections are not held up.
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            var level = isolationLevel == IsolationLevel.Serializable ? IsolationLevel.Serializable : IsolationLevel.ReadCommitted;
            var inner = SqlCeException.Wrap(() => Open(this)._inner.BeginTransaction(level));
            return new SqlCeTransaction(this, inner, level);
        }

        public new SqlCeCommand CreateCommand() => new SqlCeCommand { Connection = this };

        protected override DbCommand CreateDbCommand() => CreateCommand();

        public override DataTable GetSchema() => SqlCeException.Wrap(() => Open(this)._inner.GetSchema());

        public override DataTable GetSchema(string collectionName) => SqlCeException.Wrap(() => Open(this)._inner.GetSchema(collectionName));

        public override DataTable GetSchema(string collectionName, string[] restrictionValues) =>
            SqlCeException.Wrap(() => Open(this)._inner.GetSchema(collectionName, restrictionValues));

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        private static SqlCeConnection Open(SqlCeConnection c)
        {
            if (c.State != ConnectionState.Open) throw new InvalidOperationException("The connection is not open.");
            return c;
        }

        // The file path of Data Source: |DataDirectory| from the AppDomain's "DataDirectory" (else its base
        // directory), '\' turned to '/'. SQL CE-only keys (Flush Interval, Max Database Size, ...) are ignored.
        internal static string ResolvePath(string connectionString)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            string source = null;
            foreach (string key in builder.Keys)
            {
                var k = key.ToLowerInvariant();
                if (k.StartsWith("ssce:")) k = k.Substring(5);
                if (k == "data source" || k == "datasource") source = Convert.ToString(builder[key]);
            }
            if (string.IsNullOrWhiteSpace(source)) throw new ArgumentException("The connection string has no Data Source.");
            const string token = "|DataDirectory|";
            if (source.StartsWith(token, StringComparison.OrdinalIgnoreCase))
            {
                var dir = AppDomain.CurrentDomain.GetData("DataDirectory") as string;
                if (string.IsNullOrEmpty(dir)) dir = AppDomain.CurrentDomain.BaseDirectory;
                source = Path.Combine(dir, source.Substring(token.Length).TrimStart('\\', '/'));
            }
            return source.Replace('\\', '/');
        }

        // Guids as text (BinaryGUID=False), so guid parameters and guid literals in SQL compare alike; WAL and a
        // busy timeout, so several connections (sessions, the host's own) can read while one writes.
        internal static string SqliteConnectionString(string connectionString, bool failIfMissing) =>
            "Data Source=" + ResolvePath(connectionString) + ";BinaryGUID=False;Journal Mode=WAL;Default Timeout=30;FailIfMissing=" + failIfMissing;
    }
}
