// Stand-in for the SQL CE 4 provider (System.Data.SqlServerCe), which no registry serves, working over SQLite
// (Mono.Data.Sqlite); written from its callers. CommandText stays as given; it is translated (SqlCeDialect)
// each time the command runs. Several statements in one text all run.
using System;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private readonly SqlCeParameterCollection _parameters = new SqlCeParameterCollection();

        public SqlCeCommand() { }

        public SqlCeCommand(string commandText) : this(commandText, null, null) { }

        public SqlCeCommand(string commandText, SqlCeConnection connection) : this(commandText, connection, null) { }

        public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
        {
            CommandText = commandText;
            Connection = connection;
            Transaction = transaction;
        }

        public override string CommandText { get; set; } = "";

        public override int CommandTimeout { get; set; } = 30;

        public override CommandType CommandType { get; set; } = CommandType.Text;

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        public new SqlCeConnection Connection { get; set; }

        public new SqlCeTransaction Transaction { get; set; }

        public new SqlCeParameterCollection Parameters => _parameters;

        protected override DbConnection DbConnection
        {
            get { return Connection; }
            set { Connection = (SqlCeConnection)value; }
        }

        protected override DbTransaction DbTransaction
        {
            get { return Transaction; }
            set { Transaction = (SqlCeTransaction)value; }
        }

        protected override DbParameterCollection DbParameterCollection => _parameters;

        public new SqlCeParameter CreateParameter() => new SqlCeParameter();

        protected override DbParameter CreateDbParameter() => CreateParameter();

        public override void Cancel() { }

        /// <summary>
        /// Prepare does nothing in this stub, and the command is translated and built anew on every
        /// run, whereas SQL CE compiles a prepared version of the command.
        /// </summary>
        public override void Prepare() { }

        public override int ExecuteNonQuery()
        {
            using (var c = Build()) return SqlCeException.Wrap(() => c.ExecuteNonQuery());
        }

        public override object ExecuteScalar()
        {
            using (var c = Build()) return SqlCeException.Wrap(() => c.ExecuteScalar());
        }

        public new SqlCeDataReader ExecuteReader() => (SqlCeDataReader)ExecuteDbDataReader(CommandBehavior.Default);

        public new SqlCeDataReader ExecuteReader(CommandBehavior behavior) => (SqlCeDataReader)ExecuteDbDataReader(behavior);

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            var c = Build();
            try
            {
                var reader = SqlCeException.Wrap(() => c.ExecuteReader(behavior & ~CommandBehavior.CloseConnection));
                return new SqlCeDataReader(reader, c, (behavior & CommandBehavior.CloseConnection) != 0 ? Connection : null);
            }
            catch
            {
                c.Dispose();
                throw;
            }
        }

        private SqliteCommand Build()
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("The command needs an open connection.");
            if (CommandType == CommandType.StoredProcedure) throw new NotSupportedException("SQL CE has no stored procedures.");
            var c = Connection.Inner.CreateCommand();
            c.CommandText = CommandType == CommandType.TableDirect ? "SELECT * FROM [" + CommandText + "]" : SqlCeDialect.Translate(CommandText);
            c.CommandTimeout = CommandTimeout;
            if (Transaction != null && !Transaction.Done) c.Transaction = Transaction.Inner;
            foreach (SqlCeParameter p in _parameters) c.Parameters.Add(p.ToSqlite());
            return c;
        }
    }
}
