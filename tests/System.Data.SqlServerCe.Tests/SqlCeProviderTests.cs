using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using Xunit;

// The SQL CE stand-in on a real database file in a temp folder, used through DbProviderFactory / SqlCeConnection
// with SQL as the program and NHibernate's SQL CE dialects write it.
public class SqlCeProviderTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), "sqlce-" + Guid.NewGuid().ToString("N"));
    private readonly DbConnection _connection;

    public SqlCeProviderTests()
    {
        Directory.CreateDirectory(_folder);
        var connectionString = "Data Source=" + _folder + "/test.sdf;Flush Interval=1;";
        new SqlCeEngine(connectionString).CreateDatabase();
        _connection = SqlCeProviderFactory.Instance.CreateConnection();
        _connection.ConnectionString = connectionString;
        _connection.Open();
        Execute("CREATE TABLE [items] ([id] [int] IDENTITY(1,1) NOT NULL, [name] [nvarchar](50) NULL, [note] nvarchar(max) NULL, " +
                "CONSTRAINT [PK_items] PRIMARY KEY CLUSTERED ([id]))");
    }

    public void Dispose()
    {
        _connection.Dispose();
        Directory.Delete(_folder, true);
    }

    [Fact]
    public void CreateDatabaseMakesTheFileUnderDataDirectoryAndRefusesAnExistingOne()
    {
        AppDomain.CurrentDomain.SetData("DataDirectory", _folder);
        const string cs = @"Data Source=|DataDirectory|\Umbraco.sdf;Flush Interval=1;";
        using (var engine = new SqlCeEngine(cs)) engine.CreateDatabase();

        Assert.True(File.Exists(Path.Combine(_folder, "Umbraco.sdf")));
        Assert.Throws<SqlCeException>(() => new SqlCeEngine(cs).CreateDatabase());
        using (var c = new SqlCeConnection(cs))
        {
            c.Open();
            Assert.Equal(ConnectionState.Open, c.State);
        }
        Assert.Throws<SqlCeException>(() => new SqlCeConnection(@"Data Source=|DataDirectory|\missing.sdf").Open());
    }

    [Fact]
    public void IdentityColumnNumbersRowsAndIdentitySelectReturnsTheLastOne()
    {
        Execute("INSERT INTO [items] ([name]) VALUES ('a')");
        Assert.Equal(1L, Scalar("select @@IDENTITY"));
        Execute("INSERT INTO [items] ([name]) VALUES ('b')");
        Assert.Equal(2L, Scalar("SELECT SCOPE_IDENTITY()"));

        using (var r = Command("SELECT id FROM items WHERE name = 'b'").ExecuteReader())
        {
            r.Read();
            Assert.Equal(typeof(int), r.GetFieldType(0)); // int IDENTITY reads as int, as on SQL CE
            Assert.Equal(2, r[0]);
        }
    }

    [Fact]
    public void TopTakesTheFirstRowsWithOrWithoutParentheses()
    {
        Insert("a", "b", "c", "d", "e");

        Assert.Equal(new[] { "e", "d" }, Names("SELECT TOP 2 name FROM items ORDER BY id DESC"));
        Assert.Equal(new[] { "a", "b", "c" }, Names("SELECT top (@p0) name FROM items ORDER BY id", ("@p0", 3)));
        Assert.Equal(new[] { "a" }, Names("select distinct TOP(1) name from items order by name"));
        // paging as the forms records viewer writes it: nested TOP in derived tables
        Assert.Equal(new[] { "c", "d" }, Names(
            "SELECT id, name FROM (SELECT TOP 2 id, name FROM (SELECT TOP(4) id, name FROM items ORDER BY id ASC ) AS newtbl " +
            "ORDER BY id DESC) AS derivedtbl_1 ORDER BY id ASC;"));
    }

    [Fact]
    public void OffsetFetchPages()
    {
        Insert("a", "b", "c", "d", "e");

        Assert.Equal(new[] { "b", "c" }, Names("SELECT name FROM items ORDER BY id OFFSET 1 ROWS FETCH NEXT 2 ROWS ONLY"));
        Assert.Equal(new[] { "d", "e" }, Names("SELECT name FROM items ORDER BY id OFFSET 3 ROWS"));
        // NHibernate's MsSqlCe40Dialect
        Assert.Equal(5, Names("SELECT name FROM items ORDER BY GETDATE() OFFSET @p0 ROWS FETCH NEXT @p1 ROWS ONLY",
            ("@p0", 0), ("@p1", 10)).Count);
    }

    [Fact]
    public void OneCommandRunsSeveralStatementsAndSkipsWhatSqliteCannotAdd()
    {
        Execute(@"CREATE TABLE [tags] ([id] int NOT NULL IDENTITY(1,1) PRIMARY KEY, [tag] nvarchar(100) NOT NULL, [itemId] int NOT NULL);
                  ALTER TABLE [tags] ADD CONSTRAINT [FK_tags_items] FOREIGN KEY ([itemId]) REFERENCES [items] ([id]);
                  ALTER TABLE [tags] ADD CONSTRAINT [IX_tags_tag] UNIQUE NONCLUSTERED ([tag]);
                  SET IDENTITY_INSERT [tags] ON;
                  INSERT INTO [tags] ([tag], [itemId]) VALUES (N'one', 1);
                  INSERT INTO [tags] ([tag], [itemId]) VALUES (N'two', 1);");

        Assert.Equal(2L, Scalar("SELECT COUNT(*) FROM tags"));
        Assert.Throws<SqlCeException>(() => Execute("INSERT INTO [tags] ([tag], [itemId]) VALUES ('ONE', 1)")); // unique, case-insensitive
    }

    [Fact]
    public void GuidParameterRoundTripsAndMatchesLiteralsOfEitherCase()
    {
        var id = Guid.NewGuid();
        Execute("CREATE TABLE nodes (uniqueId uniqueidentifier NOT NULL, [text] nvarchar(255) NULL)");
        Execute("INSERT INTO nodes (uniqueId, [text]) VALUES (@id, 'x')", ("@id", id));

        Assert.Equal(id, Scalar("SELECT uniqueId FROM nodes WHERE uniqueId = @id", ("@id", id)));
        Assert.Equal("x", Scalar("SELECT [text] FROM nodes WHERE uniqueId = '" + id.ToString().ToUpperInvariant() + "'"));
        Assert.Equal(id.ToString(), Scalar("SELECT uniqueId || '' FROM nodes"));
    }

    [Fact]
    public void RollbackUndoesAndCommitKeeps()
    {
        using (var tx = _connection.BeginTransaction())
        {
            Execute("INSERT INTO items (name) VALUES ('gone')", tx);
            tx.Rollback();
        }
        using (var tx = _connection.BeginTransaction(IsolationLevel.Unspecified))
        {
            Execute("INSERT INTO items (name) VALUES ('kept')", tx);
            tx.Commit();
        }

        Assert.Equal(new[] { "kept" }, Names("SELECT name FROM items"));
    }

    [Fact]
    public void AnotherConnectionReadsWhileATransactionWrites()
    {
        Insert("a");
        using (var tx = _connection.BeginTransaction())
        using (var other = new SqlCeConnection(_connection.ConnectionString))
        {
            Execute("INSERT INTO items (name) VALUES ('pending')", tx);
            other.Open();
            Assert.Equal(1L, new SqlCeCommand("SELECT COUNT(*) FROM items", other).ExecuteScalar());
            tx.Commit();
            Assert.Equal(2L, new SqlCeCommand("SELECT COUNT(*) FROM items", other).ExecuteScalar());
        }
    }

    [Fact]
    public void StringLiteralsStayAsWritten()
    {
        const string text = "SELECT TOP 1 @@IDENTITY GETDATE() OFFSET 1 ROWS [x] it''s";
        Assert.Equal(text.Replace("''", "'"), Scalar("SELECT '" + text + "' -- TOP 1"));
    }

    [Fact]
    public void GetDateIsTheCurrentTime()
    {
        Execute("CREATE TABLE [log] ([id] int IDENTITY(1,1) NOT NULL, [at] datetime NOT NULL DEFAULT getdate(), [msg] nvarchar(10) NULL)");
        Execute("INSERT INTO [log] ([msg]) VALUES ('hi')");

        Assert.InRange((DateTime)Scalar("SELECT [at] FROM [log]"), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
    }

    [Fact]
    public void FactoryMakesTheProviderTypesAndParameterTakesSqlDbType()
    {
        Assert.Same(SqlCeProviderFactory.Instance, DbProviderFactories.GetFactory(_connection));
        var parameter = SqlCeProviderFactory.Instance.CreateParameter();
        parameter.DbType = DbType.String;
        parameter.GetType().GetProperty("SqlDbType").SetValue(parameter, SqlDbType.NText); // as NHibernate's SqlServerCeDriver does
        Assert.Equal(SqlDbType.NText, ((SqlCeParameter)parameter).SqlDbType);
        Assert.Equal(DbType.String, parameter.DbType);

        Insert("a");
        var adapter = SqlCeProviderFactory.Instance.CreateDataAdapter();
        adapter.SelectCommand = Command("SELECT id, name FROM items");
        var table = new DataTable();
        adapter.Fill(table);
        Assert.Equal(typeof(int), table.Columns["id"].DataType);
        Assert.Equal("a", table.Rows[0]["name"]);
    }

    private DbCommand Command(string sql, params (string Name, object Value)[] parameters)
    {
        var cmd = _connection.CreateCommand();
        cmd.CommandText = sql;
        foreach (var p in parameters)
        {
            var parameter = cmd.CreateParameter();
            parameter.ParameterName = p.Name;
            parameter.Value = p.Value;
            cmd.Parameters.Add(parameter);
        }
        return cmd;
    }

    private void Execute(string sql, params (string, object)[] parameters) => Command(sql, parameters).ExecuteNonQuery();

    private void Execute(string sql, DbTransaction tx)
    {
        var cmd = Command(sql);
        cmd.Transaction = tx;
        cmd.ExecuteNonQuery();
    }

    private object Scalar(string sql, params (string, object)[] parameters) => Command(sql, parameters).ExecuteScalar();

    private void Insert(params string[] names)
    {
        foreach (var name in names) Execute("INSERT INTO items (name) VALUES (@name)", ("@name", name));
    }

    private List<string> Names(string sql, params (string, object)[] parameters)
    {
        var names = new List<string>();
        using (var r = Command(sql, parameters).ExecuteReader())
            while (r.Read()) names.Add(r.GetString(r.GetOrdinal("name")));
        return names;
    }
}
