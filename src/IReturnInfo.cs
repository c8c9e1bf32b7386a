namespace VelraTix.Sql
{
    /// <summary>
    /// Names the table a procedure returns.
    /// </summary>
    public interface IReturnInfo
    {
        /// <summary>
        /// Имя возвращаемой таблицы
        /// </summary>
        string TableName { get; }
    }
}
