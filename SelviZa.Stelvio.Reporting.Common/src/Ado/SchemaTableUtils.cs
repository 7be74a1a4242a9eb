namespace SelviZa.Stelvio.Reporting.Common.Ado
{
    using System;
    using System.Data;

    /// <summary>
    ///     Extension methods for working with an instance of <see cref="DataTable" /> that contains schema information.
    /// </summary>
    public static class SchemaTableUtils
    {
        /// <summary>
        ///     Adds a row to the schema table.
        /// </summary>
        /// <param name="schemaTable">
        ///     An instance of the schema table.
        /// </param>
        /// <param name="columnName">
        ///     The column name.
        /// </param>
        /// <param name="ordinal">
        ///     The column ordinal.
        /// </param>
        /// <param name="columnSize">
        ///     The column size.
        /// </param>
        /// <param name="dataType">
        ///     The <see cref="Type" /> to be used as the data type.
        /// </param>
        /// <param name="allowDbNull">
        ///     Indicator that specifies that the data type allows null values.
        /// </param>
        /// <param name="isUnique">
        ///     Indicator that specifies that the data type is a unique key.
        /// </param>
        /// <param name="isKey">
        ///     Indicator that specifies that the data type is a primay key.
        /// </param>
        /// <returns>
        ///     An instance of the added row.
        /// </returns>
        public static DataRow AddSchemaTableRow(
            this DataTable schemaTable,
            string columnName,
            int ordinal,
            int columnSize,
            Type dataType,
            bool allowDbNull,
            bool isUnique,
            bool isKey)
        {
            // Values are placed by position, so this argument order must match the column order in
            // CreateEmptySchemaTable: name, ordinal, size, type, allowDbNull, isUnique, isKey.
            return schemaTable.Rows.Add(columnName, ordinal, columnSize, dataType, allowDbNull, isUnique, isKey);
        }

        /// <summary>
        ///     Creates an empty schema datatable.
        /// </summary>
        /// <returns>
        ///     <see cref="DataTable"/>
        /// </returns>
        public static DataTable CreateEmptySchemaTable()
        {
            // The columns below are added in the exact order that AddSchemaTableRow passes its
            // values. Reordering either side would put values into the wrong columns, or make the
            // add fail when a value's type does not fit its column.
            var table = new DataTable(SchemaTableColumnNames.TABLE_NAME);
            table.Columns.Add(SchemaTableColumnNames.COLUMN_NAME, typeof(string));
            table.Columns.Add(SchemaTableColumnNames.COLUMN_ORDINAL, typeof(int));
            table.Columns.Add(SchemaTableColumnNames.COLUMN_SIZE, typeof(int));
            // The DataType column holds System.Type objects, not type names, to match the dataType
            // argument of AddSchemaTableRow.
            table.Columns.Add(SchemaTableColumnNames.DATA_TYPE, typeof(Type));
            table.Columns.Add(SchemaTableColumnNames.ALLOW_DB_NULL, typeof(bool));
            table.Columns.Add(SchemaTableColumnNames.IS_UNIQUE, typeof(bool));
            table.Columns.Add(SchemaTableColumnNames.IS_KEY, typeof(bool));
            return table;
        }
    }
}
