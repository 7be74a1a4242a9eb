using System;
using System.Data.OleDb;

namespace GartaDex
{
    /// <summary>
    /// Static class for holding ADO constants
    /// </summary>
    internal static class AdoShared
    {
        /// <summary>
        /// SQLOLEDB driver
        /// </summary>
        public const string SqlOleDriverName = "MSOLEDBSQL";

        /// <summary>
        /// OLE SQL Server name
        /// </summary>
        public const string SqlOleProviderName = "SQLOLEDB";

        #region Connection String Property Values

        /// <summary>
        /// Microsoft.ACE.OLEDB provider name
        /// </summary>
        public const string ACEOleDbProviderName = "Microsoft.ACE.OLEDB";

        /// <summary>
        /// Microsoft.Jet.OLEDB provider name.
        /// </summary>
        public const string JetOleDbProviderName = "Microsoft.Jet.OLEDB";

        /// <summary>
        /// OLE ODBC provider
        /// </summary>
        public const string OdbcProviderName = "MSDASQL";

        /// <summary>
        /// SQL Server native provider name
        /// </summary>
        public const string SqlNativeProviderName = "SQLNCLI";

        /// <summary>
        /// Microsoft Visual FoxPro provider name.
        /// </summary>
        public const string FoxProProviderName = "VFPOLEDB";

        /// <summary>
        /// Microsoft® OLE DB Provider for Oracle
        /// </summary>
        public const string MicrosoftOracleProviderName = "MSDAORA";

        /// <summary>
        /// Oracle OLE provider
        /// </summary>
        public const string OracleProviderName = "OraOLEDB";

        /// <summary>
        /// DB2 provider name.
        /// </summary>
        public const string DB2ProviderName = "DB2OLEDB";

        /// <summary>
        /// Integrated security.
        /// </summary>
        public const string IntegratedSecurity = "Integrated Security";

        /// <summary>
        /// SSPI.
        /// </summary>
        public const string Sspi = "SSPI";

        #endregion

        #region Provider Names

        /// <summary>
        /// Determins whether or not the specified provider is a SQL database.
        /// </summary>
        /// <param name="provider">
        /// The provider to check.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if the specified provider is a database.
        /// </returns>
        public static bool ProviderIsSql(string provider)
        {
            // The two provider names are matched by prefix, so versioned names such as "SQLNCLI11"
            // also count. The driver name must match exactly and is case-sensitive.
            return ProviderMatches(provider, SqlOleProviderName) || ProviderMatches(provider, SqlNativeProviderName) || provider == SqlOleDriverName;
        }

        /// <summary>
        /// Determines whether or not the <paramref name="provider" /> matches the 
        /// <paramref name="providerToMatch" />, ignoring case.
        /// </summary>
        /// <param name="provider">
        /// The provider.
        /// </param>
        /// <param name="providerToMatch">
        /// The provider to match.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if the <paramref name="provider" /> matches 
        /// the <paramref name="providerToMatch" />, ignoring case.
        /// </returns>
        public static bool ProviderMatches(string provider, string providerToMatch)
        {
            // This is a prefix test, not an equality test. A null provider throws
            // NullReferenceException, and that includes calls made through ProviderIsSql.
            return provider.StartsWith(providerToMatch, StringComparison.InvariantCultureIgnoreCase);
        }

        #endregion
    }
}
