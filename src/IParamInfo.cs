using System;
using System.Data;

namespace VelraTix.Sql
{
    /// <summary>
    /// Describes one procedure parameter. ISqlColumnInfo extends it, so table columns share the
    /// same type, length, precision and scale fields. DataType and DBType are separate fields and
    /// must describe the same type.
    /// </summary>
    public interface IParamInfo
    {
        /// <summary>
        /// Имя параметра. Обычно с @.
        /// Пример, @Name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Может ли принимать Null в качестве значения
        /// </summary>
        bool AllowDBNull { get; }

        /// <summary>
        /// Тип .Net c .Net Sql
        /// </summary>
        Type DataType { get; }

        /// <summary>
        /// Значение по умолчанию
        /// </summary>
        object DefaultValue { get; }

        /// <summary>
        /// Тип данных в Sql
        /// </summary>
        SqlDbType DBType { get; }

        /// <summary>
        /// Размер колонки. Для типов varchar и т.п.
        /// </summary>
        int MaxLength { get; }

        /// <summary>
        /// Наибольшее число значащих цифр в число. Для типов numerable* и decimal
        /// </summary>
        int Precision { get; }

        /// <summary>
        /// Количество знаков после запятой
        /// </summary>
        int Scale { get; }
    }
}
