using Microsoft.Data.SqlClient;
using Xunit;

namespace VelraTix.Sql.Tests
{
    /// <summary>Creating the database, the catalog checks, the advanced params and the error path.</summary>
    public class DatabaseTests : StandInTest
    {
        [Fact]
        public void CreateAndIsCreatedGoOverTheAdminConnection()
        {
            Model.Create();
            Assert.False(Model.IsCreated());
            Assert.Equal(new[]
            {
                "CREATE DATABASE [Demo] ON PRIMARY (NAME = N'Demo', FILENAME = N'/data/Demo.mdf'), "
                + "FILEGROUP [Demo_FS] CONTAINS FILESTREAM (NAME = N'Demo_FS', FILENAME = N'/data/Demo_FS') "
                + "LOG ON (NAME = N'Demo_log', FILENAME = N'/data/Demo_log.ldf')",
                "SELECT COUNT(*) FROM sys.databases WHERE name = @name"
            }, Admin.Statements);
            Assert.Empty(Server.Statements);
        }

        [Fact]
        public void ContainsTableAndProcedureAskTheirCatalogViews()
        {
            Assert.False(Model.ContainsTable("Orders"));
            Assert.False(Model.ContainsProcedure("GetOrders"));
            Assert.False(Model.ContainsProcedure("sp_who", true));
            Assert.Equal(new[]
            {
                "SELECT COUNT(*) FROM sys.tables WHERE name = @name",
                "SELECT COUNT(*) FROM sys.procedures WHERE name = @name",
                "SELECT COUNT(*) FROM sys.all_objects WHERE type IN ('P', 'X', 'PC') AND name = @name"
            }, Server.Statements);
        }

        [Fact]
        public void AdvancedInitFillsATableForEachName()
        {
            Model.AdvancedInit();
            var names = new[] { "Departments", "Employees", "OrderDrivers", "OrderCustomers", "OrderStatuses" };
            // Each name is bracketed by Quote, and the fills run in the array's order.
            Assert.Equal(names.Select(name => $"SELECT * FROM [{name}]"), Server.Statements);
            Assert.All(names, name => Assert.IsType<System.Data.DataTable>(Model.GetAdvancedParam(name)));
            Assert.Null(Model.GetAdvancedParam("Unknown"));
        }

        [Fact]
        public void ARefusedStatementComesOutAsDBException()
        {
            var error = Assert.Throws<DBException>(() => Model.CreateProcedure("Broken", "SELECT FROM WHERE", new IParamInfo[0], null, "broken"));
            Assert.IsType<SqlException>(error.InnerException);
            Assert.Equal(error.InnerException.Message, error.Message);
        }
    }
}
