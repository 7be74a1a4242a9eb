/*
 * Reads Nav metadata and data through SQL Server. It builds three connections lazily: one to the
 * main database, one to an app database (the same object for demo and BusinessCentral types), and
 * one to a read-only SQLite file named virtual.sqlite. Open must run before companies, tables or
 * queries are loaded; it opens the two SQL connections under Windows impersonators, reads the
 * database version to reclassify or reject the source, then opens the SQLite file, and Close
 * undoes this. Table, field and key loaders read per-table XML metadata and keep only tables
 * backed by an ADO table, adding system fields by version. Other loaders build QueryInfo objects
 * against fixed table numbers and run them through ExecuteAdoQuery, while CreateFilterSet and
 * ExecuteQuery convert filters and check permissions before handing off to the base class.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using GartaDex;
using System.Globalization;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Xsl;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Data.SqlClient;

namespace Telrirex.Data.Nav
{
    internal partial class NavSqlDataSource : NavRtcDataSourceBase
    {
        private readonly IDictionary<string, string> LanguagesMetaData =
            new Dictionary<string, string>();
        /// <summary>
        /// Metadata XML keyed by table number. LoadFields and LoadKeys index it directly, so a
        /// table's entry must already be present when they run, or the ConcurrentDictionary indexer
        /// throws KeyNotFoundException.
        /// </summary>
        private ConcurrentDictionary<int, XElement> TableMetadataElements { get; } =
            new ConcurrentDictionary<int, XElement>();
        private ConcurrentDictionary<int, XElement> EnumMetadataElements { get; } =
            new ConcurrentDictionary<int, XElement>();
        private Dictionary<int, NavEnum> NavEnums { get; } = new Dictionary<int, NavEnum>();
        private LargeDictionary<string, object[,]> UserPermissionQueryResults { get; } = new GartaDex.LargeDictionary<string, object[,]>();
        private LargeDictionary<NavSqlDataSource.IndexedViewKey, TableInfo> AdoIndexedViews { get; } =
            new LargeDictionary<NavSqlDataSource.IndexedViewKey, TableInfo>();

        /// <summary>
        /// Close clears this collection, so values gathered during one open session are not carried
        /// into the next.
        /// </summary>
        private NavSqlDataSource.FilteredFlowFieldValueCollection FilteredFlowFieldValues { get; } =
            new FilteredFlowFieldValueCollection();

        /// <summary>
        /// Has an initial and maximum count of one, so at most one caller holds it at a time.
        /// </summary>
        private readonly SemaphoreSlim LoadMetadataSemaphore = new SemaphoreSlim(1, 1);

        private const string XmlCaptionMLAttribute = "CaptionML";
        private const string XmlIsVirtualAttribute = "IsVirtual";
        private const string XmlDataPerCompanyAttribute = "DataPerCompany";
        private const string XmlIdAttribute = "ID";
        private const string XmlKeyAttribute = "Key";
        private const string XmlEnabledAttribute = "Enabled";
        private const string TrueString = "1";

        private const string XmlKeysElement = "Keys";

        private const string XmlSourceAppIdAttribute = "SourceAppId";
        private const string XmlFieldClassAttribute = "FieldClass";
        private const string XmlDataLengthAttribute = "DataLength";
        private const string XmlDataTypeAttribute = "Datatype";

        private const string XmlOptionCaptionMLAttribute = "OptionCaptionML";
        private const string XmlOptionStringAttribute = "OptionString";
        private const string XmlEnumTypeNameAttribute = "EnumTypeName";
        private const string XmlEnumTypeIdAttribute = "EnumTypeId";
        private const string XmlAddedByExtension = "AddedByExtension";
        private const string XmlCaptionTranslationKeyAttribute = "CaptionTranslationKey";

        /// <summary>
        /// Object type codes that separate base enum objects (16) from enum extension objects (17).
        /// </summary>
        private const int BaseEnumObjectType = 16;
        private const int ExtensionEnumObjectType = 17;

        private const string Pathdelimiter = "//";

        public const string Bc2023W2ExtensionTableSuffix = "ext";
        /// <summary>
        /// Casts Info to the SQL-specific settings type; if Info is any other type, the cast throws
        /// InvalidCastException.
        /// </summary>
        private NavSqlDataSourceInfo NavInfo
        {
            get { return (NavSqlDataSourceInfo)Info; }
        }

        private Ado.SqlDataSource mySqlDataSource;
        /// <summary>
        /// The connection to the SQL database.
        /// </summary>
        private Ado.SqlDataSource SqlDataSource
        {
            get
            {
                // Double-checked locking. The outer test avoids taking the lock once the source
                // exists, and the inner test stops two threads that both saw null from each
                // building a connection.
                if (this.mySqlDataSource == null)
                {
                    lock (this.SqlDataSourceLock)
                    {
                        if (this.mySqlDataSource == null)
                        {
                            // Integrated security is chosen for every authentication type except
                            // SqlServer, so both Windows types produce a Windows-auth connection
                            // string; the user id and password are passed along in either case.
                            string connectionString = AdoConnectionString.BuildSqlConnectionString(
                                NavInfo.Server.Value, NavInfo.Database.Value, NavInfo.AuthenticationType != NavSqlAuthenticationType.SqlServer,
                                    this.NavInfo.UserId.Value, this.NavInfo.Password.Value, this.NavInfo.ApplicationIntent.Value, Info.SqlAuthenticationMethodType.Value);
                            // This only builds the object. Open opens it under Impersonator, and
                            // only while its state is Closed.
                            this.mySqlDataSource = GetSqlDataSource(connectionString, (int)NavInfo.CommandTimeout);
                        }
                    }
                }
                return this.mySqlDataSource;
            }
        }

        private Ado.SqlDataSource mySqlAppDataSource;
        private Ado.SqliteDataSource myVirtualDataSource;
        /// <summary>
        /// Connection used for the database version query. It is shared with SqlDataSource or built
        /// from the separate multitenant app settings, depending on Info.Type.
        /// </summary>
        private Ado.SqlDataSource SqlAppDataSource
        {
            get
            {
                if (this.mySqlAppDataSource == null)
                {
                    lock (this.SqlAppDataSourceLock)
                    {
                        if (this.mySqlAppDataSource == null)
                        {
                            // Demo and BusinessCentral types reuse the main connection instance,
                            // so Open and Close act on one object through both properties.
                            if (Info.Type == DataSourceType.NavDemo
                                || Info.Type == DataSourceType.BusinessCentral)
                            {
                                this.mySqlAppDataSource = this.SqlDataSource;
                            }
                            else
                            {
                                // Other types build a second connection from the multitenant app
                                // settings, passing null for application intent where the main
                                // connection passes its configured value.
                                string connectionString = AdoConnectionString.BuildSqlConnectionString(
                                    NavInfo.MultitenantAppServer.Value, NavInfo.MultitenantAppDatabase.Value, NavInfo.MultitenantAppAuthenticationType != NavSqlAuthenticationType.SqlServer,
                                        this.NavInfo.MultitenantAppUserId.Value, this.NavInfo.MultitenantAppPassword.Value, null, Info.SqlAuthenticationMethodType.Value);
                                this.mySqlAppDataSource = this.GetSqlDataSource(connectionString, (int)NavInfo.MultitenantAppCommandTimeout);
                            }
                        }
                    }
                }

                return this.mySqlAppDataSource;
            }
        }

        private SqliteDataSource VirtualDataSource
        {
            get
            {
                if (this.myVirtualDataSource == null)
                {
                    lock (this.VirtualDataSourceLock)
                    {
                        if (this.myVirtualDataSource == null)
                        {
                            // Falls back to the directory of the executing assembly when
                            // SqlitePath is null or empty. The file name virtual.sqlite is fixed
                            // in both cases.
                            var directory = string.IsNullOrEmpty(NavInfo.SqlitePath) ? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) : NavInfo.SqlitePath;
                            var dbPath = Path.Combine(directory, "virtual.sqlite");
                            // A separate info object carries over only the name and the command
                            // timeout, together with a connection string that opens the file in
                            // read-only mode.
                            var navinfoOverride = new AdoDataSourceInfo(NavInfo.Name, false)
                            {
                                CommandTimeout = NavInfo.CommandTimeout,
                                AdoConnectionString = new AdoConnectionStringSetting($"Data Source={dbPath};Mode=ReadOnly;", false)
                            };

                            this.myVirtualDataSource = new SqliteDataSource(navinfoOverride, this.CurrentCompany);
                            // Progress reports from SQLite queries go through the same handler as
                            // this source's other queries.
                            this.myVirtualDataSource.QueryProgressReported += this.DataSource_QueryProgressReported;
                        }
                    }
                }
                return this.myVirtualDataSource;
            }
        }
        /// <summary>
        /// Set by LoadTables once it has walked all table elements, even when no table was kept.
        /// </summary>
        private bool TableMetadataLoaded { get; set; }

        private static object[,] CachedStoredObjectMetadata => CachedStoredObjectMetadataLazy.Value;

        private WindowsUserImpersonator myImpersonator;
        private WindowsUserImpersonator Impersonator
        {
            get
            {
                if (myImpersonator == null)
                {
                    lock (this.ImpersonatorLock)
                    {
                        if (myImpersonator == null)
                        {
                            // Inside the service tier, a WindowsCurrentUser login impersonates the
                            // configured service impersonation account. WindowsOtherUser
                            // impersonates the Nav domain, user and password. Every other case
                            // gets a parameterless impersonator.
                            if (NavInfo.IsRunningInServiceTier
                                && NavInfo.AuthenticationType.Value == NavSqlAuthenticationType.WindowsCurrentUser)
                            {
                                myImpersonator = new WindowsUserImpersonator(
                                    Info.ImpersonationDomain, Info.ImpersonationUsername, Info.ImpersonationPassword);
                            }
                            else if (NavInfo.AuthenticationType == NavSqlAuthenticationType.WindowsOtherUser)
                            {
                                myImpersonator = new WindowsUserImpersonator(NavInfo.Domain, NavInfo.UserId, NavInfo.Password);
                            }
                            else
                            {
                                myImpersonator = new WindowsUserImpersonator();
                            }
                        }
                    }
                }
                return myImpersonator;
            }
        }

        private Dictionary<int, Tuple<int, XElement>> myExtensionEnumMetadataElements;
        private Dictionary<int, Tuple<int, XElement>> ExtensionEnumMetadataElements =>
            this.myExtensionEnumMetadataElements ??
            (this.myExtensionEnumMetadataElements = new Dictionary<int, Tuple<int, XElement>>());

        private WindowsUserImpersonator myAppImpersonator;

        /// <summary>
        /// One lock object per lazily built member, so building one member never waits on the
        /// construction of another.
        /// </summary>
        private object AppImpersonatorLock { get; } = new object();
        private object ImpersonatorLock { get; } = new object();
        private object VirtualDataSourceLock { get; } = new object();
        private object SqlAppDataSourceLock { get; } = new object();
        private object SqlDataSourceLock { get; } = new object();
        private object AdoDataSourceLock { get; } = new object();

        private WindowsUserImpersonator AppImpersonator
        {
            get
            {
                if (myAppImpersonator == null)
                {
                    lock (this.AppImpersonatorLock)
                    {
                        if (myAppImpersonator == null)
                        {
                            // Follows SqlAppDataSource: demo and BusinessCentral types reuse
                            // Impersonator because they also reuse the main connection. Otherwise,
                            // the multitenant app authentication type picks the account, using the
                            // same rules as Impersonator.
                            if (Info.Type == DataSourceType.NavDemo
                                || Info.Type == DataSourceType.BusinessCentral)
                            {
                                myAppImpersonator = this.Impersonator;
                            }
                            else if (NavInfo.IsRunningInServiceTier
                                && NavInfo.MultitenantAppAuthenticationType.Value == NavSqlAuthenticationType.WindowsCurrentUser)
                            {
                                myAppImpersonator = new WindowsUserImpersonator(
                                    Info.ImpersonationDomain, Info.ImpersonationUsername, Info.ImpersonationPassword);
                            }
                            else if (NavInfo.MultitenantAppAuthenticationType
                                == NavSqlAuthenticationType.WindowsOtherUser)
                            {
                                myAppImpersonator = new WindowsUserImpersonator(
                                    NavInfo.MultitenantAppDomain, NavInfo.MultitenantAppUserId, NavInfo.MultitenantAppPassword);
                            }
                            else
                            {
                                myAppImpersonator = new WindowsUserImpersonator();
                            }
                        }
                    }
                }
                return myAppImpersonator;
            }
        }
        private string TenantId { get; set; }

        private int myNavDatabaseVersionNumber;
        private int NavDatabaseVersionNumber
        {
            get
            {
                try
                {
                    // Zero means the version has not been read. A failed read leaves it at zero,
                    // so the next access queries again.
                    if (this.myNavDatabaseVersionNumber == 0)
                    {
                        lock (this.NavDatabaseVersionNumberLock)
                        {
                            using (IDbCommand command = this.SqlAppDataSource.CreateCommand())
                            {
                                // Runs over SqlAppDataSource, which Open has already opened by the
                                // time it first reads this property. The scalar result is cast
                                // directly to int.
                                command.CommandText = $"SELECT TOP 1 [databaseversionno] FROM [$ndo$dbproperty]";
                                this.myNavDatabaseVersionNumber = (int)command.ExecuteScalar();
                            }
                        }
                    }
                }
                catch (SqlException ex)
                {
                    // Only SqlException is caught here. It is logged and the cached number is
                    // reset to zero; any other exception propagates to the caller.
                    JetLogger.Instance.Log(() => $"Error reading Nav/BC database version number");
                    JetLogger.Instance.Log(ex);
                    this.myNavDatabaseVersionNumber = 0;
                }

                return this.myNavDatabaseVersionNumber;
            }
        }

        private object NavDatabaseVersionNumberLock { get; } = new object();

        /// <summary>
        /// Only passes info to the base class. Connections and impersonators are created on first
        /// use.
        /// </summary>
        public NavSqlDataSource(NavSqlDataSourceInfo info)
            : base(info)
        {
        }

        protected override bool CanPrefetchCalcField(NavFieldInfo field)
        {
            // A field that FieldIsFilteredFlowField flags is never prefetched; every other field
            // may be.
            return !FieldIsFilteredFlowField(field);
        }

        private Telrirex.Data.Shared.Nav.NavLanguageModule myLanguageModule;
        protected override NavLanguageModule LanguageModule
        {
            get
            {
                if (this.myLanguageModule == null)
                {
                    // Loaded from the resource on first access and reused on every later access.
                    this.myLanguageModule = LoadLanguageModuleResource();
                }

                return myLanguageModule;
            }
        }

        protected override string[] LoadCompanies(string companyFilter)
        {
            // Loading companies requires Open to have run first.
            if (this.State == DataSourceState.Closed)
            {
                throw new System.InvalidOperationException(
                    "You must open the data source to perform this operation.");
            }

            // A wildcard filter uses the dedicated companies query. Any other filter becomes a
            // Company table query that selects the name field and filters on that same field.
            if (companyFilter.IsWildcardFilter())
            {
                return ExecuteCompaniesQuery();
            }
            else
            {
                string fieldReference = XmlNameAttribute;
                QueryInfo query = new QueryInfo(QueryTypes.Table, "Company", fieldReference);
                query.StringFilters.Add(fieldReference, companyFilter);

                // A result that is not an object[], including null, gives an empty array.
                // Otherwise each value is converted to its string form.
                object[] companies = ExecuteAdoQuery(query, false) as object[];
                if (companies == null)
                {
                    return new string[0];
                }

                return Array.ConvertAll(companies, company => company.ToString());
            }
        }

        protected override IEnumerator<NavTableInfo> LoadTables(out int totalCount)
        {
            List<NavTableInfo> tables = new List<NavTableInfo>();

            // Permissions are loaded once here and handed to every LoadTable call in the loop
            // below.
            Dictionary<int, NavTablePermission> tablePermissions = LoadTablePermissions(
                out var readDataPermission);

            foreach (XElement tableElement in GetTableElements())
            {
                // Construct the NavTableInfo object.
                NavTableInfo table = this.LoadTable(tableElement, readDataPermission, tablePermissions);

                // Only add the NavTableInfo object to the collection if 
                // the table is actually part of the database.
                bool hasTableData = false;
                // A table is kept when it is not virtual and TryGetAdoTable finds a SQL table for
                // its name, per-company flag and source app. The two listed table numbers are kept
                // regardless of this test.
                if ((!table.IsVirtual && TryGetAdoTable(table.Name, table.IsDataPerCompany, table.SourceAppId, ref hasTableData, out var _))
                    || (table.Number == 2000000007 || table.Number == 2000000026))
                {
                    tables.Add(table);
                }
            }

            TableMetadataLoaded = true;
            totalCount = tables.Count();
            return tables.GetEnumerator();
        }

        protected override IEnumerable<DimCode> LoadDimensionCodes()
        {
            var dimCodes = new List<DimCode>();
            // Requires both schema table 348 and its ADO table to exist; otherwise an empty list
            // is returned.
            if (NavSchema.Tables.TryGetSchemaObject(348, out var dimCodeTable)
                && this.TryGetAdoTable(dimCodeTable, out var dimCodeAdoTable))
            {
                var query = new QueryInfo(QueryTypes.Lookup, dimCodeAdoTable.Name);
                // Result column 0 is field 1 and column 1 is field 3, each named through
                // ConvertName. Both columns are later cast to string.
                query.Fields.Add(this.ConvertName(dimCodeTable.NavFields[1].Name));
                query.Fields.Add(this.ConvertName(dimCodeTable.NavFields[3].Name));

                // Only a two-dimensional result is read; any other shape yields an empty list.
                if (this.ExecuteAdoQuery(query, false) is object[,] results)
                {
                    for (var r = 0; r < results.GetLength(0); r++)
                    {
                        var dimensionCode = (string)results[r, 0];
                        var dimensionSetId = (string)results[r, 1];
                        // Rows whose column 0 is null or empty are skipped.
                        if (!string.IsNullOrEmpty(dimensionCode))
                        {
                            dimCodes.Add(new DimCode(dimensionCode, dimensionSetId));
                        }
                    }
                }
            }

            return dimCodes;
        }

        protected override IEnumerator<NavFieldInfo> LoadFields(NavTableInfo tableInfo, out int totalCount)
        {
            List<NavFieldInfo> fields = new List<NavFieldInfo>();

            // Load fields from metadata file.
            foreach (XElement fieldElement in this.TableMetadataElements[tableInfo.Number]
                    .Element(MetadataNamespace + XmlFieldsElement)
                    .Elements(MetadataNamespace + "Field"))
            {
                // Construct the NavFieldInfo object.
                int fieldId;
                // Field elements whose ID attribute does not parse as an integer are logged and
                // skipped, so one bad element does not stop the table from loading.
                if (int.TryParse(fieldElement.Attribute(XmlIdAttribute).Value, out fieldId))
                {
                    // We don't need the ALObjectDirectory field when accessing the table directly, so ignore it here.
                    if (tableInfo.Number == 2000000007 && fieldId == 5)
                    {
                        continue;
                    }

                    NavFieldInfo field;
                    // TryLoadField may decline a field, and declined fields are left out without
                    // logging.
                    if (this.TryLoadField(tableInfo, fieldElement, fieldId, out field))
                    {
                        fields.Add(field);
                    }
                }
                else
                {
                    JetLogger.Instance.Log(() => $"Unable to load metadata for table '{tableInfo.Number}' field element '{fieldElement}'");
                }
            }

            // Add the system fields.
            if (this.NavDatabaseVersionNumber >= (int)NavSqlDatabaseVersion.Bc2019W2U153)
            {
                // System fields are appended after the metadata fields and numbered from
                // 2000000000. Each version check reads NavDatabaseVersionNumber, which queries the
                // database only while its cached value is zero.
                var systemIdField = new NavFieldInfo(2000000000, "$systemId", "System ID",
                    NavFieldType.GUID, NavFieldClass.Normal, 0, true)
                {
                    DropFormat = NavInfo.DropFormat.Value
                };

                fields.Add(systemIdField);
            }

            if (this.NavDatabaseVersionNumber >= (int)NavSqlDatabaseVersion.Bc2020W2U17)
            {
                // From Bc2020W2U17 on, four more fields follow: created at, created by, modified
                // at and modified by, as DateTime and GUID pairs.
                var creationOrderField = new NavFieldInfo(2000000001, "$systemCreatedAt", "System Created At",
                    NavFieldType.DateTime, NavFieldClass.Normal, 0, true)
                {
                    DropFormat = NavInfo.DropFormat.Value
                };

                fields.Add(creationOrderField);

                var createdByField = new NavFieldInfo(2000000002, "$systemCreatedBy", "System Created By",
                    NavFieldType.GUID, NavFieldClass.Normal, 0, true)
                {
                    DropFormat = NavInfo.DropFormat.Value
                };

                fields.Add(createdByField);

                var modifiedAtField = new NavFieldInfo(2000000003, "$systemModifiedAt", "System Modified At",
                    NavFieldType.DateTime, NavFieldClass.Normal, 0, true)
                {
                    DropFormat = NavInfo.DropFormat.Value
                };

                fields.Add(modifiedAtField);

                var modifiedByyField = new NavFieldInfo(2000000004, "$systemModifiedBy", "System Modified By",
                    NavFieldType.GUID, NavFieldClass.Normal, 0, true)
                {
                    DropFormat = NavInfo.DropFormat.Value
                };

                fields.Add(modifiedByyField);
            }

            // The count includes any system fields added above.
            totalCount = fields.Count();
            return fields.GetEnumerator();
        }

        protected override NavKey[] LoadKeys(NavTableInfo table)
        {
            // Load key elements from metadata file.
            XElement tableElement = this.TableMetadataElements[table.Number];
            // Returns keys as left by TryLoadKeysFromMetadataObject, whether or not that call
            // reports success.
            this.TryLoadKeysFromMetadataObject(table, tableElement, out var keys);
            return keys;
        }

        protected override List<DateTime> LoadClosingDates(out string closingDatePrefix)
        {
            // For NCL Nav, they can have closing dates which will appear on the AccountingPeriod page. 
            // We need to exclude these dates from the list.
            List<DateTime> closingDates = new List<DateTime>();
            closingDatePrefix = $"C"; // This prefix is used to rename closing dates in the filters so that they remain at the top of the list.

            // The query below selects dateField and filters closingDateField on
            // tableDefaultClosingDateFieldValue. The table name comes from the ADO table that
            // matches the returned table.
            this.LoadAccountingPeriodQueryArguments(out var table, out var periodStartDateFields, out var dateField, out var closingDateField, out var tableDefaultClosingDateFieldValue);
            if (this.TryGetAdoTable(table, out var adoTable))
            {
                // Run a query using the Ado layer.
                QueryInfo query = new QueryInfo(QueryTypes.Table, adoTable.Name, ConvertName(dateField.Name));

                query.StringFilters.Add(ConvertName(closingDateField.Name), tableDefaultClosingDateFieldValue);

                object[] results = ExecuteAdoQuery(query, false) as object[];
                if (results != null)
                {
                    // Each period start is moved back one day, so a period starting on the first
                    // of a month yields the last day of the month before. The cast throws if any
                    // value is not a DateTime.
                    closingDates.AddRange(results.Cast<DateTime>().Select(periodStartDate => periodStartDate.Subtract(new TimeSpan(1, 0, 0, 0))));
                }
            }

            // The list is empty when no ADO table matches or the query result is not an object[].
            return closingDates;
        }

        protected override IEnumerable<NavGlobalDimension> LoadGlobalDimensions()
        {
            var globalDimensions = new List<NavGlobalDimension>();
            if (NavSchema.Tables.TryGetSchemaObject(349, out var glSetupTable)
                && TryGetAdoTable(glSetupTable, out var adoGlSetupTable))
            {
                // Field 9 becomes result column 0 and field 1 becomes column 1.
                var globalDimensionCodeField = glSetupTable.NavFields[9];
                var glSetupPrimaryKeyField = glSetupTable.NavFields[1];

                var glSetupQuery = new QueryInfo(QueryTypes.Lookup, adoGlSetupTable.Name);
                glSetupQuery.Fields.Add(this.ConvertName(globalDimensionCodeField.Name));
                glSetupQuery.Fields.Add(this.ConvertName(glSetupPrimaryKeyField.Name));

                // When table 348 and its ADO table exist, a link filter joins its field 1 to the
                // setup table's field 1 and adds its fields 3 and 4 as columns 2 and 3.
                if (NavSchema.Tables.TryGetSchemaObject(348, out var dimensionTable)
                    && TryGetAdoTable(dimensionTable, out var adoDimensionTable))
                {
                    var linkFilter = new LinkFilterInfo{ LinkTable = adoDimensionTable.Name, IsInclusive = true };
                    linkFilter.Links.Add(this.ConvertName(dimensionTable.NavFields[1].Name), this.ConvertName(glSetupPrimaryKeyField.Name));

                    var dimensionNameField = dimensionTable.NavFields[3];
                    var dimensionCaptionField = dimensionTable.NavFields[4];

                    // Random GUID aliases name the linked columns, keeping them apart from the
                    // field names already in the query.
                    var dimensionNameAlias = Guid.NewGuid().ToString();
                    var dimensionCaptionAlias = Guid.NewGuid().ToString();

                    linkFilter.Fields.Add(new SpecialFieldInfo(dimensionNameAlias, this.ConvertName(dimensionNameField.Name), SpecialFieldType.Field, false));
                    linkFilter.Fields.Add(new SpecialFieldInfo(dimensionCaptionAlias, this.ConvertName(dimensionCaptionField.Name), SpecialFieldType.Field, false));

                    glSetupQuery.Fields.Add(dimensionNameAlias);
                    glSetupQuery.Fields.Add(dimensionCaptionAlias);

                    glSetupQuery.LinkFilters.Add(linkFilter);
                }

                // Rows where column 0 equals zero are excluded.
                glSetupQuery.StringFilters.Add(glSetupQuery.Fields[0], "<>0");

                if (this.ExecuteAdoQuery(glSetupQuery, false) is object[,] results)
                {
                    // Columns 2 and 3 exist only when the link filter was added, which is judged
                    // here by the result having more than two columns.
                    var includeCaption = results.GetLength(1) > 2;
                    for (var r = 0; r < results.GetLength(0); r++)
                    {
                        // Column 0 is cast to int and column 1 to string, so a value of another
                        // type throws InvalidCastException.
                        var dimensionNumber = (int)results[r, 0];
                        var dimensionSetId = (string)results[r, 1];
                        var dimensionCaption = includeCaption ? (string)results[r, 2] : null;
                        var captionMl = includeCaption ? (string)results[r, 3] : null;

                        globalDimensions.Add(new NavGlobalDimension(dimensionNumber, dimensionSetId, dimensionCaption, captionMl));
                    }
                }
            }

            return globalDimensions;
        }

        protected override bool TryGetDimTable(NavTableInfo sourceTable, out NavTableInfo dimTable)
        {
            dimTable = null;
            // The DimensionSetEntry and DefaultDimension tables never get a dimension table of
            // their own, so the method returns false for them.
            if (sourceTable.Number != NavTables.DimensionSetEntry.Id && sourceTable.Number != NavTables.DefaultDimension.Id)
            {
                // A source table that has field 480 is matched to DimensionSetEntry without
                // querying any rows.
                if (sourceTable.NavFields.Contains(480))
                {
                    dimTable = NavSchema.Tables[NavTables.DimensionSetEntry.Id];
                }
                else if (NavSchema.Tables.TryGetSchemaObject(NavTables.DefaultDimension.Id, out dimTable)
                    && TryGetAdoTable(dimTable, out var adoDimTable))
                {
                    var tableIdField = dimTable.NavFields[NavTables.DefaultDimension.Fields.TableID];

                    // We also need to check if there are any rows in the table, as the table can exist but return no rows.
                    var query = new QueryInfo(QueryTypes.Aggregate, adoDimTable.Name);
                    // An Aggregate query on the TableID field, filtered to the source table
                    // number. A result of zero means no rows exist for this table, so dimTable is
                    // reset and false is returned.
                    query.StringFilters.Add(this.ConvertName(tableIdField.Name), sourceTable.Number.ToString());

                    if ((int)this.ExecuteAdoQuery(query, false) == 0)
                    {
                        dimTable = null;
                    }
                }
            }

            var foundDimTable = dimTable != null;
            // A table that was found but has Undefined read permission throws
            // NavTablePermissionException instead of returning false.
            if (foundDimTable && dimTable.Permissions.ReadPermission == NavTableDataReadPermission.Undefined)
            {
                throw new NavTablePermissionException(dimTable.Caption);
            }
            return foundDimTable;
        }

        protected override IEnumerable<KeyValuePair<string, string>> LoadTotalingAccounts()
        {
            var totalingAccounts = new List<KeyValuePair<string, string>>();
            if (NavSchema.Tables.TryGetSchemaObject(15, out var navTable))
            {
                var totalingFieldInfo = navTable.NavFields[34];

                // This query names the table and fields by their numbers as strings rather than
                // through ConvertName, and it runs through QueryLookup instead of ExecuteAdoQuery.
                var adoQueryInfo = new QueryInfo(QueryTypes.Lookup, navTable.Number.ToString());
                adoQueryInfo.Fields.Add(1.ToString());
                adoQueryInfo.Fields.Add(totalingFieldInfo.Number.ToString());
                // Only rows whose field 34 is not an empty string are returned.
                adoQueryInfo.StringFilters.Add(totalingFieldInfo.Number.ToString(), "<>''");

                var results = this.QueryLookup(adoQueryInfo);
                for (var r = 0; r < results.GetLength(0); r++)
                {
                    // Column 0 (field 1) becomes the pair's key and column 1 (field 34) its value,
                    // both cast to string.
                    var key = (string)results[r, 0];
                    var totalingValue = (string)results[r, 1];
                    totalingAccounts.Add(new KeyValuePair<string, string>(key, totalingValue));
                }
            }
            return totalingAccounts;
        }

        protected override NavDataSource.FilterSet CreateFilterSet(NavTableInfo table, IFilteredQuery query)
        {
            // Each part of the query is converted into the same filter set in turn. User access
            // rules run last, so they see the string and array filters already converted.
            NavDataSource.FilterSet filterSet = new NavDataSource.FilterSet();

            this.ConvertStringFilters(table, query.StringFilters, filterSet);
            this.ConvertLinkFilters(table, query.LinkFilters, filterSet);
            this.ConvertArrayFilters(table, query.ArrayFilters, filterSet);
            this.ConvertSortFields(table, query.SortFields, filterSet);
            this.ConvertFlowFields(table, query.FlowFields, filterSet);

            this.ApplyNavigatorUserAccessRules(table, filterSet.StringFilters, filterSet.ArrayFilters);

            return filterSet;
        }

        protected override bool ParseFilter(NavFilterParser parser, NavFilterInfo<string> filter, CultureInfo culture,
            bool wildcardFound)
        {
            // Filter values that start with "||" are rejected before the base parser sees them;
            // all other values return the base parser's result.
            return !filter.Value.StartsWith("||") && base.ParseFilter(parser, filter, culture, wildcardFound);
        }

        private readonly IList<NavXliffFileReading> readFileMgt = new List<NavXliffFileReading>();
        private string decodedFileName = string.Empty;

        public override void OpenCompany(string company)
        {
            base.OpenCompany(company);

            // Since the User Permission Query Results are initialized when the company is set, check here the returned results and raise an exception.
            if (this.GetUserPermissionQueryResults().Length == 0)
            {
                // The base company switch has already taken effect when this throws. An empty
                // permission result is reported as invalid credentials.
                throw new InvalidNavCredentialsException();
            }
        }

        protected override string GetCurrentUserName()
        {
            if (NavInfo.UserRoleType != NavSqlUserRoleType.WindowsCurrentUser)
            {
                return (string)NavInfo.NavUserId;
            }
            return Environment.UserDomainName + @"\" + Environment.UserName;
        }

        public override void Open()
        {
            // A disposed source throws. An already open source skips the whole body.
            if (this.Disposed)
            {
                throw new ObjectDisposedException("NavSqlDataSource");
            }

            if (this.State == DataSourceState.Closed)
            {
                // Open the sql connection.
                using (WindowsUserImpersonator.ImpersonationSession impersonation = this.Impersonator.Impersonate())
                {
                    // Each SQL connection is opened inside its own impersonation session, so
                    // integrated security uses the account chosen for that connection.
                    if (this.SqlDataSource.State == DataSourceState.Closed)
                    {
                        this.SqlDataSource.Open();
                    }
                }

                // Open the app sql connection.
                using (WindowsUserImpersonator.ImpersonationSession impersonation = this.AppImpersonator.Impersonate())
                {
                    if (this.SqlAppDataSource.State == DataSourceState.Closed)
                    {
                        this.SqlAppDataSource.Open();
                    }

                    try
                    {
                        // The version is read over the app connection while still impersonated. A
                        // version at or above BcMinSupportedVersion switches Info to the Business
                        // Central type before the two checks that follow.
                        if (this.NavDatabaseVersionNumber >= (int)NavSqlDatabaseVersion.BcMinSupportedVersion)
                        {
                            this.Info.SetBusinessCentralType();
                        }

                        // Throws only for a source that was already marked Business Central and
                        // whose version is lower than BcMinSupportedVersion.
                        if (this.Info.IsBusinessCentralDataSource && this.NavDatabaseVersionNumber < (int)NavSqlDatabaseVersion.BcMinSupportedVersion)
                        {
                            throw new BusinessCentralDataSourceConnectingToNavException();
                        }

                        // A version below NavMinSupportedVersion is rejected for every source
                        // type.
                        if (this.NavDatabaseVersionNumber < (int)NavSqlDatabaseVersion.NavMinSupportedVersion)
                        {
                            throw new Nav2013DataSourceIncompatibleException();                        
                        }
                    }
                    catch (SqlException ex)
                    {
                        // A SQL error during these checks becomes an incompatibility exception
                        // matching the source type, with the SqlException kept as the inner
                        // exception.
                        JetLogger.Instance.Log(ex);
                        if (this.Info.IsBusinessCentralDataSource)
                        {
                            throw new BusinessCentralDataSourceIncompatibleException(ex);
                        }

                        throw new Nav2013DataSourceIncompatibleException(ex);
                    }
                }

                // Open the virtual data source.
                if (this.VirtualDataSource.State == DataSourceState.Closed)
                {
                    // The SQLite file opens without impersonation. State becomes Open only after
                    // all three connections succeed, so a throw leaves State Closed; a retry skips
                    // connections already open because each is opened only while Closed.
                    this.VirtualDataSource.Open();
                }

                // Mark the data source as open.
                this.State = DataSourceState.Open;
            }
        }

        public override void Close()
        {
            // Company and State are reset before any connection closes. Each SQL connection is
            // then closed, only if Open, under the impersonator that opened it.
            this.CurrentCompany = string.Empty;
            this.State = DataSourceState.Closed;

            if (this.SqlDataSource.State == DataSourceState.Open)
            {
                using (WindowsUserImpersonator.ImpersonationSession impersonation = this.Impersonator.Impersonate())
                {
                    this.SqlDataSource.Close();
                }
            }

            if (this.SqlAppDataSource.State == DataSourceState.Open)
            {
                using (WindowsUserImpersonator.ImpersonationSession impersonation = this.AppImpersonator.Impersonate())
                {
                    this.SqlAppDataSource.Close();
                }
            }
            if (this.VirtualDataSource.State == DataSourceState.Open)
            {
                this.VirtualDataSource.Close();
            }

            // Dropped cached filtered flow field values, so a reopened source builds them again.
            this.FilteredFlowFieldValues.Clear();
        }

        public override object ExecuteQuery(IQuery query)
        {
            JetLogger.Instance.Log();
            // A query needs an open connection and must pass the Nav permission check before the
            // base class runs it. Either step may throw.
            this.VerifyConnectionOpen();

            this.ValidateNavPermissions(query);

            return base.ExecuteQuery(query);
        }
    }
}
