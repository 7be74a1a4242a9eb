/*
 * Answers data queries from per-company SQLite tables that are loaded ahead of time instead of
 * from the live source. PrefetchQuery collects queries grouped by company and result table. Open
 * merges each company's queries through QueryUnion, raises PrefetchTableData to obtain rows and
 * schema, creates prefixed tables with indexes in that company's SqliteDataSource, and records the
 * loaded query. CanExecute checks whether a query is covered by what was loaded, and ExecuteQuery
 * rewrites table names and forwards the query to SQLite. The current company is stored per managed
 * thread, so OpenCompany must run on the thread that later queries. Close drops all loaded data
 * and pending queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Local;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Data.Local
{
	internal class LocalDataSource : TelrirexDataSource
	{
		#region events
		/// <summary>
		/// Raised once per merged query in Open; afterwards Open reads Results, TableFields and
		/// PrimaryKey from the arguments to build the table.
		/// </summary>
		public event EventHandler<PrefetchTableDataEventArgs> PrefetchTableData;

		/// <summary>
		/// Raised by AddIndexes for each query that names a table; any PrimaryKey set on the
		/// arguments is added to that query's index.
		/// </summary>
		public event EventHandler<PrefetchTableDataEventArgs> PrefetchTablePrimaryKeys;
		#endregion

		private readonly string myApplicationCacheDirectory = Path.Combine(EnvironmentUtility.ApplicationDataPath, "Cache");

		/// <summary>
		/// When this file exists, GetSqliteDataSource switches from a shared in-memory database to
		/// timestamped database files in the cache directory.
		/// </summary>
		private readonly string myCacheTablesDebugFile = Path.Combine(EnvironmentUtility.ApplicationDataPath, "Telrirex_Feature_CacheTablesToDisk.txt");

		public override string CurrentCompany
		{
			get
			{
				// Keyed by managed thread id, so a thread that never called OpenCompany sees the
				// empty string, which OpenCompany() also uses as a company key.
				if (!CurrentCompanyByThread.TryGetValue(Thread.CurrentThread.ManagedThreadId, out string company))
				{
					return string.Empty;
				}
				return company;
			}

			// Writes only the calling thread's entry; other threads keep their own company.
			protected set => CurrentCompanyByThread[Thread.CurrentThread.ManagedThreadId] = value;
		}

		/// <summary>
		/// Company, then result table, then that table's queries ordered by QueryTypesComparer;
		/// filled by PrefetchQuery and read by Open and GetIndexes.
		/// </summary>
		private LargeDictionary<string, LargeDictionary<string, SortedList<QueryTypes, IQuery>>> QueriesToPrefetch { get; set; }

		/// <summary>
		/// Company, then prefixed cache table name, then the renamed query that was loaded; filled
		/// in Open and read by CanExecute.
		/// </summary>
		private LargeDictionary<string, LargeDictionary<string, IQuery>> PrefetchedQueries { get; set; }

		/// <summary>
		/// One SQLite source per company, created on first use by GetSqliteDataSource.
		/// </summary>
		private LargeDictionary<string, SqliteDataSource> SqliteDataSources { get; set; }

		private TryCompareLiteralFiltersDelegate TryCompareLiteralFilter { get; set; }

		private LargeDictionary<int, string> CurrentCompanyByThread { get; } = new LargeDictionary<int, string>();

		public LocalDataSource(LocalDataSourceInfo info, TryCompareLiteralFiltersDelegate tryCompareLiteralFilter)
			: base(info, new SqlDataSourceSchema())
		{
			QueriesToPrefetch = new LargeDictionary<string, LargeDictionary<string, SortedList<QueryTypes, IQuery>>>();
			PrefetchedQueries = new LargeDictionary<string, LargeDictionary<string, IQuery>>();
			SqliteDataSources = new LargeDictionary<string, SqliteDataSource>();
			TryCompareLiteralFilter = tryCompareLiteralFilter;
		}
		
		/// <summary>
		/// Returns false for a company that Open loaded nothing for. The query is renamed first,
		/// because PrefetchedQueries is keyed by prefixed table names; field queries are matched by
		/// their key table, others by their table.
		/// </summary>
		public bool CanExecute(IQuery query)
		{
			if (!PrefetchedQueries.ContainsKey(CurrentCompany))
			{
				return false;
			}

			IQuery cacheQuery = CreateCacheQuery(query, CurrentCompany);

			LargeDictionary<string, IQuery> prefetchedCompanyQueries = PrefetchedQueries[CurrentCompany];

			bool query_can_execute = (cacheQuery.QueryType != QueryTypes.Field)
				? CanExecuteNonFieldQuery(cacheQuery, prefetchedCompanyQueries)
				: CanExecuteFieldQuery(cacheQuery, prefetchedCompanyQueries);

			return query_can_execute;
		}
		
		private void AddPrefetchedTable(string company, string table, IEnumerable<FieldInfo> fields, string[] primaryKey, List<FieldCollection> indexes, object[,] data)
		{
			SqliteDataSource dataSource = GetSqliteDataSource(company);
			// Open is called before each table is created, since a source may have just been made
			// by GetSqliteDataSource.
			dataSource.Open();

			dataSource.CreateTable(table, fields, primaryKey, indexes, data);
		}
		
		/// <summary>
		/// The marker check and connection string are worked out on every call, even when the
		/// company already has a source. With the marker file present, each call also trims old
		/// cache files and builds a new timestamped file name.
		/// </summary>
		private SqliteDataSource GetSqliteDataSource(string company)
		{
			// Every company gets this same string, so their tables can share one in-memory
			// database; the company prefix from GetCacheTableName keeps their names apart.
			string connectionString = "Data Source=InMemory;Mode=Memory;Cache=Shared";
			bool shouldCreateConnectionsPerThread = false;

			// PrepareOnDiskCachedConnectionString runs only when the marker exists; when it
			// returns false it has still set the in-memory string.
			if (File.Exists(myCacheTablesDebugFile) && PrepareOnDiskCachedConnectionString(out connectionString))
			{
				// Old files are trimmed before the new file is created, so up to five files can
				// exist afterwards.
				DiscardExcessCaches();
				shouldCreateConnectionsPerThread = true;
				TelrirexLogger.Instance.Log(() => "Cache tables connection string: '" + connectionString + "'");
			}

			return SqliteDataSources
				.TryAdd(company, () =>
				{
					AdoDataSourceInfo adoInfo = new AdoDataSourceInfo(Info.Name, false);
					adoInfo.IsLocalDatasource = true;
					adoInfo.AdoConnectionString = new AdoConnectionStringSetting(connectionString ?? "", false);
					adoInfo.ShouldCreateConnectionsPerThread = shouldCreateConnectionsPerThread;
					return new SqliteDataSource(adoInfo, company);
				});
		}
		
		/// <summary>
		/// Keeps the four most recently written .db files in the cache directory; with six files,
		/// the two oldest by LastWriteTime are deleted. Any failure is logged and does not stop
		/// caching.
		/// </summary>
		private void DiscardExcessCaches()
		{
			try
			{
				DirectoryInfo directory = new DirectoryInfo(myApplicationCacheDirectory);
				if (!directory.Exists) return;

				var files = directory.GetFiles("*.db");
				if (files.Length <= 4) return;

				foreach (var file in files.OrderBy(x => x.LastWriteTime).Take(files.Length - 4))
				{
					file.Delete();
				}
			}
			catch (Exception e)
			{
				GartaDex.TelrirexLogger.Instance.Log(e, "DiscardExcessCaches()");
			}
		}

		private bool PrepareOnDiskCachedConnectionString(out string localConnectionString)
		{
			// CreateDirectory does nothing if the directory exists; the Exists check covers the
			// case where it still could not be made.
			Directory.CreateDirectory(myApplicationCacheDirectory);
			if (Directory.Exists(myApplicationCacheDirectory))
			{
				// The timestamp goes down to ten-millionths of a second, so successive calls
				// produce distinct file names.
				localConnectionString = $"Data Source={myApplicationCacheDirectory}\\BelroTiaCache-{DateTime.Now:yyyy-MM-dd_HH-mm-ss-fffffff}.db;";
				return true;
			}
			else
			{
				localConnectionString = "Data Source=InMemory;Mode=Memory;Cache=Shared";
				return false;
			}
		}

		/// <summary>
		/// Escapes underscores and characters not allowed in file names as _xHHHH_, so "A_B"
		/// becomes "A_x005F_B". Escaping underscores stops the prefix from being confused with the
		/// "_" that joins it to the table name. A blank company gives an empty prefix, leaving
		/// table names unchanged.
		/// </summary>
		private string GetCompanyTablePrefix(string company)
		{
			if (string.IsNullOrWhiteSpace(company))
			{
				return string.Empty;
			}

			char[] invalidFileChars = Path.GetInvalidFileNameChars();
			StringBuilder builder = new StringBuilder(company.Length * 4);

			foreach (char c in company)
			{
				if (c == '_' || invalidFileChars.Contains(c))
				{
					builder.AppendFormat("_x{0:X4}_", (int)c);
				}
				else
				{
					builder.Append(c);
				}
			}

			return builder.ToString();
		}

		/// <summary>
		/// Company "A_B" and table "Item" give "A_x005F_B_Item"; a null or empty table is returned
		/// unchanged.
		/// </summary>
		private string GetCacheTableName(string company, string table)
		{
			if (string.IsNullOrEmpty(table))
			{
				return table;
			}

			string prefix = GetCompanyTablePrefix(company);
			if (!string.IsNullOrEmpty(prefix))
			{
				return prefix + "_" + table;
			}

			return table;
		}
		
		/// <summary>
		/// Works on a clone so the caller's query keeps its original table names; null passes
		/// through as null.
		/// </summary>
		private IQuery CreateCacheQuery(IQuery query, string company)
		{
			if (query == null)
			{
				return null;
			}

			var resultQuery = query.Clone();
			ApplyCacheTableNames(resultQuery, company);
			return resultQuery;
		}
		
		/// <summary>
		/// Every table reference must carry the prefix, because Open created the SQLite tables only
		/// under prefixed names. Sub-queries in QueryFilters are renamed recursively, and link
		/// filters are renamed through the overload below.
		/// </summary>
		private void ApplyCacheTableNames(IQuery query, string company)
		{
			if (query == null)
			{
				return;
			}

			if (!string.IsNullOrEmpty(query.Table))
			{
				query.Table = GetCacheTableName(company, query.Table);
			}

			if (query.Key != null && !string.IsNullOrEmpty(query.Key.Table))
			{
				query.Key.Table = GetCacheTableName(company, query.Key.Table);
			}

			if (query.JoinTables.Count > 0)
			{
				ReplaceJoinTables(query.JoinTables, company);
			}

			foreach (QueryFilter filter in query.QueryFilters)
			{
				ApplyCacheTableNames(filter.Query, company);
			}

			ApplyCacheTableNames(query.LinkFilters, company);
		}

		/// <summary>
		/// Renames each link table and its joins, then recurses into nested links.
		/// </summary>
		private void ApplyCacheTableNames(LinkFilterCollection linkFilters, string company)
		{
			foreach (var filter in linkFilters)
			{
				if (!string.IsNullOrEmpty(filter.LinkTable))
				{
					filter.LinkTable = GetCacheTableName(company, filter.LinkTable);
				}

				if (filter.JoinTables.Count > 0)
				{
					ReplaceJoinTables(filter.JoinTables, company);
				}

				if (filter.NestedLinks.Any())
				{
					ApplyCacheTableNames(filter.NestedLinks, company);
				}
			}
		}

		/// <summary>
		/// Builds renamed copies of each join, with the same field links and a clone of its query
		/// fields, then swaps them into the same collection in the original order.
		/// </summary>
		private void ReplaceJoinTables(TableJoinCollection joinTables, string company)
		{
			List<TableJoin> replacementJoins = new List<TableJoin>();
			foreach (var joinTable in joinTables)
			{
				TableJoin joinTableClone = new TableJoin(
					GetCacheTableName(company, joinTable.TableId),
					GetCacheTableName(company, joinTable.ForeignTableId));

				foreach (var fieldLink in joinTable.FieldLinks)
				{
					joinTableClone.FieldLinks.Add(new FieldLink(fieldLink.FieldId, fieldLink.ForeignFieldId));
				}

				joinTableClone.QueryFields.AddRange(joinTable.QueryFields.Clone());
				replacementJoins.Add(joinTableClone);
			}

			joinTables.Clear();
			joinTables.AddRange(replacementJoins);
		}

		#region Query Prefetching

		/// <summary>
		/// Determines whether a field query can be answered from the prefetched queries.
		///	</summary>
		///	<param name="query">The query to execute.</param>
		/// <param name="companyQueries">The prefetched queries of the company, keyed by table.</param>
		/// <returns>True if we can execute this query in memory, false otherwise.</returns>
		private bool CanExecuteFieldQuery(IQuery query, LargeDictionary<string, IQuery> companyQueries)
		{
			// Check the table
			if (!companyQueries.ContainsKey(query.Key.Table))
			{
				// The table checked is the key's table, matching how PrefetchQuery groups field
				// queries.
				return false;
			}

			var prefetchedQuery = companyQueries[query.Key.Table];

			// Check that the key fields were prefetched
			if (query.Key.Fields.Any(f => !prefetchedQuery.Fields.Contains(f.Id)))
			{
				return false;
			}

			// Check for flow field and normal fields
			if (query.StringFilters.Count > 0)
			{
				// For flow field, the filters need to match too
				if (!FlowFieldsContainsField(prefetchedQuery.FlowFields, query.Fields[0], query.StringFilters))
				{
					return false;
				}
			}
			else
			{
				if (!prefetchedQuery.Fields.Contains(query.Fields[0]))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// A match needs the same name, the same number of filters, and equal field and value at
		/// each position, so the same filters in a different order do not match.
		/// </summary>
		private bool FlowFieldsContainsField(SpecialFieldCollection flowFields, string field, StringFilterCollection filters)
		{
			foreach (var flowField in flowFields)
			{
				if (flowField.Name == field && filters.Count == flowField.Filters.Count)
				{
					bool found = true;
					for (int i = 0; i < filters.Count; i++)
					{
						if (filters[i].Field != flowField.Filters[i].Field || filters[i].Value != flowField.Filters[i].Value)
						{
							found = false;
							break;
						}
					}

					if (found)
					{
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Every requested field, string filter, array filter value, flow field and link filter
		/// must be covered by the table's prefetched query.
		/// </summary>
		private bool CanExecuteNonFieldQuery(IQuery query, LargeDictionary<string, IQuery> companyQueries)
		{
			// Check the table
			if (!companyQueries.ContainsKey(query.Table))
			{
				return false;
			}

			// Check the fields
			var prefetchedQuery = companyQueries[query.Table];
			if (query.Fields.Any(f => !prefetchedQuery.Fields.Contains(f)))
			{
				return false;
			}

			// Check the simple filters
			foreach (var filter in query.StringFilters)
			{
				if (!PrefetchedQueryContainsFilter(prefetchedQuery, filter))
				{
					return false;
				}
			}

			// Check the array filters
			if (query.ArrayFilters.Any(arrayFilter => Array.Exists(arrayFilter.Value,
				    filterValue => !PrefetchedQueryContainsFilter(prefetchedQuery,
					    new StringFilterPair(arrayFilter.Field, filterValue, false, false, false)))))
			{
				return false;
			}

			// Check the flow fields
			if (query.FlowFields.Any(f => !prefetchedQuery.FlowFields.Contains(f)))
			{
				return false;
			}

			// Check the link filters
			if (query.LinkFilters.Any(l => !CanExecuteLinkFilter(prefetchedQuery, l, companyQueries)))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// If the filtered field was itself fetched, the filter can be applied locally in SQLite.
		/// Otherwise the first prefetched filter on that field must contain the requested value as
		/// a substring; prefetched "A|B" covers a request for "A".
		/// </summary>
		private bool PrefetchedQueryContainsFilter(IQuery prefetchedQuery, StringFilterPair stringFilter)
		{
			if (!prefetchedQuery.Fields.Contains(stringFilter.Field))
			{
				// See if a less strict filter of the same field exists
				var otherFilter = prefetchedQuery.StringFilters.FirstOrDefault<StringFilterPair>(f => f.Field == stringFilter.Field);

				if (otherFilter == null || !otherFilter.Value.Contains(stringFilter.Value))
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// For each link, Field must be fetched in the linked table and Value must be a field of
		/// the parent query. Nested links are then checked with the linked table's prefetched query
		/// as their parent.
		/// </summary>
		private bool CanExecuteLinkFilter(IQuery parentQuery, LinkFilterInfo linkFilter, LargeDictionary<string, IQuery> companyQueries)
		{
			// Check the table
			if (!companyQueries.ContainsKey(linkFilter.LinkTable))
			{
				return false;
			}

			// Check fields exist for the link filter
			var query = companyQueries[linkFilter.LinkTable];
			foreach (StringFilterPair link in linkFilter.Links)
			{
				// Local field of the link
				if (!query.Fields.Contains(link.Field))
				{
					return false;
				}

				// External field of the link
				if (!parentQuery.Fields.Contains(link.Value))
				{
					return false;
				}
			}

			foreach (var field in linkFilter.Fields)
			{
				if (!query.Fields.Contains(field.Name))
				{
					return false;
				}

				foreach (var filter in field.Filters)
				{
					if (!PrefetchedQueryContainsFilter(query, filter))
					{
						return false;
					}
				}
			}

			// Check if nested links work too
			if (linkFilter.NestedLinks.Any(l => !CanExecuteLinkFilter(query, l, companyQueries)))
			{
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// Keyed by the unprefixed table names the queries use, which is how Open looks them up
		/// before renaming. Field queries add no indexes.
		/// </summary>
		private Dictionary<string, List<FieldCollection>> GetIndexes(string company)
		{
			// Convert the indexes structure for SQLlite
			Dictionary<string, List<FieldCollection>> indexes = new Dictionary<string, List<FieldCollection>>();
			foreach (var table in QueriesToPrefetch[company].Keys)
			{
				foreach (var query in QueriesToPrefetch[company][table].Values)
				{
					if (query.QueryType != QueryTypes.Field)
					{
						AddIndexes(indexes, query, company);
					}
				}
			}

			return indexes;
		}

		/// <summary>
		/// Builds one composite index per query, in this order: string filter fields, array filter
		/// fields, query filter fields, primary key fields, then sort fields. Sub-queries of
		/// QueryFilters get their own indexes through recursion.
		/// </summary>
		private void AddIndexes(Dictionary<string, List<FieldCollection>> indexes, IQuery query, string company)
		{
			FieldCollection queryIndex = new FieldCollection();

			// Add same filters
			foreach (StringFilterPair filter in query.StringFilters)
			{
				queryIndex.Add(filter.Field);
			}
			foreach (FilterPair<string[]> filter in query.ArrayFilters)
			{
				queryIndex.Add(filter.Field);
			}

			foreach (QueryFilter queryFilter in query.QueryFilters)
			{
				queryIndex.Add(queryFilter.Field);
				AddIndexes(indexes, queryFilter.Query, company);
			}

			// Add primary keys
			if (!string.IsNullOrEmpty(query.Table))
			{
				PrefetchTableDataEventArgs e = new PrefetchTableDataEventArgs(query, company);
				OnPrefetchTablePrimaryKeys(e);

				if (e.PrimaryKey != null)
				{
					foreach (string field in e.PrimaryKey)
					{
						queryIndex.Add(field);
					}
				}
			}

			// Add the same sorts
			foreach (SortField sortField in query.SortFields)
			{
				queryIndex.Add(sortField.Name);
			}

			AddIndex(indexes, query.Table, queryIndex);
			AddLinkFilterIndexes(indexes, query.LinkFilters);
		}

		/// <summary>
		/// Each link filter adds an index on its link fields plus its string filter fields to the
		/// linked table, then its nested links are handled the same way.
		/// </summary>
		private void AddLinkFilterIndexes(Dictionary<string, List<FieldCollection>> indexes, LinkFilterCollection linkFilters)
		{
			foreach (LinkFilterInfo linkFilter in linkFilters)
			{
				var linkFilterIndex = new FieldCollection();

				foreach (var field in linkFilter.Links)
				{
					linkFilterIndex.Add(field.Field);
				}

				foreach (var filter in linkFilter.StringFilters)
				{
					linkFilterIndex.Add(filter.Field);
				}

				AddIndex(indexes, linkFilter.LinkTable, linkFilterIndex);
				AddLinkFilterIndexes(indexes, linkFilter.NestedLinks);
			}
		}

		/// <summary>
		/// The table entry is created even when the index is discarded. Duplicate detection uses
		/// List.Contains, so it depends on FieldCollection equality.
		/// </summary>
		private void AddIndex(Dictionary<string, List<FieldCollection>> indexes, string table, FieldCollection index)
		{
			if (!indexes.ContainsKey(table))
			{
				indexes.Add(table, new List<FieldCollection>());
			}

			// Discard empty indexes or ones that already exist
			List<FieldCollection> tableIndexes = indexes[table];
			if (index.Count > 0 && !tableIndexes.Contains(index))
			{
				tableIndexes.Add(index);
			}
		}
		#endregion

		/// <summary>
		/// On .NET Framework, this attribute lets the catch below also receive corrupted-state
		/// exceptions raised during loading.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		public override void Open()
		{
			foreach (string company in QueriesToPrefetch.Keys)
			{
				// Combine queries which share the ResultsTable to reduce total queries executed 
				QueryUnion queryUnion = new QueryUnion(Info.MaxFilterLength, TryCompareLiteralFilter);
				foreach (string table in QueriesToPrefetch[company].Keys)
				{
					foreach (var query in QueriesToPrefetch[company][table].Values)
					{
						// Clones are passed in, so the union never receives the objects held in
						// QueriesToPrefetch.
						queryUnion.Add(table, query.Clone());
					}
				}

				// The company entry is created before loading, so CanExecute finds it even if
				// every table then fails.
				PrefetchedQueries.Add(company, new LargeDictionary<string, IQuery>());
				// Indexes come from the original unmerged queries, not from the union's results.
				Dictionary<string, List<FieldCollection>> indexes = GetIndexes(company);
				foreach (var query in queryUnion.GetResults())
				{
					PrefetchTableDataEventArgs prefetchEventArgs = new PrefetchTableDataEventArgs(query, company);

					try
					{
						var sw = new System.Diagnostics.Stopwatch();

						sw.Start();
						OnPrefetchTableData(prefetchEventArgs);
						var resultSize = prefetchEventArgs.Results?.Length ?? 0;

						TelrirexLogger.Instance.Log(() =>
							$"Table data for '{query.Table}' successfully fetched, elapsed time: {sw.ElapsedMilliseconds}ms, {resultSize} records");
						sw.Restart();

						// Indexes of the table, without the primary key
						List<FieldCollection> tableIndexes = new List<FieldCollection>();
						if (indexes.ContainsKey(query.Table)) tableIndexes = indexes[query.Table];
						// The primary key already orders the table, so an index equal to it is
						// dropped. This list is the one held in indexes, so the removal also
						// changes that entry.
						tableIndexes.Remove(new FieldCollection(prefetchEventArgs.PrimaryKey));

						// Create the table
						string localTable = GetCacheTableName(company, query.Table);

						TelrirexLogger.Instance.Log(() => $"Adding prefetched table '{localTable}'...");
						AddPrefetchedTable(company, localTable, prefetchEventArgs.TableFields, prefetchEventArgs.PrimaryKey, tableIndexes,
							prefetchEventArgs.Results);
						TelrirexLogger.Instance.Log(() => $"Table '{localTable}' added, elapsed time: {sw.ElapsedMilliseconds}ms");

						IQuery cacheQuery = CreateCacheQuery(query, company);

						// A table is registered only after it was created, so a table that failed
						// to load is never reported as executable.
						PrefetchedQueries[company].Add(cacheQuery.Table, cacheQuery);
					}
					catch (Exception ex)
					{
						TelrirexLogger.Instance.Log(() => $"Unable to pre-fetch table '{query.Table}'");
						TelrirexLogger.Instance.Log(ex);
					}
				}
			}

			State = DataSourceState.Open;
		}

		public override void OpenCompany()
		{
			OpenCompany(string.Empty);
		}

		/// <summary>
		/// A null company becomes the empty string. Only the calling thread's company changes, and
		/// whether anything was prefetched for it is not checked.
		/// </summary>
		public override void OpenCompany(string company)
		{
			if (company == null)
			{
				company = string.Empty;
			}

			CurrentCompany = company;
		}

		public override void Close()
		{
			// All three maps are cleared, so queries must be registered again through
			// PrefetchQuery before the next Open. CurrentCompanyByThread is kept.
			State = DataSourceState.Closed;

			foreach (var sqliteDataSource in SqliteDataSources.Values)
			{
				sqliteDataSource.Close();
				sqliteDataSource.Dispose();
			}

			SqliteDataSources.Clear();
			PrefetchedQueries.Clear();
			QueriesToPrefetch.Clear();
		}

		/// <summary>
		/// Queries that have a Key are grouped under the key's table, others under Table. Queries
		/// added after Open are not loaded until Open runs again.
		/// </summary>
		public override void PrefetchQuery(IQuery query, string company)
		{
			this.QueriesToPrefetch.TryAdd(
				company,
				() => new LargeDictionary<string, SortedList<QueryTypes, IQuery>>(),
				(companyQueries) =>
				{
					string resultsTable = query.Table;
					if (query.Key != null)
					{
						resultsTable = query.Key.Table;
					}

					companyQueries.TryAdd(
						resultsTable,
						() => new SortedList<QueryTypes, IQuery>(new QueryTypesComparer()),
						(tableQueries) =>
						{
							tableQueries.Add(query.QueryType, query);
						});
				});
		}

		/// <summary>
		/// Runs against the SQLite source of the calling thread's current company, after renaming
		/// its tables.
		/// </summary>
		public override object ExecuteQuery(IQuery query)
		{
			VerifyConnectionOpen();

			IQuery cacheQuery = CreateCacheQuery(query, CurrentCompany);
			ValidateQuery(cacheQuery);

			return SqliteDataSources[CurrentCompany].ExecuteQuery(cacheQuery);
		}

		public override object[] ExecuteQueries(IQuery[] queries)
		{
			VerifyConnectionOpen();

			// Each query is renamed with the calling thread's current company before the batch is
			// sent.
			IQuery[] cacheQueries = queries.Select((query) => CreateCacheQuery(query, CurrentCompany)).ToArray();

			return SqliteDataSources[CurrentCompany].ExecuteQueries(cacheQueries);
		}

		/// <summary>
		/// Returns every company that has a SQLite source, whatever the filter says.
		/// </summary>
		protected override string[] LoadCompanies(string companyFilter)
		{
			return SqliteDataSources.Keys.ToArray();
		}

		// Queries run through ExecuteQuery on the company's SQLite source, so these are not reached.
		protected override int QueryCount(ITableQuery query) => throw new NotSupportedException();
		protected override double QuerySum(IListQuery query) => throw new NotSupportedException();
		protected override object[] QueryValues(ILimitableQuery query) => throw new NotSupportedException();
		protected override object[] QueryRecords(ILimitableQuery query) => throw new NotSupportedException();
		protected override object QueryValue(IIndexableQuery query) => throw new NotSupportedException();
		protected override object QueryRecord(IIndexableQuery query) => throw new NotSupportedException();
		protected override object QueryField(RecordKey key, string field, StringFilterCollection flowFilters) => throw new NotSupportedException();
		protected override object[,] QueryLookup(ILimitableQuery query) => throw new NotSupportedException();

		/// <summary>
		/// The base class is disposed first. The comparer delegate and the SQLite sources are
		/// released only when disposing is true.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!Disposed)
			{
				base.Dispose(disposing);

				if (disposing)
				{
					TryCompareLiteralFilter = null;

					foreach (var sqliteDataSource in SqliteDataSources.Values)
					{
						sqliteDataSource?.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Logs the call, then raises the event; with no handler the arguments keep their initial
		/// values.
		/// </summary>
		protected virtual void OnPrefetchTableData(PrefetchTableDataEventArgs e)
		{
			TelrirexLogger.Instance.Log();

			PrefetchTableData?.Invoke(this, e);
		}

		protected virtual void OnPrefetchTablePrimaryKeys(PrefetchTableDataEventArgs e)
		{
			TelrirexLogger.Instance.Log();

			PrefetchTablePrimaryKeys?.Invoke(this, e);
		}
		/// <summary>
		/// Orders Field queries first, then Parent and Child, then all others. It never returns
		/// zero, so SortedList never treats two keys as equal and queries of the same type are all
		/// kept.
		/// </summary>
		private class QueryTypesComparer : IComparer<QueryTypes>
		{
			public int Compare(QueryTypes x, QueryTypes y)
			{
				// Move field types first
				if (x == QueryTypes.Field)
				{
					return -1;
				}
				else if (y == QueryTypes.Field)
				{
					return 1;
				}

				// Move child queries next since GL queries can take longer than getting simple fields, like primary keys
				if (x == QueryTypes.Parent || x == QueryTypes.Child)
				{
					return -1;
				}

				return 1;
			}
		}
	}
}
