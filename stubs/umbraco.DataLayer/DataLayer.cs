// Stand-in for the CMS host's legacy data layer (umbraco.DataLayer): ADO.NET over the connection string's
// provider (the SQL CE stand-in in this program). Not the host itself; only the members the parts call.
using System;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace umbraco.DataLayer
{
    public interface IParameter
    {
        string ParameterName { get; }
        object Value { get; }
    }

    public interface IRecordsReader : IDisposable
    {
        bool Read();
        string GetString(string fieldName);
    }

    public interface ISqlHelper : IDisposable
    {
        string ConnectionString { get; }
        IParameter CreateParameter(string parameterName, object value);
        int ExecuteNonQuery(string commandText, params IParameter[] parameters);
        T ExecuteScalar<T>(string commandText, params IParameter[] parameters);
        IRecordsReader ExecuteReader(string commandText, params IParameter[] parameters);
    }

    public static class DataLayerHelper
    {
        /// <summary>A helper over the SQL CE provider (the program's only database engine).</summary>
        public static ISqlHelper CreateSqlHelper(string connectionString)
        {
            // This stub always uses the SQL CE provider, whatever the connection string holds,
            // whereas the library's helper chooses its provider from the connection string.
            return new SqlHelper(connectionString, "System.Data.SqlServerCe.4.0");
        }
    }

    /// <summary>Opens one connection per helper; @name parameters.</summary>
    public class SqlHelper : ISqlHelper
    {
        private readonly DbProviderFactory _factory;
        private DbConnection _connection;

        public SqlHelper(string connectionString, string providerName)
        {
            ConnectionString = connectionString;
            try { _factory = DbProviderFactories.GetFactory(providerName); }
            catch (ArgumentException) { _factory = System.Data.SqlServerCe.SqlCeProviderFactory.Instance; }
        }

        public string ConnectionString { get; private set; }

        public IParameter CreateParameter(string parameterName, object value) { return new Parameter(parameterName, value); }

        public int ExecuteNonQuery(string commandText, params IParameter[] parameters)
        {
            using (var cmd = Command(commandText, parameters)) return cmd.ExecuteNonQuery();
        }

        public T ExecuteScalar<T>(string commandText, params IParameter[] parameters)
        {
            using (var cmd = Command(commandText, parameters))
            {
                var value = cmd.ExecuteScalar();
                if (value == null || value is DBNull) return default(T);
                if (value is T) return (T)value;
                var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
                return (T)(target == typeof(Guid) ? Guid.Parse(value.ToString()) : Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture));
            }
        }

        public IRecordsReader ExecuteReader(string commandText, params IParameter[] parameters)
        {
            var cmd = Command(commandText, parameters);
            return new RecordsReader(cmd.ExecuteReader(), cmd);
        }

        private DbCommand Command(string commandText, IParameter[] parameters)
        {
            if (_connection == null)
            {
                _connection = _factory.CreateConnection();
                _connection.ConnectionString = ConnectionString;
                _connection.Open();
            }
            var cmd = _connection.CreateCommand();
            cmd.CommandText = commandText;
            foreach (var p in parameters ?? new IParameter[0])
            {
                var dp = cmd.CreateParameter();
                dp.ParameterName = p.ParameterName.StartsWith("@") ? p.ParameterName : "@" + p.ParameterName;
                dp.Value = p.Value is Enum ? Convert.ToInt32(p.Value) : p.Value ?? DBNull.Value;
                cmd.Parameters.Add(dp);
            }
            return cmd;
        }

        public void Dispose()
        {
            if (_connection != null) _connection.Dispose();
            _connection = null;
        }

        private class Parameter : IParameter
        {
            public Parameter(string name, object value) { ParameterName = name; Value = value; }
            public string ParameterName { get; private set; }
            public object Value { get; private set; }
        }

        private class RecordsReader : IRecordsReader
        {
            private readonly DbDataReader _reader;
            private readonly DbCommand _command;

            public RecordsReader(DbDataReader reader, DbCommand command) { _reader = reader; _command = command; }

            public bool Read() { return _reader.Read(); }

            /// <summary>The column's value as text (name compared case-insensitively); null for DBNull.</summary>
            public string GetString(string fieldName)
            {
                var value = _reader.GetValue(_reader.GetOrdinal(Enumerable.Range(0, _reader.FieldCount).Select(_reader.GetName)
                    .FirstOrDefault(n => string.Equals(n, fieldName, StringComparison.OrdinalIgnoreCase)) ?? fieldName));
                return value is DBNull ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            }

            public void Dispose() { _reader.Dispose(); _command.Dispose(); }
        }
    }
}
