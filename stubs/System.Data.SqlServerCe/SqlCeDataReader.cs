// Stand-in for the SQL CE 4 provider (System.Data.SqlServerCe), which no registry serves, working over SQLite
// (Mono.Data.Sqlite); written from its callers. SQL CE's "int IDENTITY" columns are SQLite INTEGER PRIMARY KEY
// columns, which SQLite reads as Int64; columns declared INTEGER are read as Int32 here, as SQL CE reads them.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly SqliteDataReader _reader;
        private readonly SqliteCommand _command;
        private readonly SqlCeConnection _closeConnection;

        internal SqlCeDataReader(SqliteDataReader reader, SqliteCommand command, SqlCeConnection closeConnection)
        {
            _reader = reader;
            _command = command;
            _closeConnection = closeConnection;
        }

        private bool IsInt32(int i) => string.Equals(_reader.GetDataTypeName(i), "INTEGER", StringComparison.OrdinalIgnoreCase);

        public override object GetValue(int i)
        {
            var value = _reader.GetValue(i);
            // SQLite lets a column declared INTEGER hold any 64-bit value, and one outside the
            // Int32 range makes this checked cast throw OverflowException, where a SQL CE int
            // column could not have stored it.
            return value is long l && IsInt32(i) ? checked((int)l) : value;
        }

        public override Type GetFieldType(int i) => IsInt32(i) ? typeof(int) : _reader.GetFieldType(i);

        public override int GetInt32(int i) => IsInt32(i) ? checked((int)_reader.GetInt64(i)) : _reader.GetInt32(i);

        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }

        public override object this[int ordinal] => GetValue(ordinal);

        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool Read() => SqlCeException.Wrap(() => _reader.Read());

        public override bool NextResult() => SqlCeException.Wrap(() => _reader.NextResult());

        public override void Close()
        {
            if (_reader.IsClosed) return;
            _reader.Close();
            _command.Dispose();
            _closeConnection?.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override DataTable GetSchemaTable()
        {
            var table = _reader.GetSchemaTable();
            if (table == null || !table.Columns.Contains("DataType")) return table;
            table.Columns["DataType"].ReadOnly = false;
            for (int i = 0; i < table.Rows.Count && i < FieldCount; i++)
                if (IsInt32(i)) table.Rows[i]["DataType"] = typeof(int);
            return table;
        }

        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override int Depth => _reader.Depth;
        public override int FieldCount => _reader.FieldCount;
        public override bool HasRows => _reader.HasRows;
        public override bool IsClosed => _reader.IsClosed;
        public override int RecordsAffected => _reader.RecordsAffected;
        public override string GetName(int i) => _reader.GetName(i);
        public override int GetOrdinal(string name) => _reader.GetOrdinal(name);
        public override string GetDataTypeName(int i) => _reader.GetDataTypeName(i);
        public override bool IsDBNull(int i) => _reader.IsDBNull(i);
        public override bool GetBoolean(int i) => _reader.GetBoolean(i);
        public override byte GetByte(int i) => _reader.GetByte(i);
        public override long GetBytes(int i, long offset, byte[] buffer, int bufferOffset, int length) => _reader.GetBytes(i, offset, buffer, bufferOffset, length);
        public override char GetChar(int i) => _reader.GetChar(i);
        public override long GetChars(int i, long offset, char[] buffer, int bufferOffset, int length) => _reader.GetChars(i, offset, buffer, bufferOffset, length);
        public override DateTime GetDateTime(int i) => _reader.GetDateTime(i);
        public override decimal GetDecimal(int i) => _reader.GetDecimal(i);
        public override double GetDouble(int i) => _reader.GetDouble(i);
        public override float GetFloat(int i) => _reader.GetFloat(i);
        public override Guid GetGuid(int i) => _reader.GetGuid(i);
        public override short GetInt16(int i) => _reader.GetInt16(i);
        public override long GetInt64(int i) => _reader.GetInt64(i);
        public override string GetString(int i) => _reader.GetString(i);
    }
}
