using System.Data;
using Xunit;

namespace VelraTix.Sql.Tests
{
    /// <summary>Full-text search.</summary>
    public class FullTextTests : StandInTest
    {
        [Fact]
        public void CreateFTSendsTheCatalogAndTheStoplist()
        {
            Model.CreateFT("Catalog", "Stoplist");
            Assert.Equal(new[] { "CREATE FULLTEXT CATALOG [Catalog] AS DEFAULT", "CREATE FULLTEXT STOPLIST [Stoplist] FROM SYSTEM STOPLIST;" }, Server.Statements);
        }

        [Fact]
        public void CreateFTIndexWritesTypeColumnAndLanguage()
        {
            Model.CreateFTIndex("Files", "UI_Files", "Catalog", "Stoplist", new[]
            {
                new FreeTextColumn("Title", SqlDbType.NVarChar, null, FreeTextSearchLanguages.Russian),
                new FreeTextColumn("Content", SqlDbType.VarBinary, "Extension", FreeTextSearchLanguages.English)
            });
            // Title is nvarchar, so it gets no TYPE COLUMN; Content is varbinary, so its type
            // column is named. The languages appear as the enum's numbers.
            Assert.Equal("CREATE FULLTEXT INDEX ON [Files] ([Title] LANGUAGE 1049, [Content] TYPE COLUMN [Extension] LANGUAGE 1033) "
                + "KEY INDEX [UI_Files] ON [Catalog] WITH STOPLIST = [Stoplist]", Last);
        }

        [Fact]
        public void AlterFTIndexSendsOnlyWhatItHas()
        {
            // The empty add list sends only the DROP, and the next call's null drop list sends
            // only the ADD, so three statements are sent in all.
            Model.AlterFTIndex("Files", new[] { "Title", "Body" }, new Column[0]);
            Model.AlterFTIndex("Files", null, new[] { new Column { Name = "Summary", DBType = SqlDbType.NVarChar, FreeTextSearchLanguage = FreeTextSearchLanguages.Kazakh } });
            Model.DropFTIndex("Files");
            Assert.Equal(new[]
            {
                "ALTER FULLTEXT INDEX ON [Files] DROP ([Title], [Body])",
                "ALTER FULLTEXT INDEX ON [Files] ADD ([Summary] LANGUAGE 1087)",
                "DROP FULLTEXT INDEX ON [Files]"
            }, Server.Statements);
        }

        [Fact]
        public void QueriesTakeTheTableNameAsAParameter()
        {
            Assert.False(Model.ContainsFT());
            Assert.False(Model.ContainsFTIndex("Files"));
            Assert.Equal(0, Model.GetTableFTColumns("Files").Rows.Count);
            Assert.Equal("SELECT COUNT(*) FROM sys.fulltext_catalogs", Server.Statements[0]);
            Assert.Equal("SELECT COUNT(*) FROM sys.fulltext_indexes WHERE object_id = OBJECT_ID(@tableName)", Server.Statements[1]);
            Assert.EndsWith("WHERE f.object_id = OBJECT_ID(@tableName)", Server.Statements[2]);
        }
    }
}
