// Example: creates a database, a table and a procedure when they are not there, then runs it.
// Usage: dotnet run --project examples/Example -- "<connection string>" <data folder>
using System.Data;
using Microsoft.Data.SqlClient;
using VelraTix.Sql;

var model = new DBModel(new Params(new SqlConnectionStringBuilder(args[0]).InitialCatalog, args[1], args[0], args[0]));
var columns = new[] { new Column("Id", SqlDbType.Int, AutoIncrement: true), new Column("Customer", SqlDbType.NVarChar, 100) };
var inputs = new[] { columns[1] with { Name = "@Customer" } };

if (!Print("IsCreated", model.IsCreated()))
{
    model.Create();
    Console.WriteLine("Create: done");
}
if (!Print("ContainsTable(Orders)", model.ContainsTable("Orders")))
{
    model.CreateTable("Orders", columns, new Key("PK_Orders", new[] { "Id" }), null, null);
    Console.WriteLine("CreateTable(Orders): done");
}
if (!Print("ContainsProcedure(GetOrders)", model.ContainsProcedure("GetOrders")))
{
    model.CreateProcedure("GetOrders", "SET NOCOUNT ON;\nSELECT * FROM [Orders] WHERE [Customer] = @Customer", inputs, null, "orders of one customer");
    Console.WriteLine("CreateProcedure(GetOrders): done");
}
model.ExecProcedure("GetOrders", inputs, new Dictionary<string, object> { ["@Customer"] = "Smith" }, out var tables);
Console.WriteLine($"ExecProcedure(GetOrders): {tables.Length} table(s), {tables.Sum(table => table.Rows.Count)} row(s)");

static bool Print(string step, bool answer)
{
    Console.WriteLine($"{step}: {answer}");
    return answer;
}

/// <summary>The connection settings the example hands in.</summary>
record Params(string SqlName, string DataPath, string ConnectionString, string AdminConnectionString) : ISqlParams;

/// <summary>The table's primary key.</summary>
record Key(string Name, string[] Columns) : IConstraint;

/// <summary>A column of the table, also used as a procedure parameter.</summary>
record Column(string Name, SqlDbType DBType, int MaxLength = 0, bool AutoIncrement = false) : ISqlColumnInfo
{
    public bool AllowDBNull => false;
    public Type DataType => null;
    public object DefaultValue => null;
    public int Precision => 0;
    public int Scale => 0;
    public bool Unique => false;
    public bool IsRowGUID => false;
    public bool IsFileStream => false;
    public long AutoIncrementSeed => 1;
    public long AutoIncrementStep => 1;
    public bool FreeTextSearchEnabled => false;
    public FreeTextSearchLanguages FreeTextSearchLanguage => FreeTextSearchLanguages.English;
    public string FreeTextSearchTypeColumn => null;
}
