using GartaDex.Resources;

namespace Telrirex.Functions
{
    /// <summary>
    /// Tags of the NL What argument that set a replicator or a special kind of query.
    /// </summary>
    internal static class ReplicatorNames
    {
        public const string Rows = "Rows";
        public const string Columns = "Columns";
        public const string Sheets = "Sheets";
        public const string Picture = "Picture";
        public const string BinaryText = "BinaryText";
        public const string Lookup = "Lookup";
        public const string SubQuery = "SubQuery";
        public const string Table = "Table";
    }

    /// <summary>
    /// Tags of the NL What argument that are answered as utilities.
    /// </summary>
    internal static class UtilityNames
    {
        public const string Count = "Count";
        public const string CountUnique = "CountUnique";
        public const string Sum = "Sum";
        public const string AllUnique = "AllUnique";
        public const string Filter = "Filter";
        public const string Link = "Link";
        public const string LinkSum = "LinkSum";
        public const string LinkField = "LinkField";
        public const string FlowField = "FlowField";
    }

    /// <summary>
    /// Tags and values of the NL What argument for the kinds of query; First and Last are record 1 and the last record.
    /// </summary>
    internal static class OperationNames
    {
        public const string Table = "Table";
        public const string Lookup = "Lookup";
        public const string FirstOperation = "First";
        public const string FirstWhat = "1";
        public const string LastOperation = "Last";
        public const string LastWhat = "-1";
        public const string SubQueryOperation = "SubQuery";
        public const string PictureOperation = "Picture";
        public const string BinaryOperation = "BinaryText";
        public const string LinkOperation = "Link";
    }

    /// <summary>
    /// Prefixes of NL fields and filters: special fields, a calculated value ("=...") and the sort direction ("+"/"-").
    /// </summary>
    internal static class LookupWordNames
    {
        public const string LinkSum = "LinkSum";
        public const string LinkField = "LinkField";
        public const string FlowField = "FlowField";
        public const string Formula = "Formula";
        public const string CalculatedField = "=";
        public const string AscendingSort = "+";
        public const string DescendingSort = "-";
    }

    /// <summary>
    /// Argument positions of NL: What, Table, Field, then filter field and filter pairs.
    /// </summary>
    internal static class ReplicatorValues
    {
        public const int FilterFieldIndex = 3;
    }

    /// <summary>
    /// Names of the data sources that NL treats apart.
    /// </summary>
    internal static class DataSourceNames
    {
        public const string CloudConnectorDataSourceName = "CloudConnector";
    }
}
