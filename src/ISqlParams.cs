namespace VelraTix.Sql
{
    /// <summary>
    /// Connection settings. Keeping two connection strings lets everyday work run without the
    /// rights that creating the database needs.
    /// </summary>
    public interface ISqlParams
    {
        /// <summary>
        /// Имя бд. Отображается в path к файлам бд
        /// </summary>
        string SqlName { get; }

        /// <summary>
        /// Папка с файлами БД
        /// </summary>
        string DataPath { get; }

        /// <summary>
        /// Для подключения к ДБ
        /// </summary>
        string ConnectionString { get; }

        /// <summary>
        /// Для полного контроля над ДБ (создания, репликации, и тд.)
        /// </summary>
        string AdminConnectionString { get; }
    }
}
