using System.Data;

namespace VelraTix.Sql
{
    /// <summary>
    /// The Columns and RelatedColumns arrays pair up by position, so both must hold the same number
    /// of names in matching order. DeleteRule and UpdateRule use System.Data.Rule, whose values are
    /// None, Cascade, SetNull and SetDefault.
    /// </summary>
    public interface IForeignKey
    {
        /// <summary>
        /// Название внешнего ключа
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Правило удаления. Его действие на связанные записи
        /// </summary>
        Rule DeleteRule { get; }

        /// <summary>
        /// Правило обновления. Его действие на связанные записи
        /// </summary>
        Rule UpdateRule { get; }

        /// <summary>
        /// Название колонок в этой таблице
        /// </summary>
        string[] Columns { get; }

        /// <summary>
        /// Название родительской таблицы
        /// </summary>
        string RelatedTable { get; }

        /// <summary>
        /// Название колонок в родительской таблице, которые должны столько же совпадать, сколько свойство "Columns"
        /// </summary>
        string[] RelatedColumns { get; }
    }
}
