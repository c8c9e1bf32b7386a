/*
 * Checks the upkeep calls: backup, index rebuild and reorganize, and the fragmentation, data size
 * and system type queries. Backup statements must go only to the Admin recorder and everything
 * else to Server. Each query is expected to give back an empty table or zero.
 */
using Xunit;

namespace VelraTix.Sql.Tests
{
    /// <summary>Backup, index upkeep, size and types.</summary>
    public class UpkeepTests : StandInTest
    {
        [Fact]
        public void BackupSendsOneBatchOverTheAdminConnection()
        {
            Model.Backup("/backup/Demo.bak");
            Model.Backup("/backup/Demo.bak", true);
            // One batch covers both cases. If @full is 0 and msdb holds an earlier full ('D')
            // backup of the database, it takes a differential; otherwise it takes a full backup
            // WITH INIT. So both calls send the same text.
            var batch = "IF @full = 0 AND EXISTS (SELECT * FROM msdb.dbo.backupset WHERE database_name = @name AND type = 'D') "
                + "BACKUP DATABASE @name TO DISK = @path WITH DIFFERENTIAL ELSE BACKUP DATABASE @name TO DISK = @path WITH INIT";
            Assert.Equal(new[] { batch, batch }, Admin.Statements);
            Assert.Empty(Server.Statements);
        }

        [Fact]
        public void IndexUpkeepKeepsAllAsAKeyword()
        {
            // Without an index name the keyword ALL is written without brackets; a named index is
            // quoted.
            Model.IndexRebuild("Orders");
            Model.IndexReorganize("Orders", "IX_Orders");
            Assert.Equal(new[] { "ALTER INDEX ALL ON [Orders] REBUILD", "ALTER INDEX [IX_Orders] ON [Orders] REORGANIZE" }, Server.Statements);
        }

        [Fact]
        public void QueriesGiveTheEmptyAnswerBack()
        {
            Assert.Equal(0, Model.GetFragmentationIndexes(30).Rows.Count);
            Assert.Equal(0, Model.GetDataSize());
            Assert.Equal(0, Model.GetSystemTypes().Rows.Count);
            Assert.EndsWith("s.avg_fragmentation_in_percent > @percent", Server.Statements[0]);
            // size counts 8 KB pages, so the sum times 8192 gives bytes, and casting to bigint
            // keeps a large sum from overflowing int.
            Assert.Equal("SELECT SUM(CAST(size AS bigint)) * 8192 FROM sys.database_files", Server.Statements[1]);
            Assert.Equal("SELECT name, max_length, precision, scale FROM sys.types ORDER BY name", Server.Statements[2]);
        }
    }
}
