namespace Telrirex.Data.Ado
{
    using System;
    using System.Collections.Generic;
    using Telrirex.Data.Shared.Ado;
    using Microsoft.Data.SqlClient;
    using GartaDex;

    /// <summary>
    /// Warehouse data source base.
    /// </summary>
    /// <seealso cref="Jet.Data.Ado.SqlDataSource" />
    internal abstract class WarehouseDataSourceBase : SqlDataSource
    {
        /// <summary>Raw table postfix.</summary>
        private const string RawTablePostfix = "_R";
        /// <summary>Error table postfix.</summary>
        private const string ErrorTablePostfix = "_E";
        /// <summary>Warning table postfix.</summary>
        private const string WarningTablePostfix = "_W";
        /// <summary>Message table postfix.</summary>
        private const string MessageTablePostfix = "_M";
        /// <summary>Logging table postfix.</summary>
        private const string LoggingTablePostfix = "_L";
        /// <summary>Invalid table postfix.</summary>
        private const string InvalidTablePostfix = "_I";
        /// <summary>Custom data table postfix.</summary>
        private const string CustomDataTablePostfix = "_CustomData";
        /// <summary>Write back postfix.</summary>
        private const string WriteBackPostfix = "_WriteBack";
        /// <summary>Write back temporary table postfix.</summary>
        private const string WriteBackTempTablePostfix = "_WriteBack_Temp";
        /// <summary>Inc postfix.</summary>
        private const string IncPostfix = "_INCR";
        /// <summary>Numbers postfix.</summary>
        private const string NumbersPostfix = "_Numbers";
        /// <summary>View postfix.</summary>
        private const string ViewPostfix = "_T";
        /// <summary>Secure valid postfix.</summary>
        private const string SecureValidPostfix = "_SV";
        /// <summary>Valid postfix.</summary>
        private const string ValidPostfix = "_V";
        /// <summary>BK hash key field name.</summary>
        private const string BKHashKeyFieldName = "BK Hash Key";
        /// <summary>PK postfix.</summary>
        private const string PKPostFix = "_PK";
        /// <summary>The security tables.</summary>
        private System.Collections.Generic.HashSet<string> mySecurityTables;

        /// <summary>Gets warehouse information.</summary>
        /// <value>Warehouse information.</value>
        protected WarehouseDataSourceInfoBase WarehouseInfo
        {
            // Throws InvalidCastException when the stored info is not a
            // WarehouseDataSourceInfoBase.
            get { return (WarehouseDataSourceInfoBase)Info; }
        }

        /// <summary>Gets information describing the security tables.</summary>
        /// <value>Information describing the security tables.</value>
        private System.Collections.Generic.HashSet<string> SecurityTables => this.mySecurityTables ?? (this.mySecurityTables = this.GetSecurityTables());

        /// <summary>Initializes a new instance of the <see cref="WarehouseDataSourceBase"/> class.</summary>
        /// <param name="info">The information.</param>
        protected WarehouseDataSourceBase(WarehouseDataSourceInfoBase info)
            : base(info, new SqlDataSourceSchema(info.CaseSensitiveSchema, info.UseNoLockHint))
        {
        }

        /// <summary>Query if 'tableName' should load table.</summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="isView">true if this object is view.</param>
        /// <returns>true if load table, false if not.</returns>
        protected override bool ShouldLoadTable(string tableName, bool isView)
        {
            // Comparison is culture-aware and ignores case, so a name such as Sales_r is excluded
            // as well as Sales_R.
            if (tableName.EndsWith(RawTablePostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(ErrorTablePostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(WarningTablePostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(LoggingTablePostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(MessageTablePostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(InvalidTablePostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(CustomDataTablePostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(WriteBackPostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(WriteBackTempTablePostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(IncPostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(NumbersPostfix, StringComparison.CurrentCultureIgnoreCase) ||
                tableName.EndsWith(PKPostFix, StringComparison.CurrentCultureIgnoreCase) ||
                (isView && tableName.EndsWith(ViewPostfix, StringComparison.CurrentCultureIgnoreCase)) ||
                this.SecurityTables.Contains(tableName))
            {
                return false;
            }
            return true;
        }

        /// <summary>Query if 'fieldName' should load field.</summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns>true if load field, false if not.</returns>
        protected override bool ShouldLoadField(string fieldName)
        {
            // The BK Hash Key column is hidden from every table; the comparison is whatever
            // IsEquivalentTo applies.
            return !BKHashKeyFieldName.IsEquivalentTo(fieldName);
        }

        /// <summary>Removes the postfix.</summary>
        /// <param name="tableName">Name of the table.</param>
        /// <param name="postfix">[out] The postfix.</param>
        /// <returns>A string.</returns>
        protected override string RemovePostfix(string tableName, out string postfix)
        {
            if (tableName == null) throw new System.ArgumentNullException();
            postfix = string.Empty;
            // Strips one final underscore plus one or two non-underscore characters. Example:
            // Customer_SV gives name Customer and postfix _SV, while Customer_Name has a longer
            // tail and stays unchanged.
            const string postfixPattern = @"^(?<name>.+)(?<postfix>_[^_]{1,2})$";
            var match = new Regex(postfixPattern).Match(tableName);
            if (match.Success)
            {
                postfix = match.Groups["postfix"].Value;
                return match.Groups["name"].Value;
            }
            return tableName;
        }

        /// <summary>Query if 'newTable' should overwrite table.</summary>
        /// <param name="existingTable">The existing table.</param>
        /// <param name="newTable">The new table.</param>
        /// <returns>true if overwrite table, false if not.</returns>
        protected override bool ShouldOverwriteTable(AdoTableInfo existingTable, AdoTableInfo newTable)
        {
            // Only a secure-valid (_SV) table yields, and only to a valid (_V) or unsuffixed table
            // of the same name, so that variant wins whichever is loaded first.
            return (existingTable.Postfix == SecureValidPostfix) &&
                   ((newTable.Postfix == ValidPostfix) || (string.IsNullOrEmpty(newTable.Postfix)));
        }

        /// <summary>Attempts to load record count from the given data.</summary>
        /// <param name="catalog">The catalog.</param>
        /// <param name="schema">The schema.</param>
        /// <param name="table">The table.</param>
        /// <param name="recordCount">Number of records.</param>
        /// <returns>true if it succeeds, false if it fails.</returns>
        protected override bool TryLoadRecordCount(string catalog, string schema, string table, ref uint? recordCount)
        {
            try
            {
                using (SqlConnection connection = (SqlConnection)this.CreateConnection())
                {
                    // Every part is bracket-quoted so names with spaces or brackets form valid
                    // three-part identifiers.
                    using (SqlCommand command = new SqlCommand($"Select Count(*) From {QuoteIdentifier(catalog)}.{QuoteIdentifier(schema)}.{QuoteIdentifier(table)}", connection))
                    {
                        connection.Open();
                        command.CommandType = System.Data.CommandType.Text;
                        // A count above Int32.MaxValue makes the parse fail and reports 0;
                        // ToUInt32 cannot overflow because COUNT(*) is never negative.
                        int.TryParse(command.ExecuteScalar().ToString(), out int rowCount);
                        recordCount = Convert.ToUInt32(rowCount);
                        connection.Close();
                    }
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Quotes a name as a bracketed SQL Server identifier.</summary>
        /// <param name="name">The name.</param>
        /// <returns>The quoted identifier.</returns>
        private static string QuoteIdentifier(string name)
        {
            // A closing bracket is doubled, so a]b becomes [a]]b]; null quotes as [].
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>Gets the security tables.</summary>
        /// <returns>A list of.</returns>
        private HashSet<string> GetSecurityTables()
        {
            try
            {
                // Reads securable-setup tables from extended properties across all schemas; the
                // names are unqualified, so a same-named table in another schema is hidden too.
                return this.GetSecurityTablesData(@"SELECT O.name AS [Object Name] FROM sys.extended_properties EP LEFT JOIN sys.all_objects O ON ep.major_id = O.object_id LEFT JOIN sys.schemas S on O.schema_id = S.schema_id where EP.name = 'TX Object Type' and value = 'TableSecurableColumnSetup'");
            }
            catch (Exception)
            {
                // Fallback when the catalog-view query fails: lists extended properties on dbo
                // tables only.
                return this.GetSecurityTablesData(@"SELECT objname FROM fn_listextendedproperty (NULL, 'schema', 'dbo', 'table', NULL, NULL, NULL)where name = 'TX Object Type' and value = 'TableSecurableColumnSetup'");
            }
        }

        private HashSet<string> GetSecurityTablesData(string securityTableQuery)
        {
            // The set follows the schema's case rule so Contains in ShouldLoadTable matches names
            // the same way the schema does.
            var securityTables = new HashSet<string>(this.Info.CaseSensitiveSchema ? StringComparer.CurrentCulture : StringComparer.CurrentCultureIgnoreCase);
            using (Impersonator.Impersonate())
            {
                using (SqlConnection connection = (SqlConnection)this.CreateConnection())
                {
                    connection.Open();
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        command.CommandText = securityTableQuery;

                        var reader = command.ExecuteReader();
                        while (reader.Read())
                        {
                            // GetString(0) throws on NULL, which the LEFT JOIN produces when an
                            // extended property has no matching object.
                            securityTables.Add(reader.GetString(0));
                        }
                    }
                }
            }

            return securityTables;
        }
    }
}
