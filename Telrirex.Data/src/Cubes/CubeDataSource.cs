using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Cubes;
using GartaDex;
using Telrirex.Services.Shared.Models;
using Regex = GartaDex.Regex;
using ValuePair = Telrirex.Services.Shared.ValuePair;
using Member = Microsoft.AnalysisServices.AdomdClient.Member;
using CubeDef = Microsoft.AnalysisServices.AdomdClient.CubeDef;
using CubeType = Microsoft.AnalysisServices.AdomdClient.CubeType;
using Dimension = Microsoft.AnalysisServices.AdomdClient.Dimension;
using Property = Microsoft.AnalysisServices.AdomdClient.Property;
using Hierarchy = Microsoft.AnalysisServices.AdomdClient.Hierarchy;
using Level = Microsoft.AnalysisServices.AdomdClient.Level;
using HierarchyOrigin = Microsoft.AnalysisServices.AdomdClient.HierarchyOrigin;
using DimensionTypeEnum = Microsoft.AnalysisServices.AdomdClient.DimensionTypeEnum;
using LevelTypeEnum = Microsoft.AnalysisServices.AdomdClient.LevelTypeEnum;
using Measure = Microsoft.AnalysisServices.AdomdClient.Measure;
using AdomdConnection = Microsoft.AnalysisServices.AdomdClient.AdomdConnection;
using CellSet = Microsoft.AnalysisServices.AdomdClient.CellSet;
using AdomdErrorResponseException = Microsoft.AnalysisServices.AdomdClient.AdomdErrorResponseException;
using AdomdCommand = Microsoft.AnalysisServices.AdomdClient.AdomdCommand;
using AdomdConnectionException = Microsoft.AnalysisServices.AdomdClient.AdomdConnectionException;
using AdomdException = Microsoft.AnalysisServices.AdomdClient.AdomdException;
using Axis = Microsoft.AnalysisServices.AdomdClient.Axis;
using MemberCollection = Microsoft.AnalysisServices.AdomdClient.MemberCollection;
using Tuple = Microsoft.AnalysisServices.AdomdClient.Tuple;
using TupleCollection = Microsoft.AnalysisServices.AdomdClient.TupleCollection;
using AdomdDataReader = Microsoft.AnalysisServices.AdomdClient.AdomdDataReader;

namespace Telrirex.Data.Cubes
{
    /// <summary>
    /// Jet Calc data source interface to SQL Server Analysis Services tabular server databases
    /// </summary>
    internal class CubeDataSource : JetDataSource
    {
        #region Private Constants

        /// <summary>
        /// Regex pattern used to parse a date from a date key
        /// </summary>
        private const string DateKeyPattern = @"^.+?\.&\[(?<dateTime>(?<date>\d{4}-\d{2}-\d{2})T\d{2}:\d{2}:\d{2})\]$";

        /// <summary>
        /// A list of number formats supported by the cube data source
        /// </summary>
        private static readonly string[] MeasureNumberFormats = new[]
        {
            "General Number",
            "Currency",
            "Fixed",
            "Standard",
            "Percent",
            "Scientific",
            "Yes/No",
            "True/False",
            "On/Off"
        };

        /// <summary>
        /// At most 7 cube-value queries run at once across all instances, because the field is
        /// static. WaitOne blocks with no timeout.
        /// </summary>
        private static Semaphore QueryCubeValueSemaphore = new Semaphore(7, 7);

        #endregion

        #region Private Fields

        /// <summary>
        /// Built lazily on first use and cached for the lifetime of the instance. Later changes to
        /// the info do not reach it.
        /// </summary>
        private string myConnectionString;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes the Cube data source with the specified properties
        /// </summary>
        /// <param name="info">The properties used to describe the database</param>
        public CubeDataSource(CubeDataSourceInfo info)
            : base(info, new CubeDataSourceSchema())
        {
            // The table and field lists load on demand through these events, not in the
            // constructor.
            Schema.TablesRequested += this.Schema_TablesRequested;
            Schema.FavoritesChanged += this.Schema_FavoritesChanged;
        }

        #endregion

        #region Private properties

        /// <summary>
        /// Gets the cube specific information about the database
        /// </summary>
        private CubeDataSourceInfo CubeInfo => (CubeDataSourceInfo)this.Info;

        /// <summary>
        /// Gets the cube specific schema
        /// </summary>
        private CubeDataSourceSchema CubeSchema => (CubeDataSourceSchema)this.Schema;

        /// <summary>
        /// Gets the database connection string
        /// </summary>
        private string ConnectionString
        {
            get
            {
                // The ??= pattern is not atomic, so two threads may each build the string. Both
                // produce the same value.
                return this.myConnectionString ?? (this.myConnectionString = DatabaseUtility.GetCubeConnectionString(this.CubeInfo.Server, this.CubeInfo.Database, this.CubeInfo.IncludeCredentialsInConnectionString, this.CubeInfo.Domain, this.CubeInfo.UserId, this.CubeInfo.Password));
            }
        }

        /// <summary>
        /// Gets the database connection for the current thread
        /// </summary>
        private AdomdConnection Connection
        {
            get
            {
                // Each access may create and open a connection for the calling thread.
                return this.GetConnection();
            }
        }

        /// <summary>
        /// Gets a function delegate used to find a field with the specified name on the specified table
        /// </summary>
        private Func<TableInfo, string, CubeMemberInfo> FindFieldDelegate
        {
            // The delegate uses FindField, so filters on non-measures resolve to levels.
            get { return delegate(TableInfo table, string @field) { return (CubeMemberInfo)this.FindField(table, @field, false); }; }
        }

        /// <summary>
        /// Gets the collection of <see cref="AdomdConnection"/> object, one per thread, that can be used to interact with a cube database
        /// </summary>
        private ConcurrentDictionary<int, AdomdConnection> Connections { get; } = new ConcurrentDictionary<int, AdomdConnection>();

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the available key label pairs for a level
        /// </summary>
        /// <param name="levelInfo">The level to retrieve the data for</param>
        /// <param name="limit">The maximum number of values to return. Pass 0 for no limit</param>
        /// <returns>The key label pairs for the specified level</returns>
        public IEnumerable<KeyValuePair<string, string>> GetLevelMembers(CubeLevelInfo levelInfo, long limit = 0)
        {
            // Keys are unique names. A duplicate throws instead of being merged, which is why a
            // Dictionary is used.
            var uniqueMembers = new Dictionary<string, KeyValuePair<string, string>>();
            foreach (var member in this.LoadLevelMembers(levelInfo, limit))
            {
                if (uniqueMembers.ContainsKey(member.UniqueName))
                {
                    throw new DuplicateCubeLevelKeyException(member.UniqueName, levelInfo.Name);
                }
                uniqueMembers.Add(member.UniqueName, new KeyValuePair<string, string>(member.UniqueName, member.Caption));
            }
            // Values of a Dictionary come back in insertion order when nothing is removed, so the
            // level order is kept.
            return uniqueMembers.Values;
        }

        /// <summary>
        /// Gets the immediate children for a member for a level
        /// </summary>
        /// <param name="levelInfo">The level to retrieve the data for</param>
        /// <param name="memberKey">The member to retrieve the children for</param>
        /// <returns>The key label pairs for the specified level</returns>
        public IEnumerable<KeyValuePair<string, string>> GetLevelMemberChildren(CubeLevelInfo levelInfo, string memberKey)
        {
            if (levelInfo == null)
            {
                throw new ArgumentNullException("levelInfo");
            }

            this.VerifyConnectionOpen();

            // Only members already loaded on the level info are searched. The key must match a
            // UniqueName exactly.
            var member = levelInfo.Members.FirstOrDefault(m => m.UniqueName == memberKey);
            if (member == null)
            {
                throw new ArgumentException(string.Format("Member key {0} not found", memberKey), "memberKey");
            }

            // Children are enumerated lazily on the caller's thread.
            return member.GetChildren().Cast<Member>().Select(childMember => new KeyValuePair<string, string>(childMember.UniqueName, childMember.Caption));
        }

        /// <summary>
        /// Returns all level keys and values corresponding to the Date hierarchy specified by <paramref name="hierarchyName"/> and the Date level specified by <paramref name="levelName"/>.
        /// </summary>
        /// <param name="cubeName">The name of the current cube</param>
        /// <param name="hierarchyName">The hierarchy associated with the selected level</param>
        /// <param name="levelName">The level of the Date hierarchy to query. Only collects descendants.</param>
        /// <returns>A dictionary which maps the prefix of each level key to a list of key-caption pairs of each level member.</returns>
        public Dictionary<string, List<LookupValue>> GetDateUserHierarchyCubeLevelValues(string cubeName, string hierarchyName, string levelName)
        {
            if (cubeName == null)
            {
                throw new ArgumentNullException("cubeName");
            }
            if (hierarchyName == null)
            {
                throw new ArgumentNullException("hierarchyName");
            }
            if (levelName == null)
            {
                throw new ArgumentNullException("levelName");
            }

            using (Impersonator.Impersonate())
            {
                // The All level name is built from the hierarchy unique name, for example
                // [Date].[Calendar] becomes [Date].[Calendar].[(All)].
                string hierarchyAllLevelName = string.Format("{0}.[(All)]", hierarchyName);
                Level allDatesLevel = null;

                var cube = this.Connection.Cubes.Cast<CubeDef>().FirstOrDefault(c => c.Name == cubeName && c.Type == CubeType.Cube);
                if (cube == null)
                {
                    throw new ArgumentException(string.Format("Cube {0} not found", cubeName), "cubeName");
                }

                foreach (Dimension dimension in cube.Dimensions)
                {
                    foreach (Hierarchy currentHierarchy in dimension.Hierarchies)
                    {
                        if (currentHierarchy.UniqueName == hierarchyName)
                        {
                            foreach (Level currentLevel in currentHierarchy.Levels)
                            {
                                if (currentLevel.UniqueName == hierarchyAllLevelName)
                                {
                                    allDatesLevel = currentLevel;
                                    break;
                                }
                            }
                            if (allDatesLevel != null)
                            {
                                break;
                            }
                        }
                    }
                    if (allDatesLevel != null)
                    {
                        break;
                    }
                }
                if (allDatesLevel == null)
                {
                    throw new ArgumentException(string.Format("Hierarchy all level for {0} not found", hierarchyAllLevelName), "hierarchyName");
                }

                var allLevelValues = new Dictionary<string, List<LookupValue>>();
                // Walking starts from the All member, which has depth 0, so the top key in the
                // result is the empty string.
                this.AddDateUserHierarchyCubeLevelValues(levelName, allDatesLevel.GetMembers().Cast<Member>().Select(level => level), new List<string>(), allLevelValues);
                return allLevelValues;
            }
        }

        /// <summary>
        /// Creates a command on the database connection for the current thread
        /// </summary>
        /// <returns>A new command</returns>
        public IDbCommand CreateCommand()
        {
            return this.Connection.CreateCommand();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Opens a connection with the configured OLAP database
        /// </summary>
        /// <exception cref="ObjectDisposedException">Open was called on a disposed instance</exception>
        /// <exception cref="DatabaseMissingException">If no database has been configured</exception>
        /// <exception cref="InvalidOperationException">If the State of this data source is not Closed</exception>
        /// <exception cref="DataProviderException">If the underlying provider raises an exception while open the connection</exception>
        public override void Open()
        {
            if (this.Disposed)
            {
                throw new ObjectDisposedException("CubeDataSource");
            }
            if (this.State == DataSourceState.Closed)
            {
                if (string.IsNullOrEmpty(this.CubeInfo.Database))
                {
                    //we do not just use the default database, because that can produce unexpected behavior if it is changed after the initial open
                    throw new DatabaseMissingException();
                }
                // The connection is opened before State becomes Open. GetConnection registers only
                // connections made while the state is Open, so this first connection is stored
                // in Connections here.
                var connection = this.Connection;
                this.OpenConnection(connection);
                this.Connections.TryAdd(Thread.CurrentThread.ManagedThreadId, connection);

                this.State = DataSourceState.Open;
            }
        }

        /// <summary>
        /// Closes all open connections for all threads with the OLAP database
        /// </summary>
        /// <exception cref="ObjectDisposedException">Close was called on a disposed instance</exception>
        public override void Close()
        {
            // Closing does nothing unless the state is Open. Every thread's connection is closed
            // and removed, and later accesses create new ones.
            if (this.State == DataSourceState.Open)
            {
                using (Impersonator.Impersonate())
                {
                    foreach (var connection in this.Connections.Values)
                    {
                        try
                        {
                            // Only DbException is ignored. Other exceptions stop the loop, leave
                            // the state Open and skip the Clear.
                            connection.Close();
                        }
                        catch (System.Data.Common.DbException)
                        {
                            //Ignore any exceptions since we are closing
                        }
                    }
                    this.Connections.Clear();
                }

                this.State = DataSourceState.Closed;
            }
        }

        /// <summary>
        /// Gets the companies in the data source 
        /// </summary>
        /// <param name="companyFilter">The company filter to apply</param>
        /// <returns>All companies in the date source if the filter is null or empty; otherwise, all companies that match the filter</returns>
        protected override string[] LoadCompanies(string companyFilter)
        {
            throw new CompaniesNotSupportedException();
        }

        /// <inheritdoc/>
        protected override int QueryCount(ITableQuery query)
        {
            throw new AggregateCubeQueryNotSupportedException();
        }

        /// <inheritdoc/>
        protected override int QueryCountUnique(ILimitableQuery query)
        {
            throw new AggregateCubeQueryNotSupportedException();
        }

        /// <inheritdoc/>
        protected override double QuerySum(IListQuery query)
        {
            throw new AggregateCubeQueryNotSupportedException();
        }

        /// <inheritdoc/>
        protected override object[] QueryValues(ILimitableQuery query)
        {
            var results = new List<object>();
            var fullValues = new List<object>();
            // Record number 0 builds the query over all rows. The limit is applied below after
            // de-duplication, not in MDX.
            string queryString = this.BuildValueQueryString(query, 0);
            var uniqueResults = new LargeDictionary<object, object>();

            using (Impersonator.Impersonate())
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandText = queryString;
                    CellSet cellSet;
                    try
                    {
                        cellSet = cmd.ExecuteCellSet();
                    }
                    catch (AdomdErrorResponseException ex)
                    {
                        throw new DataProviderException(ex.Message, ex);
                    }
                                        
                    // Each row position gives one value from its first member. Other members exist
                    // only for sort fields.
                    for (int i = 0; i < cellSet.Axes[1].Positions.Count; i++)
                    {
                        var valueMember = cellSet.Axes[1].Positions[i].Members[0];
                        object value = this.GetLevelValue(valueMember);
                        if (query.ReturnValueCaptionPairs)
                        {
                            results.Add(new ValuePair(valueMember.UniqueName, value));
                        }
                        else
                        {
                            results.Add(value);
                        }
                    }

                    // Sorting happens before de-duplication, so the first occurrence in sorted
                    // order is the one kept.
                    if (query.SortFields.Count > 0)
                    {
                        results = new List<object>(this.SortResults(results, this.GetSortFields(query), cellSet));
                    }
                }
            }

            foreach (var value in results)
            {
                if (!uniqueResults.ContainsKey(value))
                {
                    uniqueResults.Add(value, null);
                    fullValues.Add(value);
                    // The limit counts distinct values. A limit of 0 or below means no limit.
                    if (query.Limit > 0 && uniqueResults.Keys.Count == query.Limit)
                    {
                        break;
                    }
                }
            }


            return fullValues.ToArray();
        }

        /// <inheritdoc/>
        protected override object[] QueryRecords(ILimitableQuery query)
        {
            var records = new List<object>();
            var fullRecords = new List<object>();
            var uniqueRecords = new LargeDictionary<string, string>();
            string queryString;
            List<CubeMemberInfo> fields;

            // The record query has no MDX limit. Rows are de-duplicated by key string and limited
            // here.
            queryString = this.BuildRecordQueryString(query, out fields);

            using (Impersonator.Impersonate())
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandText = queryString;
                    CellSet cellSet;
                    try
                    {
                        cellSet = cmd.ExecuteCellSet();
                    }
                    catch (AdomdErrorResponseException ex)
                    {
                        throw new DataProviderException(ex.Message, ex);
                    }

                    if (cellSet.Axes[1].Positions.Count > 0)
                    {
                        var resultMembers = new CubeResultMembersCollection(fields, this.GetSortFields(query), cellSet.Axes[1].Set.Tuples[0], cellSet.Axes[0].Set.Tuples);
                        var processor = new CellSetProcessor(cellSet, resultMembers, this.GetLevelValue);
                        foreach (var row in processor.Process())
                        {
                            // The key string holds each field's value formatted for keys, so
                            // identical rows compare equal.
                            RecordKey recordKey = new RecordKey(this.Info.Name, null, query.Table);
                            for (int i = 0; i < fields.Count; i++)
                            {
                                recordKey.Fields.Add(fields[i].Name, this.GetFieldValueString(fields[i], row[i]), row[i]);
                            }
                            records.Add(recordKey);
                        }
                    }

                    foreach (var record in records)
                    {
                        // De-duplication compares the whole key string, including measure fields.
                        var keyString = record.ToString();
                        if (!uniqueRecords.ContainsKey(keyString))
                        {
                            uniqueRecords.Add(keyString, null);
                            fullRecords.Add(keyString);
                            if (query.Limit > 0 && uniqueRecords.Keys.Count == query.Limit)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            return fullRecords.ToArray();
        }

        /// <inheritdoc/>
        protected override object QueryValue(IIndexableQuery query)
        {
            // A sorted single value cannot use HEAD or TAIL, so all values are fetched and indexed
            // in memory.
            if (query.SortFields.Count > 0)
            {
                //Pull in all the sorted records and return the one we need
                var allValues = new GartaDex.ValueCollection(this.QueryValues((ILimitableQuery)query));
                return allValues[query.RecordNumber];
            }

            string queryString = this.BuildValueQueryString(query, query.RecordNumber);

            using (Impersonator.Impersonate())
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandText = queryString;
                    Axis resultAxis;
                    try
                    {
                        resultAxis = cmd.ExecuteCellSet().Axes[1];
                    }
                    catch (AdomdErrorResponseException ex)
                    {
                        throw new DataProviderException(ex.Message, ex);
                    }

                    // A positive record number takes the first position of the HEAD/ITEM result. A
                    // negative one takes the first position of the TAIL result, and only when the
                    // set had enough rows. Otherwise an empty string is returned.
                    if (resultAxis.Positions.Count > 0
                        &&
                        (query.RecordNumber > 0 || resultAxis.Positions.Count == Math.Abs(query.RecordNumber)))
                    {
                        return GetLevelValue(resultAxis.Positions[0].Members[0]);
                    }

                    return string.Empty;
                }
            }
        }

        /// <inheritdoc/>
        protected override object QueryRecord(IIndexableQuery query)
        {
            // Sorted records are all fetched and indexed in memory, as with values.
            if (query.SortFields.Count > 0)
            {
                //Pull in all the sorted records and return the one we need
                var allRecords = new GartaDex.ValueCollection(this.QueryRecords((ILimitableQuery)query));
                return allRecords[query.RecordNumber];
            }

            string queryString;
            List<CubeMemberInfo> fields;

            queryString = this.BuildRecordQueryString(query, out fields, query.RecordNumber);

            using (Impersonator.Impersonate())
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandText = queryString;
                    CellSet cellSet;
                    try
                    {
                        cellSet = cmd.ExecuteCellSet();
                    }
                    catch (AdomdErrorResponseException ex)
                    {
                        throw new DataProviderException(ex.Message, ex);
                    }

                    if (cellSet.Axes[1].Positions.Count > 0)
                    {
                        var rows = new List<object[]>();
                        var resultMembers = new CubeResultMembersCollection(fields, this.GetSortFields(query), cellSet.Axes[1].Set.Tuples[0], cellSet.Axes[0].Set.Tuples);
                        var processor = new CellSetProcessor(cellSet, resultMembers, this.GetLevelValue);
                        rows.AddRange(processor.Process());

                        int recordNumber = query.RecordNumber;
                        //Because the queries are built on descendent levels historical levels will not be included and the record number has to be changed
                        if (!this.FieldsContainMultipleLevelsFromHierarchy(fields) && recordNumber > 0)
                        {
                            recordNumber = 1;
                        }

                        GartaDex.ValueCollection recordValues = new GartaDex.ValueCollection(rows);
                        var row = recordValues[recordNumber] as object[];
                        if (row != null)
                        {
                            RecordKey recordKey = new RecordKey(this.Info.Name, null, query.Table);
                            for (var i = 0; i < fields.Count; i++)
                            {
                                recordKey.Fields.Add(fields[i].Name, this.GetFieldValueString(fields[i], row[i]), row[i]);
                            }
                            return recordKey.ToString();
                        }
                    }
                    return String.Empty;
                }
            }
        }

        /// <inheritdoc/>
        protected override object QueryField(RecordKey key, string field, StringFilterCollection flowFilters)
        {
            throw new InvalidOperationException("Record keys are not allowed in cube data source.");
        }

        /// <inheritdoc/>
        protected override object[,] QueryLookup(ILimitableQuery query)
        {
            List<object> lookupValues = new List<object>();
            var lookupResults = new List<object[]>();

            //If no fields were added then something like an override needs to pull in all lookup fields
            if (query.Fields.Count == 0)
            {
                var table = this.FindTable(query.Table);
                this.AddLookupFields(table, query.Fields, query.OrderFields);
            }

            // A record limit reaches MDX only when duplicates are kept. Otherwise de-duplication
            // could leave fewer rows than requested. A percentage limit always goes to MDX because
            // it cannot be re-applied later.
            int queryLimit = query.IncludeDuplicates || query.LimitType == QueryLimitType.Percent ? query.Limit : 0;
            
            // Create the query
            string queryString = this.BuildRecordQueryString(query, out var fields, out var manualSort, 0, queryLimit, query.LimitType);

            // Query the records
            using (Impersonator.Impersonate())
            {
                using (var cmd = this.Connection.CreateCommand())
                {
                    cmd.CommandText = queryString;
                    CellSet cellSet;
                    try
                    {
                        cellSet = cmd.ExecuteCellSet();
                    }
                    catch (AdomdErrorResponseException ex)
                    {
                        throw new DataProviderException(ex.Message, ex);
                    }
                    
                    if (cellSet.Axes[1].Positions.Count > 0)
                    {
                        // Get the fields which need to appear in the results
                        var sortFields = manualSort ? this.GetSortFields(query) : new CubeSortInfo[0];
                        var resultMembers = new CubeResultMembersCollection(fields, sortFields, cellSet.Axes[1].Set.Tuples[0], cellSet.Axes[0].Set.Tuples);
                        var processor = new CellSetProcessor(cellSet, resultMembers, this.GetLevelValue);                        
                        var queryResults = processor.Process();

                        lookupValues.AddRange(queryResults);
                    }
                }
            }

            LargeDictionary<HashableRecord, HashableRecord> uniqueResults = new LargeDictionary<HashableRecord, HashableRecord>();
            foreach (object[] row in lookupValues)
            {
                if (query.IncludeDuplicates)
                {
                    lookupResults.Add(row);
                }
                else
                {
                    HashableRecord uniqueRow = new HashableRecord(row, row.Length, 0);
                    // Only the first occurrence of each row is added, so the order of results is
                    // kept.
                    uniqueResults.TryAdd(uniqueRow, () =>
                    {
                        lookupResults.Add(row);
                        return uniqueRow;
                    });
                }

                // A record limit stops once enough rows have been collected. A percentage limit
                // was already applied in MDX.
                if (query.Limit > 0 && lookupResults.Count == query.Limit && query.LimitType == QueryLimitType.Items)
                {
                    break;
                }
            }

            return this.LookupToArray(lookupResults, fields.Count);
        }

        /// <inheritdoc/>
        protected override object QueryCubeValue(IListQuery query)
        {
            // This is used to limit the amount of concurreny by QueryCubeValue calls.  These methods hog the cube and other queries need time to run inbetween.
            QueryCubeValueSemaphore.WaitOne();
            AdomdDataReader reader = null;
            try
            {
                using (Impersonator.Impersonate())
                {
                    using (var cmd = new AdomdCommand(this.BuildCubeValueQueryString((IQuery)query), this.Connection))
                    {
                        reader = cmd.ExecuteReader();
                        if (reader.Read())
                        {
                            object value = reader.GetValue(0);
                            
                            // Numeric values are returned as double. Other non-null values are
                            // parsed as dates in the OS culture, and a failed parse returns the
                            // default DateTime.
                            if (value.IsNumeric())
                            {
                                return Convert.ToDouble(value);
                            }

                            if (value != null)
                            {
                                DateTime.TryParse(value.ToString(), EnvironmentUtility.CurrentOSCulture, System.Globalization.DateTimeStyles.None, out DateTime dateValue);
                                return dateValue;
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is AdomdErrorResponseException || ex is AdomdException)
            {
                throw new DataProviderException(ex.Message, ex);
            }
            finally
            {
                // The reader is disposed before the semaphore is released, so the slot opens only
                // after the result has been read.
                reader?.Dispose();
                QueryCubeValueSemaphore.Release();
            }
            // An empty reader or a null value gives 0.0.
            return 0.0;
        }

        /// <inheritdoc/>
        protected override string QueryString(IQuery query)
        {
            // The cast assumes every query type listed here implements ILimitableQuery.
            int limit = ((ILimitableQuery)query).IncludeDuplicates ? ((ILimitableQuery)query).Limit : 0;

            switch (query.QueryType)
            {
                case QueryTypes.Count:
                case QueryTypes.CountUnique:
                case QueryTypes.Sum:
                    throw new AggregateCubeQueryNotSupportedException();

                case QueryTypes.Value:
                    if (query.SortFields.Count > 0)
                    {
                        return this.BuildValueQueryString(query, 0);
                    }
                    return this.BuildValueQueryString(query, ((IIndexableQuery)query).RecordNumber);

                case QueryTypes.Values:
                    return this.BuildValueQueryString(query, 0);

                case QueryTypes.Record:
                    if (query.SortFields.Count > 0)
                    {
                        return this.BuildRecordQueryString((IListQuery)query, out _, out _, 0);
                    }
                    return this.BuildRecordQueryString((IListQuery)query, out _, out _, ((IIndexableQuery)query).RecordNumber);

                case QueryTypes.Records:
                case QueryTypes.Lookup:
                    return this.BuildRecordQueryString((IListQuery)query, out _, out _, 0, limit, ((ILimitableQuery)query).LimitType);

                case QueryTypes.CubeValue:
                    return this.BuildCubeValueQueryString(query);

                default:
                    return base.QueryString(query);
            }
        }

        /// <inheritdoc/>
        protected override FieldInfo FindField(TableInfo table, string fieldId, bool allowBinary)
        {
            // The indexer lookup is used directly. An unknown field id fails here in the indexer.
            var cubeField = (CubeMemberInfo)table.Fields[fieldId];

            // If the member isn't a measure then we should return the leaf level so that the
            // underlying unique caption is returned rather than the concatenated description.
            if (cubeField.MemberType != MemberType.Measure)
            {
                // Non-measures map to their level, so captions of the real member are used.
                return this.CubeSchema.FindLevel(cubeField);
            }

            // Otherwise we'll just return the field directly
            return cubeField;
        }

        /// <inheritdoc />
        protected override bool IsLookupField(FieldInfo field)
        {
            var cubeField = field as CubeMemberInfo;

            // The cast result is used without a null check. This relies on base.IsLookupField
            // returning false first for fields that are not cube fields.
            return base.IsLookupField(field) && ( cubeField.MemberType == MemberType.Measure || cubeField.MemberType == MemberType.Level);
        }

        /// <inheritdoc />
        protected override void AddLookupFields(TableInfo table, FieldCollection fields, bool orderFields)
        {
            for (var fieldEnumerator = table.Fields.GetEnumerator(orderFields); fieldEnumerator.MoveNext();)
            {
                var field = fieldEnumerator.Current;
                if (this.IsLookupField(field))
                {
                    fields.Add(field.Name);
                }
            }
        }

        protected override bool TryConvertQueryForPrefetching(IQuery query, out IQuery convertedQuery)
        {
            //Not supported at this time
            convertedQuery = null;
            return false;
        }

        #endregion

        #region Private Methods 

        /// <summary>
        /// Opens a connection with the specified connection
        /// </summary>
        /// <exception cref="InvalidConnectionStringException">If the current connection string is invalid</exception>
        /// <exception cref="InvalidUsernamePasswordException">If the current username and password are not valid</exception>
        /// <exception cref="DataProviderException">If the underlying provider raises an exception while open the connection</exception>
        private void OpenConnection(AdomdConnection connection)
        {
            using (Impersonator.Impersonate())
            {
                try
                {
                    // Setting the connection string can fail on bad syntax, and that is reported
                    // separately from connect errors.
                    connection.ConnectionString = this.ConnectionString;
                }
                catch (ArgumentException outerEx)
                {
                    throw new InvalidConnectionStringException(outerEx.Message, outerEx);
                }
                catch (InvalidOperationException ex)
                {
                    throw new InvalidConnectionStringException(ex.Message, ex);
                }

                try
                {
                    connection.Open();

                    // Force a database connection (so that the user will be notified now - if
                    // there are any problems connecting to the database, not later when a query
                    // is executed).
                    var db = connection.Database;
                }
                catch (AdomdConnectionException outerEx)
                {
                    // We have to check for this inner exception, because Analysis Services
                    // does not set the standard exception InnerException property which is
                    // read later by DbException.
                    if (outerEx.InnerException != null && outerEx.InnerException.GetType() == typeof(System.Net.WebException))
                    {
                        throw new DataProviderException(outerEx.InnerException.Message, outerEx.InnerException);
                    }

                    throw new DataProviderException(outerEx.Message, outerEx);
                }
                catch (AdomdErrorResponseException ex)
                {
                    throw new DataProviderException(ex.Message, ex);
                }
                catch (AdomdException adomdEx)
                {
                    string exceptionName = adomdEx.GetType().Name;
                    // The exception types are matched by name only.
                    if (exceptionName == "NonInteractiveLoginException")
                    {
                        throw new InvalidUsernamePasswordException();
                    }
                    else if (exceptionName == "AuthenticationException")
                    {
                        // InvalidPasswordException does not contain HelpLink or 2FA code
                        throw new Office365LoginCancelledException(null);
                    }

                    // Other ADOMD errors are passed on unchanged.
                    throw;
                }
            }
        }

        private AdomdConnection GetConnection()
        {
            // The connection is looked up per managed thread id. An id that gets reused can reach
            // another thread's old connection.
            if (!this.Connections.TryGetValue(Thread.CurrentThread.ManagedThreadId, out var connection))
            {
                connection = new AdomdConnection();

                // While the source is closed, a new unopened connection is returned each time and
                // nothing is cached.
                if (this.State == DataSourceState.Open)
                {
                    // Takes the session of whichever stored connection is listed first so that
                    // threads share one server session. For the first stored connection this is
                    // null.
                    connection.SessionID = this.Connections.Count > 0 ? this.Connections.First().Value?.SessionID : null;

                    this.OpenConnection(connection);

                    // If another thread adds the same id first, this connection is not stored and
                    // stays open.
                    this.Connections.TryAdd(Thread.CurrentThread.ManagedThreadId, connection);
                }
            }

            return connection;
        }

        private object GetLevelValue(Member member)
        {
            // Make sure the value of date levels are DateTimes rather than keys
            if (this.CubeSchema.IsDate(member.ParentLevel.LevelType))
            {
                var dateTimeMatch = Regex.Match(member.UniqueName, DateKeyPattern);
                if (dateTimeMatch.Success && DateTime.TryParse(dateTimeMatch.Groups["dateTime"].Value, out var dateValue))
                {
                    return dateValue;
                }
            }            

            return member.Caption;
        }

        /// <summary>
        /// Gets the available member values for a level
        /// </summary>
        /// <param name="levelInfo">The level to retrieve the data for</param>
        /// <param name="limit">The maximum number of values to return. Pass 0 for no limit</param>
        /// <returns>The member values for the specified level</returns>
        private IEnumerable<Member> LoadLevelMembers(CubeLevelInfo levelInfo, long limit = 0)
        {
            if (levelInfo == null)
            {
                throw new ArgumentNullException("levelInfo");
            }

            this.VerifyConnectionOpen();

            using (Impersonator.Impersonate())
            {
                // A missing cube yields no members rather than an error.
                var cube = this.Connection.Cubes.Cast<CubeDef>().FirstOrDefault(c => c.Name == levelInfo.CubeName && c.Type == CubeType.Cube);
                if (cube != null)
                {
                    //We can do this because the user had to setup a specific level in order to select the parent level in the dialog
                    var parentMember = levelInfo.Parent;
                    var hierarchy = parentMember.Parent;
                    // Dimension and hierarchy are found by the NonUniqueName of the level's
                    // grandparent and parent.
                    var level = cube.Dimensions.Find(hierarchy.NonUniqueName).Hierarchies.Find(parentMember.NonUniqueName).Levels.Find(levelInfo.NonUniqueName);
                    // A limit above 0 fetches that many members, starting from 0.
                    MemberCollection levelMembers = limit > 0 ? level.GetMembers(0, limit) : level.GetMembers();
                    foreach (Member member in levelMembers)
                    {
                        yield return member;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the string version (for keys) of a field's value
        /// </summary>
        /// <param name="field">The current field in which value and its format will be generated</param>
        /// <param name="value">The actual value in the field</param>
        /// <returns>A string containing the key version of the field's value</returns>
        [Obsolete("Does not consider dimension key, use DataSource.GetFieldValueString instead")]
        private string GetFieldValueString(CubeMemberInfo field, object value)
        {
            string returnValue = Convert.ToString(value);
            // Date values are formatted with a null culture so that keys stay stable.
            if (this.Schema.FieldIsDate(field) && value is DateTime)
            {
                returnValue = DateUtility.DateTimeToString((DateTime)value, (System.Globalization.CultureInfo)null);
            }
            return returnValue;
        }

        /// <summary>
        /// Builds the value query string.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="recordNumber">The record number.</param>
        /// <returns>The MDX query string which should be executed.</returns>
        /// <exception cref="System.ArgumentException">At least one field must be specified for a values query.</exception>
        private string BuildValueQueryString(IListQuery query, int recordNumber = 0)
        {
            var table = this.FindTable(query.Table);

            if (query.Fields.Count == 0)
            {
                throw new ArgumentException("At least one field must be specified for a values query.");
            }

            // Only the first field is returned. Any further fields are ignored.
            var field = (CubeMemberInfo)this.FindField(table, query.Fields[0], false);
            if (field.MemberType == MemberType.Measure)
            {
                throw new MeasureNotSupportedException();
            }

            var filterSet = new CubeFilterSet(table, query.StringFilters, query.ArrayFilters, query.SortFields, this.FindFieldDelegate);
            foreach (var sortField in filterSet.SortFields)
            {
                // Sorting on another level of the same hierarchy would change which rows come
                // back, so it is rejected.
                if (sortField.Field.MemberType != MemberType.Measure && !sortField.Field.Equals(field) && this.FieldsInSameHierarchy(field, sortField.Field))
                {
                    throw new CubeDimensionSortNotSupportedException(sortField.Field.Caption, field.Caption);
                }
            }

            var fields = new List<CubeMemberInfo> { field };
            this.AddMeasuresToFields(table, fields, query.Measures);

            return this.BuildQueryString(table, fields, filterSet, recordNumber);
        }

        /// <summary>
        /// Determines whether two cube members are in the same hierarchy.
        /// </summary>
        /// <param name="field1">The first field.</param>
        /// <param name="field2">The second field.</param>
        /// <returns>True if the two fields are in the same hierarchy; otherwise, false.</returns>
        private bool FieldsInSameHierarchy(CubeMemberInfo field1, CubeMemberInfo field2)
        {
            while (field1 != null && field1.MemberType != MemberType.Hierarchy)
            {
                field1 = field1.Parent;
            }
            while (field2 != null && field2.MemberType != MemberType.Hierarchy)
            {
                field2 = field2.Parent;
            }
            return field1 != null && field2 != null && field1.Equals(field2);
        }

        /// <summary>
        /// Builds the record query string.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="fields">Gets the fields specified in the query's SELECT term.</param>
        /// <param name="recordNumber">The record number.</param>
        /// <returns>The MDX query string which should be executed.</returns>
        private string BuildRecordQueryString(IListQuery query, out List<CubeMemberInfo> fields, int recordNumber = 0)
        {
            return BuildRecordQueryString(query, out fields, out _, recordNumber);
        }

        /// <summary>
        /// Builds the record query string.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="fields">Gets the fields specified in the query's SELECT term.</param>
        /// <param name="manualSort">Gets a value indicating whether sorting needs to be done manually after executing the query.</param>
        /// <param name="recordNumber">The record number.</param>
        /// <param name="limit">The limit.</param>
        /// <param name="limitType">Defines how the limit is applied. By percentage for top/bottom percentage, by records for top/bottom record count, and unknown for unknown.</param>
        /// <returns>The MDX query string which should be executed.</returns>
        private string BuildRecordQueryString(IListQuery query, out List<CubeMemberInfo> fields, out bool manualSort, int recordNumber = 0, int limit = 0, QueryLimitType limitType = QueryLimitType.Items)
        {
            var table = this.FindTable(query.Table);

            fields = this.FindFields(table, query.Fields);
            var filterSet = new CubeFilterSet(table, query.StringFilters, query.ArrayFilters, query.SortFields, this.FindFieldDelegate);
            foreach (var sortField in filterSet.SortFields)
            {
                // A dimension sort field must also be a selected field.
                if (sortField.Field.MemberType != MemberType.Measure && !fields.Contains(sortField.Field))
                {
                    throw new CubeDimensionSortNotSupportedException(sortField.Field.Caption, null);
                }
            }

            var allFields = new List<CubeMemberInfo>(fields);
            this.AddMeasuresToFields(table, allFields, query.Measures);

            return this.BuildQueryString(table, allFields, filterSet, out manualSort, recordNumber, limit, limitType);
        }

        /// <summary>
        /// Adds the measures specified by <paramref name="measures"/> to <paramref name="fields"/>
        /// </summary>
        /// <param name="table">The table containing the fields in <paramref name="measures"/></param>
        /// <param name="fields">The fields to add the measures to</param>
        /// <param name="measures">The measures to add to <paramref name="fields"/></param>
        private void AddMeasuresToFields(TableInfo table, List<CubeMemberInfo> fields, FieldCollection measures)
        {
            foreach (var measure in measures)
            {
                var cubeMeasure = (CubeMemberInfo)this.FindField(table, measure, false);
                if (cubeMeasure.MemberType != MemberType.Measure)
                {
                    throw new InvalidMeasureException(measure);
                }
                fields.Add(cubeMeasure);
            }
        }

        /// <summary>
        /// Builds the cube value query string.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The MDX query string which should be executed.</returns>
        /// <exception cref="System.ArgumentException">One and only one field can be specified in a CubeValue query.</exception>
        /// <exception cref="GartaDex.InvalidSumFieldException">The specified field is not a measure. InnerException details underlying error. See documentation for details.</exception>
        private string BuildCubeValueQueryString(IQuery query)
        {
            if (query.Fields.Count != 1)
            {
                throw new ArgumentException("One and only one field can be specified in a CubeValue query.");
            }

            var table = this.FindTable(query.Table);
            // The original field is used because FindField maps non-measures to levels, and the
            // numeric check needs the measure.
            var field = (CubeMemberInfo)table.Fields[query.Fields[0]]; //Find the original field since FindField might return a level
            if (!this.Schema.FieldIsNumeric(field))
            {
                throw new InvalidSumFieldException(query.Fields[0]);
            }

            var filterSet = new CubeFilterSet(table, query.StringFilters, query.ArrayFilters, query.SortFields, this.FindFieldDelegate);
            // Measure filters are rejected because the query has no rows for FILTER to use.
            if (filterSet.MeasureFilterCount > 0)
            {
                throw new InvalidMeasureFilterException();
            }

            bool isDrilldownQuery = query.ResultType == ResultTypes.Record;
            string queryString = this.BuildQueryString(table, new List<CubeMemberInfo> { field }, filterSet, 0, isDrilldownQuery);

            //If this is a drilldown then the MDX has to be prepended with DRILLTHROUGH
            if (isDrilldownQuery)
            {
                // DRILLTHROUGH wraps the finished SELECT.
                queryString = string.Format("DRILLTHROUGH {0}", queryString);
            }

            return queryString;
        }

        /// <summary>
        /// Builds an MDX query string which gets the specified fields onto columns axis and the rows axis.
        /// </summary>
        /// <param name="table">The table to read the data from.</param>
        /// <param name="fields">The fields used to construct the part of the query which gets the data from the cube.</param>
        /// <param name="filterSet">The filters used to slice the cube and limit the returned data.</param>
        /// <param name="recordNumber">The record number (1-based) of the values which should be returned. Pass 0 for all records.</param>
        /// <param name="isDrilldownQuery">Indicates whether this query is going to be used in a DRILLTHROUGH query rather than a SELECT query</param>
        /// <returns>The MDX query string.</returns>
        private string BuildQueryString(TableInfo table, IEnumerable<CubeMemberInfo> fields, CubeFilterSet filterSet, int recordNumber = 0, bool isDrilldownQuery = false)
        {
            return BuildQueryString(table, fields, filterSet, out _, recordNumber, 0, QueryLimitType.Items, isDrilldownQuery);
        }

        /// <summary>
        /// Builds an MDX query string which gets the specified fields onto columns axis and the rows axis.
        /// </summary>
        /// <param name="table">The table to read the data from.</param>
        /// <param name="fields">The fields used to construct the part of the query which gets the data from the cube.</param>
        /// <param name="filterSet">The filters used to slice the cube and limit the returned data.</param>
        /// <param name="manualSortRequired">Gets a value indicating whether a manual sort is needed for the results.</param>
        /// <param name="recordNumber">The record number (1-based) of the values which should be returned. Pass 0 for all records.</param>
        /// <param name="limit">Number of rows to return</param>
        /// <param name="limitType">Type of limiting to apply to number of rows returned</param>
        /// <param name="isDrilldownQuery">Indicates whether this query is going to be used in a DRILLTHROUGH query rather than a SELECT query</param>
        /// <returns>The MDX query string.</returns>
        private string BuildQueryString(TableInfo table, IEnumerable<CubeMemberInfo> fields, CubeFilterSet filterSet, out bool manualSortRequired, int recordNumber = 0, int limit = 0, QueryLimitType limitType = QueryLimitType.Items, bool isDrilldownQuery = false)
        {
            // Any sort field makes the caller sort in memory. The flag is cleared only when the
            // limit can be pushed into MDX with TOP or BOTTOM on a single measure.
            manualSortRequired = filterSet.SortFields.Any();
            var queryString = new StringBuilder();
            var measures = fields.Where(member => member.MemberType == MemberType.Measure).ToList();
            var dimensions = fields.Where(member => member.MemberType != MemberType.Measure).ToList();

            // BuildColumnSelectString and BuildRowSelectString add the sort fields to the measures
            // and dimensions lists passed in. The later steps, including the where-term decision,
            // see those extended lists.
            string columnSelectString = this.BuildColumnSelectString(measures, filterSet.SortFields);
            string rowSelectString = BuildRowSelectString(dimensions, filterSet.SortFields);
            bool hasRows = !string.IsNullOrEmpty(rowSelectString);

            // Columns select
            queryString.AppendFormat("SELECT {0} ON 0", columnSelectString);

            // Rows select
            if (hasRows)
            {
                queryString.Append(", ");

                // NONEMPTY against the same column set drops row tuples whose measures are all
                // empty. This happens before any measure filter, record number or limit is
                // applied, so record numbers count only non-empty rows.
                string setString = string.Format("NONEMPTY({0}, {1})", rowSelectString, columnSelectString);
                string measureFilterClause = MdxFilterClause.Build(filterSet.MeasureFilters, this.CubeInfo.BlankFilterMatchesNull);
                if (!string.IsNullOrEmpty(measureFilterClause))
                {
                    setString = string.Format("FILTER({0}, {1})", setString, measureFilterClause);
                }

                // When two levels of one hierarchy are on the rows, a single record spans several
                // tuples. Positional HEAD, TAIL or TOP would cut through a record, so record
                // numbers and limits are not applied in MDX in that case.
                if (!this.FieldsContainMultipleLevelsFromHierarchy(fields))//We cannot apply a second filter order to MDX result when multi-level hierarchies will have multiple results with the same field
                {
                    // A non-zero record number takes priority over a limit. Both are never applied
                    // at once.
                    if (recordNumber != 0)
                    {
                        // Determines the specific set of hierarchies to get the specified record from the hierarchies
                        setString = this.BuildRecordNumberSet(setString, recordNumber);
                    }
                    else if (limit > 0 && filterSet.SortFields.Count() == 1 && filterSet.SortFields.ElementAt(0).Field.MemberType == MemberType.Measure)
                    {
                        manualSortRequired = false;
                        setString = this.BuildLimitedSet(setString, limit, filterSet.SortFields.ElementAt(0), limitType);
                    }
                }

                queryString.AppendFormat("{0} ON 1", setString);
            }

            // Slicer
            var dimensionFilters = this.GetWhereSlicers(filterSet.DimensionFilters, dimensions);

            // Build the from term, slicing the cube with a subselect when the where term is not used
            var fromTerm = this.BuildFromTerm(table, filterSet, hasRows || !this.UseWhereTerm(measures, filterSet.MeasureFilters.ToList(), dimensionFilters, hasRows, isDrilldownQuery));
            queryString.AppendFormat(" {0}", fromTerm);

            // This must evaluate the same way as the call above. If the two calls disagreed, a
            // filter could be applied twice or not at all.
            if (this.UseWhereTerm(measures, filterSet.MeasureFilters.ToList(), dimensionFilters, hasRows, isDrilldownQuery))
            {
                // The braces are doubled because of AppendFormat, so the output is WHERE {…}.
                queryString.AppendFormat(" WHERE {{{0}}}", this.BuildWhereTerm(dimensionFilters));
            }

            return queryString.ToString();
        }

        /// <summary>
        /// Builds MDX set that when crossjoined with a column select will return required record by number
        /// </summary>
        /// <param name="set">Set to evaluate to get record number</param>
        /// <param name="recordNumber">Record number to get</param>
        /// <returns>Set string</returns>
        private string BuildRecordNumberSet(string set, int recordNumber)
        {
            // Multi-level members may have multiple occurences of a record in the set. In this case this specific record should be returned.
            // For single level members this should be the same as before because of the nature of its set, but the query is more straightforward
            if (recordNumber > 0)
            {
                // For recordNumber 3, this produces HEAD(set, 3).ITEM(2), which is the third
                // tuple. When the set has fewer tuples the result is empty or shorter, and callers
                // check the position count.
                set = string.Format("HEAD({0}, {1}).ITEM({2})", set, recordNumber, (recordNumber - 1));
            }
            else if (recordNumber < 0)
            {
                // For recordNumber -2, this produces TAIL(set, 2), which holds two tuples.
                // QueryValue then reads the first of them, and returns it only when exactly two
                // came back.
                set = string.Format("TAIL({0}, {1})", set, Math.Abs(recordNumber));
            }

            return set;
        }

        /// <summary>
        /// Builds MDX set to return a limited number of records
        /// </summary>
        /// <param name="set">Set to limit</param>
        /// <param name="limit">Number of records to include in the limited set</param>
        /// <param name="sort">Defines the property used to sort the records in the set</param>
        /// <param name="limitType">Defines whether to pass of record count or percentage to limit the set</param>        
        /// <returns>Set string</returns>
        private string BuildLimitedSet(string set, int limit, CubeSortInfo sort, QueryLimitType limitType)
        {
            // For example, a limit of 10 with Percentage and a descending sort produces
            // TOPPERCENT(set, 10, [Measure]). With Records and an ascending sort it produces
            // BOTTOMCOUNT.
            string limitFunction = limitType == QueryLimitType.Percent ? "PERCENT" : "COUNT";

            set = sort.Descending ? string.Format("TOP{0}({1}, {2}, {3})", limitFunction, set, limit, sort.Field.Name)
                                  : string.Format("BOTTOM{0}({1}, {2}, {3})", limitFunction, set, limit, sort.Field.Name);

            return set;
        }

        /// <summary>
        /// Determines whether fields contains more than one field from each multiple level hierarchy
        /// </summary>
        /// <param name="fields">Fields to examine</param>
        /// <returns>True when hierarchy block is required, else false</returns>
        private bool FieldsContainMultipleLevelsFromHierarchy(IEnumerable<CubeMemberInfo> fields)
        {
            var hierarchyCounter = new Dictionary<CubeMemberInfo, int>();
            foreach (var field in fields)
            {
                if (field is CubeLevelInfo levelField)
                {
                    if (hierarchyCounter.ContainsKey(levelField.Parent))
                    {
                        return true;
                    }
                    else
                    {
                        hierarchyCounter.Add(levelField.Parent, 1);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Builds the master select statement used to limit the result set retreived using a full query
        /// </summary>
        /// <param name="measures">The measures to include in the query</param>
        /// <param name="sortFields">The list of sort fields used to determine what hierarchies need included for sorts</param>
        /// <returns>String containing the columns selection section of the cube query</returns>
        private string BuildColumnSelectString(List<CubeMemberInfo> measures, IEnumerable<CubeSortInfo> sortFields)
        {
            // Measure sort fields are appended to the caller's list so their values come back in
            // the cell set. This changes the list that BuildQueryString later passes to
            // UseWhereTerm.
            measures.AddRange(sortFields.Where(sortField => sortField.Field.MemberType == MemberType.Measure && !measures.Contains(sortField.Field))
                .Select(sortField => sortField.Field));

            // I don't think we'll ever not have at least one measure since all hierarchies get applied to the rows axis
            if (measures.Count > 0)
            {
                var setBuilder = new StringBuilder("{");
                for (var i = 0; i < measures.Count; i++)
                {
                    setBuilder.Append(measures[i].Name);
                    if (i < measures.Count - 1)
                    {
                        setBuilder.Append(", ");
                    }
                }
                setBuilder.Append("}");
                return setBuilder.ToString();
            }

            // With no measures, all non-calculated measures go on columns. The comma-separated
            // list above would otherwise be empty, which is not a valid set.
            return "STRIPCALCULATEDMEMBERS([Measures].AllMembers)"; //All members because you could pick only calculated members
        }

        /// <summary>
        /// Builds the master select statement used to limit the result set retreived using a full query
        /// </summary>
        /// <param name="dimensions">The field list from which to pull the started version of the select statement to include in the query</param>
        /// <param name="sortFields">The list of sort fields used to determine what hierarchies need included for sorts</param>
        /// <returns>String containing the rows selection section of the cube query</returns>
        private string BuildRowSelectString(List<CubeMemberInfo> dimensions, IEnumerable<CubeSortInfo> sortFields)
        {
            var builder = new StringBuilder();
            if (dimensions.Count > 0)
            {
                //Add any other dimensions we might need for a sort which weren't included in the fields list
                dimensions.AddRange(sortFields.Where(sortField => sortField.Field.MemberType != MemberType.Measure && !dimensions.Contains(sortField.Field)).Select(sortField => sortField.Field));

                // The cast assumes every non-measure field is a level. FindField maps non-measures
                // to levels, which makes this hold.
                var levels = this.GroupFields(dimensions.Cast<CubeLevelInfo>());

                builder.Append("(");
                int index = 0;
                foreach (var dimensionGroup in levels.Keys)
                {
                    foreach (var hierarchyGroup in levels[dimensionGroup].Keys)
                    {
                        var hierarchyFields = levels[dimensionGroup][hierarchyGroup];
                        if (this.MultipleLevelsReturnedFromHierarchy(hierarchyFields))
                        {
                            // A multi-level hierarchy becomes one drilldown set, and index
                            // advances by the number of its requested levels. This keeps the comma
                            // logic right for fields that follow it.
                            this.BuildMultiLevelHierarchySet(builder, hierarchyFields, dimensions.Count, ref index);
                        }
                        else
                        {
                            foreach (var field in hierarchyFields)
                            {
                                builder.Append(field.Name);
                                // A separator is added only between fields. With dimensions
                                // counted after the sort fields are added, the last field gets no
                                // trailing comma.
                                if (index < (dimensions.Count - 1))
                                {
                                    builder.Append(", ");
                                }
                                index++;
                            }
                        }
                    }
                }
                builder.Append(")");
            }

            return builder.ToString();
        }

        /// <summary>
        /// Builds the FROM term for an MDX query (including filters).
        /// </summary>
        /// <param name="table">The table used to get the data.</param>
        /// <param name="filterSet">The filters used to slice the cube.</param>
        /// <param name="buildSubCube">Indicates whether the cube should be subselected using the dimension filters. If true, a subcube will be built to slice the cube using the filters. Otherwise, only the table name will be used for the from just like a regular SELECT statement.</param>
        /// <returns>A string containing the from term.</returns>
        private string BuildFromTerm(TableInfo table, CubeFilterSet filterSet, bool buildSubCube)
        {
            var fromTerm = new StringBuilder();
            var filterEnumerator = filterSet.DimensionFilters.GetEnumerator();

            // MoveNext returns false when there are no dimension filters. In that case FROM stays
            // the plain cube even when a subcube was requested.
            if (buildSubCube && filterEnumerator.MoveNext())
            {
                fromTerm.Append("FROM (");
                this.BuildFilterTerm(fromTerm, table, filterEnumerator);
                fromTerm.Append(")");
            }
            else
            {
                // The table name is the cube name and is placed in brackets without escaping. A
                // cube name that contains ']' would break the query.
                fromTerm.AppendFormat("FROM [{0}]", table.Name);
            }
            return fromTerm.ToString();
        }

        /// <summary>
        /// Builds the where term of an MDX query
        /// </summary>
        /// <param name="dimensionFilters">Collection of main filters applied</param>
        /// <returns>Builder containg the where term of the query</returns>
        private string BuildWhereTerm(IEnumerable<CubeFilterInfo<string>> dimensionFilters)
        {
            var builder = new StringBuilder();
            foreach (var filter in dimensionFilters)
            {
                // Necessary for calculated filters until Cube schema property works
                CubeLevelInfo field = this.CubeSchema.FindLevel(filter.Field);

                // Each slicer becomes its own braced set, and the sets are crossjoined, for
                // example {a,b} * {c}.
                builder.AppendFormat("{{{0}}}", this.BuildFilterTerm(field, filter.Value));
                builder.Append(" * ");
            }
            // Removes the trailing " * ". This assumes at least one filter. UseWhereTerm returns
            // false when there are no slicers, which keeps this from being called with none.
            builder.Remove(builder.Length - 3, 3);

            return builder.ToString();
        }

        /// <summary>
        /// Determines whether a where term is required
        /// </summary>
        /// <param name="measures">Collection of measures included in query</param>
        /// <param name="measureFilters">Collection of measures filters included in query</param>
        /// <param name="whereSlicers">Collection of filters included in query</param>
        /// <param name="hasRows">Indicates if the query contains a row section</param>
        /// <param name="isDrilldownQuery">Indicates whether this query is going to be used in a DRILLTHROUGH query rather than a SELECT query</param>
        /// <returns>True if the where slicer is needed, false if it is not needed</returns>
        /// <remarks>All members in multiple level hierarchies on a query (in the slicer or drilldown) must be adjacent so that the row set can be specified properly in the query to improve performance.
        /// If there is more than one measure or measure filter (including the drilldown selections), all slicers WILL be applied to the query, unless they are calculated members.
        /// </remarks>
        private bool UseWhereTerm(List<CubeMemberInfo> measures, List<CubeFilterInfo<string>> measureFilters, List<CubeFilterInfo<string>> whereSlicers, bool hasRows, bool isDrilldownQuery)
        {
            bool calculatedMeasuresUsed = measures.Exists(m => m.IsCalculated) || measureFilters.Exists(f => f.Field.IsCalculated);

            // Using the where term is only suppported if there are no rows or there are calculated measures.
            if ((whereSlicers.Count == 0) || (hasRows && !calculatedMeasuresUsed))
            {
                return false;
            }

            // Here "|" marks an OR list and ".." a range in the raw filter value. Either one
            // becomes a multi-member set, which DRILLTHROUGH does not accept as a slicer.
            if (isDrilldownQuery && whereSlicers.Any(s => s.Value.Contains("|") || s.Value.Contains("..")))//the drilldown query does not like evaluate sets as where terms
            {
                return false;
            }

            // Now iterate through all filters from where we have enough information to throw an exception if necessary (for calculated measures with multi-level hierarchical members)
            if (GroupFields(whereSlicers.ConvertAll(f => (CubeLevelInfo)f.Field)).Values.SelectMany(dimensionGroup => dimensionGroup.Values).Any(hierarchyGroup => hierarchyGroup.Count > 1))
            {
                if (!calculatedMeasuresUsed)
                {
                    return false;
                }
                else
                {
                    throw new CalculatedMeasureNotSupportedException();
                }
            }
            return true;
        }

        /// <summary>
        /// Converts a list of CubeMembers into CubeLevels, then removes any level filters whose dimensions are being retreived as part of the main query
        /// </summary>
        /// <param name="dimensionFilters">List to transform</param>
        /// <param name="dimensions">Dimensions which should not be in the slicers of the cube</param>
        /// <returns>CubeLevel list of fields to apply as slicers to cube based on dimensionFilters</returns>
        private List<CubeFilterInfo<string>> GetWhereSlicers(IEnumerable<CubeFilterInfo<string>> dimensionFilters, IEnumerable<CubeMemberInfo> dimensions)
        {
            var whereSlicers = new List<CubeFilterInfo<string>>();
            foreach (var filter in dimensionFilters)
            {
                // Because we can only apply dimension filters to the WHERE term on the slicer, we must chop off the
                // hierarchy and use the dimension as the value
                CubeFilterInfo<string> newFilter = new CubeFilterInfo<string>(this.CubeSchema.FindLevel(filter.Field), filter.Value);
                whereSlicers.Add(newFilter);
            }

            // Remove the filters which are applied to the rows axis or (for multi-level hierarchies the depth of the member is greater than the query
            // dimension's level) as the row axis is not the same as the slicer
            whereSlicers.RemoveAll(filter => dimensions.Any(d => (d.Parent.Name == filter.Field.Parent.Name)));

            return whereSlicers;
        }

        /// <summary>
        /// Assembles the unique, parent-less level fields to include when querying the data for a multi-level hierarchy
        /// </summary>
        /// <param name="levels">Levels in the hierarchy for evaluation to determine the levels to include in the query set</param>        
        /// <returns>List of levels to include in hierarchy set</returns>
        private List<CubeLevelInfo> GetHierarchyQueryLevels(List<CubeLevelInfo> levels)
        {
            // Assumes levels is not empty and that all entries share one parent hierarchy, as
            // GroupFields guarantees.
            var hierarchy = levels[0].Parent;

            var minimumLevelNumber = int.MaxValue;
            var maximumLevelNumber = int.MinValue;
            foreach (var level in levels)
            {
                if (level.LevelNumber < minimumLevelNumber)
                {
                    minimumLevelNumber = level.LevelNumber;
                }
                if (level.LevelNumber > maximumLevelNumber)
                {
                    maximumLevelNumber = level.LevelNumber;
                }
            }

            // Apparently the cube's metadata returns an extra level at the end of the hierarchy, so after determining the maximum specified level, the level number is decremented to check for the end
            // member to drill into
            maximumLevelNumber--;

            var hierarchyLevels = new List<CubeLevelInfo>();

            // Iterate through all the valid levels to find the last level of the hierarchy
            foreach (var level in hierarchy.Children.Cast<CubeLevelInfo>().OrderBy(c => c.LevelNumber))
            {
                // If this level is active add it to the list
                if (level.LevelNumber >= minimumLevelNumber && level.LevelNumber <= maximumLevelNumber)
                {
                    hierarchyLevels.Add(level);
                }

                // Safety precaution to not add extra invalid levels on the ends
                if (level.LevelNumber == maximumLevelNumber)
                {
                    break;
                }
            }

            return hierarchyLevels;
        }

        /// <summary>
        /// Builds the columns part of a query for a multi-level hierarchy
        /// </summary>
        /// <param name="builder">String builder containing the columns set of the cube query</param>
        /// <param name="hierarchyLevels">Levels in the hierarchy for evaluation to determine the levels to include in the query set</param>
        /// <param name="levelFieldCount">Number of dimensions returned from the query</param>
        /// <param name="index">Index submitted for each returned member in the query</param>
        private void BuildMultiLevelHierarchySet(StringBuilder builder, List<CubeLevelInfo> hierarchyLevels, int levelFieldCount, ref int index)
        {
            //If a cube is queried starting at a hierarchy other than the first, rather than trying to return levels out of the hierarchy, the entire hierarchy is queried and the needed levels are applied later by removing the unwanted results

            var queryLevels = this.GetHierarchyQueryLevels(hierarchyLevels);

            // Apply the drill downs to query the levels inside the hierarchy
            var drilldownString = string.Empty;
            // Each requested level is nested inside the previous one. For levels A and B this
            // gives DrilldownMember({DrilldownLevel({A})},{B}). If queryLevels is empty, the
            // appended string is empty.
            for (int i = 0; i < queryLevels.Count; i++)
            {
                var levelName = queryLevels[i].Name;
                if (i == 0)
                {
                    drilldownString = string.Format("DrilldownLevel({{{0}}})", levelName);
                }
                else
                {
                    drilldownString = string.Format("DrilldownMember({{{0}}},{{{1}}})", drilldownString, levelName);
                }
            }

            builder.Append(drilldownString);

            // A comma is added only when more dimension fields follow, counted the same way as in
            // BuildRowSelectString.
            if ((index + hierarchyLevels.Count) < levelFieldCount)
            {
                builder.Append(", ");
            }

            index = index + hierarchyLevels.Count;
        }

        /// <summary>
        /// Determines whether multiple levels are returned from a multi-level hierarchy
        /// </summary>
        /// <param name="hierarchyLevels">The levels from the hierarchy.</param>
        /// <returns>A value indicating whether levels from a multi-level hierarchy will be returned by the query</returns>
        private bool MultipleLevelsReturnedFromHierarchy(List<CubeLevelInfo> hierarchyLevels)
        {
            var hierarchy = hierarchyLevels[0].Parent;

            // Only parent-child and user hierarchies return tuples for each drilled level.
            // Attribute hierarchies never take the multi-level path.
            if (hierarchy.MemberType == MemberType.Hierarchy && (hierarchy.HierarchyType == HierarchyType.ParentChild || hierarchy.HierarchyType == HierarchyType.User))
            {
                // There will be multiple rows returned from the hierarchy if the last level in the user hierarchy
                // does not match the last level in the query hierarchy.
                return hierarchyLevels.Count > 1;
            }

            return false;
        }

        /// <summary>
        /// Groups fields by dimension and hierarchy so they can possibly be queried as multi-level hierarchies and placed on the columns axis
        /// </summary>
        /// <param name="levels">Levels containing query dimensions</param>
        /// <returns>Collection of fields from query broken into inner and outer dictionaries containing one subset per hierarchy in a multi-level hierarchy</returns>
        private Dictionary<string, Dictionary<string, List<CubeLevelInfo>>> GroupFields(IEnumerable<CubeLevelInfo> levels)
        {
            // Broken up by dimension and hierarchy key to query multi-level hierarchies separately from other fields
            var fieldGroups = new Dictionary<string, Dictionary<string, List<CubeLevelInfo>>>();

            foreach (var field in levels)
            {
                // Grouping is by parent and grandparent Name. Two levels count as the same
                // hierarchy only when both names match. Dictionary order follows first appearance,
                // and the query strings depend on that order.
                string dimensionKey = field.Parent.Parent.Name;
                string hierarchyKey = field.Parent.Name;
                if (fieldGroups.ContainsKey(dimensionKey))
                {
                    if (!fieldGroups[dimensionKey].ContainsKey(hierarchyKey))
                    {
                        var levelList = new List<CubeLevelInfo>
                            {
                                field
                            };
                        fieldGroups[dimensionKey].Add(hierarchyKey, levelList);
                    }
                    else
                    {
                        fieldGroups[dimensionKey][hierarchyKey].Add(field);
                    }
                }
                else
                {
                    var hierarchyDictionary = new Dictionary<string, List<CubeLevelInfo>>();
                    var levelList = new List<CubeLevelInfo>
                        {
                            field
                        };
                    hierarchyDictionary.Add(hierarchyKey, levelList);
                    fieldGroups[dimensionKey] = hierarchyDictionary;
                }
            }

            return fieldGroups;
        }

        /// <summary>
        /// Builds part of a cube query used as the from section.
        /// The 2 part adds were used to preserve backward compatibility
        /// </summary>
        /// <param name="fromTerm">From query</param>
        /// <param name="table">Table being queried</param>
        /// <param name="enumerator">Cube filters</param>
        private void BuildFilterTerm(StringBuilder fromTerm, TableInfo table, IEnumerator<CubeFilterInfo<string>> enumerator)
        {
            // The caller must already have moved the enumerator onto a filter. Each further filter
            // nests another subselect, for example SELECT ({f1}) ON 0 FROM (SELECT ({f2}) ON 0
            // FROM [cube]).
            CubeMemberInfo filterField = enumerator.Current.Field;

            // Convert the filter's member to a level because it's an attribute
            CubeLevelInfo field = this.CubeSchema.FindLevel(filterField);

            fromTerm.Append("SELECT ({");
            fromTerm.Append(this.BuildFilterTerm(field, enumerator.Current.Value));
            fromTerm.Append("}) ON 0 FROM ");
            if (enumerator.MoveNext())
            {
                fromTerm.Append("(");
                this.BuildFilterTerm(fromTerm, table, enumerator);
                fromTerm.Append(")");
            }
            else
            {
                fromTerm.Append(string.Format("[{0}]", table.Name));
            }
        }

        /// <summary>
        /// Builds a token containing the filter term of the query (separated by , or &amp;)
        /// </summary>
        /// <param name="field">Field query is applied to</param>
        /// <param name="filter">The filter applied to the field</param>
        /// <returns>Token containing a filter term</returns>
        private string BuildFilterTerm(CubeLevelInfo field, string filter)
        {
            var tokenizer = new FilterTokenizer(filter);

            // An empty filter produces an empty term, which gives SELECT ({}) ON 0 in a subcube.
            if (tokenizer.MoveNext())
            {
                // A leading literal or colon means an inclusive list or range. A leading "<>"
                // means an exclusion list. Anything else is rejected.
                if (tokenizer.Token.TokenType == FilterTokenType.Literal || tokenizer.Token.TokenType == FilterTokenType.Colon)
                {
                    return this.BuildInclusiveFilterTerm(field, tokenizer);
                }
                else if (tokenizer.Token.TokenType == FilterTokenType.Compare && tokenizer.Token.Value == "<>")
                {
                    // Only the "?", "*" and leading "@" checks apply to the whole filter text
                    // before exclusion parsing. Individual excluded values are then unquoted but
                    // not checked again.
                    this.ValidateLiteral(tokenizer.Filter);

                    return this.BuildExclusiveFilterTerm(field, tokenizer);
                }
                throw new InvalidFilterException(filter);
            }
            return string.Empty;
        }

        /// <summary>
        /// Builds a token containing the filter term of the query, separated by commas for multiple, complete filters
        /// </summary>
        /// <param name="field">Field query is applied to</param>
        /// <param name="tokenizer">Tokenizer holding the tokens for the field</param>
        /// <returns>Token containing a filter term</returns>
        private string BuildInclusiveFilterTerm(CubeLevelInfo field, FilterTokenizer tokenizer)
        {
            StringBuilder filter = new StringBuilder();

            do
            {
                // The loop alternates values and "|" separators. For "a|b:c", a adds its keys, and
                // b:c adds "keyB : keyC", separated by a comma.
                if (tokenizer.Token.TokenType == FilterTokenType.Literal || tokenizer.Token.TokenType == FilterTokenType.Colon)
                {
                    if (this.IsRangeFilter(tokenizer))
                    {
                        this.ParseRangeFilter(field, tokenizer, filter);
                        // A range has to be followed by "|" or by the end of the filter.
                        // ParseRangeFilter leaves the tokenizer on that separator or past the end.
                        if (tokenizer.HasToken && (tokenizer.Token.TokenType != FilterTokenType.Operator || tokenizer.Token.Value != "|"))
                        {
                            throw new InvalidCubeDimensionFilterException(tokenizer.Filter, tokenizer.Token.Value, "|");
                        }
                    }
                    else
                    {
                        IEnumerable<string> literals;
                        // A literal that matches no keys adds nothing, so it is quietly skipped
                        // unless a date lookup throws.
                        if (this.TryParseLiterals(field, tokenizer, out literals))
                        {
                            foreach (string literal in literals)
                            {
                                if (filter.Length > 0)
                                {
                                    filter.Append(",");
                                }
                                filter.Append(literal);
                            }
                        }
                    }
                }
                else if (tokenizer.Token.TokenType != FilterTokenType.Operator || tokenizer.Token.Value != "|")
                {
                    throw new InvalidCubeDimensionFilterException(tokenizer.Filter, tokenizer.Token.Value, "|");
                }
            } while (tokenizer.MoveNext());

            return filter.ToString();
        }

        /// <summary>
        /// Creates a filter pair using a range
        /// </summary>
        /// <param name="field">Level field filter being evaluated</param>
        /// <param name="tokenizer">Tokenizer containing all the tokens from a filter</param>
        /// <param name="filterTerm">The beginning of a filter term which will be added to the finished and passed off to the field</param>
        private void ParseRangeFilter(CubeLevelInfo field, FilterTokenizer tokenizer, StringBuilder filterTerm)
        {
            // A level without values cannot resolve range bounds. The range is skipped entirely
            // and produces no term.
            if (!field.Values.Any())
            {
                // A level without values cannot be used for a range, so skip past it
                this.AdvanceTokenizerPastRange(tokenizer);
                return; // Doing this will put the tokenizer back on the separator or at the end
            }

            // Start of the range
            string literal;

            // This is the filter portion which comes before a colon, if there was one, create a literal, otherwise use the first value of the level
            if (tokenizer.Token.TokenType == FilterTokenType.Colon)
            {
                // Handles open-ended ranges which start with the colon
                literal = this.GetFirstRangeLiteral(field);
            }
            else
            {
                literal = this.GetRangeLiteral(field, tokenizer, true); // Handles ranges which start with a literal

                // Moves from the start literal onto the colon that IsRangeFilter found.
                if (!tokenizer.MoveNext())
                {
                    // Should never happen unless IsRangeFilter has been called in preceding statement without evaluating to True
                    throw new InvalidOperationException("ParseRangeFilter was called but no range filter was found.");
                }
            }

            if (filterTerm.Length > 0)
            {
                filterTerm.Append(",");
            }

            filterTerm.Append(literal);
            filterTerm.Append(" : ");

            // End of the range
            if (!tokenizer.MoveNext() || tokenizer.Token.TokenType != FilterTokenType.Literal)
            {
                //If the tokenizer is no longer returning tokens or we didn't pull a literal, then the range was actually an open ended range pattern
                literal = this.GetLastRangeLiteral(field);
            }
            else
            {
                //If a literal was pulled then we have the end of the range and we need to advance the tokenizer by one because the literal was considered "used"
                literal = this.GetRangeLiteral(field, tokenizer, false);
                // Moves past the end literal so the caller sees the separator or the end.
                tokenizer.MoveNext();
            }

            filterTerm.Append(literal);

            return;
        }

        /// <summary>
        /// Returns the non-null first key value for a level of member
        /// </summary>
        /// <param name="field">Field to get a key from</param>
        /// <returns>The first literal on the level</returns>
        private string GetFirstRangeLiteral(CubeLevelInfo field)
        {
            CubeMemberInfo member = field.Parent;

            string firstValue = field.Values.First().Key;
            // For parent-child and user hierarchies, an open-ended range is allowed only on date
            // levels. A leading Unknown member is skipped when a second key exists.
            if (member.HierarchyType == HierarchyType.ParentChild || member.HierarchyType == HierarchyType.User)
            {
                if (!this.CubeSchema.FieldIsDate(field))
                {
                    throw new OpenEndedRangeFiltersNotSupportedException();
                }
                if (this.IsUnknownMember(firstValue))
                {
                    //Workaround for natural parent children hierchies where there is an Unknown member at the beginning of date based levels
                    if (field.Values.Count() > 1)
                    {
                        firstValue = field.Values.ElementAt(1).Key;
                    }
                }
            }

            return firstValue;
        }

        /// <summary>
        /// Returns the non-null last key value for a level of member
        /// </summary>
        /// <param name="field">Field to get a key from</param>
        /// <returns>The last literal on the level</returns>
        private string GetLastRangeLiteral(CubeLevelInfo field)
        {
            CubeMemberInfo member = field.Parent;
            string lastValue = field.Values.Last().Key;
            if (member.HierarchyType == HierarchyType.ParentChild || member.HierarchyType == HierarchyType.User)
            {
                if (!this.CubeSchema.FieldIsDate(field))
                {
                    throw new OpenEndedRangeFiltersNotSupportedException();
                }
                if (this.IsUnknownMember(lastValue))
                {
                    //Workaround for natural parent children hierchies where there is an Unknown member at the end of date based levels
                    if (field.Values.Count() > 1)
                    {
                        // Takes the next-to-last key when the last key is the Unknown member and
                        // at least two keys exist.
                        lastValue = field.Values.ElementAt(field.Values.Count() - 2).Key;
                    }
                }
            }

            return lastValue;
        }

        /// <summary>
        /// Gets a level or date key based on a value and its index in the set
        /// </summary>
        /// <param name="field">Field to search for a key</param>
        /// <param name="tokenizer">Tokenizer which holds the current token and's index is advanced to the output of the range search</param>
        /// <param name="isStartOfRange">Value to indicate if the token is at the beginning of a range or not</param>
        /// <returns>The literal bounding a range, null if there was none</returns>
        private string GetRangeLiteral(CubeLevelInfo field, FilterTokenizer tokenizer, bool isStartOfRange)
        {
            string literal;
            // Tries an exact key match first. Only date levels then fall back to the nearest-date
            // search, and any other level fails.
            if (!this.TryParseRangeLiteral(field, tokenizer.Token.Value, out literal))
            {
                if (this.CubeSchema.FieldIsDate(field))
                {
                    literal = this.FindDateValue(field, tokenizer.Token.Value, isStartOfRange);
                }

                if (string.IsNullOrEmpty(literal))
                {
                    // Could not convert a date into a valid lookup
                    throw new InvalidFilterException(tokenizer.Filter);
                }
            }

            return literal;
        }

        /// <summary>
        /// Finds closest date key to a specified date
        /// </summary>
        /// <param name="dateField">Level holding the dates to be searched</param>
        /// <param name="dateFilter">String containing a date to look for</param>
        /// <param name="isStartOfRange">True if the date will be considered a starting boundary, false if an end boundary</param>
        /// <returns>Date string</returns>
        private string FindDateValue(CubeLevelInfo dateField, string dateFilter, bool isStartOfRange)
        {
            // Accepts both a date string and a serial number. The date is first formatted back and
            // tried as an exact key. After that the keys are searched by their yyyy-MM-dd part,
            // with a binary search that falls back to a linear scan.
            if (DateUtility.TryParseDate(dateFilter, out var dateToFind) || DateUtility.TryParseSerialDate(dateFilter, out dateToFind))
            {
                string literal;
                if (!this.TryParseRangeLiteral(dateField, DateUtility.DateToString(dateToFind, null), out literal))
                {
                    // Manually perform a binary search of the keys to find the closest date
                    var dateString = this.GetDateFilterString(dateToFind);
                    // A start bound takes the nearer key to the left when no exact match exists,
                    // and an end bound takes the key to the right. The search assumes the level
                    // keys are in ascending date order.
                    return this.BinarySearchLevelValuesForDate(dateString, dateField.Values.ToArray(), 0, dateField.Values.Count() - 1, isStartOfRange, false) ?? this.LinearSearchLevelValuesForDate(dateString, dateField.Values.ToArray());
                }

                return literal;
            }

            return null;
        }

        /// <summary>
        /// Finds exact match for a date key to a specified date
        /// </summary>
        /// <param name="dateField">Level holding the dates to be searched</param>
        /// <param name="dateFilter">String containing a date to look for</param>
        /// <returns>Date string</returns>
        private string FindExactDateValue(CubeLevelInfo dateField, string dateFilter)
        {
            if (DateUtility.TryParseDate(dateFilter, out var dateToFind) || DateUtility.TryParseSerialDate(dateFilter, out dateToFind))
            {
                string literal;
                if (!this.TryParseRangeLiteral(dateField, DateUtility.DateToString(dateToFind, null), out literal))
                {
                    // Manually perform a binary search of the keys to find the closest date
                    var dateString = this.GetDateFilterString(dateToFind);
                    // An exact match is required here, so a date that falls between two keys
                    // returns null and the caller raises InvalidFilterException.
                    return this.BinarySearchLevelValuesForDate(dateString, dateField.Values.ToArray(), 0, dateField.Values.Count() - 1, false, true) ?? this.LinearSearchLevelValuesForDate(dateString, dateField.Values.ToArray());
                }

                return literal;
            }

            return null;
        }

        /// <summary>
        /// Gets the index portion of a date
        /// </summary>
        /// <param name="date">Date to query</param>
        /// <returns>String containing the index portion of a date</returns>
        private string GetDateFilterString(DateTime date)
        {
            var date2Find = new StringBuilder(date.Year.ToString());
            date2Find.Append("-");
            if (date.Month < 10)
            {
                date2Find.Append("0");
            }
            date2Find.Append(date.Month.ToString());
            date2Find.Append("-");
            if (date.Day < 10)
            {
                date2Find.Append("0");
            }
            date2Find.Append(date.Day.ToString());

            return date2Find.ToString();
        }

        /// <summary>
        /// Searches through all members in a level for a date
        /// </summary>
        /// <param name="dateToFind">String containing 2-part index of a date</param>
        /// <param name="listToSearch">Array holding the keys names of the dates to be searched</param>
        /// <returns>Index to look in for date</returns>
        /// <remarks>This method is being used a fallback in case an application passes in an unexpected date key.</remarks>
        private string LinearSearchLevelValuesForDate(string dateToFind, KeyValuePair<string, string>[] listToSearch)
        {
            foreach (var value in listToSearch)
            {
                string dateString = this.ConvertKeyToDateString(value.Key);
                // A key that does not match DateKeyPattern yields null. String.CompareTo treats
                // null as less than any string, so such keys never match.
                if (dateToFind.CompareTo(dateString) == 0)
                {
                    return value.Key;
                }
            }

            return null;
        }

        /// <summary>
        /// Performs a logarithmic search on a level filtered by date for the value to search for
        /// </summary>
        /// <param name="dateToFind">String containing 2-part index of a date</param>
        /// <param name="listToSearch">Array holding the keys names of the dates to be searched</param>
        /// <param name="startIndex">Start index of lower boundary of the search</param>
        /// <param name="endIndex">End index of the higher boundary of the search</param>
        /// <returns>Index to look in for date</returns>
        private string BinarySearchLevelValuesForDate(string dateToFind, KeyValuePair<string, string>[] listToSearch, int startIndex, int endIndex, bool takeRightMatch, bool exactMatchRequired)
        {
            // The original bounds are kept because GetStartKey and GetEndKey may shift the indexes
            // past Unknown members. The "below first" and "above last" shortcuts apply only at the
            // real ends of the list.
            int initialStartIndex = startIndex;
            int initialEndIndex = endIndex;

            // Calculate the key values at the two specified indexes based on the beginning and end of the list, values starting with none as the value were sent that way
            var startValue = this.GetStartKey(ref startIndex, listToSearch);
            var endValue = this.GetEndKey(ref endIndex, listToSearch);

            // Build the date indexes from the index portion of the key
            string beginDateString = this.ConvertKeyToDateString(startValue);
            string endDateString = this.ConvertKeyToDateString(endValue);

            // Determine whether the sent date is <= the first item or >= the last item in the list, to know when the search has hit an end
            int result = dateToFind.CompareTo(beginDateString);
            if (result == 0)
            {
                // The date was equal to the start index of the level, so return it
                return listToSearch[startIndex].Key;
            }
            else if (result < 0 && initialStartIndex == 0 && !exactMatchRequired)
            {
                // The date was less than the lower bound of the first level but the lowest level value was requested, so set the the lowest level key
                return startValue;
            }

            result = dateToFind.CompareTo(endDateString);
            if (result == 0)
            {
                // The date was equal to the end index of the level, so return it
                return listToSearch[endIndex].Key;
            }
            else if (result > 0 && initialEndIndex + 1 == listToSearch.Length && !exactMatchRequired)
            {
                // The date was greater than the end of the last level but the end of the search range was requested, so set the the upper-most level key
                return endValue;
            }

            // If there is just one level value between the starting and end index
            if (endIndex - startIndex == 1)
            {
                if (!exactMatchRequired)
                {
                    if (takeRightMatch)
                    {
                        return endValue;
                    }
                    else
                    {
                        return startValue;
                    }
                }
                else
                {
                    return null;
                }
            }

            if (dateToFind.CompareTo(beginDateString) > 0 && dateToFind.CompareTo(endDateString) < 0)
            {
                // The date was between the two extremes so there must be a date between them, so find the index to start looking from as the middle of the level since we don't know if the date is before
                // or after it and split the range under the middle in half
                int searchIndex = (endIndex - startIndex) / 2 + startIndex;

                // Get the current level key and its date equivalent
                var currentSearchKey = listToSearch[searchIndex].Key;
                var currentSearchDate = this.ConvertKeyToDateString(currentSearchKey);

                // Compare the date we're looking for against the date at the current index
                int comparisonFindValue = dateToFind.CompareTo(currentSearchDate);
                if (comparisonFindValue == 0)
                {
                    // The date which falls between the whole range of a level happens to be exactly in the middle, so return it
                    return currentSearchKey;
                }
                else if (comparisonFindValue > 0)
                {
                    // The date will appear later in the level than the current index so we need to split in half using the current index and the upper index's boundary
                    return this.BinarySearchLevelValuesForDate(dateToFind, listToSearch, searchIndex, endIndex, takeRightMatch, exactMatchRequired);
                }
                else
                {
                    // The date will appear earlier in the level than the current index so we need to split in half using the lower index's boundary and the current index
                    return this.BinarySearchLevelValuesForDate(dateToFind, listToSearch, startIndex, searchIndex, takeRightMatch, exactMatchRequired);
                }
            }

            // Reached when the date is outside the current bounds while they are not the ends of
            // the list, or when a key did not parse. The caller then scans linearly.
            return null;
        }

        /// <summary>
        /// Gets the start key for a list of key value pairs returned from GetKeys
        /// </summary>
        /// <param name="startIndex">Start index of the cube level</param>
        /// <param name="listToSearch">Key value pairs to search through</param>
        /// <returns>The start key for the level</returns>
        private string GetStartKey(ref int startIndex, KeyValuePair<string, string>[] listToSearch)
        {
            string startKey = listToSearch[startIndex].Key;

            if (IsUnknownMember(startKey))
            {
                //Get the next or previous index to look for the value based off the level of the current member
                if (startIndex == 0)
                {
                    // An Unknown member at the start moves the bound inward. Anywhere else it
                    // moves one step left, which can move the bound outside the original range.
                    startIndex = startIndex + 1;
                }
                else
                {
                    startIndex = startIndex - 1;
                }
                return listToSearch[startIndex].Key;
            }
            else
            {
                return startKey;
            }
        }

        /// <summary>
        /// Gets the end key for a list of key value pairs returned from GetKeys
        /// </summary>
        /// <param name="endIndex">End index of the cube level</param>
        /// <param name="listToSearch">Key value pairs to search through</param>
        /// <returns>The start key for the level</returns>
        private string GetEndKey(ref int endIndex, KeyValuePair<string, string>[] listToSearch)
        {
            string endKey = listToSearch[endIndex].Key;

            if (IsUnknownMember(endKey))
            {
                //Get the next or previous index to look for the value based off the level of the current member
                if (endIndex == (listToSearch.Count() - 1))
                {
                    endIndex = endIndex - 1;
                }
                else
                {
                    endIndex = endIndex + 1;
                }
                return listToSearch[endIndex].Key;
            }
            else
            {
                return endKey;
            }
        }

        /// <summary>
        /// Determines whether a member value is unknown by inspecting its unique name
        /// </summary>
        /// <param name="value">The unique name of the member</param>
        /// <returns>True if the member is unknown, otherwise false</returns>
        private bool IsUnknownMember(string value)
        {
            // Keys that end in UNKNOWNMEMBER, with at least one character before it, count as
            // Unknown members.
            return Regex.Match(value, @"^.+?UNKNOWNMEMBER$").Success;
        }

        /// <summary>
        /// Converts a date key into a date string
        /// </summary>
        /// <param name="key">Key to convert into a date key</param>
        /// <returns>Date string</returns>
        private string ConvertKeyToDateString(string key)
        {
            var dateMatch = Regex.Match(key, DateKeyPattern);
            if (!dateMatch.Success)
            {
                return null;
            }
            // Returns only the date part of the key and drops the time.
            return dateMatch.Groups["date"].Captures[0].Value;
        }

        /// <summary>
        /// Moves the tokenizer past any ranges in the filter
        /// </summary>
        /// <param name="tokenizer">Tokenizer containing the filter tokens</param>        
        private void AdvanceTokenizerPastRange(FilterTokenizer tokenizer)
        {
            // We're now in the range
            if (tokenizer.Token.TokenType == FilterTokenType.Literal)
            {
                tokenizer.MoveNext();
            }

            if (tokenizer.MoveNext())
            {
                // What's after the range
                if (tokenizer.Token.TokenType == FilterTokenType.Literal)
                {
                    tokenizer.MoveNext();
                }
            }

            return;
        }

        /// <summary>
        /// Indicates whether the next token in a filter is a colon, which signifies a range
        /// </summary>
        /// <param name="tokenizer">The current</param>
        /// <returns>True if next token is a colon, otherwise false</returns>
        private bool IsRangeFilter(FilterTokenizer tokenizer)
        {
            if (tokenizer.Token.TokenType == FilterTokenType.Colon)
            {
                return true;
            }

            // This looks one token ahead and steps back, so the tokenizer position is unchanged
            // for the caller.
            bool isRange = tokenizer.MoveNext() && tokenizer.Token.TokenType == FilterTokenType.Colon;
            tokenizer.MovePrevious();

            return isRange;
        }

        /// <summary>
        /// Finds date and keys for a date
        /// </summary>
        /// <param name="field">Level to search in</param>
        /// <param name="tokenizer">Filter token to look for</param>
        /// <param name="literals">Found date levels</param>
        /// <returns>True if any any values are found, false if not</returns>
        private bool TryParseLiterals(CubeLevelInfo field, FilterTokenizer tokenizer, out IEnumerable<string> literals)
        {
            //Get rid of any quotes on the values
            string literal = this.Unquote(tokenizer.Token.Value, out bool quoted);
               
            // Make sure there are no wildcard characters
            if (!quoted)
            {
                this.ValidateLiteral(literal);
            }

            literals = field.GetKeys(literal);
            if (!literals.Any() && this.CubeSchema.FieldIsDate(field))
            {
                // A date that matches no key directly is matched against the date keys. A date
                // that cannot be found throws instead of being skipped.
                literal = this.FindExactDateValue(field, literal);
                if (literal == null)
                {
                    throw new InvalidFilterException(tokenizer.Filter);
                }
                literals = field.GetKeys(literal);
            }

            return literals.Any();
        }

        /// <summary>
        /// Determines if the passed in value to filter a range has a key or value on the level
        /// </summary>
        /// <param name="field">Level to compare against</param>
        /// <param name="value">Value to determine if it can become a part of a range filter</param>
        /// <param name="literal">New filter literal, null if not found</param>
        /// <returns>True if the search was successful, false if not</returns>
        private bool TryParseRangeLiteral(CubeLevelInfo field, string value, out string literal)
        {
            bool quoted;
            value = this.Unquote(value, out quoted);
            if (!quoted)
            {
                this.ValidateLiteral(value);
            }

            return this.CubeSchema.TryQualifyLevelValue(field, value, out literal);
        }

        /// <summary>
        /// Builds a token containing the filter term of the query, separated by commas
        /// </summary>
        /// <param name="field">Field query is applied to</param>
        /// <param name="tokenizer">Tokenizer holding the tokens for the field</param>
        /// <returns>Token containing a filter term</returns>
        private string BuildExclusiveFilterTerm(CubeLevelInfo field, FilterTokenizer tokenizer)
        {
            int i = 0;
            var exclude = new List<string>();

            do
            {
                /* 
                /   The hiearchy:
                /   <> &[literal1] & &[literal2]
                */

                if (i % 3 == 0)
                {
                    /*
                    /   <> 
                    */
                    if (tokenizer.Token.TokenType != FilterTokenType.Compare || tokenizer.Token.Value != "<>")
                    {
                        throw new InvalidCubeDimensionFilterException(tokenizer.Filter, tokenizer.Token.Value, "<>");
                    }
                }
                
                if (i % 3 == 1)
                {
                    /* 
                    /   &[literal1] 
                    */
                    if (tokenizer.Token.TokenType != FilterTokenType.Literal)
                    {
                        throw new InvalidCubeDimensionFilterException(tokenizer.Filter, tokenizer.Token.Value, null);
                    }

                    string value;
                    bool quoted;
                    value = this.Unquote(tokenizer.Token.Value, out quoted);
                    exclude.Add(value);
                }
                else if (i % 3 == 2)
                {
                    /* 
                    /   & 
                    */
                    if (tokenizer.Token.TokenType != FilterTokenType.Operator || tokenizer.Token.Value != "&")
                    {
                        throw new InvalidCubeDimensionFilterException(tokenizer.Filter, tokenizer.Token.Value, "&");
                    }
                }

                /*
                /   Repeat until the end of the filter.
                */
                i++;
            } while (tokenizer.MoveNext());

            // The result lists the keys remaining after the excluded values are taken out. If
            // every key is excluded, it is an empty string.
            return BuildExclusiveFilterTerm(field, exclude);
        }

        /// <summary>
        /// Builds a token containing the filter term of the query, separated by commas
        /// </summary>
        /// <param name="field">Field query is applied to</param>
        /// <param name="exclude">Values for the field that should be excluded in the returned filter term</param>
        /// <returns>Token containing a filter term</returns>
        private string BuildExclusiveFilterTerm(CubeLevelInfo field, IEnumerable<string> exclude)
        {
            var inclusiveFilterString = new StringBuilder();

            foreach (string value in field.GetKeys(exclude))
            {
                if (inclusiveFilterString.Length > 0)
                {
                    inclusiveFilterString.Append(",");
                }
                inclusiveFilterString.Append(value);
            }

            return inclusiveFilterString.ToString();
        }

        /// <summary>
        /// Strips quoting from a literal so it is usable in a query if it was previously quoted to escape characters
        /// </summary>
        /// <param name="literal">Literal which may or may not be quoted</param>
        /// <param name="quoted">Flag which tells the caller if the literal was actually quoted</param>
        /// <returns>Unquoted literal</returns>
        private string Unquote(string literal, out bool quoted)
        {
            // A leading "@@" marks a quoted literal. Only these two characters are removed.
            if (literal.StartsWith("@@"))
            {
                quoted = true;
                return literal.Substring(2);
            }

            string unquotedLiteral = literal.Unquote("'");

            //Even if the unquote has to quote on multiple quote qualifiers (') we will know it was quoted
            quoted = unquotedLiteral != literal;
            return unquotedLiteral;
        }

        /// <summary>
        /// Determines if a literal which will be used in a filter contains any characters which can possibly mess up the query
        /// </summary>
        /// <param name="literal">Literal to test for valid filter characters</param>
        private void ValidateLiteral(string literal)
        {
            // "?" and "*" would be wildcards, and a leading "@" is the quoting marker. All three
            // are rejected in unquoted values.
            if (literal.Contains("?") || literal.Contains("*") || literal.StartsWith("@"))
            {
                throw new InvalidFilterException(literal);
            }
        }

        /// <summary>
        /// Finds multiple fields in a cube table's index
        /// </summary>
        /// <param name="table">The table.</param>
        /// <param name="fields">The fields.</param>
        /// <param name="allowMeasuresOnly">Indicates whether the fields can contain only measures</param>
        /// <returns>List of the cube fields in the order found.</returns>
        /// <exception cref="GartaDex.CubeDimensionRequiredException">At least one dimension (hierarchy or level) of the returned data must be specified or else the request makes no sense. InnerException details underlying error. See documentation for details.</exception>
        private List<CubeMemberInfo> FindFields(TableInfo table, IEnumerable<string> fields, bool allowMeasuresOnly = false)
        {
            bool hasNonMeasures = false;
            var found = new List<CubeMemberInfo>();
            foreach (string field in fields)
            {
                var member = (CubeMemberInfo)this.FindField(table, field, false);
                if (member.MemberType != MemberType.Measure)
                {
                    hasNonMeasures = true;
                }
                found.Add(member);
            }

            // A field list with only measures is rejected unless allowed, because the rows axis
            // would have nothing to enumerate.
            if (hasNonMeasures || allowMeasuresOnly)
            {
                return found;
            }
            else
            {
                throw new CubeDimensionRequiredException();
            }
        }

        /// <summary>
        /// Gets the measure value for the specified cell.
        /// </summary>
        /// <param name="cellSet">The cell set.</param>
        /// <param name="columnIndex">Index of the column.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <returns>The value in the measure, or 0.0 if the value is null.</returns>
        private object GetMeasureValue(CellSet cellSet, int columnIndex, int rowIndex)
        {
            // A null cell counts as 0.0 so that sort keys can compare it.
            return cellSet.Cells[columnIndex, rowIndex].Value ?? 0.0;
        }

        /// <summary>
        /// Gets the sort fields.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns>The sort term to use.</returns>
        private IEnumerable<CubeSortInfo> GetSortFields(IListQuery query)
        {
            var sortFields = new List<CubeSortInfo>();
            if (query.SortFields.Count > 0)
            {
                var table = this.FindTable(query.Table);
                foreach (var sortField in query.SortFields)
                {
                    var cubeField = this.FindField(table, sortField.Name, false) as CubeMemberInfo;
                    sortFields.Add(new CubeSortInfo(cubeField, sortField.SortType == SortTypes.Descending));
                }
            }
            return sortFields;
        }

        /// <summary>
        /// Gets the level value for the specified tuple.
        /// </summary>
        /// <param name="sortField">The field.</param>
        /// <param name="cellSet">The cell set.</param>
        /// <returns>The index of the sort field in the tuple, or -1 if the sort field is not part of the tuple.</returns>
        private int GetSortQueryFieldColumn(CubeSortInfo sortField, CellSet cellSet)
        {
            int headerIndex = 0;
            if (sortField.Field.MemberType == MemberType.Measure)
            {
                // The index is the first column whose member Name equals the field Name. If none
                // matches, it falls back to column 0.
                for (int i = 0; i < cellSet.Axes[0].Set.Tuples.Count; i++)
                {
                    if (cellSet.Axes[0].Set.Tuples[i].Members[0].Name == sortField.Field.Name)
                    {
                        headerIndex = i;
                        break;
                    }
                }
            }
            else
            {
                var tuple = cellSet.Axes[1].Set.Tuples[0];
                // The index is the count of members before the first one whose LevelName equals
                // the field Name. When no member matches, it equals the member count.
                headerIndex = this.GetDimensionTupleIndex(sortField.Field, tuple);
            }
            return headerIndex;
        }

        /// <summary>
        /// Sorts the results using the cube sort information.
        /// </summary>
        /// <param name="results">The results.</param>
        /// <param name="sortFields">The sort terms.</param>
        /// <param name="cellSet">The cell set.</param>
        /// <returns>A sorted list of results.</returns>
        private IEnumerable<object> SortResults(IEnumerable<object> results, IEnumerable<CubeSortInfo> sortFields, CellSet cellSet)
        {
            // This assumes results line up one-to-one with the row positions in the cell set. Rows
            // with equal sort keys are kept together in the SortedDictionary, in their original order.
            int i = 0;
            var sortedResults = new SortedDictionary<CubeSortKey, List<object>>();
            foreach (var result in results)
            {
                var sortKey = new CubeSortKey();
                foreach (var sortField in sortFields)
                {
                    int sortColumn = this.GetSortQueryFieldColumn(sortField, cellSet);
                    if (sortField.Field.MemberType == MemberType.Measure)
                    {
                        sortKey.AddValue(sortField, (IComparable)this.GetMeasureValue(cellSet, sortColumn, i));
                    }
                    else
                    {
                        var value = cellSet.Axes[1].Positions[i].Members[sortColumn].Caption;
                        sortKey.AddValue(sortField, value);
                    }
                }
                // Results with an equal key are added to the same list, so none are lost.
                if (!sortedResults.TryGetValue(sortKey, out var sameKeyResults))
                {
                    sameKeyResults = new List<object>();
                    sortedResults[sortKey] = sameKeyResults;
                }
                sameKeyResults.Add(result);
                i++;
            }

            return sortedResults.Values.SelectMany(group => group);
        }

        /// <summary>
        /// Gets the index of the specified field within the specified tuple.
        /// </summary>
        /// <param name="field">The field.</param>
        /// <param name="dimensionTuple">The dimension tuple.</param>
        /// <returns>The index of the field withing the tuple. Tuples are 0-based.</returns>
        private int GetDimensionTupleIndex(CubeMemberInfo field, Tuple dimensionTuple)
        {
            // Counts members until the first level match, which gives a 0-based index.
            return dimensionTuple.Members.Cast<Member>().TakeWhile(dimensionMember => dimensionMember.LevelName != field.Name).Count();
        }

        /// <summary>
        /// Gets the cube member info for the passed dimension and its children
        /// </summary>
        /// <param name="dimension">The dimension to read</param>
        /// <param name="fields">The fields collection to use when searching for a dimension</param>
        /// <param name="table">The current table</param>
        /// <returns>A cube member for the hierarchy found</returns>
        private CubeMemberInfo LoadDimension(Dimension dimension, IList<FieldInfo> fields, TableInfo table)
        {
            //Note that the caption is also used as the associated table name. This way, the field captions will default on the list to
            // field captions of "<table name>.<field name>", which is a little more descriptive of fields.
            var dimensionMembers = new CubeMemberInfo(dimension.UniqueName, dimension.Name, dimension.Caption, (int)dimension.DimensionType, MemberType.Dimension, HierarchyType.Attribute, null, false, MemberNumberFormat.GeneralNumber, null);
            foreach (Hierarchy hierarchy in dimension.Hierarchies)
            {
                var level = this.LoadHierarchy(dimensionMembers, hierarchy, fields, table);
                fields.Add(level);
            }

            return dimensionMembers;
        }

        /// <summary>
        /// Gets the cube member info for the passed dimension and its children
        /// </summary>
        /// <param name="dimensionMember">The dimension member to read</param>
        /// <param name="hierarchy">The hierarchy to retrieve levels for</param>
        /// <param name="fields">The fields collection to use when searching for a dimension</param>
        /// <param name="table">The current table</param>
        /// <returns>A cube member for the hierarchy found</returns>
        private CubeMemberInfo LoadHierarchy(CubeMemberInfo dimensionMember, Hierarchy hierarchy, IList<FieldInfo> fields, TableInfo table)
        {
            //Note that the caption is also used as the associated table name. This way, the field captions will default on the list to
            // field captions of "<table name>.<field name>", which is a little more descriptive of fields.
            var hierarchyMember = new CubeMemberInfo(hierarchy.UniqueName, hierarchy.Name, hierarchy.Caption, 3, MemberType.Hierarchy, this.GetHierarchyType(hierarchy.HierarchyOrigin), dimensionMember);

            foreach (Level level in hierarchy.Levels)
            {
                // Exclude the extra All level at the beginning of the hierarchy
                if (level.LevelType != LevelTypeEnum.All)
                {
                    var levelMember = new CubeLevelInfo(level.UniqueName, level.Name, level.Caption, (int)level.LevelType, hierarchyMember, table.Name, level.LevelNumber);
                    // Members are loaded lazily through this event, and only when a level's values
                    // are requested.
                    levelMember.LevelMembersRequested += this.Level_KeyLabelsRequested;

                    levelMember.IsFavorite = this.IsFavorite(table, levelMember);

                    fields.Add(levelMember);
                }
            }

            return hierarchyMember;
        }

        /// <summary>
        /// Retrieves the hierarchy type from the origin
        /// </summary>
        /// <param name="origin">The hierarchy origin to convert</param>
        /// <returns>The string version of the hierarchy type</returns>
        /// <exception cref="System.ArgumentException">Hierarchy origin '{<paramref name="origin"/>}' was not recognized.</exception>
        private HierarchyType GetHierarchyType(HierarchyOrigin origin)
        {
            // Any origin other than these three throws, which stops the field list from loading.
            switch (origin)
            {
                case HierarchyOrigin.AttributeHierarchy: return HierarchyType.Attribute;
                case HierarchyOrigin.ParentChildHierarchy: return HierarchyType.ParentChild;
                case HierarchyOrigin.UserHierarchy: return HierarchyType.User;
                default: throw new ArgumentException(string.Format("Hierarchy origin '{0}' was not recognized.", origin));
            }
        }

        /// <summary>
        /// Gets the number format of the measure.
        /// </summary>
        /// <param name="measure">The measure which defines its format.</param>
        /// <param name="numberFormat">The value representing the the data format of the measure.</param>
        /// <param name="formatString">The measure's format when it is an unrecognized value and determined by the developer</param>
        private void GetNumberFormat(Measure measure, out MemberNumberFormat numberFormat, out string formatString)
        {
            numberFormat = MemberNumberFormat.GeneralNumber;
            formatString = null;
            var formatProperty = measure.Properties.Find("DEFAULT_FORMAT_STRING");
            if (formatProperty != null)
            {
                string numberFormatString = Convert.ToString(formatProperty.Value);

                // Determine if the measure number format is one of the ones we recognize in the deserialized schema, and if so, apply it to the results
                int formatIndex = Array.IndexOf(MeasureNumberFormats, numberFormatString);
                if (formatIndex >= 0)
                {
                    numberFormat = (MemberNumberFormat)formatIndex;
                }
                else
                {
                    // An unrecognized format string keeps its text so it can be applied as a
                    // custom format.
                    numberFormat = MemberNumberFormat.Custom;
                    formatString = numberFormatString;
                }
            }
        }

        /// <summary>
        /// Gets the children of the selected level and adds them to the dictionary with its parents for a date user hierarchy
        /// </summary>
        /// <param name="selectedLevelName">The level whose members are collected last; its children are not examined</param>
        /// <param name="levelValues">List of all level values for a level</param>
        /// <param name="parentNames">The child dictionary being populated</param>
        /// <param name="allLevelValues">List of all child dictionaries</param>
        private void AddDateUserHierarchyCubeLevelValues(string selectedLevelName, IEnumerable<Member> levelValues, List<string> parentNames, Dictionary<string, List<LookupValue>> allLevelValues)
        {
            foreach (Member levelValue in levelValues)
            {
                IEnumerable<Member> childValues = levelValue.GetChildren().Cast<Member>().Select(levelChild => levelChild);

                // Members without children add no entry and are not descended into.
                if (childValues.Any())
                {
                    Member firstChild = childValues.First();
                    List<LookupValue> thisLevelValues = new List<LookupValue>();

                    string[] captionsOnly = childValues.Select(levelChild => levelChild.Caption).ToArray();
                    int totalSize = captionsOnly.Count();
                    for (int i = 0; i < totalSize; i++)
                    {
                        string caption = captionsOnly[i];
                        var type = LookupValueType.Numeric;
                        if (CubeSchema.IsDate(firstChild.ParentLevel.LevelType))
                        {
                            // The formatting and parsing is necessary when retrieving date values directly from the cube because the
                            // unique name storing the date is in JSON format and is usually masked by Description when it's being
                            // deserialized by the Analysis Services APIs. The unparsed JSON format object is what needs to be returned
                            // as the key to the data source whereas the date string is needed for the user's benefit
                            DateUtility.TryParseDate(captionsOnly[i], out var serialDate);
                            caption = serialDate.ToShortDateString();
                            type = LookupValueType.Date;
                        }
                        thisLevelValues.Add(new LookupValue(caption, caption, type, null));
                    }

                    // The key joins the parent captions, using an empty string for the depth-0
                    // member. For example, captions "X" and "Y" under the root give the key "XY".
                    // Two branches whose captions join to the same text make Add throw.
                    var nextSetOfParents = new List<string>(parentNames) { levelValue.LevelDepth == 0 ? "" : levelValue.Caption };
                    string key = nextSetOfParents.Join("");
                    allLevelValues.Add(key, thisLevelValues);

                    // Recursion stops once the children are on the selected level, so that level's
                    // members are the last collected.
                    if (firstChild.LevelName != selectedLevelName)
                    {
                        this.AddDateUserHierarchyCubeLevelValues(selectedLevelName, childValues, nextSetOfParents, allLevelValues);
                    }
                }
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Implements the TablesRequested event handler of the Schema
        /// </summary>
        /// <param name="sender">The schema the data is being requested from</param>
        /// <param name="e">The event arguments containing the list to add tables to</param>
        private void Schema_TablesRequested(object sender, ItemsRequestedEventArgs<List<TableInfo>> e)
        {
            // The earlier state is saved so a source that was closed before is closed again after
            // loading. This closes every thread's connection.
            DataSourceState oldState = this.State;
            this.Open();
            try
            {
                using (Impersonator.Impersonate())
                {
                    foreach (CubeDef cube in this.Connection.Cubes)
                    {
                        if (cube.Type == CubeType.Cube)
                        {
                            var cubeInfo = new TableInfo(cube.Name, cube.Caption, cube.LastProcessed);
                            cubeInfo.FieldsRequested += this.Table_FieldsRequested;

                            cubeInfo.IsFavorite = this.IsFavorite(cubeInfo);

                            e.Items.Add(cubeInfo);
                        }
                    }
                }
            }
            finally
            {
                if (oldState == DataSourceState.Closed)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Implements the FieldsRequested event handler of the Table
        /// </summary>
        /// <param name="sender">The table the data is being requested from</param>
        /// <param name="e">The event arguments containing the list to add fields to</param>
        private void Table_FieldsRequested(object sender, ItemsRequestedEventArgs<List<FieldInfo>> e)
        {
            var table = sender as TableInfo;
            if (table != null)
            {
                DataSourceState oldState = this.State;

                using (Impersonator.Impersonate())
                {
                    // Open does nothing when the source is already open, so only the finally block
                    // decides whether to close.
                    this.Open();
                    try
                    {
                        var cube = this.Connection.Cubes.Cast<CubeDef>().FirstOrDefault(c => c.Name == table.Name && c.Type == CubeType.Cube);
                        if (cube != null)
                        {
                            foreach (Measure measure in cube.Measures)
                            {
                                MemberNumberFormat numberFormat;
                                string formatString;
                                this.GetNumberFormat(measure, out numberFormat, out formatString);
                                // A measure with an expression counts as calculated, and
                                // UseWhereTerm relies on that flag.
                                var cubeMember = new CubeMemberInfo(measure.UniqueName, measure.Name, measure.Caption, 2, MemberType.Measure, HierarchyType.Attribute, null, !string.IsNullOrEmpty(measure.Expression), numberFormat, formatString);

                                cubeMember.IsFavorite = this.IsFavorite(table, cubeMember);

                                cubeMember.Folder = measure.DisplayFolder;

                                e.Items.Add(cubeMember);
                            }

                            foreach (Dimension dimension in cube.Dimensions)
                            {
                                // The measures dimension is skipped because its measures were
                                // already added above.
                                if (dimension.DimensionType != DimensionTypeEnum.Measure)
                                {
                                    //Add the dimension to the collection for indexed access
                                    var dimensionMember = this.LoadDimension(dimension, e.Items, table);
                                    e.Items.Add(dimensionMember);
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (oldState == DataSourceState.Closed)
                        {
                            this.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Implements the KeyLabelsRequested event handler of the Level
        /// </summary>
        /// <param name="sender">The table the data is being requested from</param>
        /// <param name="e">The event arguments containing the list to add fields to</param>
        private void Level_KeyLabelsRequested(object sender, ItemsRequestedEventArgs<List<Member>> e)
        {
            var level = sender as CubeLevelInfo;
            if (level != null)
            {
                DataSourceState oldState = this.State;
                // LoadLevelMembers is iterated inside the try, so its lazy query runs while the
                // connection is open.
                this.Open();
                try
                {
                    foreach (Member member in this.LoadLevelMembers(level))
                    {
                        e.Items.Add(member);
                    }
                }
                finally
                {
                    if (oldState == DataSourceState.Closed)
                    {
                        this.Close();
                    }
                }
            }
        }

        #endregion

        #region Private sub classes
        /// <summary>
        /// This reads an executed cell set using the field mapping in CubeResultMembersCollection.
        /// GetLevelValue is passed in so that date levels come out as DateTime, the same way as in
        /// the enclosing source.
        /// </summary>
        private class CellSetProcessor
        {
            private CellSet CellSet { get; set; }

            private CubeResultMembersCollection Members { get; set; }

            private List<int> MultilevelHierarchyIndexes { get; set; }

            private Dictionary<int, Dictionary<int, Member>> MultiLevelHierarchyValueCache { get; set; }

            private List<Member> Measures { get; set; }

            private Func<Member, object> GetLevelValue { get; set; }

            public CellSetProcessor(CellSet cellSet, CubeResultMembersCollection members, Func<Member, object> getLevelValue)
            {
                this.CellSet = cellSet;
                this.Members = members;
                this.GetLevelValue = getLevelValue;
            }

            /// <summary>
            /// This turns the row axis of a cell set into one object array per result row, ordered
            /// like Members.FieldCount. A multi-level hierarchy returns a tuple for every drilled
            /// level, so several tuples can merge into one row.
            /// </summary>
            public List<object[]> Process()
            {
                var rows = new List<object[]>();
                var sortedRows = new SortedDictionary<CubeSortKey, object[]>();

                // These three are rebuilt on every Process call. The cache keys must match the
                // multi-level indexes before any tuple is read.
                this.MultilevelHierarchyIndexes = new List<int>(this.Members.GetMultipleLevelHierarchyMemberIndexes());
                this.Measures = this.GetMeasures();
                this.MultiLevelHierarchyValueCache = this.GetMultiLevelHierarchyCache();
                // The row array is reused across tuples until the row is complete. It is replaced
                // only after the row has been stored, so stored rows never alias.
                var row = new object[this.Members.FieldCount];

                var levelTuples = this.CellSet.Axes[1].Set.Tuples;
                for (int i = 0; i < levelTuples.Count; i++)
                {
                    bool rowComplete, includeMeasures;
                    this.ProcessLevelMembers(row, levelTuples, i, out rowComplete, out includeMeasures);

                    // The row may get processed and not be completed because one of the hierarchy members was still needed later, so the value cache is held on to
                    if (includeMeasures)
                    {
                        this.AddMeasureValuesToRow(row, i);
                    }

                    // This indicates that all levels for all dimension members which we currently have in this tuple are the same
                    if (rowComplete && !RowMeasuresAreEmpty(row))
                    {
                        this.AddCachedValuesToRow(row);

                        // If the query needs to be sorted in the provider add it in a sorted set rather than above to the results list
                        if (this.Members.SortFieldsWithIndexes.Count > 0)
                        {
                            this.AddSortedRow(sortedRows, row, i);
                        }
                        else
                        {
                            rows.Add(row);
                        }

                        // A fresh array is needed because the previous one is now held by rows or
                        // sortedRows.
                        row = new object[this.Members.FieldCount]; ;
                    }
                }

                // When sort fields exist, the order of sortedRows is returned, not the tuple
                // order.
                if (this.Members.SortFieldsWithIndexes.Count > 0)
                {
                    return new List<object[]>(sortedRows.Values.SelectMany(group => group.Cast<object[]>()));
                }

                return rows;
            }

            private List<Member> GetMeasures()
            {
                // Column-axis tuples are assumed to have a single member each. That first member
                // is taken as the measure, and its position is the column index for the cells.
                return this.CellSet.Axes[0].Set.Tuples.Cast<Tuple>().Select(tuple => tuple.Members[0]).ToList();
            }

            private Dictionary<int, Dictionary<int, Member>> GetMultiLevelHierarchyCache()
            {
                var hierarchyCache = new Dictionary<int, Dictionary<int, Member>>();
                foreach (int index in this.MultilevelHierarchyIndexes)
                {
                    hierarchyCache.Add(index, new Dictionary<int, Member>());
                }

                return hierarchyCache;
            }

            private void ProcessLevelMembers(object[] row, TupleCollection levelTuples, int tupleIndex, out bool rowComplete, out bool shouldAddMeasures)
            {
                var levelTuple = levelTuples[tupleIndex];

                // In cube queries each level in the hierarchy is returned.  Because of this, NaturalParentChildHierarchies will have multiple results. 
                // This boolean may be updated below each time so that a decision is made about whether this row is complete based on the data in the
                // impacted fields
                rowComplete = true;
                shouldAddMeasures = true;

                for (var i = 0; i < levelTuple.Members.Count; i++)
                {
                    // Index i is the position within the row tuple. MultilevelHierarchyIndexes and
                    // the per-hierarchy cache are keyed by this position, not by the output field
                    // index.
                    var member = levelTuple.Members[i] as Member;
                    bool isMultiLevelHierarchyMember = this.MultilevelHierarchyIndexes.Contains(i);

                    // Determine if the member is supposed to be returned as part of the query results
                    int memberFieldIndex;
                    if (this.Members.TryGetMemberFieldIndex(member, out memberFieldIndex))
                    {
                        // If this is a multi-level hierarchy store it's value in a dictionary because we can't know whether we're done processing a row until we know
                        // whether we are done with all the needed records
                        if (isMultiLevelHierarchyMember)
                        {
                            // The cache remembers the member for each output field, so
                            // AddCachedValuesToRow can fill fields again after the row array is
                            // replaced by a new one.
                            this.MultiLevelHierarchyValueCache[i][memberFieldIndex] = member;
                        }

                        // Fill in the field value so we don't have to filter it later and it will persist if reading the tuple is not complete
                        row[memberFieldIndex] = this.GetLevelValue(member);
                    }

                    // Because cube queries return all levels of a hierarchy we need to sort through which levels are being returned in the selected query,
                    // and which levels should persist from the last valid record, so that the number of records in each hierarchy can be appropriately determined
                    if (isMultiLevelHierarchyMember)
                    {
                        // Get the number of levels for the hierarchy and the levels to apply for this hierarchy
                        var hierarchyLevels = this.Members.GetHierarchyLevels(member.ParentLevel.ParentHierarchy.UniqueName);

                        // Determine if the next member has to be changed out for the same hierarchy on the same row
                        var nextMember = GetNextMember(levelTuples, member, tupleIndex, i, hierarchyLevels);

                        // Measures only belong to the row when the member is on one of the levels being returned
                        shouldAddMeasures = shouldAddMeasures && hierarchyLevels.Contains(member.LevelDepth);

                        // If the last record in the set was the last level to return within the  hierarchy or is not the last record of the query, then the current member
                        if (this.ShouldAddMemberRow(member, nextMember))
                        {
                            // Closing the row at this depth makes cached values from deeper levels
                            // out of date. The next row starts a new branch below this member or a
                            // sibling, so those values are dropped while shallower ancestors are
                            // kept.
                            this.RemoveDeeperCachedMultiLevelHierarchyValues(this.MultiLevelHierarchyValueCache[i], member);
                        }
                        else
                        {
                            // Any one multi-level hierarchy that still needs deeper members keeps
                            // the whole row open. The row array is then reused for the following
                            // tuple.
                            rowComplete = false;
                        }
                    }
                }
            }

            private Member GetNextMember(TupleCollection levelTuples, Member currentMember, int tupleIndex, int memberIndex, List<int> hierarchyLevels)
            {
                Member nextMember = null;
                // The scan starts at the next tuple. Tuples that repeat the same member at this
                // position come from other hierarchies varying on the row, so they are skipped
                // until this position changes.
                int nextTupleIndex = tupleIndex + 1;

                // Move past any multi-level hierarchies from differnt dimensions
                for (; nextTupleIndex < levelTuples.Count; nextTupleIndex++)
                {
                    // nextMember keeps the last member examined. If every following tuple repeats
                    // the current member, the result is the final tuple's member, which has the
                    // same depth. ShouldAddMemberRow then treats that as not deeper.
                    nextMember = levelTuples[nextTupleIndex]?.Members[memberIndex];

                    // This is not the next member in a separate dimension
                    if (currentMember.UniqueName != levelTuples[nextTupleIndex].Members[memberIndex].UniqueName)
                    {
                        break;
                    }
                }

                // The dimension we are in is multi-level
                if (nextMember != null)
                {
                    // Move to the next level we're applying in the dimension hierarchy
                    for (; nextTupleIndex < levelTuples.Count && nextMember.LevelDepth > currentMember.LevelDepth && !hierarchyLevels.Contains(nextMember.LevelDepth); nextMember = levelTuples[nextTupleIndex].Members[memberIndex], nextTupleIndex++)
                    {
                    }
                }

                return nextMember;
            }

            private void RemoveDeeperCachedMultiLevelHierarchyValues(Dictionary<int, Member> hierarchyValueCache, Member member)
            {
                // Remove any member with a level depth deeper then the Parent level depth because another query will start a new row which should have field values for the same queried hierarchy
                var membersToRemove = new List<int>();
                foreach (var key in hierarchyValueCache)
                {
                    if (key.Value.LevelDepth > member.LevelDepth)
                    {
                        membersToRemove.Add(key.Key);
                    }
                }

                foreach (var key in membersToRemove)
                {
                    hierarchyValueCache.Remove(key);
                }
            }

            /// <summary>
            /// Returns true only when at least one measure maps to a field and every such field is
            /// null. A row with no mapped measures is never treated as empty. Measure cells that
            /// are null become 0, so this mostly catches rows whose measures were never written
            /// because shouldAddMeasures was false.
            /// </summary>
            private bool RowMeasuresAreEmpty(object[] row)
            {
                // This starts false so that a query without requested measures still emits its
                // rows.
                bool measureValueFound = false;
                foreach (var measure in this.Measures)
                {
                    int memberFieldIndex;
                    if (this.Members.TryGetMemberFieldIndex(measure, out memberFieldIndex))
                    {
                        measureValueFound = true;
                        if (row[memberFieldIndex] != null)
                        {
                            return false;
                        }
                    }
                }
                return measureValueFound;
            }

            private bool ShouldAddMemberRow(Member member, Member nextMember)
            {
                var hierarchyLevels = this.Members.GetHierarchyLevels(member.ParentLevel.ParentHierarchy.UniqueName);
                // With no following member there is nothing deeper left to wait for, so the row
                // closes here.
                if (nextMember == null)//The query ends at this level on a multi-level hierarchy
                {
                    return true;
                }
                else if (nextMember.LevelDepth <= member.LevelDepth)//The member we are looking at is the parent of the next... we iterate backwards through levels to make sure hierarchies which jump levels get accounted for properly
                {
                    for (int i = member.LevelDepth; i >= nextMember.LevelDepth; i--)
                    {
                        if (hierarchyLevels.Contains(i))
                        {
                            return true;
                        }
                    }
                }
                // The next member is deeper, or no depth in between is requested, so the row stays
                // open.
                return false;
            }

            private void AddMeasureValuesToRow(object[] row, int rowIndex)
            {
                // Add all measure values corresponding to this member from the VALUES part of the response
                for (var m = 0; m < this.Measures.Count; m++)
                {
                    int memberFieldIndex;
                    if (this.Members.TryGetMemberFieldIndex(this.Measures[m], out memberFieldIndex))
                    {
                        row[memberFieldIndex] = this.GetMeasureValue(m, rowIndex);
                    }
                }
            }

            private object GetMeasureValue(int columnIndex, int rowIndex)
            {
                // A null cell is returned as the integer 0 here. The outer class's GetMeasureValue
                // returns 0.0 instead, so measure values in processed rows and in SortResults can
                // differ in boxed type.
                return this.CellSet.Cells[columnIndex, rowIndex].Value ?? 0;
            }

            /// <summary>
            /// This runs only after a row is complete. It fills only fields that are still null, so
            /// values written from the current tuple take precedence over cached ancestors.
            /// </summary>
            private void AddCachedValuesToRow(object[] row)
            {
                // At this point, the row is complete but the cache may have remaining values from multi-level hierarchies which appear on the row in order to filter out others that should not be included in the result set
                foreach (var cache in this.MultiLevelHierarchyValueCache.Values)
                {
                    foreach (var memberKey in cache)
                    {
                        if (row[memberKey.Key] == null)
                        {
                            row[memberKey.Key] = this.GetLevelValue(memberKey.Value);
                        }
                    }
                }
            }

            /// <summary>
            /// The index i is the row-axis position of the tuple that completed the row. Measure
            /// sort values are read from the cell set at that position, not from the row array.
            /// </summary>
            private void AddSortedRow(SortedDictionary<CubeSortKey, object[]> sortedRows, object[] row, int i)
            {
                var sortKey = new CubeSortKey();
                foreach (var sortField in this.Members.SortFieldsWithIndexes)
                {
                    IComparable fieldValue;
                    if (sortField.Key.Field.MemberType != MemberType.Measure)
                    {
                        // A null dimension value sorts as an empty string. This keeps CubeSortKey
                        // comparisons from seeing null.
                        fieldValue = (IComparable)row[sortField.Value] ?? string.Empty;
                    }
                    else
                    {
                        fieldValue = (IComparable)this.GetMeasureValue(sortField.Value, i);
                    }
                    sortKey.AddValue(sortField.Key, fieldValue);
                }
                // Rows with equal sort keys are stored together under one key, in the order they
                // were added.
                sortedRows[sortKey] = (sortedRows.TryGetValue(sortKey, out var sameKeyRows) ? sameKeyRows : new object[0]).Concat(new object[] { row }).ToArray();
            }
        }
        #endregion
    }
}
