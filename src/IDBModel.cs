using System;
using System.Data;
using System.Collections.Generic;

namespace VelraTix.Sql
{
    /// <summary>
    /// Contract for one SQL Server database: building its schema, full-text search, procedures,
    /// backups and index upkeep. It declares no transactions, so a failure partway through a
    /// multi-step change leaves the earlier steps in place.
    /// </summary>
    public interface IDBModel
    {
        #region Information

        /// <summary>
        /// Параметры подключения к Sql
        /// </summary>
        ISqlParams SqlParams { get; }

        /// <summary>
        /// Доп-е параметры, присоединённые к ДБ
        /// </summary>
        /// <param name="key">Название поля</param>
        object GetAdvancedParam(string key);

        /// <summary>
        /// Задать доп-е параметры, присоединённые к ДБ
        /// </summary>
        /// <param name="key">Название поля</param>
        /// <param name="value">Новое значение</param>
        void SetAdvancedParam(string key, object value);

        /// <summary>
        /// Повторное заполнение доп-х значений для Departments,Employees,OrderDrivers,OrderCustomers,OrderStatuses
        /// </summary>
        void AdvancedInit();

        #endregion

        /// <summary>
        /// Проверка, что БД уже создана
        /// </summary>
        bool IsCreated();

        /// <summary>
        /// Содержится таблица по имени
        /// </summary>
        /// <param name="tableName">Название таблицы</param>
        bool ContainsTable(string tableName);

        /// <summary>
        /// Содержится процедура по имени
        /// </summary>
        /// <param name="procName">Название процедуры</param>
        /// <param name="master">Искать ли во всех схемах</param>
        bool ContainsProcedure(string procName, bool master = false);

        /// <summary>
        /// Создать БД
        /// </summary>
        void Create();

        /// <summary>
        /// Создать Full-Text каталог и стоп-лист.
        /// Объекты будут созданы с именами закладенными в свойстве SqlParams
        /// </summary>
        /// <param name="catalogName">Передастется в функцию "CREATE FULLTEXT CATALOG"</param>
        /// <param name="stoplistName">Передастется в функцию "CREATE FULLTEXT STOPLIST"</param>
        void CreateFT(string catalogName, string stoplistName);

        /// <summary>
        /// Создание таблицы
        /// </summary>
        /// <param name="tableName">Название таблицы</param>
        /// <param name="columns">Список колонок</param>
        /// <param name="primaryKey">Первичный ключ</param>
        /// <param name="uniqueConstraints">Все уникальные ключи</param>
        /// <param name="foreignKeys">Все внешние ключи</param>
        void CreateTable(string tableName, IEnumerable<ISqlColumnInfo> columns, IConstraint primaryKey, IEnumerable<IConstraint> uniqueConstraints, IEnumerable<IForeignKey> foreignKeys);

        /// <summary>
        /// Создание индекса
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="indexName">Имя индекса</param>
        /// <param name="indexColumns">Список колонок</param>
        void CreateIndex(string tableName, string indexName, IEnumerable<string> indexColumns);

        /// <summary>
        /// Переименование таблицы
        /// </summary>
        /// <param name="tableName">Текущее имя таблицы</param>
        /// <param name="newName">Новое имя таблицы</param>
        void RenameTable(string tableName, string newName);

        /// <summary>
        /// Удалить процедуру по имени
        /// </summary>
        /// <param name="procName">Имя процедуры</param>
        void DropProcedure(string procName);

        /// <summary>
        /// Удаление колонки 
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="columnName">Имя колонки</param>
        void DropColumn(string tableName, string columnName);

        /// <summary>
        /// Переименование колонки
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="columnName">Старое имя</param>
        /// <param name="newName">Новое значение</param>
        void RenameColumn(string tableName, string columnName, string newName);

        /// <summary>
        /// Обновить данные колонки
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="column">Настройки колонки. Свойсвто "Name" идентефицирует колонку</param>
        void AlterColumn(string tableName, ISqlColumnInfo column);

        /// <summary>
        /// Добавление колонки в конец таблицы
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="column">Добавляемая колонка</param>
        void AppendColumn(string tableName, ISqlColumnInfo column);

        /// <summary>
        /// Добавление внешнего ключа
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="columnName">Имя колонки</param>
        /// <param name="foreignKey">Внешний ключ</param>
        void CreateForeignKey(string tableName, string columnName, IForeignKey foreignKey);

        /// <summary>
        /// Создание процедуры
        /// </summary>
        /// <param name="name">Название создаваемой процедуры</param>
        /// <param name="body">Тело процедуры. Для ускорения работы необходимо указать в нём SET NOCOUNT ON</param>
        /// <param name="inputParams">Список входных параметров</param>
        /// <param name="info">Информация о возвращаемой таблицы</param>
        /// <param name="descriptionText">Будет вставлено встроку "--DESCRIPTION "</param>
        void CreateProcedure(string name, string body, IEnumerable<IParamInfo> inputParams, IReturnInfo info, string descriptionText);

        /// <summary>
        /// Обновление процедуры
        /// </summary>
        /// <param name="name">Название процедуры</param>
        /// <param name="body">Тело процедуры. Для ускорения работы необходимо указать в нём SET NOCOUNT ON</param>
        /// <param name="inputParams">Список входных параметров</param>
        /// <param name="info">Информация о возвращаемой таблицы</param>
        /// <param name="descriptionText">Будет вставлено встроку "--DESCRIPTION "</param>
        void AlterProcedure(string name, string body, IEnumerable<IParamInfo> inputParams, IReturnInfo info, string descriptionText);

        /// <summary>
        /// Выполнение процедуры
        /// </summary>
        /// <param name="name">Имя процедуры</param>
        /// <param name="inputParams">Список входных параметров</param>
        /// <param name="values">Список значений для входных параметров. Идентефицируется по ключу</param>
        /// <param name="result">Массив возвращаемых таблиц</param>
        void ExecProcedure(string name, IEnumerable<IParamInfo> inputParams, Dictionary<string, object> values, out DataTable[] result);

        /// <summary>
        /// Выполнение процедуры, которая возвращает скалярное значени
        /// </summary>
        /// <param name="name">Имя процедуры</param>
        /// <param name="inputParams">Список входных параметров</param>
        /// <param name="values">Список значений для входных параметров. Идентефицируется по ключу</param>
        /// <param name="result">Возвращаемые значения</param>
        void ExecProcedureScalar(string name, IEnumerable<IParamInfo> inputParams, Dictionary<string, object> values, out object result);

        /// <summary>
        /// Резервное копирование БД
        /// </summary>
        /// <param name="backupPath">Место, где будет сохранен файл</param>
        /// <param name="fullBackupRequired">Создать новую ревервную копию или сделать инкриментальную (если это возможно)</param>
        void Backup(string backupPath, bool fullBackupRequired = false);

        /// <summary>
        /// Процедура перестроения индексов
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="indexName">Имя индекса</param>
        void IndexRebuild(string tableName, string indexName = "ALL");

        /// <summary>
        /// Процедура реорганизации индексов
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="indexName">Имя индекса</param>
        void IndexReorganize(string tableName, string indexName = "ALL");

        /// <summary>
        /// Получить индексы, фрагментация которых выше указанной
        /// </summary>
        /// <param name="fragmentation_in_percent">Низший порог фрагментации</param>
        DataTable GetFragmentationIndexes(int fragmentation_in_percent);

        /// <summary>
        /// Размер всйо БД
        /// </summary>
        long GetDataSize();

        /// <summary>
        /// Получить колонки для указанной таблицы
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        DataTable GetTableColumns(string tableName);

        /// <summary>
        /// Получить индексы для указанной таблицы
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        DataTable GetTableIndexes(string tableName);

        /// <summary>
        /// Получить список позволенных типов колонок
        /// </summary>
        DataTable GetSystemTypes();

        /// <summary>
        /// Есть ли FullText каталог
        /// </summary>
        bool ContainsFT();

        /// <summary>
        /// Содержится FullText Index для таблицы
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        bool ContainsFTIndex(string tableName);

        /// <summary>
        /// Создать FullText индекс для таблицы
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="uiIndexName">Уникальный индекс</param>
        /// <param name="ftCatalogName">Имя FullText каталога</param>
        /// <param name="stopListName">Имя FullText стоп-листа</param>
        /// <param name="columns">Список колонок</param>
        void CreateFTIndex(string tableName, string uiIndexName, string ftCatalogName, string stopListName, IEnumerable<IFreeTextColumnInfo> columns);

        /// <summary>
        /// Получить строки индекса
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        DataTable GetTableFTColumns(string tableName);

        /// <summary>
        /// Обновить FullText индекс
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        /// <param name="dropColumns">Список колонок на удаление</param>
        /// <param name="addColumns">Список колонок на добавление</param>
        void AlterFTIndex(string tableName, IEnumerable<string> dropColumns, IEnumerable<ISqlColumnInfo> addColumns);

        /// <summary>
        /// Удалить FullText индекс
        /// </summary>
        /// <param name="tableName">Имя таблицы</param>
        void DropFTIndex(string tableName);
    }
}
