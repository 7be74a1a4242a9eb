/*
 * Holds the full .NET type names, as strings, for ten built-in types; each value equals the
 * Type.FullName of that type.
 */
namespace SelviZa.Stelvio.Reporting.Abstractions.Ado
{
    public static class SupportedTypeNames
    {
        public const string SYSTEM_BOOLEAN = "System.Boolean";
        public const string SYSTEM_BYTE = "System.Byte";
        public const string SYSTEM_DATETIME = "System.DateTime";
        public const string SYSTEM_DECIMAL = "System.Decimal";
        public const string SYSTEM_DOUBLE = "System.Double";
        public const string SYSTEM_GUID = "System.Guid";
        public const string SYSTEM_INT16 = "System.Int16";
        public const string SYSTEM_INT32 = "System.Int32";
        public const string SYSTEM_INT64 = "System.Int64";
        /// <summary>
        /// Only these names are listed, so any type not named here has no constant in this class.
        /// </summary>
        public const string SYSTEM_STRING = "System.String";
    }
}
