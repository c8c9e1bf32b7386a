/*
 * Checks the DDL built for tables, columns, keys, indexes and foreign keys, and the catalogue
 * queries for a table's columns and indexes. Each test makes model calls and compares the recorded
 * statement text exactly. This fixes bracket quoting of identifiers, escaping of string literals,
 * nullability and DEFAULT clauses.
 */
using System.Data;
using Xunit;

namespace VelraTix.Sql.Tests
{
    /// <summary>Tables, columns, keys and indexes.</summary>
    public class SchemaTests : StandInTest
    {
        /// <summary>
        /// Used by two tests. Its default holds an apostrophe, which shows string literals written
        /// as N'…' with the quote doubled. AllowDBNull makes it render NULL instead of NOT NULL.
        /// </summary>
        private static readonly Column Note = new Column { Name = "Note", DBType = SqlDbType.NVarChar, MaxLength = 50, AllowDBNull = true, DefaultValue = "it's" };

        [Fact]
        public void CreateTableWritesEveryColumnAndKey()
        {
            // Each column tests one option: IDENTITY from seed and step, ROWGUIDCOL with UNIQUE,
            // MaxLength -1 as max with FILESTREAM, and Precision and Scale as decimal(18, 2). The
            // constraints follow the columns in order: primary key, unique keys, then foreign
            // keys.
            Model.CreateTable("Orders", new[]
            {
                new Column { Name = "Id", DBType = SqlDbType.BigInt, AutoIncrement = true, AutoIncrementSeed = 1, AutoIncrementStep = 1 },
                new Column { Name = "Guid", DBType = SqlDbType.UniqueIdentifier, IsRowGUID = true, Unique = true },
                new Column { Name = "Data", DBType = SqlDbType.VarBinary, MaxLength = -1, IsFileStream = true, AllowDBNull = true },
                new Column { Name = "Price", DBType = SqlDbType.Decimal, Precision = 18, Scale = 2, AllowDBNull = true, DefaultValue = 1.5m },
                Note,
                new Column { Name = "CustomerId", DBType = SqlDbType.Int }
            }, new Key("PK_Orders", "Id"), new[] { new Key("UQ_Orders", "CustomerId", "Note") },
                new[] { new ForeignKey("FK_Orders_Customers", Rule.Cascade, Rule.None, new[] { "CustomerId" }, "Customers", new[] { "Id" }) });
            // The delete rule Rule.Cascade becomes ON DELETE CASCADE and the update rule Rule.None
            // becomes ON UPDATE NO ACTION.
            Assert.Equal("CREATE TABLE [Orders] ([Id] bigint IDENTITY(1, 1) NOT NULL, [Guid] uniqueidentifier ROWGUIDCOL NOT NULL UNIQUE, "
                + "[Data] varbinary(max) FILESTREAM NULL, [Price] decimal(18, 2) NULL DEFAULT 1.5, [Note] nvarchar(50) NULL DEFAULT N'it''s', "
                + "[CustomerId] int NOT NULL, CONSTRAINT [PK_Orders] PRIMARY KEY ([Id]), CONSTRAINT [UQ_Orders] UNIQUE ([CustomerId], [Note]), "
                + "CONSTRAINT [FK_Orders_Customers] FOREIGN KEY ([CustomerId]) REFERENCES [Customers] ([Id]) ON DELETE CASCADE ON UPDATE NO ACTION)", Last);
        }

        [Fact]
        public void ColumnChangesSendAlterTableAndSpRename()
        {
            Model.AppendColumn("Orders", Note);
            // Unlike the ADD statement above, ALTER COLUMN carries only type and nullability, with
            // no DEFAULT clause.
            Model.AlterColumn("Orders", Note);
            // Renames go through sp_rename with both names as parameters. A column rename adds the
            // 'COLUMN' type argument and a table rename does not.
            Model.RenameColumn("Orders", "Note", "Comment");
            Model.RenameTable("Orders", "Sales");
            Model.DropColumn("Sales", "Comment");
            Assert.Equal(new[]
            {
                "ALTER TABLE [Orders] ADD [Note] nvarchar(50) NULL DEFAULT N'it''s'",
                "ALTER TABLE [Orders] ALTER COLUMN [Note] nvarchar(50) NULL",
                "EXEC sp_rename @objname, @newname, 'COLUMN'",
                "EXEC sp_rename @objname, @newname",
                "ALTER TABLE [Sales] DROP COLUMN [Comment]"
            }, Server.Statements);
        }

        [Fact]
        public void CreateIndexAndForeignKeyQuoteTheirNames()
        {
            // A closing bracket inside a name is doubled, so Odd]Name becomes [Odd]]Name].
            Model.CreateIndex("Orders", "IX_Orders", new[] { "CustomerId", "Odd]Name" });
            // The column list is null, so the StatusId argument alone gives the FOREIGN KEY
            // column. SetNull and SetDefault map to SET NULL and SET DEFAULT.
            Model.CreateForeignKey("Orders", "StatusId", new ForeignKey("FK_Status", Rule.SetNull, Rule.SetDefault, null, "Statuses", new[] { "Id" }));
            Assert.Equal(new[]
            {
                "CREATE INDEX [IX_Orders] ON [Orders] ([CustomerId], [Odd]]Name])",
                "ALTER TABLE [Orders] ADD CONSTRAINT [FK_Status] FOREIGN KEY ([StatusId]) REFERENCES [Statuses] ([Id]) ON DELETE SET NULL ON UPDATE SET DEFAULT"
            }, Server.Statements);
        }

        [Fact]
        public void TableQueriesTakeTheNameAsAParameter()
        {
            // An empty answer comes back as a table with zero rows, not null.
            Assert.Equal(0, Model.GetTableColumns("Orders").Rows.Count);
            Assert.Equal(0, Model.GetTableIndexes("Orders").Rows.Count);
            // Each query must pass the table name as the @tableName parameter and never splice it
            // into the text.
            Assert.All(Server.Statements, statement => Assert.Contains("@tableName", statement));
            Assert.StartsWith("SELECT * FROM INFORMATION_SCHEMA.COLUMNS", Server.Statements[0]);
        }
    }
}
