using System.Data;

namespace VelraTix.Sql
{
    /// <summary>
    /// Describes one column of a full-text index. It carries only the fields a full-text index
    /// needs, unlike the wider ISqlColumnInfo.
    /// </summary>
    public interface IFreeTextColumnInfo
    {
        /// <summary>
        /// Имя колонки
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Тип колонки в Sql
        /// </summary>
        SqlDbType DBType { get; }

        /// <summary>
        /// Имя колонки, в которой хранятся расширения файлов. 
        /// Используется только если тип колонки varbinary(MAX)
        /// </summary>
        string FreeTextSearchTypeColumn { get; }

        /// <summary>
        /// На каком языке будет проиндексирована колонка
        /// </summary>
        FreeTextSearchLanguages FreeTextSearchLanguage { get; }
    }
}
