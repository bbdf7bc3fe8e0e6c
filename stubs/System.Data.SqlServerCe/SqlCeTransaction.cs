// Stand-in for the SQL CE 4 provider (System.Data.SqlServerCe), which no registry serves, working over SQLite
// (Mono.Data.Sqlite); written from its callers.
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;
        private readonly IsolationLevel _isolationLevel;

        internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner, IsolationLevel isolationLevel)
        {
            _connection = connection;
            Inner = inner;
            _isolationLevel = isolationLevel;
        }

        internal SqliteTransaction Inner { get; }

        // Committed, rolled back or disposed: commands no longer run inside it.
        internal bool Done { get; private set; }

        public override IsolationLevel IsolationLevel => _isolationLevel;

        protected override DbConnection DbConnection => Done ? null : _connection;

        public override void Commit()
        {
            SqlCeException.Wrap(() => { Inner.Commit(); return 0; });
            Done = true;
        }

        public override void Rollback()
        {
            SqlCeException.Wrap(() => { Inner.Rollback(); return 0; });
            Done = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !Done)
            {
                Done = true;
                Inner.Dispose(); // rolls back what was not committed
            }
            base.Dispose(disposing);
        }
    }
}
