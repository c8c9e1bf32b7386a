/*
 * Checks the SQL text built for stored procedures. Create and alter write a header with the
 * bracketed name, the parameter list with defaults and a description line before the body.
 * Execution records only EXEC and the name, and expects an empty table list and a null scalar
 * back.
 */
using System.Data;
using Xunit;

namespace VelraTix.Sql.Tests
{
    /// <summary>Stored procedures.</summary>
    public class ProcedureTests : StandInTest
    {
        private static readonly Column[] Inputs =
        {
            new Column { Name = "@Id", DBType = SqlDbType.Int },
            new Column { Name = "@Active", DBType = SqlDbType.Bit, DefaultValue = true }
        };

        private const string Body = "SET NOCOUNT ON;\nSELECT * FROM [Orders] WHERE [Id] = @Id AND [Active] = @Active";

        [Fact]
        public void CreateAndAlterWriteOneProcedureText()
        {
            Model.CreateProcedure("GetOrders", Body, Inputs, new ReturnInfo("Orders"), "orders by id");
            // A null return info leaves out the --RETURN line, so the ALTER text differs from
            // CREATE only in its first word and that line.
            Model.AlterProcedure("GetOrders", Body, Inputs, null, "orders by id");
            var text = "PROCEDURE [GetOrders]\n@Id int,\n@Active bit = 1\nAS\n--DESCRIPTION orders by id\n";
            Assert.Equal(new[] { "CREATE " + text + "--RETURN Orders\n" + Body, "ALTER " + text + Body }, Server.Statements);
        }

        [Fact]
        public void ExecProcedureCallsItByName()
        {
            // Parameter values never appear in the recorded text: it is EXEC and the name, whether
            // a value dictionary or null is passed.
            Model.ExecProcedure("GetOrders", Inputs, new Dictionary<string, object> { ["@Id"] = 7 }, out var tables);
            Model.ExecProcedureScalar("CountOrders", Inputs, null, out var count);
            Assert.Empty(tables);
            Assert.Null(count);
            Assert.Equal(new[] { "EXEC GetOrders", "EXEC CountOrders" }, Server.Statements);
        }
    }
}
