// Stand-in for the SQL CE 4 provider (System.Data.SqlServerCe), which no registry serves, working over SQLite
// (Mono.Data.Sqlite); written from its callers. Errors of the SQLite engine surface as SqlCeException.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    [Serializable]
    public class SqlCeException : DbException
    {
        internal SqlCeException(string message, Exception inner = null) : base(message, inner)
        {
            if (inner is SqliteException e) NativeError = (int)e.ErrorCode;
        }

        // The SQLite result code of the failure (0 when it did not come from SQLite).
        public int NativeError { get; }

        internal static T Wrap<T>(Func<T> action)
        {
            try
            {
                return action();
            }
            catch (SqliteException e)
            {
                throw new SqlCeException(e.Message, e);
            }
        }
    }
}
