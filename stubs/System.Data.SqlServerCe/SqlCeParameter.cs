// Stand-in for the SQL CE 4 provider (System.Data.SqlServerCe), which no registry serves, working over SQLite
// (Mono.Data.Sqlite); written from its callers. NHibernate's SqlServerCeDriver sets SqlDbType by reflection
// (NText for long strings, Image for blobs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeParameter : DbParameter
    {
        private static readonly Dictionary<SqlDbType, DbType> DbTypes = new Dictionary<SqlDbType, DbType>
        {
            { SqlDbType.NVarChar, DbType.String }, { SqlDbType.NText, DbType.String }, { SqlDbType.NChar, DbType.StringFixedLength },
            { SqlDbType.VarChar, DbType.AnsiString }, { SqlDbType.Text, DbType.AnsiString }, { SqlDbType.Char, DbType.AnsiStringFixedLength },
            { SqlDbType.Int, DbType.Int32 }, { SqlDbType.BigInt, DbType.Int64 }, { SqlDbType.SmallInt, DbType.Int16 },
            { SqlDbType.TinyInt, DbType.Byte }, { SqlDbType.Bit, DbType.Boolean }, { SqlDbType.DateTime, DbType.DateTime },
            { SqlDbType.Decimal, DbType.Decimal }, { SqlDbType.Money, DbType.Currency }, { SqlDbType.Float, DbType.Double },
            { SqlDbType.Real, DbType.Single }, { SqlDbType.UniqueIdentifier, DbType.Guid }, { SqlDbType.Image, DbType.Binary },
            { SqlDbType.VarBinary, DbType.Binary }, { SqlDbType.Binary, DbType.Binary }, { SqlDbType.Timestamp, DbType.Binary },
        };

        private DbType? _dbType;
        private SqlDbType? _sqlDbType;

        public SqlCeParameter() { }

        public SqlCeParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public SqlCeParameter(string name, SqlDbType type)
        {
            ParameterName = name;
            SqlDbType = type;
        }

        public SqlCeParameter(string name, SqlDbType type, int size) : this(name, type)
        {
            Size = size;
        }

        // Not set: taken from the value, as the SQLite provider does.
        public override DbType DbType
        {
            get { return _dbType ?? new SqliteParameter { Value = Value }.DbType; }
            set
            {
                _dbType = value;
                _sqlDbType = null;
            }
        }

        public SqlDbType SqlDbType
        {
            get { return _sqlDbType ?? DbTypes.Where(p => p.Value == DbType).Select(p => p.Key).DefaultIfEmpty(SqlDbType.NVarChar).First(); }
            set
            {
                _dbType = DbTypes.TryGetValue(value, out var dbType) ? dbType : DbType.Object;
                _sqlDbType = value;
            }
        }

        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;

        public override bool IsNullable { get; set; }

        public override string ParameterName { get; set; } = "";

        public override int Size { get; set; }

        public override string SourceColumn { get; set; } = "";

        public override bool SourceColumnNullMapping { get; set; }

        public override DataRowVersion SourceVersion { get; set; } = DataRowVersion.Current;

        public override object Value { get; set; }

        public override void ResetDbType()
        {
            _dbType = null;
            _sqlDbType = null;
        }

        internal SqliteParameter ToSqlite()
        {
            var name = ParameterName ?? "";
            if (name.Length > 0 && "@:$".IndexOf(name[0]) < 0) name = "@" + name;
            var p = new SqliteParameter { ParameterName = name, Direction = Direction, Size = Size, Value = Value ?? DBNull.Value };
            if (_dbType.HasValue && _dbType != DbType.Object) p.DbType = _dbType.Value;
            return p;
        }
    }

    public sealed class SqlCeParameterCollection : DbParameterCollection
    {
        private readonly List<SqlCeParameter> _items = new List<SqlCeParameter>();

        public override int Count => _items.Count;

        public override object SyncRoot => ((ICollection)_items).SyncRoot;

        public new SqlCeParameter this[int index]
        {
            get { return _items[index]; }
            set { _items[index] = value; }
        }

        public new SqlCeParameter this[string name]
        {
            get { return (SqlCeParameter)GetParameter(name); }
            set { SetParameter(name, value); }
        }

        public SqlCeParameter Add(SqlCeParameter parameter)
        {
            _items.Add(parameter);
            return parameter;
        }

        public SqlCeParameter Add(string name, object value) => Add(new SqlCeParameter(name, value));

        public SqlCeParameter Add(string name, SqlDbType type) => Add(new SqlCeParameter(name, type));

        public SqlCeParameter AddWithValue(string name, object value) => Add(new SqlCeParameter(name, value));

        public override int Add(object value)
        {
            _items.Add((SqlCeParameter)value);
            return _items.Count - 1;
        }

        public override void AddRange(Array values)
        {
            foreach (var v in values) Add(v);
        }

        public override void Clear() => _items.Clear();

        public override bool Contains(object value) => _items.Contains(value as SqlCeParameter);

        public override bool Contains(string value) => IndexOf(value) >= 0;

        public override void CopyTo(Array array, int index) => ((ICollection)_items).CopyTo(array, index);

        public override IEnumerator GetEnumerator() => _items.GetEnumerator();

        public override int IndexOf(object value) => _items.IndexOf(value as SqlCeParameter);

        public override int IndexOf(string parameterName) =>
            _items.FindIndex(p => string.Equals(p.ParameterName.TrimStart('@'), (parameterName ?? "").TrimStart('@'), StringComparison.OrdinalIgnoreCase));

        public override void Insert(int index, object value) => _items.Insert(index, (SqlCeParameter)value);

        public override void Remove(object value) => _items.Remove(value as SqlCeParameter);

        public override void RemoveAt(int index) => _items.RemoveAt(index);

        public override void RemoveAt(string parameterName) => _items.RemoveAt(Find(parameterName));

        protected override DbParameter GetParameter(int index) => _items[index];

        protected override DbParameter GetParameter(string parameterName) => _items[Find(parameterName)];

        protected override void SetParameter(int index, DbParameter value) => _items[index] = (SqlCeParameter)value;

        protected override void SetParameter(string parameterName, DbParameter value) => _items[Find(parameterName)] = (SqlCeParameter)value;

        private int Find(string parameterName)
        {
            int i = IndexOf(parameterName);
            if (i < 0) throw new IndexOutOfRangeException("No parameter named " + parameterName + ".");
            return i;
        }
    }
}
