/*
 * Presents a server holding several company databases as one data source. A query on the company
 * master table lists each company name with its database name, and a lazily built,
 * case-insensitive dictionary holds one GpCompany per company with its own connection string. Most
 * calls first make sure a connection and a current company are open, and open the default company
 * when none is set. A query goes to an open local prefetch source when it converts, a GL query
 * goes through a generated SQL builder, and any other query goes to the current company.
 */
using System; using System.Collections.Generic; using System.Data; using System.Data.OleDb; using Microsoft.Data.SqlClient; using System.Linq; using Telrirex.Data.Shared; using Telrirex.Data.Shared.Ado; using GartaDex; using Telrirex.Data; using Telrirex.Services.Shared.Models; using System.Security.Principal; using static GartaDex.StringExtensions; namespace Telrirex.Data.Ado {

    class GpDataSource : GpDataSourceBase {
        /// <summary>
        /// Table and field names used only by the company list query, which reads the company name
        /// and the database name it lives in.
        /// </summary>
        private const string CompanyMasterTable = "SY01500";
        private const string CompanyNameField = "CMPNYNAM";
        private const string DatabaseNameField = "INTERID";
        /// <summary>
        /// Built on first access to Companies, and set back to null on dispose.
        /// </summary>
        private LargeDictionary<string, GpCompany> myCompanies;

        /// <summary>
        /// CompanyLock guards the lazy build of the company dictionary; SchemaLock lets only one
        /// thread at a time run the open-and-restore sequence in AdoSchema.
        /// </summary>
        private object CompanyLock { get; } = new object();
        private object SchemaLock { get; } = new object();

        public new GpDataSourceInfo Info {
            get { return (GpDataSourceInfo)base.Info; }
        }
        /// <summary>
        /// Opens the connection and, if needed, the default company, then returns that company's
        /// schema. The finally block puts the state back: when the connection was closed before,
        /// Close shuts both the company and the connection; when only the company was missing, its
        /// current-thread connection is closed and CurrentCompany is cleared.
        /// </summary>
        public override AdoDataSourceSchema AdoSchema {
            get {
                lock (SchemaLock) {
                    bool wasOpen = State == DataSourceState.Open;
                    Open();
                    bool wasCurrent = !string.IsNullOrEmpty(CurrentCompany);
    
                    if (!wasCurrent)
                        OpenCompany();
    
                    try {
                        return Companies[CurrentCompany].AdoSchema;
                    } finally {
                        if (!wasOpen)
                            Close();
                        else if (!wasCurrent) {
                            Companies[CurrentCompany].CloseCurrentThread();
                            CurrentCompany = string.Empty;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Points at the database named by Info.DynamicsDb, not at any company database; this
        /// source's own commands, such as the company list query, run against it.
        /// </summary>
        protected override string ConnectionString {
            get {
				return (new AdoConnectionString(AdoConnectionString.BuildSqlConnectionString(Info.Server.Value, (string)Info.DynamicsDb, Info.WindowsAuthentication, Info.UserId.Value, Info.Password.Value, null, Info.SqlAuthenticationMethodType.Value))).ToProviderSpecific();
            }
        }
        /// <summary>
        /// Uses double-checked locking. The dictionary is filled in a local variable and assigned
        /// only once it is complete, so other threads never see a partial one.
        /// </summary>
        private LargeDictionary<string, GpCompany> Companies {
            get {
                if (myCompanies == null) {
                    lock (CompanyLock) {
                        if (myCompanies == null) {
                            var companies = new LargeDictionary<string, GpCompany>(StringComparer.CurrentCultureIgnoreCase);
                            // Each company's info is a clone named after the company, with a
                            // connection string for that company's database (company.Value) on the
                            // same server and with the same credentials.
                            foreach (KeyValuePair<string, string> company in ExecuteCompaniesQuery("*")) {
                                var companyInfo = (AdoDataSourceInfo)Info.Clone(company.Key);
                                string companyConnectionString = AdoConnectionString.BuildSqlConnectionString(Info.Server.Value, company.Value, Info.WindowsAuthentication, Info.UserId.Value, Info.Password.Value, null, Info.SqlAuthenticationMethodType.Value);
                                companyInfo.AdoConnectionString = new AdoConnectionStringSetting(companyConnectionString, companyInfo.IsShared);
                                companyInfo.ShouldCreateConnectionsPerThread = Info.ShouldCreateConnectionsPerThread;
                                GpCompany gpCompany = new GpCompany(companyInfo, Info.Name);
                                // Favorite changes and query progress from every company are
                                // forwarded through this source's own handlers.
                                gpCompany.GpSchema.FavoritesChanged += Schema_FavoritesChanged;
                                gpCompany.QueryProgressReported += Company_QueryProgressReported;
                                companies.Add(companyInfo.Name, gpCompany);
                            }
                            myCompanies = companies;
                        }
                    }
                }
                return myCompanies;
            }
        }
        public GpDataSource(GpDataSourceInfo info)
        : base(info) {
        }
        public string GetCompanyConnectionString(string companyName) {
            // The key check is case-insensitive because of the dictionary's comparer; an unknown
            // company yields an empty string rather than an exception.
            if (Companies.ContainsKey(companyName)) {
                AdoConnectionString connString = new AdoConnectionString((string)Companies[companyName].Info.AdoConnectionString);
                return connString.ToProviderSpecific();
            } else {
                return string.Empty;
            }
        }
        public string GetConnectionString() {
            return ConnectionString;
        }
        public DataTable ExecuteRemoteDrilldownQuery(QueryInfo query, AdoQueryStringInfo queryStringInfo = null) {
            // This changes the caller's query object, so the query's later result type stays
            // QueryString.
            query.ResultType = ResultTypes.QueryString;
    
            if (queryStringInfo == null)
                queryStringInfo = new AdoQueryStringInfo(this.ExecuteQuery(query) as string, query.Table);
    
            int dataTableRowCount = 0;
            TableInfo table;
            // The table can stay null when the schema does not know it; then value captions are
            // skipped and only GL balance and budget columns get added.
            Schema.Tables.TryGetSchemaObject(queryStringInfo.Table, out table);
            DataTable dataTable = new DataTable(queryStringInfo.Table);
            IDataReader reader = null;
            
    		using (Impersonator.Impersonate())
    		using (var command = CreateCommand()) {
                command.CommandText = queryStringInfo.QueryString;
                try {
                    reader = command.ExecuteReader();
                    while (reader.Read()) {
                        object[] recordData = new object[reader.FieldCount];
                        reader.GetValues(recordData);
    
                        if (table != null)
                            LoadValueCaptions(reader, recordData, table);
    
                        lock (dataTable) {
                            // Columns are created from the first row read; later rows find the
                            // count already filled and skip this step.
                            if (dataTable.Columns.Count < reader.FieldCount)
                                AddDataColumns(reader, table, query, dataTable);
                            
    
                            // AddDataColumns leaves out reader fields that the schema does not
                            // know, so the row values are trimmed to match the columns.
                            if (dataTable.Columns.Count < recordData.Length)
                                recordData = RemoveDuplicateRecordData(reader, recordData, dataTable);
    
                            // For these two query texts the rows read are thrown away and the
                            // columns cleared, which leaves an empty table.
                            if ((queryStringInfo.QueryString == "SELECT 0") || (queryStringInfo.QueryString == "SELECT ''")) {
                                dataTable.Columns.Clear();
                            } else {
                                dataTable.Rows.Add(recordData);
                                dataTableRowCount++;
                            }
                        }
                    }
                } catch (Exception) {
                    // A failure mid-read drops any rows already loaded before the exception is
                    // passed on.
                    dataTable.Clear();
                    throw;
                } finally {
                    // Gives an empty result its schema columns so callers still see the expected
                    // shape; a query that failed to execute leaves no reader to take them from.
                    if (dataTableRowCount == 0 && reader != null) {
                        if (UseCustomColumnNames(query)) {
                            AddDataColumns(reader, table, query, dataTable);
                        } else {
                            AddColumns(dataTable, table);
                        }
                    }
                    if (reader != null) {
                        reader.Close();
                        reader.Dispose();
                    }
                }
            }
            return dataTable;
        }
        /// <summary>
        /// The current company is closed before the base connection.
        /// </summary>
        public override void Close() {
            if (!string.IsNullOrEmpty(CurrentCompany))
                CloseCompany();
                
            base.Close();
        }
        public override string[] GetFriendlyNameGroups() {
            VerifyConnectionOpen();
            return Companies[CurrentCompany].GetFriendlyNameGroups();
        }
        public override void OpenCompany() {
            OpenCompany((string)Info.DefaultCompany);
        }
        /// <summary>
        /// An empty name falls back to the default company. The call returns early when that
        /// company is already current and open. Otherwise the name is checked against the full
        /// company list, ignoring case, and an InvalidCompanyException is thrown if it is absent.
        /// CurrentCompany then takes the stored name, so opening "abc" can make "ABC" current.
        /// </summary>
        public override void OpenCompany(string company) {
            base.VerifyConnectionOpen();
            if (string.IsNullOrEmpty(company))
                company = (string)Info.DefaultCompany;

            base.OpenCompany(company);

            if (!string.IsNullOrEmpty(CurrentCompany) && company.IsEquivalentTo(CurrentCompany) && Companies[company].State == DataSourceState.Open)
                return;

            var companies = GetCompanies("*");

            if (!companies.Contains(company, StringComparer.CurrentCultureIgnoreCase))
                throw new InvalidCompanyException(company);

            var companySchema = Companies[company];
            companySchema.Open();
            CurrentCompany = (string)companySchema.Info.Name;
        }
        /// <summary>
        /// Routing order: the local prefetch source when it is open and the query converts and can
        /// run there; next, GL queries through ExecuteGLQuery; all other queries go to the current
        /// company.
        /// </summary>
        public override object ExecuteQuery(IQuery query) {
            VerifyConnectionOpen();

            // try to convert the query to a query to local database
            IQuery localQueryInfo;
            if (LocalDataSource.State == DataSourceState.Open && TryConvertQueryForPrefetching(query, out localQueryInfo) && LocalDataSource.CanExecute(localQueryInfo)) {
                return LocalDataSource.ExecuteQuery(localQueryInfo);
            }

            if (query.GpGLInfo == null)
                return Companies[CurrentCompany].ExecuteQuery(query);
            else
                return ExecuteGLQuery(query);
        }

        public override object[] ExecuteQueries(IQuery[] queries) {
            // A batch containing any GL query is handed entirely to the base implementation.
            if (queries.Any(q => q.GpGLInfo != null))
                return base.ExecuteQueries(queries);

            VerifyConnectionOpen();
            List<IQuery> localQueryInfo;
            // The batch goes to the local source only when the prefetch conversion succeeds;
            // otherwise the current company runs the queries unchanged.
            if (!TryConvertQueriesForPrefetching(queries, out localQueryInfo)) {
                return Companies[CurrentCompany].ExecuteQueries(queries);
            }

                return LocalDataSource.ExecuteQueries(localQueryInfo.ToArray());
        }

        protected override string[] LoadCompanies(string companyFilter) {
            base.VerifyConnectionOpen();
            List<string> companies = new List<string>();
            // An empty or wildcard filter reuses the cached company dictionary keys; any other
            // filter runs a filtered company query, whose result is cached.
            if (string.IsNullOrEmpty(companyFilter) || companyFilter.IsWildcardFilter()) {
                companies.AddRange(Companies.Keys);
            } else {
                companies.AddRange(ExecuteCompaniesQuery(companyFilter).Select(company => company.Key));
            }
            return companies.ToArray();
        }
        protected override void VerifyConnectionOpen() {
            base.VerifyConnectionOpen();

            // Because of this step, any call that checks the connection also opens the default
            // company when none is current.
            if (string.IsNullOrEmpty(CurrentCompany))
                OpenCompany();
        }
        protected override string QueryRecordString(IIndexableQuery query, out bool recordKeys) {
            GpGLInfo glInfo = ((QueryInfo)query).GpGLInfo;

            if (glInfo != null) {
                recordKeys = false;
                // Yields the SQL of the first generated GL query, or null when none was generated;
                // record keys are never reported for GL queries.
                return QueryGLString(glInfo, false).FirstOrDefault()?.QueryString;
            } else {
                return base.QueryRecordString(query, out recordKeys);
            }
        }

        protected override string QuerySumString(IQuery query) {
            if (query.GpGLInfo == null)
                return base.QuerySumString(query);
            else
                return (string)QueryGLString(query.GpGLInfo, false).FirstOrDefault();
        }
        protected override void Dispose(bool disposing) {
            if (!Disposed) {
                // Disposes each company once and clears the field; the null check keeps the
                // Companies getter from building the dictionary just to dispose it.
                if (disposing && myCompanies != null) {
                    foreach (GpCompany company in Companies.Values) {
                        company.Dispose();
                    }
                    myCompanies = null;
                }
                base.Dispose(disposing);
            }
        }
        /// <summary>
        /// Walks the table columns and reader field names side by side, dropping each value whose
        /// field name does not match the current column, then cuts any surplus from the end.
        /// Example: columns [A,B], reader fields [A,A,B,C], values [1,2,3,4]: A matches; at column
        /// B the second A mismatches, so 2 is removed; B then matches; the leftover 4 is cut,
        /// giving [1,3].
        /// </summary>
        private object[] RemoveDuplicateRecordData(IDataReader reader, object[] recordData, DataTable dataTable) {
            var recordList = new List<object>(recordData);
            int recordReaderIndex = 0;
            for (int i = 0; i < dataTable.Columns.Count; i++) {
                while ((i < dataTable.Columns.Count) && (dataTable.Columns[i].ColumnName != reader.GetName(recordReaderIndex++)))
                    recordList.RemoveAt(i);
            }
            while (recordList.Count > dataTable.Columns.Count)
                recordList.RemoveAt(recordList.Count - 1);
            return recordList.ToArray();
        }
        /// <summary>
        /// Replaces the integer code in each captioned field with its caption text. DBNull values
        /// are left alone, and a code with an empty or missing caption keeps its raw value.
        /// </summary>
        private void LoadValueCaptions(IDataReader reader, object[] recordData, TableInfo table) {
            for (int i = 0; i < reader.FieldCount; i++) {
                FieldInfo field;
                if (table.Fields.TryGetSchemaObject(reader.GetName(i), out field) && field.HasValueCaptions) {
                    if (Convert.IsDBNull(recordData[i]))
                        continue;
                    int key = Convert.ToInt32(recordData[i]);
                    string valueCaption = field.GetValueCaption(key);
                    if (!string.IsNullOrEmpty(valueCaption))
                        recordData[i] = valueCaption;
                }
            }
        }
        /// <summary>
        /// A blank reader column name is taken from the query's field at the same position. For GL
        /// balance and budget queries every reader column is added with its reader type. Otherwise
        /// only schema-known fields are added, as string when they carry value captions, and the
        /// Contains check keeps the same name from being added twice.
        /// </summary>
        private void AddDataColumns(IDataReader reader, TableInfo table, QueryInfo query, DataTable dataTable) {
            for (int i = 0; i < reader.FieldCount; i++) {
                string columnName = reader.GetName(i);
                if (string.IsNullOrEmpty(columnName))
                    columnName = query.Fields[i];

                Type columnType = reader.GetFieldType(i);
                if (UseCustomColumnNames(query))
                    dataTable.Columns.Add(new DataColumn(columnName, columnType));

                FieldInfo field;
                if (table != null && table.Fields.TryGetSchemaObject(columnName, out field)) {
                    if (field.HasValueCaptions)
                        columnType = typeof(string);

                    if (!dataTable.Columns.Contains(columnName))
                        dataTable.Columns.Add(new DataColumn(columnName, columnType));
                }
            }
        }
        private bool UseCustomColumnNames(QueryInfo query) {
            return (query.GpGLInfo != null) && (query.GpGLInfo.What == GpGLWhats.Balance || query.GpGLInfo.What == GpGLWhats.Budget);
        }
        /// <summary>
        /// Adds one column per schema field, named by its caption; DataColumnCollection.Add(string)
        /// gives each column the string type.
        /// </summary>
        private void AddColumns(DataTable dataTable, TableInfo table) {
            lock (dataTable) {
                table.Fields.ToList().ForEach(field => dataTable.Columns.Add(field.Caption));
            }
        }
        private void CloseCompany() {
            if (!string.IsNullOrEmpty(CurrentCompany)) {
                Companies[CurrentCompany].Close();
                CurrentCompany = string.Empty;
            }
        }
        /// <summary>
        /// Returns company name and database name pairs. Results are cached per filter, stored
        /// under the filter with null replaced by an empty string.
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> ExecuteCompaniesQuery(string companyFilter) {
            List<KeyValuePair<string, string>> companies = null;
            if (!CompanyFilterCache.TryGetValue(companyFilter, out companies)) {
                companyFilter = companyFilter ?? string.Empty;
                companies = new List<KeyValuePair<string, string>>();

                using(Impersonator.Impersonate())
                using (var command = (SqlCommand)CreateCommand()) {
                    QueryInfo query = new QueryInfo(QueryTypes.Values, CompanyMasterTable);
                    query.Fields.Add(CompanyNameField);
                    query.Fields.Add(DatabaseNameField);
                    query.StringFilters.Add(CompanyNameField, companyFilter);

                    // Friendly names are switched off only while the SQL is built, so it uses the
                    // raw table and field names; the finally block restores the setting even if
                    // building throws.
                    bool wereFriendlyNamesEnabled = (bool)Info.FriendlyNames;
                    
                    try {
                        Info.FriendlyNames = false;
                        command.CommandText = SqlQuery.BuildValueQuery(base.AdoSchema, query, true, false);
                    } finally {
                        Info.FriendlyNames = wereFriendlyNamesEnabled;
                    }

                    using (SqlDataReader reader = command.ExecuteReader()) {
                        while (reader.Read()) {
                            string company = ((string)reader.GetValue(0));
                            string database = ((string)reader.GetValue(1));
                            // Names and database names are trimmed, so dictionary keys and
                            // connection strings carry no padding spaces.
                            companies.Add(new KeyValuePair<string, string>(company.Trim(), database.Trim()));
                        }
                    }
                }

                CompanyFilterCache.Add(companyFilter, companies);
            }
            return companies;
        }
        /// <summary>
        /// The result depends on ResultType. QueryInfo returns the first generated SQL string;
        /// QueryString returns every generated query, built in drilldown form for the caller to
        /// execute. Otherwise the first query runs: Sum and Max return a scalar, and any other
        /// query type returns the first column of each row.
        /// </summary>
        private object ExecuteGLQuery(IQuery query) {
            VerifyConnectionOpen();

            GpCompany company = Companies[CurrentCompany];
            using(Impersonator.Impersonate())
            using (var command = company.CreateCommand()) {
                AdoQueryStringInfo[] queries = QueryGLString(query.GpGLInfo, query.ResultType == ResultTypes.QueryString);

                if (query.ResultType == ResultTypes.QueryInfo)
                    return queries.FirstOrDefault()?.QueryString;

                if (query.ResultType == ResultTypes.QueryString)
                    return queries; // execute outside

                string queryString = queries.FirstOrDefault()?.QueryString;
                ReportQueryProgress(QueryProgressType.SqlQuery, queryString);
                command.CommandText = queryString;

                if ((query.QueryType == QueryTypes.Sum) || (query.QueryType == QueryTypes.Max))
                    return command.ExecuteScalar();

                List<object> recordData = new List<object>();
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        // Null database values come back as empty strings, so the array never
                        // holds DBNull.
                        object key = string.Empty;
                        if (!reader.IsDBNull(0)) {
                            object value = reader.GetValue(0);
                            if (value != null) {
                                key = value;
                            }
                        }
                        recordData.Add(key);
                    }
                }

                return recordData.ToArray();
            }
        }

        /// <summary>
        /// Passed to the GL query builder as a delegate; runs arbitrary SQL on the current company
        /// and returns the first column of each row, with nulls as empty strings.
        /// </summary>
        private object[] ExecuteSubQuery(string query) {
            VerifyConnectionOpen();

            GpCompany company = Companies[CurrentCompany];
            var result = new List<object>();
            using (Impersonator.Impersonate())
            using (var command = company.CreateCommand()) {
                command.CommandText = query;
                using (var reader = command.ExecuteReader()) {
                    while (reader.Read()) {
                        object key = string.Empty;
                        if (!reader.IsDBNull(0)) {
                            object value = reader.GetValue(0);
                            if (value != null) {
                                key = value;
                            }
                        }
                        result.Add(key);
                    }
                }
            }
            return result.ToArray();
        }

        private AdoQueryStringInfo[] QueryGLString(GpGLInfo glInfo, bool isDrilldown = false) {
            // The builder works from the current company's schema, so a company must be open
            // before this call.
            GpGLSqlQuery innerquery = GpGLSqlQuery.CreateQuery(Companies[CurrentCompany].GpSchema, glInfo, new ExecuteSubQueryDelegate(ExecuteSubQuery));
            return innerquery.Build(isDrilldown);
        }

        private void Company_QueryProgressReported(object sender, QueryProgressReportedEventArgs e) {
            // Re-raises progress reported by any company as this source's own event.
            OnQueryProgressReported(e);
        }
    }
}
