/*
 * Reads application metadata and user permission data through SQL queries and turns metadata XML
 * into table and field descriptions. GetExtensionObjectMetadata picks one of two metadata table
 * layouts and returns table and table-extension rows for the current tenant. LoadTable and
 * TryLoadField build NavTableInfo and NavFieldInfo objects from XML elements, using TryGetAdoTable
 * to map them onto physical schema tables, and TryGetNavEnum to fill option strings from enums.
 * LoadTablePermissions supplies the permission dictionary that LoadTable merges in, drawing on
 * query results cached per company. The NavEnums dictionary and the schema FieldInfo objects are
 * shared state that these methods change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Telrirex.Data.Nav
{
    using Shared.Nav;
    using Ado;
    using Shared;
    using GartaDex;
    using System.IO.Compression;

    internal partial class NavSqlDataSource : NavRtcDataSourceBase
    {
        /// <summary>
        /// Returns metadata rows for table and table-extension objects installed for the current
        /// tenant. The newer layout is used only when the database version is at least Bc2020W1U16
        /// and both "Application Object Metadata" and "Installed Application" exist. Otherwise the
        /// older "NAV App" tables are tried. If neither pair of tables exists, the result is an
        /// empty 0 by 0 array. The two query branches differ only in table names and join columns.
        /// </summary>
        private object[,] GetExtensionObjectMetadata()
        {
            using (var adapter = SqlAppDataSource.CreateCommand())
            {
                // Query the Application Object Metadata & Installed Application tables
                if (this.NavDatabaseVersionNumber >= (int)NavSqlDatabaseVersion.Bc2020W1U16
                    && SqlAppDataSource.Schema.Tables.Contains("Application Object Metadata")
                    && SqlAppDataSource.Schema.Tables.Contains("Installed Application"))
                {
                    var appObjMetadataTableSchema = SqlAppDataSource.Schema.Tables["Application Object Metadata"];
                    // GetTenantId may return null or empty. Substituting DefaultTenantId means the
                    // Tenant ID link filter below always has a value to quote.
                    var tenantId = GetTenantId();

                    // Initialize query info
                    if (string.IsNullOrEmpty(tenantId))
                    {
                        tenantId = DefaultTenantId;
                    }

                    var queryInfo = new QueryInfo(QueryTypes.Table, "Application Object Metadata");

                    // "Metadata Format" and "Object Subtype" are added only when the schema
                    // contains them, so the field list matches the columns actually present.
                    using (var impersonationSession = AppImpersonator.Impersonate())
                    {
                        queryInfo.Fields.Add("Object ID");
                        queryInfo.Fields.Add("Metadata");
                        if (appObjMetadataTableSchema.Fields.Contains("Metadata Format"))
                        {
                            queryInfo.Fields.Add("Metadata Format");
                        }
                        if (appObjMetadataTableSchema.Fields.Contains("Object Subtype"))
                        {
                            queryInfo.Fields.Add("Object Subtype");
                        }
                    }

                    // Add unique key that can be used to add ID column
                    var idFieldInfo = new SpecialFieldInfo(Guid.NewGuid().ToString(), "ID", SpecialFieldType.Field, false);

                    // Object Type is both selected and filtered. The filter value joins the two
                    // object-type constants with '|' in a single string.
                    queryInfo.Fields.Add("Object Type");
                    queryInfo.StringFilters.Add("Object Type", $"{TableObjectType}|{TableExtensionObjectType}");

                    // Set up Installed Application link filter attributes for LinkTable (Installed Application), Links, and LinkFilters
                    var installedApplicationLink = new LinkFilterInfo()
                    {
                        LinkTable = "Installed Application"
                    };

                    // Specify fields to join (from, to)
                    installedApplicationLink.Links.Add("Runtime Package ID", "Runtime Package ID");
                    // Add Link filter
                    installedApplicationLink.StringFilters.Add("Tenant ID", tenantId.Quote('\''));
                    // add Link Filters to query
                    queryInfo.LinkFilters.Add(installedApplicationLink);

                    // Set up Published Application link filter attributes for LinkTable (Package), Links, and LinkFilters
                    var packageLink = new LinkFilterInfo()
                    {
                        LinkTable = "Published Application"
                    };
                    // The special ID field belongs to the Published Application link, and its GUID
                    // Id is also added to the main field list. This ties the linked column to the
                    // result. Guid.NewGuid makes that key different on every call.
                    packageLink.Fields.Add(idFieldInfo);
                    packageLink.Links.Add("Runtime Package ID", "Runtime Package ID");
                    queryInfo.Fields.Add(idFieldInfo.Id);
                    queryInfo.LinkFilters.Add(packageLink);

                    // Set before execution so that the query can return binary column data such as
                    // Metadata.
                    queryInfo.RequireBinaryData = true;
                    // Set up sorting preferences
                    var sortField = new SortField("Object Subtype", SortTypes.Ascending);
                    // Rows are ordered by Object Subtype ascending, then Object ID descending,
                    // then Metadata Format descending. For example, two rows with the same subtype
                    // and IDs 50100 and 50000 come back with 50100 first.
                    queryInfo.SortFields.Add(sortField);
                    sortField = new SortField("Object ID", SortTypes.Descending);
                    queryInfo.SortFields.Add(sortField);
                    sortField = new SortField("Metadata Format", SortTypes.Descending);
                    queryInfo.SortFields.Add(sortField);

                    // The cast uses "as", so any result that is not a two-dimensional array
                    // reaches the caller as null instead of throwing.
                    return ExecuteAppAdoQuery(queryInfo, excludeNulls: false) as object[,];
                }
                // Fallback to the older table names. The steps match the newer branch, except that
                // the joins use "App Package ID".
                if (SqlAppDataSource.Schema.Tables.Contains("NAV App Object Metadata")
                    && SqlAppDataSource.Schema.Tables.Contains("NAV App Tenant App"))
                {
                    var appObjMetadataTableSchema = SqlAppDataSource.Schema.Tables["NAV App Object Metadata"];
                    // Same empty-tenant fallback as the newer branch, for the same reason.
                    var tenantId = GetTenantId();

                    // Initialize query info
                    if (string.IsNullOrEmpty(tenantId))
                    {
                        tenantId = DefaultTenantId;
                    }

                    var queryInfo = new QueryInfo(QueryTypes.Table, "NAV App Object Metadata");

                    using (var impersonationSession = AppImpersonator.Impersonate())
                    {
                        queryInfo.Fields.Add("Object ID");
                        queryInfo.Fields.Add("Metadata");
                        if (appObjMetadataTableSchema.Fields.Contains("Metadata Format"))
                        {
                            queryInfo.Fields.Add("Metadata Format");
                        }
                        if (appObjMetadataTableSchema.Fields.Contains("Object Subtype"))
                        {
                            queryInfo.Fields.Add("Object Subtype");
                        }
                    }

                    // Add unique key that can be used to add ID column
                    var idFieldInfo = new SpecialFieldInfo(Guid.NewGuid().ToString(), "ID", SpecialFieldType.Field, false);

                    queryInfo.Fields.Add("Object Type");
                    queryInfo.StringFilters.Add("Object Type", $"{TableObjectType}|{TableExtensionObjectType}");

                    // Set up App Tenant App link filter attributes for LinkTable (Package), Links, and LinkFilters
                    var appTenantAppLink = new LinkFilterInfo()
                    {
                        LinkTable = "NAV App Tenant App"
                    };
                    // Specify fields to join (from, to)
                    appTenantAppLink.Links.Add("App Package ID", "App Package ID");
                    // Add Link filter
                    appTenantAppLink.StringFilters.Add("Tenant ID", tenantId.Quote('\''));
                    // add Link Filters to query
                    queryInfo.LinkFilters.Add(appTenantAppLink);

                    // Set up Package link filter attributes for LinkTable (Package), Links, and LinkFilters
                    var packageLink = new LinkFilterInfo()
                    {
                        LinkTable = "Nav App"
                    };
                    packageLink.Fields.Add(idFieldInfo);
                    // The package join pairs "Package ID" with "App Package ID". In the newer
                    // branch, both sides of the join use "Runtime Package ID".
                    packageLink.Links.Add("Package ID", "App Package ID");
                    queryInfo.Fields.Add(idFieldInfo.Id);
                    queryInfo.LinkFilters.Add(packageLink);

                    queryInfo.RequireBinaryData = true;
                    // Set up sorting preferences
                    var sortField = new SortField("Object Subtype", SortTypes.Ascending);
                    queryInfo.SortFields.Add(sortField);
                    sortField = new SortField("Object ID", SortTypes.Descending);
                    queryInfo.SortFields.Add(sortField);
                    sortField = new SortField("Metadata Format", SortTypes.Descending);
                    queryInfo.SortFields.Add(sortField);

                    // As in the newer branch, a result that is not a two-dimensional array becomes
                    // null.
                    return ExecuteAppAdoQuery(queryInfo, excludeNulls: false) as object[,];
                }

                // Reached only when neither set of metadata tables exists. Callers that loop over
                // GetLength(0) see zero rows.
                return new object[0, 0];
            }
        }

        /*
         * The NAV zip compression is unique because it doesn't have the additional headers
         * that typical compression (PKZIP, GZIP, etc.) has. They are using
         * a Deflate stream which will just continue to read bytes until it reaches an end of
         * input flag.
         */
        private bool TryDecompressBlobField(byte[] blobBytes, out byte[] decompressedBytes)
        {
            // Assigned first so that decompressedBytes is null on every false return.
            decompressedBytes = null;

            // Build a list of all bytes as we don't know the length of the decompressedBytes
            var blobList = new List<byte>();

            // blobBytes must not be null, because its length is read before the try block. The
            // buffer is only a chunk size. Output longer than the input is collected in pieces, so
            // a 100-byte blob that inflates to 350 bytes is read as chunks of at most 100 bytes.
            var buffer = new byte[blobBytes.Length];
            try
            {
                // After the 4 header bytes are consumed, the stream position is at the raw deflate
                // data, which is where the DeflateStream starts reading.
                var byteMemoryStream = new MemoryStream(blobBytes);
                // Zip file requires the first 4 bytes header to be ignored before being piped to deflate stream
                byteMemoryStream.Read(new byte[4], 0, 4);
                var deflateStream = new DeflateStream(byteMemoryStream, CompressionMode.Decompress);
                int readBytes;
                // Read returns 0 once the end of the deflate data is reached, which ends the loop.
                // Each pass copies only the readBytes valid bytes from the buffer.
                while ((readBytes = deflateStream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    for (int i = 0; i < readBytes; i++)
                    {
                        blobList.Add(buffer[i]);
                    }
                }
                // The collected bytes become the output array. An empty deflate payload yields a
                // zero-length array and true.
                decompressedBytes = blobList.ToArray();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, such as corrupt deflate data, is logged and turned into a false
                // return, leaving decompressedBytes null.
                JetLogger.Instance.Log(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds a NavTableInfo from one table XML element. The ID attribute must parse as an int,
        /// and the name attribute must exist, or an exception is thrown. The table's own entry in
        /// tablePermissions is combined with baseReadPermission through UnionPermissions. A table
        /// with no entry gets a new permission built from the base permission alone.
        /// </summary>
        private NavTableInfo LoadTable(XElement tableElement,
            NavTableDataReadPermission baseReadPermission,
            Dictionary<int, NavTablePermission> tablePermissions)
        {
            var number = int.Parse(tableElement.Attribute("ID").Value);
            var name = tableElement.Attribute(XmlNameAttribute).Value;
            var caption = ParseCaptionML(tableElement, name);

            var isVirtualAttribute = tableElement.Attribute(XmlIsVirtualAttribute);
            var dataPerCompanyAttribute = tableElement.Attribute(XmlDataPerCompanyAttribute);
            var addedByExtensionAttribute = tableElement.Attribute(XmlAddedByExtension);
            var sourceAppId = tableElement.Attribute(XmlSourceAppIdAttribute)?.Value;

            uint? recordCount = null;
            var isAppDatabaseTable = false;
            // A flag attribute counts as true only when its integer value is above zero. For
            // example, "1" gives true, while "0" or a missing attribute gives false. A non-numeric
            // value throws.
            var isVirtual = isVirtualAttribute != null && int.Parse(isVirtualAttribute.Value) > 0;
            var dataPerCompany = dataPerCompanyAttribute != null && int.Parse(dataPerCompanyAttribute.Value) > 0;

            // A record count is taken only when a physical table is found. TryGetAdoTable also
            // sets isAppDatabaseTable to show which database it searched.
            if (TryGetAdoTable(name, dataPerCompany, sourceAppId, ref isAppDatabaseTable, out var adoTable))
            {
                recordCount = adoTable.RecordCount;
            }

            if (isVirtual)
            {
                // Virtual tables take their caption from LanguageModule instead of from the XML
                // caption attributes.
                caption = LanguageModule.GetTableCaption(number);
            }

            // These two table numbers are forced to be virtual and renamed. This happens after the
            // caption and record-count lookups, so those steps used the XML name and flags.
            if (number == 2000000007)
            {
                isVirtual = true;
                name = "Date";
            }
            else if (number == 2000000026)
            {
                isVirtual = true;
                name = "Integer";
            }

            if (!tablePermissions.TryGetValue(number, out var permission))
            {
                permission = new NavTablePermission(baseReadPermission);
            }
            else
            {
                // The dictionary's NavTablePermission object is changed in place, so the merged
                // read permission stays in tablePermissions for later readers.
                permission.ReadPermission = UnionPermissions(baseReadPermission, permission.ReadPermission);
            }

            var tableInfo = new NavTableInfo(number, name, caption, recordCount, permission, isVirtual, dataPerCompany, isAppDatabaseTable)
            {
                AddedByExtension = addedByExtensionAttribute != null
            };
            // Record counts are displayed only when a count was found and the NavInfo setting
            // allows it.
            tableInfo.DisplayRecordCount = recordCount.HasValue && NavInfo.DisplayRecordCount;
            tableInfo.DropFormat = Info.DropFormat;
            // Each table forwards its detail and drill-down requests to handlers on this data
            // source, so every table keeps a reference back to it.
            tableInfo.TableDetailsRequested += Table_TableDetailsRequested;
            tableInfo.DrilldownPageIdRequested += Table_DrilldownPageIdRequested;
            tableInfo.SourceAppId = sourceAppId;
            return tableInfo;
        }

        /// <summary>
        /// Returns the caption for the current language, or the given name when the attribute is
        /// missing, LCID is 0, or the parsed captions have no entry for the language code.
        /// captionMLAttribute lets option fields reuse this logic with their own caption attribute.
        /// </summary>
        private string ParseCaptionML(XElement element, string name, string captionMLAttribute = XmlCaptionMLAttribute)
        {
            var captionMLAttr = element.Attribute(captionMLAttribute);
            string caption = name;

            if (captionMLAttr != null && NavInfo.LCID != 0)
            {
                // Parse caption ML to dictionary of (language code => caption) pairs
                var captions = ParseCaptionML(captionMLAttr.Value);
                var language = NavLanguages.GetLanguage(NavInfo.LCID);

                if (captions.ContainsKey(language.Code))
                    caption = captions[language.Code];
            }

            return caption;
        }

        /// <summary>
        /// Maps a table name to a physical schema table. Virtual tables are looked up unconverted
        /// in VirtualDataSource only. Other tables are looked up in the main database first, then,
        /// for tables not stored per company, in the app database. fieldSourceAppId lets a field's
        /// extension app select the extension table name.
        /// </summary>
        private bool TryGetAdoTable(string navTableName, bool isDataPerCompany, string sourceAppId, ref bool isAppDatabaseTable, out AdoTableInfo adoTable, bool isVirtual = false, string fieldSourceAppId = null)
        {
            adoTable = null;
            // Reset on entry, so the value returned through the ref parameter reflects only this
            // lookup.
            isAppDatabaseTable = false;

            TableInfo adoTableSchemaInfo;

            AdoDataSource adoDataSource = SqlDataSource;

            if (isVirtual)
            {
                if (VirtualDataSource.AdoSchema.Tables.TryGetSchemaObject(navTableName, out adoTableSchemaInfo))
                {
                    adoTable = (AdoTableInfo)adoTableSchemaInfo;
                    return true;
                }
                else
                    return false;
            }

            // For tables stored per company, the company name is prefixed with '$', and the whole
            // name goes through ConvertName. For example, company "A.B" and table "Item" become
            // "A_B$Item".
            navTableName = isDataPerCompany ? ConvertName(CurrentCompany + "$" + navTableName) : ConvertName(navTableName);

            var hasSourceAppId = !string.IsNullOrEmpty(sourceAppId) || !string.IsNullOrEmpty(fieldSourceAppId);
            var tableSourceAppId = sourceAppId;
            // Before Bc2019W2U15, a table without a source app id takes the field's app id for its
            // name suffix.
            if (this.NavDatabaseVersionNumber < (int)NavSqlDatabaseVersion.Bc2019W2U15 && hasSourceAppId && string.IsNullOrEmpty(sourceAppId))
            {
                tableSourceAppId = fieldSourceAppId;
            }
            // Business Central extension table schema could be new format with SourceAppId
            var navBCTableName = hasSourceAppId ? navTableName + "$" + tableSourceAppId : null;
            if (hasSourceAppId && fieldSourceAppId != null && fieldSourceAppId != sourceAppId)
            {
                // Applies when a field comes from a different app than its table. For example,
                // with table "X", table app "T" and field app "F", versions from Bc2023W2U23 use
                // "X$T$ext", and older versions use "X$F".
                navBCTableName = this.NavDatabaseVersionNumber >= (int)NavSqlDatabaseVersion.Bc2023W2U23
                    ? navTableName + "$" + tableSourceAppId + "$ext"
                    : navBCTableName.Replace(tableSourceAppId, fieldSourceAppId);
            }

            // tables present in main database
            if ((hasSourceAppId && adoDataSource.AdoSchema.Tables.TryGetSchemaObject(navBCTableName, out adoTableSchemaInfo)) ||
                adoDataSource.AdoSchema.Tables.TryGetSchemaObject(navTableName, out adoTableSchemaInfo))
            {
                adoTable = (AdoTableInfo)adoTableSchemaInfo;
                return true;
            }

            // not data per company so, maybe, its located on another database, extension data might be in a database other than default
            if (!isDataPerCompany)
            {
                // Set before the lookup, so it stays true even when the app database has no match
                // and the method returns false.
                isAppDatabaseTable = true;

                if ((hasSourceAppId && SqlAppDataSource.AdoSchema.Tables.TryGetSchemaObject(navBCTableName, out adoTableSchemaInfo)) ||
                    SqlAppDataSource.AdoSchema.Tables.TryGetSchemaObject(navTableName, out adoTableSchemaInfo))
                {
                    adoTable = (AdoTableInfo)adoTableSchemaInfo;
                    return true;
                }
            }
            return false;
        }

        private bool TryGetAdoTable(NavTableInfo navTable, out AdoTableInfo adoTable)
        {
            // The ref result goes into a local copy, so navTable.IsAppDatabaseTable is not
            // changed. No fieldSourceAppId is passed, so the lookup uses only the table's own app
            // id.
            var isAppDatabaseTable = navTable.IsAppDatabaseTable;
            // Business Central table might have additional fields added by extensions, and in that scenario the SourceAppId is set
            return TryGetAdoTable(navTable.Name, navTable.IsDataPerCompany, navTable.SourceAppId, ref isAppDatabaseTable, out adoTable, navTable.IsVirtual);
        }

        /// <summary>
        /// Replaces each of the eight listed characters with an underscore and leaves all other
        /// characters as they are, keeping the length the same. For example, "G/L Entry" becomes
        /// "G_L Entry".
        /// </summary>
        private string ConvertName(string name)
        {
            var sb = new StringBuilder(name);
            for (int i = 0; i < sb.Length; i++)
            {
                if (sb[i] == '.' ||
                    sb[i] == '\'' ||
                    sb[i] == '"' ||
                    sb[i] == '/' ||
                    sb[i] == '\\' ||
                    sb[i] == '%' ||
                    sb[i] == '[' ||
                    sb[i] == ']')
                    sb[i] = '_';
            }
            return sb.ToString();
        }

        private string ConvertAdoFieldName(string navFieldName, string fieldSourceAppId)
        {
            // From Bc2023W2U23, the field's app id is appended after '$'. For example, "Amount"
            // with app "X" becomes "Amount$X". Older versions keep the plain name. Both forms then
            // pass through ConvertName.
            var adoFieldName = this.NavDatabaseVersionNumber >= (int)NavSqlDatabaseVersion.Bc2023W2U23 ? navFieldName + "$" + fieldSourceAppId : navFieldName;
            return ConvertName(adoFieldName);
        }

        private string UpdatedExtensionName(NavTableInfo navTableInfo, NavFieldInfo navFieldInfo)
        {
            // all extension fields will have a SourceAppId;
            // but only those whose SourceAppId does not match the table's SourceAppId are named in the new format
            if (!navFieldInfo.IsExtensionField || navFieldInfo.SourceAppId == navTableInfo.SourceAppId)
            {
                return ConvertName(navFieldInfo.Name);
            }
            return ConvertAdoFieldName(navFieldInfo.Name, navFieldInfo.SourceAppId);
        }

        /// <summary>
        /// Builds a NavFieldInfo from a field XML element. The name and data type attributes are
        /// required. Returns false only for a FlowField whose calculation formula names a table
        /// missing from Schema, and the field is still assigned in that case. An unknown data type
        /// becomes NavFieldType.Unknown, and a missing field class becomes Normal.
        /// </summary>
        private bool TryLoadField(NavTableInfo table, XElement fieldElement, int number, out NavFieldInfo field)
        {
            var name = fieldElement.Attribute(XmlNameAttribute).Value;
            var caption = table.IsVirtual ? LanguageModule.GetFieldCaption(table.Number, number) : ParseCaptionML(fieldElement, name);

            var dataType = fieldElement.Attribute(XmlDataTypeAttribute).Value;

            var fieldClass = fieldElement.Attribute(XmlFieldClassAttribute);
            var fieldClassString = fieldClass != null ? fieldClass.Value : NavFieldClass.Normal.ToString();

            var enabledAttr = fieldElement.Attribute(XmlEnabledAttribute);
            var enabled = enabledAttr == null ? TrueString : enabledAttr.Value;   //"1" enabled by default
            var dataLengthAttribute = fieldElement.Attribute(XmlDataLengthAttribute);
            var sourceAppId = fieldElement.Attribute(XmlSourceAppIdAttribute);
            var type = ParseEnum<NavFieldType>(dataType, NavFieldType.Unknown);
            var foundNavFieldClass = ParseEnum<NavFieldClass>(fieldClassString, NavFieldClass.Normal);
            int length = 0;
            if (dataLengthAttribute != null)
            {
                // Length can be ie. MaxBLOB, which is not an int
                int.TryParse(dataLengthAttribute.Value, out length);
            }

            // Only the exact TrueString value enables the field. Any other attribute text disables
            // it.
            bool isEnabled = enabled == TrueString;

            switch (table.Number)
            {
                // Fields of these four tables keep their parsed caption. Every other table's
                // fields can have their caption replaced by a global dimension caption.
                case 349:
                case 348:
                case 352:
                case 480:
                    break;
                default:
                    caption = UpdateGlobalDimensionCaption(name, caption);
                    break;
            }

            field = new NavFieldInfo(number, name, caption, type, foundNavFieldClass, length, isEnabled)
            {
                DropFormat = NavInfo.DropFormat.Value
            };

            var isAppDatabaseTable = false;
            // A field is marked as an extension field only when it has a source app attribute and
            // a physical table is found using the trimmed app id. The untrimmed attribute value is
            // what gets stored.
            if (sourceAppId != null && TryGetAdoTable(table.Name, table.IsDataPerCompany, table.SourceAppId, ref isAppDatabaseTable, out _, false, sourceAppId.Value.Trim()))
            {
                field.SourceAppId = sourceAppId.Value;
                field.IsExtensionField = true;
            }

            // For Option fields, the static option string and caption are tried first, and enum
            // data is used only when both are empty. For Code fields, the matching schema column
            // is flagged instead.
            if (type == NavFieldType.Option && !TryParseOptionString(table, field, fieldElement))  // Option field
            {
                ParseEnumToOptionString(table, field, fieldElement);
            }
            else if (type == NavFieldType.Code) // Mark code field 
            {
                SetAdoCodeField(table, name);
            }

            // Only FlowFields are checked against Schema. Every other field class returns true.
            return (foundNavFieldClass != NavFieldClass.FlowField || !FlowFieldReferencesNonExistentTable(fieldElement));
        }

        /// <summary>
        /// Runs under the impersonator of whichever database holds the table. It changes the shared
        /// schema FieldInfo object, so the code-field flag is visible to every later user of that
        /// schema. Nothing happens when the table or the converted column name is not found.
        /// </summary>
        private void SetAdoCodeField(NavTableInfo table, string navField)
        {
            if (TryGetAdoTable(table, out AdoTableInfo adoTable))
            {
                using ((table.IsAppDatabaseTable ? AppImpersonator : Impersonator).Impersonate())
                {
                    // Does the field exist in ADO
                    if (adoTable.Fields.TryGetSchemaObject(ConvertName(navField), out FieldInfo adoField))
                    {
                        // Code fields are stored with the string data type
                        if (adoField.Type == 23)
                        {
                            adoField.IsCodeField = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when the calculation formula's table attribute names a table that Schema
        /// lacks. A field without a calculation formula element returns false. When the element
        /// exists, its table attribute must also exist.
        /// </summary>
        private bool FlowFieldReferencesNonExistentTable(XElement fieldElement)
        {
            var element = fieldElement.Element(MetadataNamespace + XmlCalculationFormulaElement);
            if (element != null)
            {
                var tableAttribute = element.Attribute(XLIFFTable);
                var tableName = tableAttribute.Value;
                if (!Schema.Tables.TryGetSchemaObject(tableName, out var tableInfo))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Entries are checked in dictionary order, and for each entry Name is compared before
        /// FilterName. The first exact, case-sensitive match supplies the caption. With no match,
        /// the caption passed in is returned.
        /// </summary>
        private string UpdateGlobalDimensionCaption(string name, string caption)
        {
            // check if dimension exist for caption
            foreach (var keyValue in NavSchema.GlobalDimensions)
            {
                if (keyValue.Value.Name == name)
                    return keyValue.Value.Caption;

                if (keyValue.Value.FilterName == name)
                    return keyValue.Value.FilterCaption;
            }
            return caption;
        }

        private T ParseEnum<T>(string value, T defaultValue) where T : struct
        {
            // This overload of Enum.TryParse is case-sensitive and also accepts numeric strings.
            // For example, "Option" parses while "option" falls back to defaultValue.
            var success = Enum.TryParse(value, out T type);
            if (!success)
                type = defaultValue;
            return type;
        }

        /// <summary>
        /// Tries to parse the static option string (if set) that is stored in the fieldElement.
        /// Falls back to fetching the option string (and captions) from the appropriate enum.
        /// </summary>
        /// <param name="table">The table that the field belongs to.</param>
        /// <param name="field">The field that have the option string.</param>
        /// <param name="fieldElement">Xml element that contains option string.</param>
        /// <returns>Whether the option string and captions could be successfully parsed or not.</returns>
        private bool TryParseOptionString(NavTableInfo table, NavFieldInfo field, XElement fieldElement)
        {
            var optionStringAttr = fieldElement.Attribute(XmlOptionStringAttribute);

            // When the attribute is missing, OptionString keeps whatever value the field already
            // had.
            if (optionStringAttr != null)
                field.OptionString = optionStringAttr.Value;

            // For non-virtual tables, OptionString is the fallback name. So when there is no
            // caption attribute or no language match, the caption equals the option string.
            field.OptionStringCaption = table.IsVirtual ? LanguageModule.GetOptionStringCaption(table.Number, field.Number) : ParseCaptionML(fieldElement, field.OptionString, XmlOptionCaptionMLAttribute);

            // Returns false only when both values are empty. ParseEnumToOptionString then runs as
            // the fallback.
            return !string.IsNullOrEmpty(field.OptionString) || !string.IsNullOrEmpty(field.OptionStringCaption);
        }

        /// <summary>
        /// Parses the linked enum option string on the field.
        /// </summary>
        /// <param name="table">The table that the field belongs to.</param>
        /// <param name="field">The field to parse the linked enum option string on.</param>
        /// <param name="fieldElement">The field element containing the linked enum data.</param>
        private void ParseEnumToOptionString(NavTableInfo table, NavFieldInfo field, XElement fieldElement)
        {
            field.EnumTypeName = fieldElement.Attribute(XmlEnumTypeNameAttribute)?.Value;
            var enumTypeAttr = fieldElement.Attribute(XmlEnumTypeIdAttribute);

            // Both the enum type name and enum id attributes are required. Without either one, the
            // field is left unchanged apart from EnumTypeName.
            if (field.EnumTypeName == null || enumTypeAttr == null)
                return;

            // A non-integer enum id throws here.
            field.EnumTypeId = int.Parse(enumTypeAttr.Value);

            if (TryGetNavEnum(field.EnumTypeId, out NavEnum navEnum))
            {
                field.OptionString = navEnum.GetEnumValuesString();

                if (!table.IsVirtual && NavInfo.LCID != 0)
                {
                    var language = NavLanguages.GetLanguage(NavInfo.LCID);
                    // The caption is set only for non-virtual tables with a non-zero LCID. If the
                    // enum has no captions for the language code, the option string itself is
                    // used.
                    field.OptionStringCaption = navEnum.TryGetEnumValuesMlCaptionsString(language.Code, out string mlCaption) ? mlCaption : field.OptionString;
                }
            }
            else
            {
                // A missing enum is only logged. The field keeps whatever option string it already
                // had.
                JetLogger.Instance.Log(() => $"Missing enum reference: {field.EnumTypeId}: {field.EnumTypeName} for field {field.Name}.");
            }
        }

        /// <summary>
        /// Returns a cached enum or builds one from EnumMetadataElements and caches it under the id
        /// in NavEnums. Extension enum elements with the same id are then merged in on every call,
        /// including calls served from the cache. An id found in neither dictionary stays null,
        /// because merging needs an existing NavEnums entry.
        /// </summary>
        private bool TryGetNavEnum(int navEnumId, out NavEnum navEnum)
        {
            navEnum = null;

            // enum referenced by dataset exists
            if (NavEnums.ContainsKey(navEnumId))
            {
                navEnum = NavEnums[navEnumId];
            }
            // create new NavEnum from Metadata enum if found
            else if (EnumMetadataElements.ContainsKey(navEnumId))
            {
                var enumElement = EnumMetadataElements[navEnumId];
                var enumName = enumElement.Attribute(XmlNameAttribute).Value;
                navEnum = new NavEnum(enumName, enumElement, MetadataNamespace);
                NavEnums.Add(navEnumId, navEnum);
            }

            // we need to merge the extension enum metadata into the navEnum found
            if (this.ExtensionEnumMetadataElements != null)
            {
                foreach (var enumElementTuple in ExtensionEnumMetadataElements)
                {
                    var (foundNavEnumId, enumElement) = enumElementTuple.Value;
                    // Short-circuit order matters here. TryGetValue overwrites navEnum only for a
                    // matching id, and AddNavExtensionEnum runs only when an entry exists.
                    if (foundNavEnumId == navEnumId &&
                        NavEnums.TryGetValue(navEnumId, out navEnum) &&
                        navEnum.AddNavExtensionEnum(enumElement, MetadataNamespace)
                       ) //update the navEnum object first and then add it.
                    {
                        NavEnums.Remove(navEnumId);
                        NavEnums.Add(navEnumId, navEnum);
                    }
                }
            }

            return navEnum != null;
        }

        /// <summary>
        /// Each result row holds a table number in column 0, a read permission integer in column 1
        /// and record permission bytes in column 2. Rows with table number 0 are folded into
        /// basePermission. Repeated table numbers have their read permissions combined with
        /// UnionPermissions.
        /// </summary>
        private Dictionary<int, NavTablePermission> LoadTablePermissions(out NavTableDataReadPermission basePermission)
        {
            basePermission = NavTableDataReadPermission.Undefined;
            var tablePermissions = new Dictionary<int, NavTablePermission>();

            // Get table permissions (and PageNo => TableNo mappings)
            var permissions = GetUserPermissionQueryResults();

            for (int i = 0; i < permissions.GetLength(0); i++)
            {
                var tableNo = Convert.ToInt32(permissions[i, 0]);
                var readPermission = (NavTableDataReadPermission)Convert.ToInt32(permissions[i, 1]);

                // handle base permission 
                if (tableNo == 0)
                {
                    basePermission = UnionPermissions(basePermission, readPermission);
                    continue;
                }

                NavTablePermission tablePermission;
                if (!tablePermissions.TryGetValue(tableNo, out tablePermission))
                {
                    tablePermission = new NavTablePermission(readPermission);
                    tablePermissions.Add(tableNo, tablePermission);
                }
                else
                {
                    tablePermissions[tableNo].ReadPermission = UnionPermissions(tablePermissions[tableNo].ReadPermission, readPermission);
                }

                // Ignore is sticky once set. It also depends on row order, because only base rows
                // seen so far count. For example, a table row read before a non-zero base row
                // still loads record permissions, while the same row read after it does not.
                tablePermission.RecordPermissions.Ignore = tablePermission.RecordPermissions.Ignore
                    || (uint)basePermission != 0U;

                if (!tablePermission.RecordPermissions.Ignore)
                {
                    LoadRecordPermissions(tablePermission, permissions[i, 2] as byte[]);
                }
            }
            return tablePermissions;
        }

        private void LoadRecordPermissions(NavTablePermission tablePermission, byte[] bytes)
        {
            // A failed load clears the record permissions and marks them ignored only when the
            // table has some read permission. With zero read permission, the state TryLoad left is
            // kept.
            if (!tablePermission.RecordPermissions.TryLoad(LanguageModule, bytes))
            {
                if (tablePermission.ReadPermission != 0)
                {
                    // fallback on table permission if record permissions are not set
                    tablePermission.RecordPermissions.Ignore = true;
                    tablePermission.RecordPermissions.Clear();
                }
            }
        }

        private object[,] GetUserPermissionQueryResults()
        {
            // Results are stored in UserPermissionQueryResults keyed by CurrentCompany. The
            // getValue delegate chooses the user query or the Windows query from
            // NavInfo.UserRoleType.
            return UserPermissionQueryResults.TryAdd(CurrentCompany,
               getValue: () =>
               {
                   JetLogger.Instance.Log(() => $"Company: {CurrentCompany} Role: {NavInfo.UserRoleType}");
                   if (NavInfo.UserRoleType == NavSqlUserRoleType.NavUser) //Nav User login
                   {
                       return ExecuteNavUserPermissionQuery();
                   }
                   else  //check for windows login
                   {
                       return ExecuteWindowsUserPermissionQuery();
                   }
               },
               action: null);
        }

        private object[,] ExecuteNavUserPermissionQuery()
        {
            // Looks up the user's security id by the upper-cased user name.
            var queryInfo = new QueryInfo(QueryTypes.Rows, "User", "User Security ID")
            {
                StringFilters = { { "User Name", $"@@{ NavInfo.NavUserId.Value.ToUpper()}" } }
            };
            var userSecurityId = ExecuteAdoQuery(queryInfo, false) as object[];
            // Exactly one returned value that parses as a GUID is required. Anything else yields
            // an empty result.
            if (userSecurityId.Length != 1 || !Guid.TryParse((string)userSecurityId.First(), out var userSid))
                return new object[0, 0];

            // Incase of legacy clients, use legacy password security hashing.
            var queryResult = ExecuteUserPermissionQuery(userSid);
            if (queryResult.Length != 0)
                return ExecutePermissionQueries(queryResult);

            // NAV/BC uses a combination of new and legacy hashing. The following tries for new hashing.
            queryResult = ExecuteUserPermissionQuery(userSid, useNewPasswordHashing: true);
            if (queryResult.Length != 0)
                return ExecutePermissionQueries(queryResult);

            // In case of missing credential GUID, challenge from server does not happen. Use the client provided credential hash.
            queryResult = ExecuteUserPermissionQuery(userSid, useNewPasswordHashing: false, bypassPasswordHashing: true);
            if (queryResult.Length != 0)
                return ExecutePermissionQueries(queryResult);

            return new object[0, 0];
        }

        /// <summary>
        /// Returns Role IDs from Access Control for the current company or a blank company name,
        /// joined to User Property by User Security ID and filtered on Password.
        /// </summary>
        private object[] ExecuteUserPermissionQuery(Guid userSecurityId, bool useNewPasswordHashing = false, bool bypassPasswordHashing = false)
        {
            var queryInfo = new QueryInfo(QueryTypes.Rows, "Access Control", "Role ID")
            {
                StringFilters = { { "Company Name", $"{CurrentCompany.Quote("'")}|''"/*Need to select empty company as well. Temporary helpful in authenticating extension tables*/ } }
            };
            var aclLink = new LinkFilterInfo()
            {
                LinkTable = "User Property"
            };
            aclLink.Links.Add("User Security ID", "User Security ID");
            // In the hashing modes, the stored password and the user's security id are passed to
            // GetNavPasswordHash. In bypass mode, the NavPassword value is used as it is.
            var navPasswordHash = bypassPasswordHashing ? NavInfo.NavPassword.Value : GetNavPasswordHash((string)NavInfo.NavPassword, userSecurityId, useNewPasswordHashing);
            if (bypassPasswordHashing) // User Security ID added also as filter to improve performance.
                aclLink.StringFilters.Add("User Security ID", userSecurityId.ToString());
            aclLink.StringFilters.Add("Password", $"@@{navPasswordHash}");
            queryInfo.LinkFilters.Add(aclLink);

            return ExecuteAdoQuery(queryInfo, false) as object[];
        }

        /// <summary>
        /// Returns the user's roles filtered by Windows Security ID. If that gives no roles, it
        /// looks up the security id stored for the current Windows user name and queries again.
        /// Either way, non-empty results go through ExecutePermissionQueries.
        /// </summary>
        private object[,] ExecuteWindowsUserPermissionQuery()
        {
            var queryInfo = new QueryInfo(QueryTypes.Rows, "Access Control", "Role ID")
            {
                StringFilters = { { "Company Name", $"{CurrentCompany.Quote("'")}|''"/*Need to select empty company as well. Temporary helpful in authenticating extension tables*/ } }
            };
            var aclLink = new LinkFilterInfo()
            {
                LinkTable = "User"
            };
            aclLink.Links.Add("User Security ID", "User Security ID");
            bool isWinGroupLicense = IsWindowsGroupLicense();
            // The security id filter depends on whether the license is a Windows group license.
            var userSecurityId = GetUserSecurityIdFilter(isWinGroupLicense);
            aclLink.StringFilters.Add("Windows Security ID", userSecurityId);
            queryInfo.LinkFilters.Add(aclLink);

            var result = ExecuteAdoQuery(queryInfo, false) as object[];

            if (result is null || result.Length == 0)
            {
                JetLogger.Instance.Log(() => "role id not found - now checking for domain and username");

                //We need to check for short logins
                var userName = "";
                // QueryTypes.First is used here, so the result is cast directly to a string.
                var userQueryInfo = new QueryInfo(QueryTypes.First, "User", "Windows Security ID");
                using (WindowsIdentity currentUser = WindowsIdentity.GetCurrent())
                {
                    // Disposing the identity releases its handle once the upper-cased name has
                    // been copied out.
                    userName = currentUser.Name.ToUpper();
                }
                userQueryInfo.StringFilters.Add("User Name", userName ?? "");
                var userSID = (string)ExecuteAdoQuery(userQueryInfo, false);

                //We reset the filter and add the User SID..
                aclLink.StringFilters.Clear();
                // aclLink is the same object already in queryInfo.LinkFilters. Clearing and
                // re-adding its filter changes the query that is run again in place.
                if (userSID.Length > 0)
                {
                    aclLink.StringFilters.Add("Windows Security ID", userSID);
                    // .. and query again..
                    result = ExecuteAdoQuery(queryInfo, false) as object[];
                    JetLogger.Instance.Log(() => $"Name: {userName}");
                }
                else // no result was returned
                {
                    JetLogger.Instance.Log(() => "No domain/login combination found in BC database.");
                }
            }
            // A null or empty result from either attempt ends with an empty 0 by 0 array.
            if (result != null && result.Length != 0)
                return ExecutePermissionQueries(result);

            return new object[0, 0];
        }
    }
}
