namespace SelviZa.Stelvio.Reporting.Common.Ado
{
    /// <summary>
    ///     Contains known column names in the schema collections data table.
    /// </summary>
    public static class SchemaCollectionColumnNames
    {
        /// <summary>
        ///     The name of the CollectionName column.
        /// </summary>
        public const string COLLECTION_NAME = "CollectionName";

        /// <summary>
        ///     The name of the NumberOfIdentifierParts column.
        /// </summary>
        public const string NUMBER_OF_IDENTIFIER_PARTS = "NumberOfIdentifierParts";

        /// <summary>
        ///     The name of the NumberOfRestrictions column.
        /// </summary>
        public const string NUMBER_OF_RESTRICTIONS = "NumberOfRestrictions";
    }
}
