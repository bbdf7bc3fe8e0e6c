using System.Data;
using System.Data.OleDb;

namespace Umbraco.Forms.Core.Datasources.Schema.Analyzers
{
    /// <summary>Reads the column schema of a table of a SQL Server database over OLE DB.</summary>
    public class MsSqlAnalyzer
    {
        private readonly string _connectionString;

        public MsSqlAnalyzer(string connectionString)
        {
            _connectionString = connectionString;
        }

        /// <summary>The OLE DB column schema rows of the table.</summary>
        public DataTable GetOleDbColumns(string table)
        {
            using (var connection = new OleDbConnection(_connectionString))
            {
                connection.Open();
                return connection.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, table, null });
            }
        }
    }
}
