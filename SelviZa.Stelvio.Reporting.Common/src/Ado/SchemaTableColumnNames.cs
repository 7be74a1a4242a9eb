namespace SelviZa.Stelvio.Reporting.Common.Ado
{
    /// <summary>
    /// Static class containing the know column names in a data reader schema table.
    /// </summary>
    public static class SchemaTableColumnNames
    {
        /// <summary>
        /// The name of the SchemaTable table.
        /// </summary>
        public const string TABLE_NAME = "SchemaTable";

        /// <summary>
        /// The name of the AllowDBNull column.
        /// </summary>
        public const string ALLOW_DB_NULL = "AllowDBNull";
        /// <summary>
        /// The name of the ColumnName column.
        /// </summary>
        public const string COLUMN_NAME = "ColumnName";
        /// <summary>
        /// The name of the ColumnOrdinal column.
        /// </summary>
        public const string COLUMN_ORDINAL = "ColumnOrdinal";
        /// <summary>
        /// The name of the ColumnSize column.
        /// </summary>
        public const string COLUMN_SIZE = "ColumnSize";
        /// <summary>
        /// The name of the DataType column.
        /// </summary>
        public const string DATA_TYPE = "DataType";
        /// <summary>
        /// The name of the IsKey column.
        /// </summary>
        public const string IS_KEY = "IsKey";
        /// <summary>
        /// The name of the IsUnique column.
        /// </summary>
        public const string IS_UNIQUE = "IsUnique";
    }
}
