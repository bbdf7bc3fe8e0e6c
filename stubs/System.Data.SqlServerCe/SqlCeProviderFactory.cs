// Stand-in for the SQL CE 4 provider (System.Data.SqlServerCe), which no registry serves, working over SQLite
// (Mono.Data.Sqlite); written from its callers. The site registers this factory in system.data/DbProviderFactories
// under the invariant name System.Data.SqlServerCe.4.0; DbProviderFactories reads the static Instance field.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection() => new SqlCeConnection();

        public override DbCommand CreateCommand() => new SqlCeCommand();

        public override DbParameter CreateParameter() => new SqlCeParameter();

        public override DbDataAdapter CreateDataAdapter() => new SqlCeDataAdapter();

        public override DbConnectionStringBuilder CreateConnectionStringBuilder() => new DbConnectionStringBuilder();
    }

    public sealed class SqlCeDataAdapter : DbDataAdapter
    {
        public SqlCeDataAdapter() { }

        public SqlCeDataAdapter(SqlCeCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection connection)
            : this(new SqlCeCommand(selectCommandText, connection)) { }
    }
}
