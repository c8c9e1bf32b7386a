using System.Data;

namespace VelraTix.Sql.Tests
{
    /// <summary>
    /// Each test gets a DBModel whose ConnectionString and AdminConnectionString point at two
    /// SQL Server stand-ins of its own.
    /// </summary>
    public abstract class StandInTest : IDisposable
    {
        protected readonly SqlServerStandIn Server = new(0), Admin = new(0);

        protected StandInTest()
        {
            Model = new DBModel(new Params("Demo", "/data", Text(Server), Text(Admin)));
        }

        protected DBModel Model { get; }

        protected string Last => Server.Statements.Last();

        public void Dispose()
        {
            Server.Dispose();
            Admin.Dispose();
        }

        private static string Text(SqlServerStandIn standIn) => $"Data Source=127.0.0.1,{standIn.Port};User ID=sa;Password=x;Encrypt=False";
    }

    /// <summary>The connection settings a caller hands in.</summary>
    public record Params(string SqlName, string DataPath, string ConnectionString, string AdminConnectionString) : ISqlParams;

    /// <summary>A primary or unique key.</summary>
    public record Key(string Name, params string[] Columns) : IConstraint;

    /// <summary>A foreign key.</summary>
    public record ForeignKey(string Name, Rule DeleteRule, Rule UpdateRule, string[] Columns, string RelatedTable, string[] RelatedColumns) : IForeignKey;

    /// <summary>A column of a full-text index.</summary>
    public record FreeTextColumn(string Name, SqlDbType DBType, string FreeTextSearchTypeColumn, FreeTextSearchLanguages FreeTextSearchLanguage) : IFreeTextColumnInfo;

    /// <summary>The table a procedure returns.</summary>
    public record ReturnInfo(string TableName) : IReturnInfo;

    /// <summary>A table column or procedure parameter.</summary>
    public class Column : ISqlColumnInfo
    {
        public string Name { get; set; }
        public bool AllowDBNull { get; set; }
        public Type DataType { get; set; }
        public object DefaultValue { get; set; }
        public SqlDbType DBType { get; set; }
        public int MaxLength { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public bool Unique { get; set; }
        public bool IsRowGUID { get; set; }
        public bool IsFileStream { get; set; }
        public bool AutoIncrement { get; set; }
        public long AutoIncrementSeed { get; set; }
        public long AutoIncrementStep { get; set; }
        public bool FreeTextSearchEnabled { get; set; }
        public FreeTextSearchLanguages FreeTextSearchLanguage { get; set; }
        public string FreeTextSearchTypeColumn { get; set; }
    }
}
