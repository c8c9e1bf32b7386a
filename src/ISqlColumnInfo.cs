namespace VelraTix.Sql
{
    /// <summary>
    /// A table column. It adds key, identity and full-text settings to the parameter fields it
    /// inherits. FreeTextSearchLanguage and FreeTextSearchTypeColumn repeat those in
    /// IFreeTextColumnInfo, so a column can describe its own full-text entry.
    /// </summary>
    public interface ISqlColumnInfo : IParamInfo
    {
        /// <summary>
        /// Является ли колонка уникальной
        /// </summary>
        bool Unique { get; }

        /// <summary>
        /// Является ли GUID-ом. Только для типа уникального идентификатора
        /// </summary>
        bool IsRowGUID { get; }

        /// <summary>
        /// Является ли FILESTREAM. Только для MAX типов
        /// </summary>
        bool IsFileStream { get; }

        /// <summary>
        /// Автоинкримент
        /// </summary>
        bool AutoIncrement { get; }

        /// <summary>
        /// Начальное значение авто-инкремента
        /// </summary>
        long AutoIncrementSeed { get; }

        /// <summary>
        /// Шаг инкремента
        /// </summary>
        long AutoIncrementStep { get; }

        /// <summary>
        /// Включен ли полнотекстовый поиск. Только для varchar, nvarchar, char, nchar, text, binary или varbinary
        /// </summary>
        bool FreeTextSearchEnabled { get; }

        /// <summary>
        /// На каком языке будет проиндексирована колонка
        /// </summary>
        FreeTextSearchLanguages FreeTextSearchLanguage { get; }

        /// <summary>
        /// Имя колонки, в которой хранятся расширения файлов. 
        /// Используется только если тип колонки varbinary(MAX)
        /// </summary>
        string FreeTextSearchTypeColumn { get; }
    }
}
