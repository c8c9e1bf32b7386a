/*
 * Builds T-SQL text for schema work (database, tables, columns, keys, indexes, full-text,
 * procedures) and runs it, together with catalog-view queries, backups and stored-procedure calls.
 * Every database call goes through Run, which opens a fresh connection, attaches the parameters,
 * runs a delegate on the command and wraps SqlException. Execute, Exists and Fill are the three
 * shapes built on Run: non-query, count greater than zero, and a filled DataTable. Names spliced
 * into the SQL go through Quote, constant values through Literal, and values T-SQL accepts as
 * parameters travel as SqlParameter. Apart from SqlParams, the only state is the advanced-params
 * dictionary that AdvancedInit fills.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Data.SqlClient;

namespace VelraTix.Sql
{
    /// <summary>
    /// IDBModel over Microsoft.Data.SqlClient. Each call opens its own connection; creating,
    /// checking for and backing up the database use AdminConnectionString, all else
    /// ConnectionString. A SqlException comes out as DBException.
    /// </summary>
    public class DBModel : IDBModel
    {
        /// <summary>
        /// Tables that AdvancedInit loads whole; each name becomes an advanced-param key that holds
        /// that table's rows.
        /// </summary>
        private static readonly string[] AdvancedTables = { "Departments", "Employees", "OrderDrivers", "OrderCustomers", "OrderStatuses" };

        /// <summary>
        /// Keyed by the exact string given; nothing here limits keys to the AdvancedTables names.
        /// </summary>
        private readonly Dictionary<string, object> advancedParams = new Dictionary<string, object>();

        public DBModel(ISqlParams sqlParams)
        {
            SqlParams = sqlParams;
        }

        public ISqlParams SqlParams { get; }

        /// <summary>
        /// A missing key gives null, so null cannot tell a missing key from a stored null.
        /// </summary>
        public object GetAdvancedParam(string key) => advancedParams.TryGetValue(key, out var value) ? value : null;

        public void SetAdvancedParam(string key, object value) => advancedParams[key] = value;

        public void AdvancedInit()
        {
            // One SELECT * per name, in array order, each on its own connection; if one throws,
            // the tables before it stay stored and the rest are not loaded.
            foreach (var name in AdvancedTables)
                SetAdvancedParam(name, Fill("SELECT * FROM " + Quote(name)));
        }

        /// <summary>
        /// Runs over the admin connection because the database being checked may not exist yet; the
        /// name travels as a parameter, so it needs no quoting.
        /// </summary>
        public bool IsCreated() => Exists(SqlParams.AdminConnectionString, "SELECT COUNT(*) FROM sys.databases WHERE name = @name", Param("@name", SqlParams.SqlName));

        public bool ContainsTable(string tableName) => Exists(SqlParams.ConnectionString, "SELECT COUNT(*) FROM sys.tables WHERE name = @name", Param("@name", tableName));

        /// <summary>
        /// With master set, the query searches sys.all_objects for SQL (P), extended (X) and CLR
        /// (PC) procedures, system ones such as sp_who included; otherwise it searches only
        /// sys.procedures.
        /// </summary>
        public bool ContainsProcedure(string procName, bool master = false) => Exists(SqlParams.ConnectionString,
            master ? "SELECT COUNT(*) FROM sys.all_objects WHERE type IN ('P', 'X', 'PC') AND name = @name" : "SELECT COUNT(*) FROM sys.procedures WHERE name = @name",
            Param("@name", procName));

        public void Create()
        {
            var name = SqlParams.SqlName;
            // CREATE DATABASE takes no parameters here, so names and paths are written as N''
            // literals. Example: SqlName Demo and DataPath /data give (NAME = N'Demo', FILENAME =
            // N'/data/Demo.mdf'). Path.Combine uses the separator of the machine running this
            // code.
            string File(string logicalName, string fileName) => $"(NAME = {Literal(logicalName)}, FILENAME = {Literal(Path.Combine(SqlParams.DataPath, fileName))})";
            // The admin connection is used because the database named in SqlParams does not exist
            // yet. The FILESTREAM container is given no extension, unlike the .mdf and .ldf files.
            Run(SqlParams.AdminConnectionString, $"CREATE DATABASE {Quote(name)} ON PRIMARY {File(name, name + ".mdf")}, "
                + $"FILEGROUP {Quote(name + "_FS")} CONTAINS FILESTREAM {File(name + "_FS", name + "_FS")} "
                + $"LOG ON {File(name + "_log", name + "_log.ldf")}", CommandType.Text, command => command.ExecuteNonQuery());
        }

        public void CreateFT(string catalogName, string stoplistName)
        {
            // The two statements run on separate connections with no transaction, so a failing
            // stoplist leaves the catalog in place.
            Execute($"CREATE FULLTEXT CATALOG {Quote(catalogName)} AS DEFAULT");
            Execute($"CREATE FULLTEXT STOPLIST {Quote(stoplistName)} FROM SYSTEM STOPLIST;");
        }

        public void CreateTable(string tableName, IEnumerable<ISqlColumnInfo> columns, IConstraint primaryKey, IEnumerable<IConstraint> uniqueConstraints, IEnumerable<IForeignKey> foreignKeys)
        {
            // Clause order is columns, primary key, unique constraints, then foreign keys, joined
            // by ", ". A null primaryKey or null lists add nothing; columns itself must not be
            // null.
            var parts = columns.Select(ColumnDefinition).ToList();
            if (primaryKey != null)
                parts.Add($"CONSTRAINT {Quote(primaryKey.Name)} PRIMARY KEY ({QuoteList(primaryKey.Columns)})");
            parts.AddRange((uniqueConstraints ?? Enumerable.Empty<IConstraint>()).Select(key => $"CONSTRAINT {Quote(key.Name)} UNIQUE ({QuoteList(key.Columns)})"));
            // Here the key's own Columns are used; CreateForeignKey instead passes its single
            // columnName.
            parts.AddRange((foreignKeys ?? Enumerable.Empty<IForeignKey>()).Select(key => ForeignKey(key, key.Columns)));
            Execute($"CREATE TABLE {Quote(tableName)} ({string.Join(", ", parts)})");
        }

        public void CreateIndex(string tableName, string indexName, IEnumerable<string> indexColumns) => Execute($"CREATE INDEX {Quote(indexName)} ON {Quote(tableName)} ({QuoteList(indexColumns)})");

        /// <summary>
        /// sp_rename receives both names as parameters, so neither one is bracketed.
        /// </summary>
        public void RenameTable(string tableName, string newName) => Execute("EXEC sp_rename @objname, @newname", Param("@objname", tableName), Param("@newname", newName));

        public void DropProcedure(string procName) => Execute("DROP PROCEDURE " + Quote(procName));

        public void DropColumn(string tableName, string columnName) => Execute($"ALTER TABLE {Quote(tableName)} DROP COLUMN {Quote(columnName)}");

        /// <summary>
        /// The old name is bracketed part by part, giving [Table].[Column], so sp_rename can split
        /// it at the dot; the new name is passed as given.
        /// </summary>
        public void RenameColumn(string tableName, string columnName, string newName) => Execute("EXEC sp_rename @objname, @newname, 'COLUMN'",
            Param("@objname", Quote(tableName) + "." + Quote(columnName)), Param("@newname", newName));

        /// <summary>
        /// Only the type and nullability are written; identity, UNIQUE and DEFAULT from the column
        /// are not part of this statement.
        /// </summary>
        public void AlterColumn(string tableName, ISqlColumnInfo column) => Execute($"ALTER TABLE {Quote(tableName)} ALTER COLUMN {Quote(column.Name)} {TypeText(column)}{Nullability(column)}");

        public void AppendColumn(string tableName, ISqlColumnInfo column) => Execute($"ALTER TABLE {Quote(tableName)} ADD {ColumnDefinition(column)}");

        public void CreateForeignKey(string tableName, string columnName, IForeignKey foreignKey) => Execute($"ALTER TABLE {Quote(tableName)} ADD {ForeignKey(foreignKey, new[] { columnName })}");

        public void CreateProcedure(string name, string body, IEnumerable<IParamInfo> inputParams, IReturnInfo info, string descriptionText) => Execute(ProcedureText("CREATE", name, body, inputParams, info, descriptionText));

        public void AlterProcedure(string name, string body, IEnumerable<IParamInfo> inputParams, IReturnInfo info, string descriptionText) => Execute(ProcedureText("ALTER", name, body, inputParams, info, descriptionText));

        /// <summary>
        /// One DataTable per result set, in the order the procedure returns them; a procedure that
        /// returns no result set gives an empty array.
        /// </summary>
        public void ExecProcedure(string name, IEnumerable<IParamInfo> inputParams, Dictionary<string, object> values, out DataTable[] result)
        {
            result = RunProcedure(name, inputParams, values, command =>
            {
                var set = new DataSet();
                new SqlDataAdapter(command).Fill(set);
                return set.Tables.Cast<DataTable>().ToArray();
            });
        }

        public void ExecProcedureScalar(string name, IEnumerable<IParamInfo> inputParams, Dictionary<string, object> values, out object result)
        {
            // ExecuteScalar gives the first column of the first row, or null when no row comes
            // back.
            result = RunProcedure(name, inputParams, values, command => command.ExecuteScalar());
        }

        public void Backup(string backupPath, bool fullBackupRequired = false)
        {
            // The choice is made in SQL: a differential backup only when @full is 0 and msdb
            // records a full ('D') backup of this database; otherwise a full backup WITH INIT,
            // which overwrites the file's backup sets. Example: the first call finds no 'D' row
            // and takes a full backup, and a later call takes a differential one.
            Run(SqlParams.AdminConnectionString, "IF @full = 0 AND EXISTS (SELECT * FROM msdb.dbo.backupset WHERE database_name = @name AND type = 'D') "
                + "BACKUP DATABASE @name TO DISK = @path WITH DIFFERENTIAL ELSE BACKUP DATABASE @name TO DISK = @path WITH INIT", CommandType.Text,
                command => command.ExecuteNonQuery(), Param("@name", SqlParams.SqlName), Param("@path", backupPath), Param("@full", fullBackupRequired));
        }

        /// <summary>
        /// "ALL" passes through unquoted and means every index; any other name is bracketed.
        /// </summary>
        public void IndexRebuild(string tableName, string indexName = "ALL") => Execute($"ALTER INDEX {IndexText(indexName)} ON {Quote(tableName)} REBUILD");

        public void IndexReorganize(string tableName, string indexName = "ALL") => Execute($"ALTER INDEX {IndexText(indexName)} ON {Quote(tableName)} REORGANIZE");

        /// <summary>
        /// LIMITED mode scans only the upper index levels. Unnamed rows (heaps) are dropped, and
        /// the comparison is strict: with 30, an index at 30.0 is left out and one at 30.5 is
        /// listed.
        /// </summary>
        public DataTable GetFragmentationIndexes(int fragmentation_in_percent) => Fill(
            "SELECT OBJECT_NAME(s.object_id) AS TableName, i.name AS IndexName, s.avg_fragmentation_in_percent "
            + "FROM sys.dm_db_index_physical_stats(DB_ID(), NULL, NULL, NULL, 'LIMITED') s JOIN sys.indexes i ON i.object_id = s.object_id AND i.index_id = s.index_id "
            + "WHERE i.name IS NOT NULL AND s.avg_fragmentation_in_percent > @percent", Param("@percent", fragmentation_in_percent));

        /// <summary>
        /// size counts 8 KB pages across every file of the current database, log included. It is
        /// cast to bigint before SUM so large totals do not overflow int. Example: 1280 pages give
        /// 10,485,760 bytes.
        /// </summary>
        public long GetDataSize() => Convert.ToInt64(Run(SqlParams.ConnectionString, "SELECT SUM(CAST(size AS bigint)) * 8192 FROM sys.database_files",
            CommandType.Text, command => command.ExecuteScalar()));

        /// <summary>
        /// Only TABLE_NAME is matched, so same-named tables in different schemas all appear.
        /// </summary>
        public DataTable GetTableColumns(string tableName) => Fill("SELECT * FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @tableName ORDER BY ORDINAL_POSITION", Param("@tableName", tableName));

        /// <summary>
        /// One row per index and column pair. An unknown table makes OBJECT_ID give NULL, so the
        /// result is empty.
        /// </summary>
        public DataTable GetTableIndexes(string tableName) => Fill(
            "SELECT i.name AS IndexName, i.type_desc, i.is_unique, i.is_primary_key, c.name AS ColumnName FROM sys.indexes i "
            + "JOIN sys.index_columns ic ON ic.object_id = i.object_id AND ic.index_id = i.index_id "
            + "JOIN sys.columns c ON c.object_id = ic.object_id AND c.column_id = ic.column_id WHERE i.object_id = OBJECT_ID(@tableName)", Param("@tableName", tableName));

        public DataTable GetSystemTypes() => Fill("SELECT name, max_length, precision, scale FROM sys.types ORDER BY name");

        public bool ContainsFT() => Exists(SqlParams.ConnectionString, "SELECT COUNT(*) FROM sys.fulltext_catalogs");

        public bool ContainsFTIndex(string tableName) => Exists(SqlParams.ConnectionString, "SELECT COUNT(*) FROM sys.fulltext_indexes WHERE object_id = OBJECT_ID(@tableName)", Param("@tableName", tableName));

        public void CreateFTIndex(string tableName, string uiIndexName, string ftCatalogName, string stopListName, IEnumerable<IFreeTextColumnInfo> columns)
        {
            // Each column is rendered by FullTextColumn. The key index named next must be a unique
            // index on the table, as SQL Server requires for full-text indexes.
            var list = string.Join(", ", columns.Select(c => FullTextColumn(c.Name, c.DBType, c.FreeTextSearchTypeColumn, c.FreeTextSearchLanguage)));
            Execute($"CREATE FULLTEXT INDEX ON {Quote(tableName)} ({list}) KEY INDEX {Quote(uiIndexName)} ON {Quote(ftCatalogName)} WITH STOPLIST = {Quote(stopListName)}");
        }

        public DataTable GetTableFTColumns(string tableName) => Fill(
            "SELECT c.name AS ColumnName, f.language_id, t.name AS TypeColumnName FROM sys.fulltext_index_columns f "
            + "JOIN sys.columns c ON c.object_id = f.object_id AND c.column_id = f.column_id "
            + "LEFT JOIN sys.columns t ON t.object_id = f.object_id AND t.column_id = f.type_column_id WHERE f.object_id = OBJECT_ID(@tableName)", Param("@tableName", tableName));

        public void AlterFTIndex(string tableName, IEnumerable<string> dropColumns, IEnumerable<ISqlColumnInfo> addColumns)
        {
            // A null or empty list skips its own statement, so two empty lists send nothing. DROP
            // runs before ADD, as separate statements.
            if (dropColumns != null && dropColumns.Any())
                Execute($"ALTER FULLTEXT INDEX ON {Quote(tableName)} DROP ({QuoteList(dropColumns)})");
            if (addColumns != null && addColumns.Any())
                Execute($"ALTER FULLTEXT INDEX ON {Quote(tableName)} ADD ({string.Join(", ", addColumns.Select(c => FullTextColumn(c.Name, c.DBType, c.FreeTextSearchTypeColumn, c.FreeTextSearchLanguage)))})");
        }

        public void DropFTIndex(string tableName) => Execute("DROP FULLTEXT INDEX ON " + Quote(tableName));

        /// <summary>
        /// The connection is opened only after the parameters are attached, and both objects are
        /// disposed on return or throw. The action's result must be complete before that, which is
        /// why the helpers return a scalar or a filled table rather than a reader. Only
        /// SqlException is wrapped; any other exception passes through as it is.
        /// </summary>
        private T Run<T>(string connectionString, string sql, CommandType commandType, Func<SqlCommand, T> action, params SqlParameter[] parameters)
        {
            try
            {
                using (var connection = new SqlConnection(connectionString))
                using (var command = new SqlCommand(sql, connection) { CommandType = commandType })
                {
                    command.Parameters.AddRange(parameters);
                    connection.Open();
                    return action(command);
                }
            }
            catch (SqlException ex)
            {
                throw new DBException(ex.Message, ex);
            }
        }

        private void Execute(string sql, params SqlParameter[] parameters) => Run(SqlParams.ConnectionString, sql, CommandType.Text, command => command.ExecuteNonQuery(), parameters);

        /// <summary>
        /// ExecuteScalar gives null when no row comes back, and Convert.ToInt32(null) is 0, so such
        /// a query reads as false.
        /// </summary>
        private bool Exists(string connectionString, string sql, params SqlParameter[] parameters) => Convert.ToInt32(Run(connectionString, sql, CommandType.Text, command => command.ExecuteScalar(), parameters)) > 0;

        private DataTable Fill(string sql, params SqlParameter[] parameters) => Run(SqlParams.ConnectionString, sql, CommandType.Text, command =>
        {
            var table = new DataTable();
            new SqlDataAdapter(command).Fill(table);
            return table;
        }, parameters);

        private T RunProcedure<T>(string name, IEnumerable<IParamInfo> inputParams, Dictionary<string, object> values, Func<SqlCommand, T> action)
        {
            // Each declared parameter takes its value from values by its exact name, @ included;
            // if the name is missing it takes DefaultValue, and if that is null it sends DBNull.
            // Keys in values that match no declared parameter are ignored.
            var parameters = inputParams.Select(p => new SqlParameter(p.Name, p.DBType, p.MaxLength)
            {
                Precision = (byte)p.Precision,
                Scale = (byte)p.Scale,
                IsNullable = p.AllowDBNull,
                Value = (values != null && values.TryGetValue(p.Name, out var value) ? value : p.DefaultValue) ?? DBNull.Value
            });
            // The procedure name is the command text with CommandType.StoredProcedure, so it is
            // not quoted.
            return Run(SqlParams.ConnectionString, name, CommandType.StoredProcedure, action, parameters.ToArray());
        }

        private static SqlParameter Param(string name, object value) => new SqlParameter(name, value);

        /// <summary>
        /// Doubling ] keeps the whole name one identifier. Example: a]b becomes [a]]b].
        /// </summary>
        private static string Quote(string name) => "[" + name.Replace("]", "]]") + "]";

        private static string QuoteList(IEnumerable<string> names) => string.Join(", ", names.Select(Quote));

        private static string IndexText(string indexName) => indexName == "ALL" ? "ALL" : Quote(indexName);

        private static string Literal(object value)
        {
            // bool becomes 1 or 0. Numbers are formatted with the invariant culture, so 1.5 never
            // becomes "1,5". Everything else is quoted as N'...' with ' doubled, so O'Brien
            // becomes N'O''Brien'.
            if (value is bool flag)
                return flag ? "1" : "0";
            var text = Convert.ToString(value, CultureInfo.InvariantCulture);
            return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
                || value is long || value is ulong || value is float || value is double || value is decimal ? text : "N'" + text.Replace("'", "''") + "'";
        }

        private static string TypeText(IParamInfo info)
        {
            // The enum name is lowercased, so NVarChar becomes nvarchar; Variant is the one
            // exception because its SQL name is sql_variant.
            var name = info.DBType == SqlDbType.Variant ? "sql_variant" : info.DBType.ToString().ToLowerInvariant();
            switch (info.DBType)
            {
                case SqlDbType.Binary:
                case SqlDbType.Char:
                case SqlDbType.NChar:
                case SqlDbType.NVarChar:
                case SqlDbType.VarBinary:
                case SqlDbType.VarChar:
                    // MaxLength -1 means max. Example: NVarChar with MaxLength 100 gives
                    // nvarchar(100).
                    return $"{name}({(info.MaxLength == -1 ? "max" : info.MaxLength.ToString(CultureInfo.InvariantCulture))})";
                case SqlDbType.Decimal:
                    return $"{name}({info.Precision}, {info.Scale})";
                default:
                    return name;
            }
        }

        /// <summary>
        /// Nullability is always written out, so the server's default nullability setting never
        /// applies.
        /// </summary>
        private static string Nullability(IParamInfo info) => info.AllowDBNull ? " NULL" : " NOT NULL";

        /// <summary>
        /// The parts follow a fixed order: name, type, FILESTREAM, IDENTITY, ROWGUIDCOL, NULL/NOT
        /// NULL, UNIQUE, DEFAULT. Example: an Int column with AutoIncrement, seed 1 and step 1
        /// gives [Id] int IDENTITY(1, 1) NOT NULL.
        /// </summary>
        private static string ColumnDefinition(ISqlColumnInfo column)
        {
            var text = Quote(column.Name) + " " + TypeText(column);
            if (column.IsFileStream)
                text += " FILESTREAM";
            if (column.AutoIncrement)
                text += $" IDENTITY({column.AutoIncrementSeed}, {column.AutoIncrementStep})";
            if (column.IsRowGUID)
                text += " ROWGUIDCOL";
            text += Nullability(column);
            if (column.Unique)
                text += " UNIQUE";
            if (column.DefaultValue != null)
                text += " DEFAULT " + Literal(column.DefaultValue);
            return text;
        }

        /// <summary>
        /// The columns are a separate argument so that a multi-column key and the single column
        /// from CreateForeignKey can share this text.
        /// </summary>
        private static string ForeignKey(IForeignKey key, IEnumerable<string> columns) =>
            $"CONSTRAINT {Quote(key.Name)} FOREIGN KEY ({QuoteList(columns)}) REFERENCES {Quote(key.RelatedTable)} ({QuoteList(key.RelatedColumns)}) "
            + $"ON DELETE {RuleText(key.DeleteRule)} ON UPDATE {RuleText(key.UpdateRule)}";

        /// <summary>
        /// Rule.None, and any other value, becomes NO ACTION.
        /// </summary>
        private static string RuleText(Rule rule) => rule switch
        {
            Rule.Cascade => "CASCADE",
            Rule.SetNull => "SET NULL",
            Rule.SetDefault => "SET DEFAULT",
            _ => "NO ACTION"
        };

        /// <summary>
        /// TYPE COLUMN is written only for varbinary, naming the column that holds each document's
        /// type. The language is the enum's number, as in 1049 for Russian in the tests.
        /// </summary>
        private static string FullTextColumn(string name, SqlDbType type, string typeColumn, FreeTextSearchLanguages language) =>
            Quote(name) + (type == SqlDbType.VarBinary ? " TYPE COLUMN " + Quote(typeColumn) : "") + " LANGUAGE " + (int)language;

        private static string ProcedureText(string verb, string name, string body, IEnumerable<IParamInfo> inputParams, IReturnInfo info, string descriptionText)
        {
            // Parameter names are not quoted and must carry their own @. A default is appended
            // through Literal.
            var parameters = inputParams.Select(p => p.Name + " " + TypeText(p) + (p.DefaultValue != null ? " = " + Literal(p.DefaultValue) : ""));
            // The parameters sit one per line with no parentheses. The description and the
            // returned table go in comment lines after AS, so they are stored in the procedure
            // text. An empty parameter list leaves a blank line.
            return $"{verb} PROCEDURE {Quote(name)}\n{string.Join(",\n", parameters)}\nAS\n--DESCRIPTION {descriptionText}\n"
                + (info != null ? $"--RETURN {info.TableName}\n" : "") + body;
        }
    }
}
