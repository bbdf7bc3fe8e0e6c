// Stand-in for the CMS host (v7 era): the PetaPoco-style data access the parts call, over the
// connection string's ADO.NET provider (the SQL CE stand-in in this program). Not the host itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Umbraco.Core.Logging;

namespace Umbraco.Core.Persistence
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableNameAttribute : Attribute
    {
        public TableNameAttribute(string tableName) { Value = tableName; }
        public string Value { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PrimaryKeyAttribute : Attribute
    {
        public PrimaryKeyAttribute(string primaryKey) { Value = primaryKey; autoIncrement = true; }
        public string Value { get; private set; }
        public bool autoIncrement { get; set; }
        public bool AutoIncrement { get { return autoIncrement; } set { autoIncrement = value; } }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ExplicitColumnsAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnAttribute : Attribute
    {
        public ColumnAttribute() { }
        public ColumnAttribute(string name) { Name = name; }
        public string Name { get; set; }
    }

    public class Database : IDisposable
    {
        private static readonly Regex ParameterName = new Regex(@"(?<![@\w])@(\w+)", RegexOptions.Compiled);
        private readonly DbProviderFactory _factory;
        private readonly string _connectionString;
        private DbConnection _sharedConnection;
        private DbTransaction _transaction;
        private int _transactionDepth;
        private bool _transactionAborted;

        public Database(string connectionString, string providerName)
        {
            ProviderName = providerName;
            _connectionString = connectionString;
            _factory = GetFactory(providerName);
        }

        private static DbProviderFactory GetFactory(string providerName)
        {
            try { return DbProviderFactories.GetFactory(providerName); }
            catch (ArgumentException)
            {
                // Outside the site (no <system.data> registration) the SQL CE provider is found by name.
                var type = Type.GetType("System.Data.SqlServerCe.SqlCeProviderFactory, System.Data.SqlServerCe", true);
                return (DbProviderFactory)type.GetField("Instance").GetValue(null);
            }
        }

        public string ProviderName { get; private set; }
        public string ConnectionString { get { return _connectionString; } }

        public int Execute(string sql, params object[] args)
        {
            return Run(sql, args, cmd => cmd.ExecuteNonQuery());
        }

        public T ExecuteScalar<T>(string sql, params object[] args)
        {
            return (T)ConvertValue(Run(sql, args, cmd => cmd.ExecuteScalar()), typeof(T));
        }

        public T ExecuteScalar<T>(Sql sql)
        {
            return ExecuteScalar<T>(sql.SQL, sql.Arguments);
        }

        public List<T> Fetch<T>(string sql, params object[] args)
        {
            return Run(sql, args, cmd =>
            {
                var list = new List<T>();
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) list.Add((T)Map(reader, typeof(T)));
                return list;
            });
        }

        public object Insert(object poco)
        {
            var type = poco.GetType();
            var pk = type.GetCustomAttribute<PrimaryKeyAttribute>();
            var columns = Columns(type).Where(c => pk == null || !pk.autoIncrement || !Same(c.Key, pk.Value)).ToList();
            var sql = string.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", TableName(type),
                string.Join(", ", columns.Select(c => "[" + c.Key + "]")),
                string.Join(", ", columns.Select((c, i) => "@" + i)));
            var values = columns.Select(c => c.Value.GetValue(poco, null)).ToArray();
            return Run(sql, values, cmd =>
            {
                cmd.ExecuteNonQuery();
                if (pk == null || !pk.autoIncrement) return pk == null ? null : Columns(type).First(c => Same(c.Key, pk.Value)).Value.GetValue(poco, null);
                cmd.CommandText = "SELECT @@IDENTITY";
                cmd.Parameters.Clear();
                var prop = Columns(type).First(c => Same(c.Key, pk.Value)).Value;
                var id = ConvertValue(cmd.ExecuteScalar(), prop.PropertyType);
                prop.SetValue(poco, id, null);
                return id;
            });
        }

        public int Update(object poco)
        {
            var type = poco.GetType();
            var pk = type.GetCustomAttribute<PrimaryKeyAttribute>().Value;
            var columns = Columns(type).ToList();
            var set = columns.Where(c => !Same(c.Key, pk)).ToList();
            var sql = string.Format("UPDATE [{0}] SET {1} WHERE [{2}] = @{3}", TableName(type),
                string.Join(", ", set.Select((c, i) => "[" + c.Key + "] = @" + i)), pk, set.Count);
            var values = set.Select(c => c.Value.GetValue(poco, null))
                .Concat(new[] { columns.First(c => Same(c.Key, pk)).Value.GetValue(poco, null) }).ToArray();
            return Execute(sql, values);
        }

        public Transaction GetTransaction()
        {
            if (_transactionDepth++ == 0)
            {
                _sharedConnection = Open();
                _transaction = _sharedConnection.BeginTransaction();
                _transactionAborted = false;
            }
            return new Transaction(this);
        }

        internal void EndTransaction(bool completed)
        {
            if (!completed) _transactionAborted = true;
            if (--_transactionDepth > 0) return;
            if (_transactionAborted) _transaction.Rollback(); else _transaction.Commit();
            _transaction.Dispose();
            _sharedConnection.Dispose();
            _transaction = null;
            _sharedConnection = null;
        }

        public void Dispose()
        {
            while (_transactionDepth > 0) EndTransaction(false);
        }

        private DbConnection Open()
        {
            var conn = _factory.CreateConnection();
            conn.ConnectionString = _connectionString;
            conn.Open();
            return conn;
        }

        private TResult Run<TResult>(string sql, object[] args, Func<DbCommand, TResult> work)
        {
            var conn = _sharedConnection ?? Open();
            try
            {
                using (var cmd = conn.CreateCommand())
                {
                    cmd.Transaction = _transaction;
                    cmd.CommandText = BindParameters(cmd, sql, args ?? new object[0]);
                    return work(cmd);
                }
            }
            finally
            {
                if (conn != _sharedConnection) conn.Dispose();
            }
        }

        /// <summary>@0, @1 … take the arguments by position; @name takes the property of that name of an argument object.</summary>
        private static string BindParameters(DbCommand cmd, string sql, object[] args)
        {
            // An argument that is a list or other enumerable is bound here as a single parameter
            // value, whereas PetaPoco expands it into a comma-separated parameter list, for
            // example for IN clauses.
            return ParameterName.Replace(sql, m =>
            {
                object value;
                int index;
                var name = m.Groups[1].Value;
                if (int.TryParse(name, out index)) value = args[index];
                else
                {
                    var holder = args.FirstOrDefault(a => a != null && a.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase) != null);
                    // In this stub, a named placeholder that no argument supplies stays in the SQL
                    // as written; PetaPoco throws an ArgumentException in that case.
                    if (holder == null) return m.Value;
                    value = holder.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase).GetValue(holder, null);
                }
                var p = cmd.CreateParameter();
                p.ParameterName = "@p" + cmd.Parameters.Count;
                p.Value = value ?? DBNull.Value;
                if (value is Enum) p.Value = Convert.ToInt32(value);
                cmd.Parameters.Add(p);
                return p.ParameterName;
            });
        }

        private static bool Same(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        private static string TableName(Type type)
        {
            var attr = type.GetCustomAttribute<TableNameAttribute>();
            return attr != null ? attr.Value : type.Name;
        }

        private static IEnumerable<KeyValuePair<string, PropertyInfo>> Columns(Type type)
        {
            var explicitColumns = type.GetCustomAttribute<ExplicitColumnsAttribute>() != null;
            foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.CanWrite))
            {
                var column = prop.GetCustomAttribute<ColumnAttribute>();
                if (explicitColumns && column == null) continue;
                yield return new KeyValuePair<string, PropertyInfo>(column?.Name ?? prop.Name, prop);
            }
        }

        private static object Map(IDataRecord record, Type type)
        {
            if (type.IsPrimitive || type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime) || type == typeof(decimal) || Nullable.GetUnderlyingType(type) != null)
                return ConvertValue(record.GetValue(0), type);
            var poco = Activator.CreateInstance(type);
            var columns = Columns(type).ToList();
            for (var i = 0; i < record.FieldCount; i++)
            {
                var column = columns.FirstOrDefault(c => Same(c.Key, record.GetName(i)));
                if (column.Value != null) column.Value.SetValue(poco, ConvertValue(record.GetValue(i), column.Value.PropertyType), null);
            }
            return poco;
        }

        internal static object ConvertValue(object value, Type type)
        {
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (target.IsInstanceOfType(value)) return value;
            if (target == typeof(Guid)) return value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString());
            if (target == typeof(bool) && value is string s) return s == "1" || bool.Parse(s);
            if (target.IsEnum) return Enum.ToObject(target, Convert.ToInt32(value));
            if (target == typeof(string)) return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class Transaction : IDisposable
    {
        private Database _db;
        private bool _completed;

        internal Transaction(Database db) { _db = db; }

        /// <summary>
        /// Here Complete only records the outcome, and the commit happens when the outermost
        /// transaction is disposed; in PetaPoco, Complete ends that transaction level at once
        /// through the database and detaches it, so the later Dispose does nothing.
        /// </summary>
        public void Complete() { _completed = true; }

        public void Dispose()
        {
            if (_db == null) return;
            _db.EndTransaction(_completed);
            _db = null;
        }
    }

    public class UmbracoDatabase : Database
    {
        public UmbracoDatabase(string connectionString, string providerName) : base(connectionString, providerName) { }

        /// <summary>
        /// The logger is ignored, so database errors are not logged the way the host's
        /// UmbracoDatabase logs them.
        /// </summary>
        public UmbracoDatabase(string connectionString, string providerName, Logger logger) : base(connectionString, providerName) { }

        /// <summary>Creates the host's own tables from the stand-in's schema file when they are not there yet.</summary>
        public void CreateDatabaseSchema(bool guardConfiguration)
        {
            // guardConfiguration is ignored in this stub; in the host, it makes the call refuse to
            // run on a site that is already configured.
            if (ProviderName.StartsWith("System.Data.SqlServerCe") && !File.Exists(new System.Data.SqlServerCe.SqlCeConnection(ConnectionString).DataSource))
                using (var engine = new System.Data.SqlServerCe.SqlCeEngine(ConnectionString)) engine.CreateDatabase();
            try { ExecuteScalar<int>("SELECT COUNT(*) FROM umbracoNode"); return; }
            catch (DbException) { }
            var assembly = typeof(UmbracoDatabase).Assembly;
            using (var tx = GetTransaction())
            {
                foreach (var name in assembly.GetManifestResourceNames().Where(n => n.StartsWith("Umbraco.Core.Schema")).OrderBy(n => n))
                    using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                        foreach (var statement in Regex.Split(reader.ReadToEnd(), @";\s*(\r?\n|$)").Where(s => !string.IsNullOrWhiteSpace(s)))
                            Execute(statement);
                tx.Complete();
            }
        }
    }
}

namespace Umbraco.Core.Persistence.SqlSyntax
{
    /// <summary>
    /// These syntax providers have no members here, while the host's providers generate the
    /// provider-specific SQL for schema and queries.
    /// </summary>
    public interface ISqlSyntaxProvider { }
    public class SqlCeSyntaxProvider : ISqlSyntaxProvider { }
    public class SqlServerSyntaxProvider : ISqlSyntaxProvider { }
    public static class SqlSyntaxContext
    {
        public static ISqlSyntaxProvider SqlSyntaxProvider { get; set; }
    }
}

namespace Umbraco.Core.Persistence.Migrations.Initial
{
    public class DatabaseSchemaCreation
    {
        private readonly UmbracoDatabase _database;

        /// <summary>
        /// The logger and the syntax provider are ignored, and the cast throws for a Database that
        /// is not an UmbracoDatabase, unlike the host's class, which works on any Database.
        /// </summary>
        internal DatabaseSchemaCreation(Database database, Logger logger, SqlSyntax.ISqlSyntaxProvider syntaxProvider)
        {
            _database = (UmbracoDatabase)database;
        }

        public void InitializeDatabaseSchema()
        {
            _database.CreateDatabaseSchema(false);
        }
    }
}

namespace Umbraco.Core.Models.Rdbms
{
    using Umbraco.Core.Persistence;

    [TableName("cmsContentXml")]
    [PrimaryKey("nodeId", autoIncrement = false)]
    [ExplicitColumns]
    public class ContentXmlDto
    {
        [Column("nodeId")] public int NodeId { get; set; }
        [Column("xml")] public string Xml { get; set; }
    }
}
