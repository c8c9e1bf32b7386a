namespace VelraTix.Sql
{
    /// <summary>
    /// One column and its direction in a sort order.
    /// </summary>
    public interface ISortInfo
    {
        /// <summary>
        /// Название колонки
        /// </summary>
        string ColumnName { get; }

        /// <summary>
        /// Порядок сортировки
        /// </summary>
        SortOrderType SortOrder { get; }
    }

    /// <summary>
    /// The values start at 1, so default(SortOrderType) is 0 and matches neither direction.
    /// </summary>
    public enum SortOrderType
    {
        ASC = 1,
        DESC = 2
    }
}
