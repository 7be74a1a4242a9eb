/*
 * Turns generic query descriptions into filter sets for a Nav-style schema, keeping a separate
 * schema and filter parser for each company and a separate open company for each managed thread. A
 * query's string, array, sort, link and flow-field filters are resolved against table metadata
 * through FindField, collected into a FilterSet, merged with user access filters read from
 * business-rule tables, and matched to a table key by scoring. Schema objects load lazily. The
 * schema and each table raise request events. The handlers here answer them by opening the
 * connection and company, calling the abstract Load methods a subclass implements, and closing the
 * connection again if it was closed before. A group of overrides also decides which fields,
 * filters and sort fields the base class may prefetch.
 */
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared.Models;
using GartaDex;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

namespace Telrirex.Data.Nav
{
	/// <summary>
	/// Per-company state sits in LargeDictionary instances keyed by company name, so returning to a
	/// company reuses its schema and filter parser instead of building new ones.
	/// </summary>
	internal abstract class NavDataSource : JetDataSource, INavDataSource
	{
		#region Classes

		/// <summary>
		/// Holds the converted filters of one query. Each list is created the first time it is
		/// read, so callers can add to any property without a null check.
		/// </summary>
		protected class FilterSet
		{
			#region Fields

			private List<NavFilterInfo<string>> myStringFilters;
			private List<NavFilterInfo<string[]>> myArrayFilters;
			private List<NavSortInfo> mySortFields;
			private List<NavLinkFilter> myLinkFilters;
			private List<NavFilterInfo<string>> myCalcFilters;
			private List<NavFlowFieldInfo> myFlowFields;

			#endregion

			#region Properties

			public List<NavFilterInfo<string>> StringFilters
			{
				get { return this.myStringFilters ?? (this.myStringFilters = new List<NavFilterInfo<string>>()); }
			}

			public List<NavFilterInfo<string[]>> ArrayFilters
			{
				get { return this.myArrayFilters ?? (this.myArrayFilters = new List<NavFilterInfo<string[]>>()); }
			}

			public List<NavFilterInfo<string>> CalcFilters
			{
				get { return this.myCalcFilters ?? (this.myCalcFilters = new List<NavFilterInfo<string>>()); }
			}

			public List<NavLinkFilter> LinkFilters
			{
				get { return this.myLinkFilters ?? (this.myLinkFilters = new List<NavLinkFilter>()); }
				set { this.myLinkFilters = value; }
			}

			public List<NavSortInfo> SortFields
			{
				get { return this.mySortFields ?? (this.mySortFields = new List<NavSortInfo>()); }
			}

			public List<NavFlowFieldInfo> FlowFields
			{
				get { return this.myFlowFields ?? (this.myFlowFields = new List<NavFlowFieldInfo>()); }
			}

			public NavKey Key { get; set; }

			/// <summary>
			/// Builds the list of fields used to score keys. A string filter counts only when its
			/// value is non-empty and not a wildcard filter, every array filter counts, and each
			/// field appears once. Example: string filters Status="" and No.="1000" plus an array
			/// filter on No. give just [No.].
			/// </summary>
			public List<NavFieldInfo> FilterFields
			{
				get
				{
					// FilterCount is only an upper bound for the capacity; skipped and duplicate
					// fields leave the list shorter.
					var filterFields = new List<NavFieldInfo>(this.FilterCount);
					foreach (var stringFilter in this.StringFilters.Where(filter => !string.IsNullOrEmpty(filter.Value) && !filter.Value.IsWildcardFilter() && !filterFields.Contains(filter.Field)))
						filterFields.Add(stringFilter.Field);
					foreach (var arrayFilter in this.ArrayFilters.Where(filter => !filterFields.Contains(filter.Field)))
						filterFields.Add(arrayFilter.Field);
					return filterFields;
				}
			}

			public int FilterCount
			{
				get { return this.StringFilters.Count + this.ArrayFilters.Count; }
			}

			/// <summary>
			/// Plain string filters, sort fields and flow fields do not count here; only array,
			/// calc or link filters make this true.
			/// </summary>
			public bool HasSpecialFilters
			{
				get { return this.ArrayFilters.Count > 0 || this.CalcFilters.Count > 0 || this.LinkFilters.Count > 0; }
			}

			#endregion
		}

		#endregion

		#region Types

		/// <summary>
		/// Tells CheckIsDateTime which part of a whole-day span to return for a date-only literal;
		/// Default makes it return the input unchanged.
		/// </summary>
		protected enum GenerationType
		{
			Default,
			StartDate,
			EndDate,
			RangeDate
		}

		#endregion

		#region Constants

		protected const int LicenseNumberLine = 4;

		#endregion

		/// <summary>
		/// Each managed thread keeps its own open company, so threads can work in different
		/// companies on one instance. A thread that never opened one reads an empty string, which
		/// OpenCompany, Schema, VerifyConnectionOpen and the request handlers treat as "no company
		/// open".
		/// </summary>
		public override string CurrentCompany
		{
			get
			{
				string currentCompany;
				if (!this.CurrentCompanyByThread.TryGetValue(Thread.CurrentThread.ManagedThreadId, out currentCompany))
					return string.Empty;
				return currentCompany;
			}
			protected set { this.CurrentCompanyByThread[Thread.CurrentThread.ManagedThreadId] = value; }
		}
		#region Events

		public event EventHandler<LoadCentralizedTableDetailsEventArgs> CentralizedTableDetailsRequested;

		public event EventHandler<Shared.Nav.DrilldownFormRequestedEventArgs> CentralizedDrilldownFormRequested;

		#endregion

		#region Fields

		/// <summary>
		/// Keyed by source table number. AddDimRelation fills it under a write lock, and
		/// ConvertDimFilter clones an entry before setting its dimension code and value, so the
		/// cached relation is never changed by a filter.
		/// </summary>
		protected LargeDictionary<int, NavDimRelation> DimRelations { get; }

		private NavDataSourceInfoBase myInfo;
		/// <summary>
		/// One schema per company name, created and wired to this class's request handlers in
		/// OpenCompany.
		/// </summary>
		protected LargeDictionary<string, NavDataSourceSchema> CompanySchemas { get; }

		/// <summary>
		/// One parser per company name, created on the first read of FilterParser for that company.
		/// </summary>
		private LargeDictionary<string, NavFilterParser> CompanyFilterParsers { get; }

		/// <summary>
		/// Maps a managed thread id to that thread's company name. CloseCompany stores an empty
		/// string rather than removing the entry.
		/// </summary>
		private LargeDictionary<int, string> CurrentCompanyByThread { get; }
		#endregion

		#region Constructors

		/// <summary>
		/// The info object is kept in myInfo as well as passed to the base, so the Info property
		/// below can return it as NavDataSourceInfoBase without a cast.
		/// </summary>
		protected NavDataSource(NavDataSourceInfoBase info)
			: base(info, null)
		{
			this.DimRelations = new LargeDictionary<int, NavDimRelation>();
			this.CompanySchemas = new LargeDictionary<string, NavDataSourceSchema>();
			this.CompanyFilterParsers = new LargeDictionary<string, NavFilterParser>();
			this.CurrentCompanyByThread = new LargeDictionary<int, string>();
			this.myInfo = info;
		}
		#endregion

		#region Member Functions

		/// <summary>
		/// Opens the company named by Info.DefaultCompany.
		/// </summary>
		public override void OpenCompany()
		{
			this.OpenCompany((string)Info.DefaultCompany);
		}

		/// <summary>
		/// Steps in order: check the connection, fall back to the default company, let the base
		/// record the call, return early if this thread already has the company, otherwise close
		/// the old one, check that the name exists, store it for the thread, and make sure the
		/// company has a schema.
		/// </summary>
		public override void OpenCompany(string company)
		{
			JetLogger.Instance.Log(() => company);

			// Calls the base check directly. This class's override opens a company when none is
			// set, which would lead straight back into this method.
			base.VerifyConnectionOpen();
			if (string.IsNullOrEmpty(company))
				company = (string)Info.DefaultCompany;
			base.OpenCompany(company);

			// The same company is a no-op, which keeps its schema and parser. A different company
			// is closed first.
			if (!string.IsNullOrEmpty(CurrentCompany))
			{
				if (company == CurrentCompany)
					return;
				this.CloseCompany();
			}

			// The name must appear among the names from GetCompanies, or InvalidCompanyException
			// is thrown before any state for this thread changes.
			if (!this.GetCompanies().Contains(company))
				throw new InvalidCompanyException(company);

			this.CurrentCompany = company;
			// The factory subscribes every lazy-load event of a new schema to the handlers in the
			// Request Handlers region, so tables, dimensions, global dimensions, closing dates,
			// access filters, totaling accounts, business units and favorites are loaded from this
			// source on demand.
			this.CompanySchemas.TryAdd(CurrentCompany, () =>
			{
				var ret = new NavDataSourceSchema();
				ret.TablesRequested += this.HandleTablesRequested;
				ret.DimensionsRequested += this.HandleDimensionsRequested;
				ret.GlobalDimensionsRequested += this.HandleGlobalDimensionsRequested;
				ret.ExcludeClosingDatesFilterRequested += this.HandleExcludeClosingDatesFilterRequested;
				ret.UserAccessFiltersRequested += this.HandleUserAccessFiltersRequested;
				ret.TotalingAccountsRequested += this.HandleTotalingAccountsRequested;
				ret.HasBusinessUnitsRequested += this.HasBusinessUnitsRequested;
				ret.FavoritesChanged += Schema_FavoritesChanged;
				return ret;
			});
		}

		/// <summary>
		/// Opens the connection and the default company if needed, then returns the current
		/// company's schema. The connection is closed again only if it was closed on entry, so
		/// reading Schema leaves the connection state as it found it, while the opened company
		/// stays set for the thread.
		/// </summary>
		public override DataSourceSchema Schema
		{
			get
			{
				var restore = this.State;
				try
				{
					this.Open();
					if (string.IsNullOrEmpty(this.CurrentCompany))
						this.OpenCompany();
					return this.CompanySchemas[this.CurrentCompany];
				}
				finally
				{
					if (restore == DataSourceState.Closed)
						this.Close();
				}
			}
		}

		/// <summary>
		/// The cast holds because OpenCompany creates every schema stored in CompanySchemas as a
		/// NavDataSourceSchema.
		/// </summary>
		public NavDataSourceSchema NavSchema
		{
			get { return (NavDataSourceSchema)this.Schema; }
		}

		/// <summary>
		/// Stays null until LoadLanguageModule runs; while it is null, CreateFilterParser builds a
		/// parser with default settings.
		/// </summary>
		protected virtual NavLanguageModule LanguageModule { get; set; }

		/// <summary>
		/// Creates the current company's parser on first use and routes its closing-date requests
		/// to that company's schema. A parser created before LanguageModule was loaded keeps its
		/// default closing-date prefix and boolean option string.
		/// </summary>
		protected virtual NavFilterParser FilterParser
		{
			get
			{
				return this.CompanyFilterParsers.TryAdd(this.CurrentCompany, () =>
				{
					var parser = this.CreateFilterParser();
					parser.ExcludeClosingDatesFilterRequested += this.FilterParser_ExcludeClosingDatesFilterRequested;
					return parser;
				});
			}
		}

		public bool IsBusinessCentralApp { get; protected set; }

		/// <summary>
		/// Extends the base check so that any operation guarded by it also ends up with a company
		/// open, using the default company when none is set.
		/// </summary>
		protected override void VerifyConnectionOpen()
		{
			base.VerifyConnectionOpen();
			if (string.IsNullOrEmpty(CurrentCompany))
				this.OpenCompany();
		}

		/// <summary>
		/// Resolves only against Nav tables, with no numeric requirement and with no link, flow or
		/// formula field sources; any other TableInfo type is rejected.
		/// </summary>
		protected override FieldInfo FindField(TableInfo table, string fieldId, bool allowBinary)
		{
			var navTableInfo = (table as NavTableInfo);
			if (navTableInfo != null)
				return this.FindField(navTableInfo, fieldId, false, allowBinary);

			throw new ArgumentException("A Jet.Data.Nav.NavTableInfo was expected.");
		}

		/// <summary>
		/// A Nav field must also be enabled and must not be a Dimension or FlowFilter field to
		/// count as a lookup field.
		/// </summary>
		protected override bool IsLookupField(FieldInfo field)
		{
			var navFieldInfo = (field as NavFieldInfo);
			if (navFieldInfo == null)
				return base.IsLookupField(field);
			return base.IsLookupField(field) && navFieldInfo.Enabled && navFieldInfo.Class != NavFieldClass.Dimension && navFieldInfo.Class != NavFieldClass.FlowFilter;
		}

		/// <summary>
		/// Tables numbered 2000000007 and 2000000026 are never prefetched; every other Nav table is
		/// allowed. The cast throws for a table that is not a NavTableInfo.
		/// </summary>
		protected override bool IsTableValidForPrefetching(TableInfo table)
		{
			var navTable = (NavTableInfo)table;
			return navTable.Number != 2000000007 && navTable.Number != 2000000026;
		}

		/// <summary>
		/// Calculated fields cannot be prefetched, whatever the base decides.
		/// </summary>
		protected override bool IsFieldValidForPrefetching(FieldInfo field)
		{
			var navField = (NavFieldInfo)field;
			return navField.Class != NavFieldClass.CalcField && base.IsFieldValidForPrefetching(field);
		}

		/// <summary>
		/// A FlowField filtered by a FlowFilter field returns false with removeFilter false, so the
		/// filter is kept and the field is not prefetched. Any other pair sets removeFilter to true
		/// and lets the base decide validity; the base's own removeFilter output is discarded.
		/// </summary>
		protected override bool IsFlowFieldFilterValidForPrefetching(FieldInfo field, FieldInfo filterField, string value, out bool removeFilter)
		{
			var navField = (NavFieldInfo)field;
			var navFilterField = (NavFieldInfo)filterField;
			removeFilter = navField.Class != NavFieldClass.FlowField || navFilterField.Class != NavFieldClass.FlowFilter;
			return (navField.Class != NavFieldClass.FlowField || navFilterField.Class != NavFieldClass.FlowFilter) && base.IsFlowFieldFilterValidForPrefetching(field, filterField, value, out _);
		}

		/// <summary>
		/// Rejects calculated fields, FlowFilter fields and any value starting with "=". Date and
		/// DateTime filters that contain the current parser's closing-date prefix are rejected as
		/// well. Everything else is left to the base rules.
		/// </summary>
		protected override bool IsFilterValidForPrefetching(FieldInfo field, string value)
		{
			var navField = (NavFieldInfo)field;
			if (navField.Class == NavFieldClass.CalcField
				|| value.StartsWith("=")
				|| navField.Class == NavFieldClass.FlowFilter)
				return false;
			if ((navField.Type == NavFieldType.Date || navField.Type == NavFieldType.DateTime) && value.Contains(this.FilterParser.ClosingDatePrefix))
				return false;

			return base.IsFilterValidForPrefetching(field, value);
		}

		/// <summary>
		/// Runs the single value through ParseFilters with the current company's parser and the OS
		/// culture, and returns the parsed text.
		/// </summary>
		protected override string ConvertStringFilterForPrefetching(FieldInfo field, string value)
		{
			var filters = new List<NavFilterInfo<string>> { new NavFilterInfo<string>((NavFieldInfo)field, value) };
			this.ParseFilters(filters);
			return filters[0]?.Value;
		}

		/// <summary>
		/// An array filter is rejected if its field is calculated or if any one of its values
		/// starts with "=".
		/// </summary>
		protected override bool IsArrayFilterValidForPrefetching(FieldInfo field, string[] values)
		{
			var navField = (NavFieldInfo)field;
			if (navField.Class == NavFieldClass.CalcField)
				return false;
			foreach (var value in values)
				if (value.StartsWith("="))
					return false;
			return base.IsArrayFilterValidForPrefetching(field, values);
		}

		protected override bool IsSortFieldValidForPrefetching(FieldInfo sortField)
		{
			var navSortField = (NavFieldInfo)sortField;
			return navSortField.Class != NavFieldClass.CalcField && base.IsSortFieldValidForPrefetching(sortField);
		}

		/// <summary>
		/// Replaces each query-backed filter with the value its query yields and adds the result to
		/// stringFilters under the same field. Query results are cached by the query's hash code,
		/// so repeated filters run their query once.
		/// </summary>
		protected override void ConvertQueryFilters(QueryFilterCollection queryFilters, StringFilterCollection stringFilters)
		{
			foreach (QueryFilter filter in queryFilters)
			{
				object value = null;
				var filterText = filter.Value;
				var query = filter.Query;
				var key = query.GetHashCode();
				var queryCache = this.GetQueryFilterCache();

				// Totaling accounts need no query to get the value
				if (filter.IsTotalingAccountFilter && this.NavSchema.TotalingAccounts.Count > 0 && query.Key != null && query.Key.Fields.Count > 0)
				{
					// The first key field's value is the account id. An id missing from
					// TotalingAccounts leaves value null, so the filter's own text is used.
					var id = query.Key.Fields[0].Value;
					if (this.NavSchema.TotalingAccounts.ContainsKey(id))
						value = this.NavSchema.TotalingAccounts[id];
				}
				else if (filterText != "*")
				{
					try
					{
						// On a cache miss the query runs and its result is stored. The two caught
						// exception types leave value null, so the original filter text is used
						// instead of failing the whole conversion.
						if (!queryCache.TryGetValue(key, out value))
						{
							value = base.ExecuteQuery(query);
							queryCache[key] = value;
						}
					}
					catch (JetFrontException) { }
					catch (BelroTiaException) { }
				}
				// A null result, or one whose text is empty, keeps the filter's original text;
				// otherwise the query result becomes the filter value.
				if (value != null)
				{
					var filterResult = value.ToString();
					if (!string.IsNullOrEmpty(filterResult))
						filterText = filterResult;
				}
				stringFilters.Add(filter.Field, filterText);
			}
		}

		/// <summary>
		/// result stays 0 whenever false is returned, including the unsupported types listed below.
		/// </summary>
		protected override bool TryCompareLiteralFilters(TableInfo table, FieldInfo field, string filter1, string filter2, bool filter1Quoted, bool filter2Quoted, out int result)
		{
			result = 0;

			var navField = (NavFieldInfo)field;
			switch (navField.Type)
			{
				case NavFieldType.TableFilter:
				case NavFieldType.RecordID:
				case NavFieldType.DateFormula:
				case NavFieldType.Binary:
				case NavFieldType.BLOB:
				case NavFieldType.Boolean:
				case NavFieldType.Unknown:
					return false; // Literal comparison is unsupported for these field types.
				// Option literals are compared by option index rather than by text; see
				// TryCompareOptionLiterals.
				case NavFieldType.Option:
					return this.TryCompareOptionLiterals(navField, filter1, filter2, out result);
			}
			return base.TryCompareLiteralFilters(table, field, filter1, filter2, filter1Quoted, filter2Quoted, out result);
		}

		/// <summary>
		/// With a language module loaded, the parser takes that module's closing-date prefix and
		/// boolean option string.
		/// </summary>
		protected virtual NavFilterParser CreateFilterParser()
		{
			if (this.LanguageModule is null)
				return new NavFilterParser();
			return new NavFilterParser(this.LanguageModule.ClosingDatePrefix, this.LanguageModule.BooleanOptionString);
		}

		/// <summary>
		/// Clears only this thread's company. The company's schema and filter parser stay cached
		/// for a later OpenCompany.
		/// </summary>
		protected virtual void CloseCompany()
		{
			this.CurrentCompany = string.Empty;
		}

		/// <summary>
		/// Runs a SelectUnique query on field "1" of table 2000000006, filtered by companyFilter,
		/// and converts each result to a string. A result that is not an object array gives an
		/// empty array.
		/// </summary>
		protected override string[] LoadCompanies(string companyFilter)
		{
			if (this.State == DataSourceState.Closed)
				throw new InvalidOperationException("You must open the data source to perform this operation.");

			var nameField = 1.ToString();
			var query = new QueryInfo(QueryTypes.SelectUnique, 2000000006.ToString(), nameField);
			query.StringFilters.Add(nameField, companyFilter);

			if (base.ExecuteQuery(query) is object[] companies)
				return Array.ConvertAll(companies, company => company.ToString());

			return Array.Empty<string>();
		}

		/// <summary>
		/// The flag is reset before throwing, so the next query does not see the old cancel
		/// request.
		/// </summary>
		protected virtual void CheckCancel()
		{
			if (this.QueryCanceled)
			{
				this.QueryCanceled = false;
				throw new CancellationException();
			}
		}

		protected NavFieldInfo FindField(NavTableInfo table, string field)
		{
			return this.FindField(table, field, false, false);
		}

		/// <summary>
		/// Passes empty link, flow and formula sources, so only table fields, global dimensions and
		/// "=" calc expressions can be resolved.
		/// </summary>
		protected virtual NavFieldInfo FindField(NavTableInfo table, string field, bool requireNumeric, bool allowBinary)
		{
			return this.FindField(table, field, requireNumeric, allowBinary, new List<NavLinkFilter>(), new List<NavFlowFieldInfo>(), new List<SpecialFieldInfo>());
		}

		/// <summary>
		/// Tries the sources in a fixed order and takes the first that matches: a field on the
		/// table, a global dimension column, a known dimension (which throws), a "=" calc
		/// expression, a link filter field, a flow field id, and then a formula field id. A real
		/// table field always wins over a link, flow or formula field with the same name.
		/// </summary>
		protected NavFieldInfo FindField(NavTableInfo table, string field, bool requireNumeric, bool allowBinary, IEnumerable<NavLinkFilter> linkFilters, IEnumerable<NavFlowFieldInfo> flowFields, IEnumerable<SpecialFieldInfo> formulaFields)
		{
			NavFieldInfo linkField = null;

			if (table.NavFields.TryGetSchemaObject(field, out var foundField))
			{
				// A disabled field is rejected even though it exists.
				if (!foundField.Enabled)
					throw new DisabledFieldException(field);
				// Sum use needs a numeric or duration field.
				if (requireNumeric && !this.Schema.FieldIsNumeric(foundField) && !this.Schema.FieldIsDuration(foundField))
					throw new InvalidSumFieldException(field);
				// Binary fields named Picture, Content or Image are always accepted. Other binary
				// fields are rejected only when IsBusinessCentralApp is set and pass otherwise.
				if (!allowBinary && this.Schema.FieldIsBinary(foundField))
				{
					if (field != "Picture" && field != "Content" && field != "Image")
					{
						if (this.IsBusinessCentralApp)
							throw new BinaryFieldNotSupportedException(field);
					}
				}
				// A Dimension-class field whose name has a global dimension mapping is replaced by
				// the table's own column for that global dimension, if the table has one.
				if (foundField.Class == NavFieldClass.Dimension && this.NavSchema.GlobalDimensions.TryGetValue(foundField.Name, out var globalDimension) && table.NavFields.TryGetSchemaObject(globalDimension.Name, out var dimField))
					foundField = dimField;
			}
			else if (TryFindGlobalDimensionField(table, field, requireNumeric, out var dimensionField))
			{
				// The name is not on the table, but it is a dimension code mapped to a global
				// dimension column of this table. With requireNumeric set,
				// TryFindGlobalDimensionField throws InvalidSumFieldException instead.
				foundField = dimensionField;
			}
			else if (this.NavSchema.Dimensions.TryGetValue(field, out foundField))
			{
				// Reached when the name is a known dimension that could not be mapped to a column
				// of this table, for example because the table is listed in
				// TablesWithoutDimensions.
				throw new NavAdvancedDimensionRelationshipNotFoundException(table.Caption);
			}
			else if (field.StartsWith("="))
			{
				// The whole expression, including the "=", becomes the name of a synthetic calc
				// field.
				foundField = new NavFieldInfo(field, NavFieldClass.CalcField);
			}
			else if (linkFilters.Any(linkFilter => linkFilter.TryFindLinkField(field, out linkField)))
			{
				// linkField is set inside the Any predicate by the first link filter that knows
				// the name. Its type, and its option strings for Option fields, are copied onto a
				// new LinkField-class field.
				foundField = new NavFieldInfo(field, linkField.Type, NavFieldClass.LinkField);
				if (linkField.Type == NavFieldType.Option)
				{
					foundField.OptionString = linkField.OptionString;
					foundField.OptionStringCaption = linkField.OptionStringCaption;
				}
			}
			else if (TryFindFlowField(flowFields, field, out var foundFlowField))
			{
				// Flow and formula fields are matched by their query Id, not by name.
				foundField = foundFlowField;
			}
			else if (TryFindFormulaField(formulaFields, field, out foundField))
			{
			}
			else
			{
				// If we get here, then it didn't match any of the possible field sources, so throw invalid field exception.
				throw new InvalidFieldException(field);
			}

			return foundField;
		}

		protected List<NavFieldInfo> FindFields(NavTableInfo table, IEnumerable<string> fields)
		{
			return this.FindFields(table, fields, new List<NavLinkFilter>(), new List<NavFlowFieldInfo>(), new List<SpecialFieldInfo>());
		}

		/// <summary>
		/// Resolves the names in order and returns the fields in the same order; the first name
		/// that cannot be resolved throws and no partial list is returned.
		/// </summary>
		protected List<NavFieldInfo> FindFields(NavTableInfo table, IEnumerable<string> fields, IEnumerable<NavLinkFilter> linkFilters, IEnumerable<NavFlowFieldInfo> flowFields, IEnumerable<SpecialFieldInfo> formulaFields, bool allowBinary = false, bool requireNumericFields = false)
		{
			var navFields = new List<NavFieldInfo>();
			foreach (var field in fields)
			{
				var navField = this.FindField(table, field, requireNumericFields, allowBinary, linkFilters, flowFields, formulaFields);
				navFields.Add(navField);
			}
			return navFields;
		}

		/// <summary>
		/// Loads only once. Later calls are ignored even with another lcid, and a parser already
		/// cached for a company keeps the settings it was built with.
		/// </summary>
		protected void LoadLanguageModule(string clientDirectory, string languageDirectory, int lcid)
		{
			if (this.LanguageModule is null)
			{
				var language = NavLanguages.GetLanguage(lcid);
				this.LanguageModule = NavLanguageModule.Load(clientDirectory, languageDirectory, language);
			}
		}

		protected virtual FilterSet CreateFilterSet(NavTableInfo table, IFilteredQuery query)
		{
			// The order of the conversion calls below matters. The user access rules change the
			// string and array filters that FindMatchingKey's callers rely on, and the key is null
			// when the query names no key fields.
			var filterSet = new FilterSet();
			// StringFilters must be called first since it may generate link and calc filters.
			this.ConvertStringFilters(table, query.StringFilters, filterSet);
			// These can be called in any order.
			this.ConvertArrayFilters(table, query.ArrayFilters, filterSet);
			this.ConvertSortFields(table, query.SortFields, filterSet);
			this.ConvertLinkFilters(table, query.LinkFilters, filterSet);
			this.ConvertFlowFields(table, query.FlowFields, filterSet);
			// ApplyNavigatorUserAccessRules must be called last so its filters don't break anything.
			this.ApplyNavigatorUserAccessRules(table, filterSet.StringFilters, filterSet.ArrayFilters);
			// FindMatchingKey must be called after ApplyNavigatorUserAccessRules since the access rules affect available keys.
			filterSet.Key = this.FindMatchingKey(table, query.KeyFields);
			return filterSet;
		}

		/// <summary>
		/// Sorts each string filter into one of three groups: Dimension fields become link filters,
		/// calc fields or "=" values become calc filters, and everything else stays a string
		/// filter. Binary fields are allowed here.
		/// </summary>
		protected void ConvertStringFilters(NavTableInfo table, StringFilterCollection filters, FilterSet filterSet)
		{
			if (filters == null)
				return;

			foreach (var filter in filters)
			{
				var field = this.FindField(table, filter.Field, false, true);
				if (field.Class == NavFieldClass.Dimension)
				{
					var linkFilter = this.ConvertDimFilter(table, field.Name, filter.Value);
					filterSet.LinkFilters.Add(linkFilter);
				}
				else if (field.Class == NavFieldClass.CalcField ||
						 filter.Value.StartsWith("="))
				{
					// A "=" value on a FlowFilter field has no supported meaning and is rejected.
					if (field.Class == NavFieldClass.FlowFilter)
						throw new CalcFieldNotSupportedException();
					filterSet.CalcFilters.Add(new NavFilterInfo<string>(field, filter.Value));
				}
				else
				{
					// The converted DateTime text is written back into the query's own filter
					// before it is copied into the set.
					if (field.Type == NavFieldType.DateTime)
						filter.Value = this.ConvertDateTimeFormat(filter.Value, field);
					filterSet.StringFilters.Add(new NavFilterInfo<string>(field, filter.Value));
				}
			}
		}

		/// <summary>
		/// Widens date-only parts of a DateTime filter to whole-day bounds. "..D" becomes "..end of
		/// D", "D.." becomes "start of D..", and "A..B" becomes "start of A..end of B". A single
		/// date D becomes the range "D 00:00:00..D 23:59:59" in the current culture's default
		/// format. Parts that do not parse are left as they are.
		/// </summary>
		private string ConvertDateTimeFormat(string timeToConvert, NavFieldInfo field)
		{
			var filterStr = timeToConvert.ExtractString();
			// Only an ADO schema reformats the literal into the current date format; other schemas
			// leave it unchanged.
			if (this.Schema is AdoDataSourceSchema adoDataSourceSchema)
				filterStr = adoDataSourceSchema.FormatLiteral(field, filterStr); // convert filterStr to current date format

			if (filterStr.StartsWith(".."))
			{
				filterStr = filterStr.Substring(2);
				filterStr = (".." + this.CheckIsDateTime(filterStr, GenerationType.EndDate));
			}
			else if (filterStr.EndsWith(".."))
			{
				// Cuts at the last "..", so only the trailing range marker is removed.
				filterStr = filterStr.Substring(0, filterStr.LastIndexOf(".."));
				filterStr = (this.CheckIsDateTime(filterStr, GenerationType.StartDate) + "..");
			}
			else if (filterStr.Length >= 12 && filterStr.Contains(".."))
			{

				// Only the first two parts are used. A text shorter than 12 characters that
				// contains ".." falls through to the single-value branch instead.
				string[] dateStrArray = filterStr.Split("..");
				var startStr = this.CheckIsDateTime(dateStrArray[0], GenerationType.StartDate);
				var endStr = this.CheckIsDateTime(dateStrArray[1], GenerationType.EndDate);
				filterStr = startStr + ".." + endStr;
			}
			else
			{
				filterStr = this.CheckIsDateTime(filterStr, GenerationType.RangeDate);
			}
			return filterStr;
		}

		/// <summary>
		/// Returns the input unchanged if it does not parse as a date in the parser's culture. A
		/// literal containing ':' or '.' is returned as the single parsed moment whatever the type,
		/// so it never gets a whole-day span. For a date-only literal, the end is the next midnight
		/// minus one tick, which the default format shows as 23:59:59.
		/// </summary>
		private string CheckIsDateTime(string filterStr, GenerationType type = GenerationType.Default)
		{
			var culture = this.FilterParser.GetCulture();
			if (NavFilterParser.TryParseDateLiteral(filterStr, out var dateA, culture))
			{
				if (filterStr.Contains(":") || filterStr.Contains("."))
				{
					return dateA.ToString();
				}
				var dateStart = dateA;
				var dateEnd = dateStart.AddDays(1).AddTicks(-1);
				switch (type)
				{
					case GenerationType.StartDate:
						return dateStart.ToString();
					case GenerationType.EndDate:
						return dateEnd.ToString();
					case GenerationType.RangeDate:
						return $"{dateStart}..{dateEnd}";
				}
			}
			return filterStr;
		}

		/// <summary>
		/// Dimension and calc fields cannot take multiple values, so the first such filter throws.
		/// Binary fields are allowed.
		/// </summary>
		protected void ConvertArrayFilters(NavTableInfo table, ArrayFilterCollection filters, FilterSet filterSet)
		{
			if (filters == null)
				return;
			foreach (var filter in filters)
			{
				var field = this.FindField(table, filter.Field, false, true);
				if (field.Class == NavFieldClass.Dimension || field.Class == NavFieldClass.CalcField)
					throw new ArrayFilterNotSupportedException();
				filterSet.ArrayFilters.Add(new NavFilterInfo<string[]>(field, filter.Value));
			}
		}

		/// <summary>
		/// ConvertLinkFilter returns null for link info with no links and for inclusive links
		/// without fields; those are left out of the set.
		/// </summary>
		protected void ConvertLinkFilters(NavTableInfo table, LinkFilterCollection linkFilters, FilterSet filterSet)
		{
			foreach (var linkFilterInfo in linkFilters)
			{
				var linkFilter = this.ConvertLinkFilter(table, linkFilterInfo);
				if (linkFilter != null)
					filterSet.LinkFilters.Add(linkFilter);
			}
		}

		/// <summary>
		/// A sort with the Sum flag throws. A field counts as descending only when SortType is
		/// exactly Descending, so combined flags sort ascending.
		/// </summary>
		protected void ConvertSortFields(NavTableInfo table, SortFieldCollection sortFields, FilterSet filterSet)
		{
			if (sortFields == null)
				return;
			foreach (var sortField in sortFields)
			{
				var field = this.FindField(table, sortField.Name);
				if ((sortField.SortType & SortTypes.Sum) == SortTypes.Sum)
					throw new SortBySumNotSupportedException();
				filterSet.SortFields.Add(new NavSortInfo(field, sortField.SortType == SortTypes.Descending));
			}
		}

		/// <summary>
		/// Dimension filters may not start with "||". There must already be a relation for
		/// table.Number in DimRelations, which AddDimRelation adds when the table's dimension
		/// fields are requested. MatchesBlanks is decided by the subclass from the dimension
		/// table's value field and the filter text.
		/// </summary>
		protected NavLinkFilter ConvertDimFilter(NavTableInfo table, string dimCode, string dimFilter, bool isInclusive = false)
		{
			if (dimFilter.StartsWith("||"))
				throw new ArrayFilterNotSupportedException();

			var dimRelation = this.DimRelations[table.Number].Clone();
			var linkFilter = new NavLinkFilter(dimRelation.DimTable.Number, isInclusive) { MatchesBlanks = this.FilterMatchesBlanks(dimRelation.DimTable, dimRelation.ValueField, dimFilter) };
			dimRelation.DimCode = dimCode;
			dimRelation.DimValue = dimFilter;
			linkFilter.Filters.AddRange(dimRelation.GetDimFilters());
			linkFilter.Links.AddRange(dimRelation.Links);
			linkFilter.DimRelation = dimRelation;
			return linkFilter;
		}

		/// <summary>
		/// LinkSum fields pass the checks in CreateLinkSumField and carry their own filters. Other
		/// fields become plain link fields keyed by their query Id.
		/// </summary>
		protected virtual IEnumerable<NavLinkField> ConvertLinkFields(LinkFilterInfo linkFilterInfo, NavTableInfo linkTable)
		{
			var linkFields = new List<NavLinkField>();
			foreach (var sumField in linkFilterInfo.Fields)
			{
				var navField = this.FindField(linkTable, sumField.Name);
				if (sumField.Type == SpecialFieldType.LinkSum)
					linkFields.Add(this.CreateLinkSumField(linkTable, navField, sumField));
				else
					linkFields.Add(new NavLinkField(sumField.Id, navField));
			}
			return linkFields;
		}

		/// <summary>
		/// Each named field must be a FlowField, and each of its filters must be on a FlowFilter
		/// field. The field's calc formula, used fields and table relations are loaded into the
		/// flow field info. User access rules then go into its flow filters as string filters only.
		/// </summary>
		protected void ConvertFlowFields(NavTableInfo table, SpecialFieldCollection flowFields, FilterSet filterSet)
		{
			foreach (var flowFieldInfo in flowFields)
			{
				var linkField = this.FindField(table, flowFieldInfo.Name);
				if (linkField.Class != NavFieldClass.FlowField)
					throw new FlowFieldRequiredException(linkField.Caption);
				var navFlowField = new NavFlowFieldInfo(linkField.Number, flowFieldInfo.Id, linkField.Name, linkField.Type);
				if (linkField.Type == NavFieldType.Option)
				{
					navFlowField.OptionString = linkField.OptionString;
					navFlowField.OptionStringCaption = linkField.OptionStringCaption;
				}
				var fieldDetails = new NavFieldDetails(linkField.Number, linkField.Name, linkField.CalcFormula, linkField.UsedFields, linkField.TableRelations, linkField.CalcFormulaTable);
				navFlowField.LoadDetails(fieldDetails);
				foreach (var filter in flowFieldInfo.Filters)
				{
					var flowFilterField = this.FindField(table, filter.Field);
					if (flowFilterField.Class != NavFieldClass.FlowFilter)
						throw new FlowFilterFieldRequiredException(flowFilterField.Caption);
					navFlowField.FlowFilters.Add(new NavFilterInfo<string>(flowFilterField, filter.Value));
				}
				this.ApplyNavigatorUserAccessRules(table, navFlowField.FlowFilters, null);
				filterSet.FlowFields.Add(navFlowField);
			}
		}

		/// <summary>
		/// Adds the primary key fields that are missing, keeping their order. Example: keyFields
		/// [Date] with primary key [No., Date] becomes [Date, No.].
		/// </summary>
		protected void AppendPrimaryKey(IList<NavFieldInfo> keyFields, IEnumerable<NavFieldInfo> primaryKey)
		{
			foreach (var pkField in primaryKey)
			{
				if (!keyFields.Contains(pkField))
					keyFields.Add(pkField);
			}
		}

		/// <summary>
		/// Splits on commas and drops empty entries, so "No.,,Date" gives two names. Names are not
		/// trimmed here, and each one must be a field of the table.
		/// </summary>
		protected IList<NavFieldInfo> ParseKeyString(NavTableInfo table, string key)
		{
			var keyFieldNames = key.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
			return this.ConvertKey(table, keyFieldNames);
		}

		/// <summary>
		/// Dates and times are formatted by field type, and every other value goes through
		/// Convert.ToString with the culture, which defaults to the OS culture. For Time fields,
		/// fractional seconds are inserted after the seconds of the current long time pattern.
		/// Example: "h:mm:ss tt" becomes "h:mm:ss.FFF tt".
		/// </summary>
		protected string FieldValueToString(object fieldValue, NavFieldType fieldType, CultureInfo culture = null)
		{
			if (culture == null)
				culture = EnvironmentUtility.CurrentOSCulture;

			if (fieldValue is DateTime dateTime)
			{
				if (fieldType == NavFieldType.Date)
					return dateTime.DateToString(culture);
				if (fieldType == NavFieldType.Time)
				{
					var timeFormat = Regex.Replace(DateTimeFormatInfo.CurrentInfo.LongTimePattern, @"(:ss|:s)", @"$1.FFF");
					return dateTime.ToString(timeFormat, culture);
				}
				if (fieldType == NavFieldType.DateTime)
					return dateTime.DateTimeToString(culture);
			}
			return Convert.ToString(fieldValue, culture);
		}

		/// <summary>
		/// Produces key text for a field value. DateTime values are converted to UTC first,
		/// Booleans become "1" or "0" (the cast throws for a value that is not a bool), and Option
		/// text becomes its option index when GetOptionIndex finds one; -1 means it was not found
		/// and the text is kept.
		/// </summary>
		protected string FormatKeyField(NavFieldInfo keyField, object fieldData)
		{
			if (keyField.Type == NavFieldType.DateTime)
				fieldData = this.FieldDataToUniversal(fieldData);

			string fieldText;

			if (keyField.Type == NavFieldType.Boolean)
				fieldText = ((bool)fieldData) ? "1" : "0";
			else
				fieldText = this.FieldValueToString(fieldData, keyField.Type);

			if (keyField.Type == NavFieldType.Option)
			{
				var optionIndex = keyField.GetOptionIndex(fieldText);
				if (optionIndex != -1)
					fieldText = optionIndex.ToString();
			}
			return fieldText;
		}

		/// <summary>
		/// A FlowField is redirected to the fixed table and field that TryFindMatchingField gives
		/// for its type, and an unsupported type throws. A calc field takes its type from the
		/// filter's prefix: a date prefix means Date (with a double converted from an OLE
		/// Automation date), a number prefix means Decimal, and otherwise Text. The filter is then
		/// parsed against the chosen field and passed to the delegate with the redirected table and
		/// field numbers.
		/// </summary>
		protected bool CalcFilterMatches(int tableNumber, int fieldNumber, object fieldData, NavFieldInfo field, string filterValue, Func<int, int, object, string, bool> filterMatchesValue, CultureInfo culture = null)
		{
			if (field.Class == NavFieldClass.FlowField)
			{
				if (!this.TryFindMatchingField(field.Type, ref tableNumber, ref fieldNumber))
					throw new CalcFieldNotSupportedException();
			}
			else if (field.Class == NavFieldClass.CalcField)
			{
				var fieldType = NavFieldType.Text;
				if (NavFilterParser.HasDatePrefix(filterValue))
				{
					fieldType = NavFieldType.Date;
					if (fieldData is double doubleValue) fieldData = DateTime.FromOADate(doubleValue);
				}
				else if (NavFilterParser.HasNumberPrefix(filterValue))
					fieldType = NavFieldType.Decimal;

				// The result is not checked; Text, Date and Decimal all have entries in
				// TryFindMatchingField.
				this.TryFindMatchingField(fieldType, ref tableNumber, ref fieldNumber);
				field = this.NavSchema.Tables[tableNumber].NavFields[fieldNumber];
			}

			filterValue = this.FilterParser.Parse(new NavFilterInfo<string>(field, filterValue), culture);
			return filterMatchesValue(tableNumber, fieldNumber, fieldData, filterValue);
		}

		/// <summary>
		/// Wraps the filters in a FilterSet so the same scoring as for a full query applies; array
		/// filters play no part here.
		/// </summary>
		protected NavKey GetFilterKey(NavTableInfo table, IEnumerable<NavFilterInfo<string>> filters, NavKey userKey)
		{
			var filterSet = new FilterSet();
			filterSet.StringFilters.AddRange(filters);
			filterSet.Key = userKey;
			return this.GetFilterKey(filterSet, table);
		}

		/// <summary>
		/// Scores every key with ScoreKey, starting from the primary key, and a key replaces the
		/// current choice only on a strictly higher score, so ties keep the earlier key. Example
		/// with filters on A and B: K1=[A,X] scores 2^48 with 1 field matched, and K2=[X,A,B]
		/// scores 2^47+2^46 with 2 matched. PrioritizeLeft picks K1. PrioritizeMost picks K2,
		/// because 2 matched fields reset the score bar.
		/// </summary>
		protected virtual NavKey GetFilterKey(FilterSet filterSet, NavTableInfo table)
		{
			var maxEnabled = 0;
			var maxScore = 0.0;
			var key = table.PrimaryKey;
			foreach (var currentKey in table.Keys)
			{
				double score;
				int enabled;
				score = this.ScoreKey(currentKey, filterSet.FilterFields, out enabled);

				// MaxFilters policy: new max resets all others to zero (scoring is reset)
				if (this.Info.KeyAlgorithm == NavKeyAlgorithm.PrioritizeMost && enabled > maxEnabled)
				{
					maxEnabled = enabled;
					maxScore = 0; // Enable keys to reset
				}
				if (score > maxScore)
				{
					// MatchFilters policy: maximum # of enabled keys is specified so don't change algorithm
					// MaxFilters policy: fewer enabled keys than maximum is specified, so check algorithm as well this time
					if (this.Info.KeyAlgorithm == NavKeyAlgorithm.PrioritizeLeft || enabled >= maxEnabled)
					{
						maxScore = score;
						key = currentKey;
					}
				}
			}

			return key;
		}

		/// <summary>
		/// Returns whether rows must be sorted in memory. No sort fields means no manual sort, with
		/// the current key. Any array filter forces a manual sort. On the primary key, the method
		/// looks for another key that fits. Otherwise, the sort fields must equal the leading key
		/// fields in order, all ascending. Example: key [Date, No.] with sort [Date] needs no
		/// manual sort; sort [No.] does.
		/// </summary>
		protected bool ManualSortRequired(NavTableInfo table, NavKey currentKey, IList<NavSortInfo> sortFields, IList<NavFilterInfo<string[]>> arrayFilters, out NavKey sortKey)
		{
			if (sortFields != null && sortFields.Count > 0)
			{
				if (arrayFilters.Count > 0)
				{
					// We are filtering by multiple values and each query execution may return sorted records, but multiple
					// sorted record sets combined may not be sorted.  Therefore, we default to manual sorting.
					sortKey = null;
					return true;
				}
				if (currentKey.Equals(table.PrimaryKey))
				{
					// Since there is no "natural order" Nav table, CronusBetaV17 will not sort even if there is a key on the Sort By field
					// so we need to check for applicable keys here to allow Jet Data Export to Excel to work properly
					return !this.TryGetSortKey(table, sortFields, out sortKey);
				}
				else
				{
					var keyFields = currentKey.Fields;
					for (var i = 0; i < sortFields.Count; i++)
					{
						if (i >= keyFields.Count || sortFields[i].Descending || !sortFields[i].Field.Equals(keyFields[i]))
						{
							sortKey = null;
							return true;
						}
					}
				}
			}
			sortKey = currentKey;
			return false;
		}

		/// <summary>
		/// Returns the first key whose leading fields match all the sort fields in ascending order.
		/// The search stops without a key at the first key whose prefix matches up to a descending
		/// sort field, so descending sorts end in a manual sort.
		/// </summary>
		protected bool TryGetSortKey(NavTableInfo table, IList<NavSortInfo> sortFields, out NavKey sortKey)
		{
			foreach (var key in table.Keys)
			{
				if (this.KeyMatchesSortFields(key, sortFields, out var reverse))
				{
					sortKey = key;
					return true;
				}
				if (reverse)
				{
					// The field order in the Keys are in ascending order for the rest
					// If we find the sortFileds in Ascending order, then check next key
					// Otherwise, it means the sortFields are in descending order (not tested)
					//  We have "Item" table in .NET Dynamics365 BC that sorting by descending order
					//  The first key found is with sorting "Description" so continue to search for the right key
					break;
				}
			}
			sortKey = null;
			return false;
		}

		/// <summary>
		/// The user key is tried first. If it is valid it is used, and with userKeyOnly it is the
		/// only key tried. Otherwise the valid table key with the highest score wins. A valid key
		/// needs a score above 0, so with no filters no key is chosen and false is returned.
		/// </summary>
		protected bool TryGetSumKey(NavTableInfo table, NavFieldInfo sumField, IEnumerable<NavFilterInfo<string>> filters, NavKey userKey, out NavKey sumKey, bool userKeyOnly = false)
		{
			sumKey = null;
			var score = 0.0;
			var filterFields = filters.Select(f => f.Field);
			if (userKey != null)
			{
				if (this.IsValidSumKey(sumField, userKey, filters))
					sumKey = userKey;

				if (userKeyOnly || sumKey != null)
					return sumKey != null;
			}
			foreach (var key in table.Keys)
			{
				if (this.IsValidSumKey(sumField, key, filters))
				{
					double currentScore;
					int numEnabled;
					currentScore = this.ScoreKey(key, filterFields, out numEnabled);
					if (currentScore > score)
					{
						score = currentScore;
						sumKey = key;
					}
				}
			}

			return sumKey != null;
		}

		/// <summary>
		/// Same as the overload below, with the wildcard result discarded.
		/// </summary>
		protected void ParseFilters(IEnumerable<NavFilterInfo<string>> filters, NavFilterParser parser = null, CultureInfo culture = null, bool isVirtualTable = false, bool skipOptionFields = false)
		{
			this.ParseFilters(filters, out _, parser, culture, isVirtualTable, skipOptionFields);
		}

		/// <summary>
		/// Parses each filter value in place, using the current company's parser and the OS culture
		/// unless others are given. IsParsingVirtualField stays set on the parser after the call.
		/// Option fields are left untouched when skipOptionFields is set. wildcardFound becomes
		/// true if any filter reports a wildcard.
		/// </summary>
		protected void ParseFilters(IEnumerable<NavFilterInfo<string>> filters, out bool wildcardFound, NavFilterParser parser = null, CultureInfo culture = null, bool isVirtualTable = false, bool skipOptionFields = false)
		{
			wildcardFound = false;
			if (parser == null)
				parser = this.FilterParser;
			parser.IsParsingVirtualField = isVirtualTable;
			culture = culture ?? EnvironmentUtility.CurrentOSCulture;
			foreach (var filter in filters)
			{
				if (filter.Field.Type == NavFieldType.Option && skipOptionFields)
					continue;

				wildcardFound = this.ParseFilter(parser, filter, culture, wildcardFound);
			}
		}

		/// <summary>
		/// The filter's value is replaced by its parsed form. A filter counts as wildcard if it
		/// reports ContainsWildcard or if the parsed value contains "@".
		/// </summary>
		protected virtual bool ParseFilter(NavFilterParser parser, NavFilterInfo<string> filter, CultureInfo culture, bool wildcardFound)
		{
			filter.Value = parser.Parse(filter, out _, culture);
			var containsWildcard = filter.ContainsWildcard || filter.Value.Contains("@");
			return wildcardFound || containsWildcard;
		}

		/// <summary>
		/// Appends each field that is not already sorted on as an ascending sort, recording its
		/// position in appendFields as FieldIndex. Link, formula and flow fields are skipped.
		/// Example: appendFields [No., Amount] with sort [Amount] adds No. with FieldIndex 0.
		/// </summary>
		protected void AppendFieldsToSort(IList<NavSortInfo> sortFields, IList<NavFieldInfo> appendFields)
		{
			for (var index = 0; index < appendFields.Count; index++)
			{
				var field = appendFields[index];
				if(field.Class == NavFieldClass.LinkField
					|| field.Class == NavFieldClass.FormulaField
					|| field is NavFlowFieldInfo)
					continue;

				bool existed = false;
				foreach (var sortField in sortFields)
				{
					if (sortField.Field.Equals(field))
						existed = true;
				}
				if (existed == false)
					sortFields.Add(new NavSortInfo(field) { FieldIndex = index });
			}
		}

		/// <summary>
		/// Runs only when table 37001000 exists with the name "Business Rule Header" and a
		/// "Navigator to Jet Bus Objects" table exists. The tables that the rule loading below
		/// reads itself (37001000, 37001001, 91, 37001003 and the bus objects table) never get
		/// access filters.
		/// </summary>
		protected void ApplyNavigatorUserAccessRules(NavTableInfo table, IList<NavFilterInfo<string>> stringFilters, IList<NavFilterInfo<string[]>> arrayFilters)
		{
			if (this.NavSchema.Tables.TryGetSchemaObject(37001000, out var headerTable) &&
				headerTable.Name == "Business Rule Header" &&
				this.NavSchema.Tables.Contains("Navigator to Jet Bus Objects") &&
				table.Number != 37001000 &&
				table.Number != 37001001 &&
				table.Number != 91 &&
				table.Number != 37001003 &&
				table.Name != "Navigator to Jet Bus Objects")
			{
				try
				{
					// Changing value of "CurrentUser" to use "Environment.UserName" won't work if we are using SQL Jet (which we are) or if the Nav Prefetched columns are not current.
					var user = this.GetCurrentUserName();

					// Security filters found for the current user and this table are merged into
					// the given filter lists. A BelroTiaException during loading becomes
					// NavigatorUserAccessRulesLoadException.
					if (this.NavSchema.UserAccessFilters[user].TryGetFilters(table, out var securityFilters))
						AddSecurityFilters(stringFilters, arrayFilters, securityFilters);
				}
				catch (BelroTiaException ex)
				{
					throw new NavigatorUserAccessRulesLoadException(ex);
				}
			}
		}

		/// <summary>
		/// Uses the field number as id when it is positive and the name otherwise, which covers
		/// dimension fields with negative numbers from HandleDimensionsRequested and name-only
		/// fields such as link and formula fields.
		/// </summary>
		protected RecordKeyField BuildRecordKeyField(NavFieldInfo field, object value)
		{
			if (field.Class == NavFieldClass.CalcField)
				throw new CalcFieldNotSupportedException();

			string fieldId;
			if (field.Number > 0)
				fieldId = field.Number.ToString();
			else
				fieldId = field.Name;

			var fieldValue = this.FieldValueToString(value, field.Type);
			return new RecordKeyField(fieldId, fieldValue);
		}

		/// <summary>
		/// Sends the rows added since the last full interval. Example with interval 100: 200 rows
		/// without alwaysNotify sends rows 101 to 200. 250 rows with alwaysNotify sends the last
		/// 50. 200 rows with alwaysNotify sends nothing. 0 rows sends an empty array in either
		/// mode.
		/// </summary>
		protected void NotifyRecordsFound(FieldCollection fields, IList<object[]> lookupRows, NotifyDelegate notifyDelegate, int notifyInterval, bool alwaysNotify = false)
		{
			if (notifyDelegate != null)
			{
				var numNewLookupRecords = lookupRows.Count % notifyInterval;
				if (numNewLookupRecords == 0 && (!alwaysNotify || lookupRows.Count == 0) || (numNewLookupRecords != 0 && alwaysNotify))
				{
					if (numNewLookupRecords == 0)
						numNewLookupRecords = notifyInterval;
					if (lookupRows.Count > 0)
						notifyDelegate(fields, lookupRows.Skip(lookupRows.Count - numNewLookupRecords).Take(numNewLookupRecords).ToArray());
					else
						notifyDelegate(fields, lookupRows.ToArray());
				}
			}
		}

		/// <summary>
		/// Answers a single-field lookup without scanning rows, but only when every string filter
		/// is empty or a wildcard, there are no array or calc filters, every link filter is a
		/// wildcard filter on this field's dimension, and sorting is only on this field. True is
		/// returned only for Option or Dimension fields; other fields return false with null rows.
		/// </summary>
		protected bool TryUseSmartLookup(ILimitableQuery query, NavTableInfo table, FilterSet filters, out object[,] lookupRows)
		{
			lookupRows = null;
			if (query.SmartLookup && query.Fields.Count == 1 && this.StringFiltersValidForSmartLookup(filters.StringFilters) && filters.ArrayFilters.Count == 0 && this.LinkFiltersValidForSmartLookup(filters.LinkFilters, this.FindField(table, query.Fields[0])) && filters.CalcFilters.Count == 0)
			{
				var field = this.FindField(table, query.Fields[0]);
				if (!filters.SortFields.Where(sortField => !sortField.Field.Equals(field)).Any())
				{
					var mustGiveProgress = field.Type == NavFieldType.Option || field.Class == NavFieldClass.Dimension;
					if (field.Type == NavFieldType.Option)
						lookupRows = this.SmartOptionLookup(filters, field);
					if (field.Class == NavFieldClass.Dimension)
						lookupRows = this.SmartAdvancedDimensionLookup(filters, field);
					return mustGiveProgress;
				}
			}
			return false;
		}

		/// <summary>
		/// Quotes each value and joins them with "|": ["A", "B"] gives "'A'|'B'". The length is
		/// checked after each value, so NavDrilldownInvalidException is thrown as soon as
		/// maxFilterLength is exceeded.
		/// </summary>
		protected string BuildFilterString(IEnumerable<string> fieldValues, int maxFilterLength)
		{
			var builder = new StringBuilder();
			foreach (var fieldValue in fieldValues)
			{
				if (builder.Length > 0)
					builder.Append("|");
				builder.Append("'");
				builder.Append(fieldValue);
				builder.Append("'");
				if (builder.Length > maxFilterLength)
					throw new NavDrilldownInvalidException();
			}
			return builder.ToString();
		}

		/// <summary>
		/// Fills in the name of the first primary key field of the related table.
		/// </summary>
		protected void LoadRelatedField(object sender, LoadTableRelatedFieldEventArgs e)
		{
			e.RelatedField = ((NavTableInfo)this.NavSchema.Tables[e.RelatedTable]).PrimaryKey.Fields[0].Name;
		}

		/// <summary>
		/// A table without a primary key never matches; otherwise every primary key field must be
		/// in the list.
		/// </summary>
		protected bool ContainsPrimaryKeyFields(NavTableInfo table, List<NavFieldInfo> fields)
		{
			if (table.PrimaryKey == null)
				return false;

			foreach (var pkField in table.PrimaryKey.Fields)
			{
				if (!fields.Contains(pkField))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The text is built only inside the logger's delegate. Each name is preceded by ", ", so
		/// the output starts "Key = , ".
		/// </summary>
		protected void LogKeyFields(NavKey key)
		{
			JetLogger.Instance.Log(() =>
			{
				var value = string.Empty;
				foreach (var field in key.Fields)
				{
					value += ", ";
					value += field.Name;
				}
				return $"Key = {value}";
			});
		}
		/// <summary>
		/// Each security filter is ANDed into any string filters on the same field. Only when there
		/// are none does it go into array filters on that field, and with neither it is added as a
		/// new string filter.
		/// </summary>
		protected void AddSecurityFilters(IList<NavFilterInfo<string>> stringFilters, IList<NavFilterInfo<string[]>> arrayFilters, IEnumerable<NavFilterInfo<string>> securityFilters)
		{
			foreach (var securityFilter in securityFilters)
			{
				var filterField = securityFilter.Field;
				var filter = securityFilter.Value;
				if (!this.TryAddSecurityFilter(stringFilters, filterField, filter) && !this.TryAddSecurityFilter(arrayFilters, filterField, filter))
				{
					stringFilters.Add(new NavFilterInfo<string>(filterField, filter));
				}
			}
		}

		/// <summary>
		/// Counts the records of table "220"; any count above zero means true. The result is cast
		/// straight to int.
		/// </summary>
		protected virtual bool LoadHasBusinessUnits()
		{
			const string SelectVendorBusinessUnitCode = "220";

			var queryHasBusinessUnits = new QueryInfo(QueryTypes.Count, SelectVendorBusinessUnitCode);
			var hasBusinessUnits = (int)this.ExecuteQuery(queryHasBusinessUnits);

			return hasBusinessUnits > 0;
		}

		#endregion

		#region Helper Methods

		/// <summary>
		/// Builds a link filter from the link table's string filters, the link pairs (Field on the
		/// link table, Value on the source table), link fields, key and access rules. Only the
		/// first nested link is converted, recursively against the link table. An inclusive link
		/// without fields returns null after all of this work.
		/// </summary>
		private NavLinkFilter ConvertLinkFilter(NavTableInfo table, LinkFilterInfo linkFilterInfo)
		{
			if (linkFilterInfo == null || linkFilterInfo.Links.Count <= 0)
				return null;

			var linkTable = this.Schema.Tables[linkFilterInfo.LinkTable] as NavTableInfo;
			var linkFilter = new NavLinkFilter(linkTable.Number, linkFilterInfo.IsInclusive);
			this.AddLinkTableFilters(linkFilterInfo, linkTable, linkFilter);
			foreach (var linkPair in linkFilterInfo.Links)
			{
				// A case-insensitive name match decides whether the link table field is binary.
				// Binary fields are resolved with allowBinary set, so they are accepted as link
				// fields.
				var binaryField = linkTable.Fields.AsEnumerable().FirstOrDefault(x => string.Equals(x.Name.ToLower(), linkPair.Field.ToLower(), StringComparison.Ordinal));
				NavFieldInfo tableField = binaryField != null && this.Schema.FieldIsBinary(binaryField)
					? this.FindField(linkTable, linkPair.Field, false, true)
					: this.FindField(linkTable, linkPair.Field);

				var linkField = this.FindField(table, linkPair.Value);
				this.ValidateLinkField(tableField, linkField);
				linkFilter.Links.Add(new NavLink(tableField, linkField));
			}
			linkFilter.Fields.AddRange(this.ConvertLinkFields(linkFilterInfo, linkTable));
			linkFilter.Key = this.FindMatchingKey(linkTable, linkFilterInfo.KeyFields);

			this.ApplyNavigatorUserAccessRules(linkTable, linkFilter.Filters, null);
			foreach (var linkSumField in linkFilter.Fields.OfType<NavLinkSumField>())
				this.ApplyNavigatorUserAccessRules(linkTable, linkSumField.Filters, null);

			var nestedLinkFilterInfo = linkFilterInfo.NestedLinks.FirstOrDefault();
			if (nestedLinkFilterInfo != null)
				linkFilter.NestedLinks.Add(this.ConvertLinkFilter(linkTable, nestedLinkFilterInfo));

			if (linkFilterInfo.IsInclusive && !linkFilterInfo.HasFields())
				return null;
			return linkFilter;
		}

		/// <summary>
		/// The sum field must be numeric and not calculated. Its filters may not use dimension or
		/// calc fields or "=" values, and each filter field is resolved on the link table.
		/// </summary>
		private NavLinkSumField CreateLinkSumField(NavTableInfo linkTable, NavFieldInfo linkField, SpecialFieldInfo linkSumField)
		{
			if (linkField.Class == NavFieldClass.CalcField)
				throw new ArgumentException("CalcFields cannot be used with LinkSums.");
			if (!this.NavSchema.FieldIsNumeric(linkField))
				throw new InvalidSumFieldException(linkSumField.Name);

			var navLinkSumField = new NavLinkSumField(linkSumField.Id, linkField);
			foreach (var sumFilter in linkSumField.Filters)
			{
				var sumFilterField = this.FindField(linkTable, sumFilter.Field);
				if (sumFilterField.Class == NavFieldClass.Dimension)
					throw new NavAdvancedDimensionNotSupportedException();
				if (sumFilterField.Class == NavFieldClass.CalcField)
					throw new ArgumentException("CalcFields cannot be used with LinkSums.");
				if (sumFilter.Value.StartsWith("="))
					throw new ArgumentException("CalcFilters cannot be used with LinkSums.");
				navLinkSumField.Filters.Add(new NavFilterInfo<string>(sumFilterField, sumFilter.Value));
			}
			return navLinkSumField;
		}

		/// <summary>
		/// Dimension fields on either side are rejected. Time and DateTime are checked only on the
		/// link-table side.
		/// </summary>
		private void ValidateLinkField(NavFieldInfo field, NavFieldInfo linkField)
		{
			if (field.Class == NavFieldClass.Dimension || linkField.Class == NavFieldClass.Dimension)
				throw new NavAdvancedDimensionNotSupportedException();
			if (field.Type == NavFieldType.Time || field.Type == NavFieldType.DateTime)
				throw new TimeFieldNotSupportedAsLinkException(field.Caption);
		}

		/// <summary>
		/// A null name list gives an empty list. Each name must be a field of the table.
		/// </summary>
		private IList<NavFieldInfo> ConvertKey(NavTableInfo table, IEnumerable<string> key)
		{
			var keyFields = new List<NavFieldInfo>();
			if (key != null)
			{
				foreach (var keyFieldName in key)
				{
					keyFields.Add(table.NavFields[keyFieldName]);
				}
			}
			return keyFields;
		}

		/// <summary>
		/// The requested fields plus any missing primary key fields must equal one key's field
		/// list, checked with key.Fields.Equals. Example: request [Date] with primary key [No.]
		/// looks for key [Date, No.]. No match throws InvalidKeyException, and an empty request
		/// gives null.
		/// </summary>
		private NavKey FindMatchingKey(NavTableInfo table, IList<string> keyFields)
		{
			if (keyFields.Count > 0)
			{
				IList<NavFieldInfo> fieldInfos = this.ConvertKey(table, keyFields);
				this.AppendPrimaryKey(fieldInfos, table.PrimaryKey.Fields);
				foreach (var key in table.Keys)
				{
					if (key.Fields.Equals(fieldInfos))
						return key;
				}
				throw new InvalidKeyException(table.Caption);
			}
			return null;
		}

		/// <summary>
		/// Each filter field found in the key adds 2^(48 − position) and counts as matched.
		/// Example: key [A, B, C] with filter fields [C, A] scores 2^48 + 2^46, with matched 2.
		/// </summary>
		private double ScoreKey(NavKey key, IEnumerable<NavFieldInfo> filterFields, out int matched)
		{
			matched = 0;

			const double MostSignificantPower = 48;
			// MostSignificantPower is one less than the count of 2-tuple entries in the Keys table and must match the value in GET_KEY_SCORE.
			// 48 is used instead of 50 because the formula uses 1 * 2^byteIndex * 2^columnIndex for the second most significant value.

			double score = 0;
			foreach (var field in filterFields)
			{
				for (var i = 0; i < key.Fields.Count; i++)
				{
					if (key.Fields[i].Equals(field))
					{
						matched++;
						score += Math.Pow(2, MostSignificantPower - i);
						break;
					}
				}
			}

			return score;
		}

		/// <summary>
		/// Fails if there are more sort fields than key fields or any position differs.
		/// descendingFound is set when a descending sort field is reached while the prefix still
		/// matches.
		/// </summary>
		private bool KeyMatchesSortFields(NavKey key, IList<NavSortInfo> sortFields, out bool descendingFound)
		{
			descendingFound = false;
			if (sortFields.Count > key.Fields.Count)
				return false;
			for (var i = 0; i < sortFields.Count; ++i)
			{
				if (sortFields[i].Descending)
					descendingFound = true;
				if (descendingFound || !sortFields[i].Field.Equals(key.Fields[i]))
					return false;
			}
			return true;
		}

		/// <summary>
		/// The key must list the sum field among its sum index fields and contain the field of
		/// every filter.
		/// </summary>
		private bool IsValidSumKey(NavFieldInfo field, NavKey key, IEnumerable<NavFilterInfo<string>> filters)
		{
			return key.SumIndexFields.Contains(field) && filters.All(filter => key.Fields.Contains(filter.Field));
		}

		/// <summary>
		/// Dimension filters on the link table become nested dimension link filters; other filters
		/// stay as plain filters on the link.
		/// </summary>
		private void AddLinkTableFilters(LinkFilterInfo linkFilterInfo, NavTableInfo linkTable, NavLinkFilter linkFilter)
		{
			foreach (var filter in linkFilterInfo.StringFilters)
			{
				var field = this.FindField(linkTable, filter.Field);
				if (field.Class == NavFieldClass.Dimension)
				{
					var dimFilter = this.ConvertDimFilter(linkTable, field.Name, filter.Value);
					linkFilter.NestedLinks.Add(dimFilter);
				}
				else
				{
					linkFilter.Filters.Add(new NavFilterInfo<string>(field, filter.Value));
				}
			}
		}

		/// <summary>
		/// Matches by query Id; the first flow field with that Id wins.
		/// </summary>
		private bool TryFindFlowField(IEnumerable<NavFlowFieldInfo> flowFields, string field, out NavFlowFieldInfo flowField)
		{
			flowField = null;
			foreach (var flowFieldInfo in flowFields)
			{
				if (flowFieldInfo.Id == field)
				{
					flowField = flowFieldInfo;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Matches by query Id and returns a new FormulaField-class field carrying the formula's
		/// name.
		/// </summary>
		private bool TryFindFormulaField(IEnumerable<SpecialFieldInfo> formulaFields, string field, out NavFieldInfo fieldInfo)
		{
			fieldInfo = null;
			foreach (var formulaFieldInfo in formulaFields)
			{
				if (formulaFieldInfo.Id == field)
				{
					fieldInfo = new NavFieldInfo(formulaFieldInfo.Name, NavFieldClass.FormulaField);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Every link filter must be a dimension filter whose code equals "@@" plus the field name
		/// (compared upper-cased) and whose value is a wildcard filter. An empty list passes.
		/// </summary>
		private bool LinkFiltersValidForSmartLookup(List<NavLinkFilter> filters, NavFieldInfo field)
		{
			foreach (var linkFilter in filters)
			{
				if (linkFilter.DimRelation == null || linkFilter.DimRelation.DimCode.ToUpper() != "@@" + field.Name.ToUpper() || !linkFilter.DimRelation.DimValue.IsWildcardFilter())
					return false;
			}
			return true;
		}

		/// <summary>
		/// Every string filter must be empty or a wildcard; an empty list passes.
		/// </summary>
		private bool StringFiltersValidForSmartLookup(List<NavFilterInfo<string>> filters)
		{
			foreach (var filter in filters)
			{
				if (!filter.Value.IsWildcardFilter() && !string.IsNullOrEmpty(filter.Value))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Takes the captions either from JSON enum values or from a comma-separated list, trims
		/// them, and drops repeats while keeping their order. Example: " ,Open,Open" gives "" and
		/// "Open". Rows are ordered only when this field is sorted ascending or descending.
		/// </summary>
		private object[,] SmartOptionLookup(FilterSet filters, NavFieldInfo smartLookupField)
		{
			var uniqueValues = new List<string>();
			if (smartLookupField.OptionStringCaption.IsValidJson())
			{
				var options = smartLookupField.OptionStringCaption.GetEnumValues().Select(caption => caption.Value);
				foreach (var option in options)
				{
					if (!uniqueValues.Contains(option.Trim()))
						uniqueValues.Add(option.Trim());
				}
			}
			else
			{
				var options = smartLookupField.OptionStringCaption.Split(',');
				foreach (var option in options)
				{
					if (!uniqueValues.Contains(option.Trim()))
						uniqueValues.Add(option.Trim());
				}
			}

			var lookupRows = from val in uniqueValues select new object[] { val };

			if (filters.SortFields.Contains(new NavSortInfo(smartLookupField)))
				lookupRows = lookupRows.OrderBy(value => value[0]);
			else if (filters.SortFields.Contains(new NavSortInfo(smartLookupField, true)))
				lookupRows = lookupRows.OrderByDescending(value => value[0]);

			return base.LookupToArray(lookupRows.ToList(), 1);
		}

		/// <summary>
		/// Reads the unique values of field "2" in table 349 where field "1" equals the dimension
		/// name, sorted descending only when requested.
		/// </summary>
		private object[,] SmartAdvancedDimensionLookup(FilterSet filters, NavFieldInfo smartLookupField)
		{
			var smartLookupQuery = new QueryInfo(QueryTypes.SelectUnique, 349.ToString(), 2.ToString());
			smartLookupQuery.StringFilters.Add(1.ToString(), smartLookupField.Name);
			if (filters.SortFields.Contains(new NavSortInfo(smartLookupField, true)))
				smartLookupQuery.SortFields.Add(2.ToString(), SortTypes.Descending);
			var lookupRows = from value in this.QueryValues(smartLookupQuery) select new object[] { value };
			return base.LookupToArray(lookupRows.ToList(), 1);
		}

		/// <summary>
		/// Maps a field type to a fixed table and field of that type, so filters on flow and calc
		/// fields can be parsed and matched as that type. Types not listed return false.
		/// </summary>
		private bool TryFindMatchingField(NavFieldType fieldType, ref int tableNumber, ref int fieldNumber)
		{
			switch (fieldType)
			{
				case NavFieldType.BigInteger:
					tableNumber = 405; // Session
					fieldNumber = 1; // Session ID
					return true;

				case NavFieldType.Boolean:
					tableNumber = 15; // G/L Account
					fieldNumber = 14; // [Direct Posting]
					return true;

				case NavFieldType.OemCode:
				case NavFieldType.Code:
					tableNumber = 363; // Change Log Setup (Field)
					fieldNumber = 9; // [Field Caption]
					return true;

				case NavFieldType.Date:
					tableNumber = 17; // G/L Entry
					fieldNumber = 4; // [Posting Date]
					return true;

				case NavFieldType.DateFormula:
					tableNumber = 27; // Item
					fieldNumber = 33; // [Lead Time Calculation]
					return true;

				case NavFieldType.DateTime:
					tableNumber = 405; // Session
					fieldNumber = 2; // [Login Datetime]
					return true;

				case NavFieldType.Decimal:
					tableNumber = 17; // G/L Entry
					fieldNumber = 17; // [Debit Amount]
					return true;

				case NavFieldType.Duration:
					tableNumber = 2000000009;
					fieldNumber = 29;
					return true;

				case NavFieldType.GUID:
					tableNumber = 472; // Job Queue Entry
					fieldNumber = 1; // [ID]
					return true;

				case NavFieldType.Integer:
					tableNumber = 15; // G/L Account
					fieldNumber = 19; // [No. of G/L Entries]
					return true;

				case NavFieldType.Option:
					tableNumber = 15; // G/L Account
					fieldNumber = 4; // [Income/Balance]
					return true;

				case NavFieldType.RecordID:
					tableNumber = 472; // Job Queue Entry
					fieldNumber = 15; // [Record ID to Process]
					return true;

				case NavFieldType.TableFilter:
					tableNumber = 2000000005; // Change Log Entry
					fieldNumber = 11; // [Filter]
					return true;

				case NavFieldType.OemText:
				case NavFieldType.Text:
					tableNumber = 15; // G/L Account
					fieldNumber = 34; // [Search Name]
					return true;

				case NavFieldType.Time:
					tableNumber = 2000000009;
					fieldNumber = 5;
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Returns true when a relation for the table already existed or was just created, and
		/// false for a null table, a table without a dimension table, or a relation that could not
		/// be built. The check and the add happen under one write lock, so only one relation is
		/// stored per table.
		/// </summary>
		private bool AddDimRelation(NavTableInfo sourceTable)
		{
			var alreadyMatched = false;
			if (sourceTable != null)
			{
				using (this.DimRelations.EnterWriteLock())
				{
					alreadyMatched = this.DimRelations.ContainsKey(sourceTable.Number);
					if (!alreadyMatched)
					{
						if (this.TryGetDimTable(sourceTable, out var dimTable))
						{
							if (NavDimRelation.TryCreateNavDimRelation(sourceTable, dimTable, out var dimRelation))
							{
								this.DimRelations.Add(sourceTable.Number, dimRelation);
								alreadyMatched = true;
							}
						}
					}
				}
			}
			return alreadyMatched;
		}

		/// <summary>
		/// A DateTime is converted to UTC, and ToUniversalTime treats an unspecified kind as local
		/// time. A string that parses as a date is converted the same way. Any other value is
		/// returned unchanged.
		/// </summary>
		private object FieldDataToUniversal(object fieldData)
		{
			if (fieldData is DateTime)
			{
				fieldData = ((DateTime)fieldData).ToUniversalTime();
			}
			else
			{
				if (DateTime.TryParse(fieldData as string, out var dateTime))
					fieldData = dateTime.ToUniversalTime();
			}
			return fieldData;
		}

		/// <summary>
		/// Changes the matching arrays in place, ANDing the access filter into every element.
		/// Example: ["A", "B"] with X gives ["(A)&amp;(X)", "(B)&amp;(X)"] after each value is
		/// parsed.
		/// </summary>
		private bool TryAddSecurityFilter(IEnumerable<FilterInfo<string[]>> arrayFilters, NavFieldInfo filterField, string filter)
		{
			if (arrayFilters == null)
				return false;

			var found = false;

			var matchingArrayFilters = arrayFilters.Where(f => f.Field.Equals(filterField)).Select(f => f.Value);

			foreach (var matchingArrayFilterValue in matchingArrayFilters)
			{
				for (var i = 0; i < matchingArrayFilterValue.Length; ++i)
					matchingArrayFilterValue[i] = this.AppendSecurityFilter(filterField, matchingArrayFilterValue[i], filter);
				found = true;
			}

			return found;
		}

		/// <summary>
		/// Changes every string filter on the field in place; returns false when the list is null
		/// or has no filter on the field.
		/// </summary>
		private bool TryAddSecurityFilter(IEnumerable<FilterInfo<string>> stringFilters, NavFieldInfo filterField, string filter)
		{
			if (stringFilters == null)
				return false;

			var found = false;
			var matchingStringFilters = stringFilters.Where(f => f.Field.Equals(filterField));

			foreach (var matchingStringFilter in matchingStringFilters)
			{
				matchingStringFilter.Value = this.AppendSecurityFilter(filterField, matchingStringFilter.Value, filter);
				found = true;
			}

			return found;
		}

		/// <summary>
		/// The user's filter is parsed first. An empty result leaves only the access filter;
		/// otherwise the result is "(user)&amp;(access)".
		/// </summary>
		private string AppendSecurityFilter(NavFieldInfo filterField, string userFilter, string userAccessFilter)
		{
			var parsedUserFilter = this.FilterParser.Parse(new NavFilterInfo<string>(filterField, userFilter));
			if (!string.IsNullOrEmpty(parsedUserFilter))
				return $"({parsedUserFilter})&({userAccessFilter})";
			return userAccessFilter;
		}

		/// <summary>
		/// Both literals must resolve to option indexes. Example: if "Released" resolves to 1,
		/// comparing it with "0" gives 1.
		/// </summary>
		private bool TryCompareOptionLiterals(NavFieldInfo field, string filter1, string filter2, out int result)
		{
			if (this.TryGetOptionIndex(field, filter1, out var index1) && this.TryGetOptionIndex(field, filter2, out var index2))
			{
				result = index1.CompareTo(index2);
				return true;
			}
			result = 0;
			return false;
		}

		/// <summary>
		/// A number is taken as the index directly, without checking it against the option list;
		/// any other text is looked up by NavFilterParser.TryFindOptionIndex.
		/// </summary>
		private bool TryGetOptionIndex(NavFieldInfo field, string literal, out ushort index)
		{
			return ushort.TryParse(literal, out index) || NavFilterParser.TryFindOptionIndex(literal, field, out index);
		}

		/// <summary>
		/// Applies only to tables not listed in TablesWithoutDimensions, with a dimension code that
		/// has a global mapping. Sum use of such a field throws InvalidSumFieldException rather
		/// than returning false.
		/// </summary>
		private bool TryFindGlobalDimensionField(NavTableInfo table, string field, bool requireNumeric, out NavFieldInfo fieldInfo)
		{
			NavFieldInfo dimensionField;
			if ((!NavTables.TablesWithoutDimensions.Contains(table.Number) &&
				this.NavSchema.Dimensions.TryGetValue(field, out dimensionField) &&
				this.NavSchema.GlobalDimensions.TryGetValue(dimensionField.Name, out NavGlobalDimension globalField)))
			{
				if (!requireNumeric)
					return table.NavFields.TryGetSchemaObject(globalField.Name, out fieldInfo);

				throw new InvalidSumFieldException(field);
			}

			fieldInfo = null;
			return false;
		}

		/// <summary>
		/// For each active rule code, the method reads the effective date and the rule's user
		/// lines. When the rule applies to the user, it adds each (business object, filter) line of
		/// the rule to the mapped table fields. Business objects are read once, only after the
		/// first rule that applies.
		/// </summary>
		private NavTableFilterDictionary LoadUserAccessFilters(string currentUser)
		{
			// Changing value of "CurrentUser" to use "Environment.UserName" won't work if we are using SQL Jet (which we are) or if the Nav Prefetched columns are not current.

			// Load Business objects
			NavigatorBusinessObjects businessObjects = null;

			// Load access filters
			var userAccessFilters = new NavTableFilterDictionary();

			var userAccessRuleCodes = this.GetUserAccessRuleCodes(currentUser);
			foreach (string code in userAccessRuleCodes)
			{
				var effectiveDate = this.GetEffectiveDate(code);
				var userRuleLines = this.GetUserRuleLines(code, effectiveDate);
				var ruleApplies = this.RuleAppliesToCurrentUser(currentUser, userRuleLines);
				if (ruleApplies)
				{
					// Only once we know the rule applies, let's load business objects if we haven't already
					if (businessObjects == null)
						businessObjects = this.LoadNavigatorBusinessObjects();

					var filterRuleLines = this.GetFilterRuleLines(code, effectiveDate);
					foreach (string line in filterRuleLines)
					{
						var key = RecordKey.Parse(line);
						var businessObject = key.Fields[0].Value;
						var filter = key.Fields[1].Value;
						this.LoadBusinessObjectFilters(userAccessFilters, businessObjects, businessObject, filter);
					}
				}
			}

			return userAccessFilters;
		}

		/// <summary>
		/// Reads code and line number pairs from table 37001003, then the table and field mappings
		/// of each one. Objects without mappings are left out. A line number that is not an integer
		/// makes int.Parse throw.
		/// </summary>
		private NavigatorBusinessObjects LoadNavigatorBusinessObjects()
		{
			var ret = new NavigatorBusinessObjects();
			if (this.NavSchema.Tables.Contains(37001003) &&
				this.NavSchema.Tables.Contains("Navigator to Jet Bus Objects"))
			{
				var businessObjectLines = this.GetBusinessObjectLines();

				foreach (string line in businessObjectLines)
				{
					var codeKey = RecordKey.Parse(line);
					var objectCode = codeKey.Fields[0].Value;
					var lineNo = int.Parse(codeKey.Fields[1].Value);

					var fieldMappings = new NavigatorFieldMappings();
					foreach (string mappingLine in this.GetBusinessObjectMappings(objectCode, lineNo))
					{
						var fieldKey = RecordKey.Parse(mappingLine);
						var tableNumber = fieldKey.Fields[0].Value;
						var fieldNumber = fieldKey.Fields[1].Value;
						fieldMappings[tableNumber] = fieldNumber;
					}

					if (fieldMappings.Count > 0)
						ret[objectCode] = fieldMappings;
				}
			}

			return ret;
		}

		/// <summary>
		/// A positive number queries mappings of object type "dimension" by that number; otherwise
		/// it queries type "code" by the code.
		/// </summary>
		private object[] GetBusinessObjectMappings(string code, int dimension)
		{
			var codeValue = code;
			var objectType = "code";
			if (dimension > 0)
			{
				codeValue = dimension.ToString();
				objectType = "dimension";
			}

			ILimitableQuery lineQuery = new QueryInfo(QueryTypes.IndexedRecords, "Navigator to Jet Bus Objects") { ApplyDefaultSort = false };
			lineQuery.Fields.Add(NavTables.BusinessObjectMappings.Fields.TableNo.ToString());
			lineQuery.Fields.Add(NavTables.BusinessObjectMappings.Fields.FieldNo.ToString());
			lineQuery.StringFilters.Add(NavTables.BusinessObjectMappings.Fields.ObjectType.ToString(), objectType);
			lineQuery.StringFilters.Add(NavTables.BusinessObjectMappings.Fields.BusinessObject.ToString(), codeValue);

			return this.QueryRecords(lineQuery);
		}

		private object[] GetBusinessObjectLines()
		{
			ILimitableQuery lineQuery = new QueryInfo(QueryTypes.IndexedRecords, 37001003.ToString()) { ApplyDefaultSort = false };
			lineQuery.Fields.Add(1.ToString());
			lineQuery.Fields.Add(5.ToString());
			return this.QueryRecords(lineQuery);
		}

		/// <summary>
		/// An unknown business object adds nothing. A mapped table or field that does not exist
		/// becomes NavigatorBusinessObjectMappingInvalidException naming the object, and each table
		/// gets a filter collection on first use.
		/// </summary>
		private void LoadBusinessObjectFilters(NavTableFilterDictionary userAccessFilters, NavigatorBusinessObjects businessObjects, string businessObject, string filter)
		{
			if (businessObjects.TryGetFieldMappings(businessObject, out var fieldMappings))
			{
				foreach (var tableNumber in fieldMappings.Tables)
				{
					NavTableInfo table;
					NavStringFilterCollection tableFilters;
					NavFieldInfo objField;

					try
					{
						table = (NavTableInfo)this.NavSchema.Tables[tableNumber];
					}
					catch (InvalidTableException ex)
					{
						throw new NavigatorBusinessObjectMappingInvalidException(businessObject, ex);
					}

					if (!userAccessFilters.TryGetFilters(table, out tableFilters))
					{
						tableFilters = new NavStringFilterCollection();
						userAccessFilters[table] = tableFilters;
					}
					var fieldNumber = fieldMappings[tableNumber];

					try
					{
						objField = table.NavFields[fieldNumber];
					}
					catch (InvalidFieldException ex)
					{
						throw new NavigatorBusinessObjectMappingInvalidException(businessObject, ex);
					}
					AddUserAccessFilter(tableFilters, objField, filter);
				}
			}
		}

		/// <summary>
		/// A second filter on the same field is ORed with the first: "(A)|(B)".
		/// </summary>
		private void AddUserAccessFilter(NavStringFilterCollection userAccessFilters, NavFieldInfo filterField, string filter)
		{
			var existingFilter = userAccessFilters.FirstOrDefault(f => f.Field.Equals(filterField));
			if (existingFilter != null)
				existingFilter.Value = $"({existingFilter.Value})|({filter})";
			else
				userAccessFilters.Add(new NavFilterInfo<string>(filterField, filter));
		}

		/// <summary>
		/// A rule without user lines applies to everyone. Otherwise table 91 is counted with field
		/// 1 limited to the current user (ANDed with the last USERID value, e.g. "U&amp;(U|V)") and
		/// with any group and level values on fields 37001006 and 37001003. Any match means the
		/// rule applies.
		/// </summary>
		private bool RuleAppliesToCurrentUser(string currentUser, object[] userRuleLines)
		{
			var ret = true;
			if (userRuleLines.Length > 0)
			{
				string userFilter = null;
				var checkUserGroups = new QueryInfo(QueryTypes.Count, 91.ToString());
				foreach (string line in userRuleLines)
				{
					var key = RecordKey.Parse(line);
					var ruleType = key.Fields[0].Value;
					var ruleValue = key.Fields[1].Value;
					if (ruleType == "USERID")
					{
						userFilter = ruleValue;
					}
					else if (ruleType == "USERGROUP")
					{
						checkUserGroups.StringFilters.Add(37001006.ToString(), ruleValue);
					}
					else if (ruleType == "USERLEVEL")
					{
						checkUserGroups.StringFilters.Add(37001003.ToString(), ruleValue);
					}
				}

				userFilter = userFilter == null ? currentUser : $"{currentUser}&({userFilter})";
				checkUserGroups.StringFilters.Add(1.ToString(), userFilter);
				ret = this.QueryCount(checkUserGroups) > 0;
			}
			return ret;
		}

		/// <summary>
		/// Reads fields "5" and "6" of the "UserAccess" lines for this rule code and effective
		/// date.
		/// </summary>
		private object[] GetFilterRuleLines(string code, string effectiveDate)
		{
			ILimitableQuery lineQuery = new QueryInfo(QueryTypes.IndexedRecords, 37001001.ToString()) { ApplyDefaultSort = false };
			lineQuery.Fields.Add(5.ToString());
			lineQuery.Fields.Add(6.ToString());
			lineQuery.StringFilters.Add(1.ToString(), "UserAccess");
			lineQuery.StringFilters.Add(2.ToString(), code);
			lineQuery.StringFilters.Add(3.ToString(), effectiveDate);
			return this.QueryRecords(lineQuery);
		}

		/// <summary>
		/// Reads fields "5" and "6" of the "General" lines of type USERID, USERGROUP or USERLEVEL
		/// for this rule code and effective date.
		/// </summary>
		private object[] GetUserRuleLines(string code, string effectiveDate)
		{
			ILimitableQuery lineQuery = new QueryInfo(QueryTypes.IndexedRecords, 37001001.ToString()) { ApplyDefaultSort = false };
			lineQuery.Fields.Add(5.ToString());
			lineQuery.Fields.Add(6.ToString());
			lineQuery.StringFilters.Add(1.ToString(), "General");
			lineQuery.StringFilters.Add(5.ToString(), "USERID|USERGROUP|USERLEVEL");
			lineQuery.StringFilters.Add(2.ToString(), code);
			lineQuery.StringFilters.Add(3.ToString(), effectiveDate);
			return this.QueryRecords(lineQuery);
		}

		/// <summary>
		/// Returns the unique codes whose fields "5" and "10" are true, whose field "160" matches
		/// "''|{currentUser}", and whose field "2" is not after today.
		/// </summary>
		private object[] GetUserAccessRuleCodes(string currentUser)
		{
			ILimitableQuery codeQuery = new QueryInfo(QueryTypes.SelectUnique, 37001000.ToString()) { ApplyDefaultSort = false };
			codeQuery.Fields.Add(1.ToString());
			codeQuery.StringFilters.Add(5.ToString(), true.ToString());
			codeQuery.StringFilters.Add(10.ToString(), true.ToString());
			codeQuery.StringFilters.Add(160.ToString(), $"''|{currentUser}");
			codeQuery.StringFilters.Add(2.ToString(), $"..{DateTime.Today}");
			return this.QueryValues(codeQuery);
		}

		/// <summary>
		/// Reads field "2" of the record that QueryTypes.LastRecord returns under a descending sort
		/// on that field. A DateTime is formatted as a date, other non-empty values are used as
		/// text, and no value gives "''".
		/// </summary>
		private string GetEffectiveDate(string code)
		{
			var effectiveDateField = 2.ToString();

			IIndexableQuery effectiveDateQuery = new QueryInfo(QueryTypes.LastRecord, 37001000.ToString());
			effectiveDateQuery.Fields.Add(effectiveDateField);
			effectiveDateQuery.StringFilters.Add(1.ToString(), code);
			effectiveDateQuery.SortFields.Add(effectiveDateField, SortTypes.Descending);

			var currentValue = this.QueryValue(effectiveDateQuery);
			if (currentValue is DateTime time)
				return time.DateToString();
			var currentValueStr = Convert.ToString(currentValue);
			if (!string.IsNullOrEmpty(currentValueStr))
				return currentValueStr;
			return "''";
		}

		/// <summary>
		/// Uses the configured user id unless Windows authentication is on, in which case it uses
		/// the process's Windows user name.
		/// </summary>
		protected virtual string GetCurrentUserName()
		{
			if (!(bool)Info.WindowsAuthentication)
				return (string)Info.UserId;
			else
				return Environment.UserName;
		}

		#endregion

		#region Request Handlers

		/// <summary>
		/// The request handlers share one pattern: remember the state, open the connection and
		/// company, load, and close only if the connection was closed before. For each table this
		/// one subscribes the table's own lazy loads, sets the favorite flag, and reports progress
		/// as index out of totalCount.
		/// </summary>
		private void HandleTablesRequested(object sender, ItemsRequestedEventArgs<List<TableInfo>> e)
		{
			var restore = State;
			this.Open();
			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				var tables = this.LoadTables(out var totalCount);
				var index = 0;
				while (tables.MoveNext())
				{
					var table = tables.Current;
					table.FieldsRequested += this.HandleFieldsRequested;
					table.DimensionFieldsRequested += this.HandleDimensionFieldsRequested;
					table.PrimaryKeyRequested += this.HandlePrimaryKeyRequested;
					table.KeysRequested += this.HandleKeysRequested;
					table.IsFavorite = this.IsFavorite(table);
					e.Items.Add(table);
					++index;
					var progressEventArgs = new ItemsRequestedEventArgs<List<SchemaObjectInfo>>(index, totalCount);
					e.OnItemsLoadingProgressRequested(progressEventArgs);
				}
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		/// <summary>
		/// Dimension codes become Code fields numbered -1, -2 and so on, so they never clash with
		/// real field numbers and BuildRecordKeyField identifies them by name.
		/// </summary>
		private void HandleDimensionsRequested(object sender, ItemsRequestedEventArgs<List<NavFieldInfo>> e)
		{
			var restore = State;
			this.Open();
			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				var dummyNumber = -1;
				foreach (var dimCode in this.LoadDimensionCodes())
				{
					var field = new NavFieldInfo(dummyNumber--, dimCode.Code, dimCode.Caption, NavFieldType.Code, NavFieldClass.Dimension) { DropFormat = NavSchemaObjectDropFormat.Caption };
					e.Items.Add(field);
				}
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		/// <summary>
		/// Loads the access filters of the user named in the request.
		/// </summary>
		private void HandleUserAccessFiltersRequested(object sender, UserAccessFiltersRequestedEventArgs e)
		{
			var restore = State;
			this.Open();
			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				e.AccessFilters = this.LoadUserAccessFilters(e.User);
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		/// <summary>
		/// Appends "&lt;&gt;" plus the closing-date prefix and date for each closing date, joined
		/// by "&amp;", to whatever text the request already holds. Example with dates D1 and D2 and
		/// prefix P: "&lt;&gt;PD1&amp;&lt;&gt;PD2".
		/// </summary>
		private void HandleExcludeClosingDatesFilterRequested(object sender, ExcludeClosingDatesFilterRequestedEventArgs e)
		{
			var restore = State;
			this.Open();
			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				var closingDates = this.LoadClosingDates(out var closingDatePrefix);
				if (closingDates.Count > 0)
				{
					var excludeClosingDatesFilterValue = $"<>{closingDatePrefix}";
					e.ExcludeClosingDatesFilter = e.ExcludeClosingDatesFilter + excludeClosingDatesFilterValue + closingDates[0].DateToString();
					for (var i = 1; i < closingDates.Count; ++i)
					{
						e.ExcludeClosingDatesFilter = e.ExcludeClosingDatesFilter + "&" + excludeClosingDatesFilterValue;
						e.ExcludeClosingDatesFilter = e.ExcludeClosingDatesFilter + closingDates[i].DateToString();
					}
				}
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		/// <summary>
		/// Answers the parser from the current company's schema, so the closing dates are loaded
		/// through the schema's own request.
		/// </summary>
		private void FilterParser_ExcludeClosingDatesFilterRequested(object sender, ExcludeClosingDatesFilterRequestedEventArgs e)
		{
			e.ExcludeClosingDatesFilter = this.NavSchema.ExcludeClosingDatesFilter;
		}

		/// <summary>
		/// The first global dimension with a given code wins; later duplicates are skipped.
		/// </summary>
		private void HandleGlobalDimensionsRequested(object sender, ItemsRequestedEventArgs<Dictionary<string, NavGlobalDimension>> e)
		{
			var restore = State;
			this.Open();
			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				foreach (var globalDimension in this.LoadGlobalDimensions())
				{
					if (!e.Items.ContainsKey(globalDimension.Code))
						e.Items.Add(globalDimension.Code, globalDimension);
				}
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		/// <summary>
		/// Any failure clears the accounts loaded so far, so totaling account filters fall back to
		/// their own text instead of throwing.
		/// </summary>
		private void HandleTotalingAccountsRequested(object sender, ItemsRequestedEventArgs<Hashtable> e)
		{
			var restore = State;
			this.Open();
			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				var totalingAccounts = this.LoadTotalingAccounts();

				foreach (var totalingAccount in totalingAccounts)
				{
					e.Items[totalingAccount.Key] = totalingAccount.Value;
				}
			}
			catch
			{
				e.Items.Clear();
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		/// <summary>
		/// Failures are only logged, so e.Data keeps whatever value it had before.
		/// </summary>
		private void HasBusinessUnitsRequested(object sender, global::GartaDex.EventArgs<bool> e)
		{
			var restore = State;
			this.Open();
			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				e.Data = this.LoadHasBusinessUnits();
			}
			catch (Exception ex)
			{
				JetLogger.Instance.Log(ex);
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		/// <summary>
		/// Tables with IsConfigureAIAuthorAssist set force a Reopen instead of Open before loading.
		/// Each field gets its favorite flag, and progress is reported as index out of totlaCount.
		/// </summary>
		private void HandleFieldsRequested(object sender, ItemsRequestedEventArgs<List<FieldInfo>> e)
		{
			if (sender == null)
				throw new ArgumentNullException(nameof(sender));
			if (!(sender is NavTableInfo))
				throw new ArgumentException("A Jet.Data.Nav.NavTableInfo object was expected.");
			var table = sender as NavTableInfo;

			var restore = this.State;

			if (table.IsConfigureAIAuthorAssist)
				this.Reopen();
			else
				this.Open();

			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				var fields = this.LoadFields(table, out var totlaCount);
				var index = 0;
				while (fields.MoveNext())
				{
					fields.Current.IsFavorite = this.IsFavorite(table, fields.Current);
					e.Items.Add(fields.Current);
					++index;
					var progressEventArgs = new ItemsRequestedEventArgs<List<SchemaObjectInfo>>(index, totlaCount);
					e.OnItemsLoadingProgressRequested(progressEventArgs);
				}
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		/// <summary>
		/// Offers dimension fields only when the table has a dimension relation, adding one if
		/// needed. Each distinct dimension is copied with the table's favorite flag and is skipped
		/// when the table already has a field with that name or caption. A BelroTiaException
		/// becomes AdvancedDimensionsLoadException.
		/// </summary>
		private void HandleDimensionFieldsRequested(object sender, ItemsRequestedEventArgs<List<FieldInfo>> e)
		{
			if (sender == null)
				throw new ArgumentNullException(nameof(sender));
			if (!(sender is NavTableInfo table))
				throw new ArgumentException("A Jet.Data.Nav.NavTableInfo object was expected.");

			var restore = State;
			this.Open();
			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				if (this.AddDimRelation(table))
				{
					foreach (var field in this.NavSchema.Dimensions.Values.Distinct())
					{
						var imapt = new NavFieldInfo(field.Number, field.Name, field.Caption, field.Type, field.Class, field.Length, field.Enabled)
						{
							IsFavorite = this.IsFavorite(table, field)
						};
						// The drop format is copied only when Info asks for captions; otherwise
						// the copy keeps its default.
						if (Info.DropFormat == NavSchemaObjectDropFormat.Caption)
						{
							imapt.DropFormat = (NavSchemaObjectDropFormat)Info.DropFormat;
						}
						if (!table.Fields.Contains(imapt.Name) && !table.Fields.Contains(imapt.Caption))
						{
							e.Items.Add(imapt);
						}
					}
				}
			}
			catch (BelroTiaException ex)
			{
				throw new AdvancedDimensionsLoadException(ex);
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		/// <summary>
		/// Adds the table's primary key field names in the order LoadPrimaryKey yields them.
		/// </summary>
		private void HandlePrimaryKeyRequested(object sender, ItemsRequestedEventArgs<FieldCollection> e)
		{
			var restore = State;
			var navTable = sender as NavTableInfo;
			if (navTable is null)
				throw new ArgumentException("A Jet.Data.Nav.NavTableInfo was expected.");

			this.Open();
			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				var pkFields = this.LoadPrimaryKey(navTable.Number);
				while (pkFields.MoveNext())
				{
					e.Items.Add(pkFields.Current);
				}
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		private void HandleKeysRequested(object sender, ItemsRequestedEventArgs<List<NavKey>> e)
		{
			var restore = State;
			var navTable = sender as NavTableInfo;
			if (navTable is null)
				throw new ArgumentException("A Jet.Data.Nav.NavTableInfo was expected.");

			this.Open();
			if (string.IsNullOrEmpty(this.CurrentCompany))
				this.OpenCompany();

			try
			{
				this.AddKeys(e.Items, this.LoadKeys(navTable));
			}
			finally
			{
				if (restore == DataSourceState.Closed)
					this.Close();
			}
		}

		private void AddKeys(IList<NavKey> keys, NavKey[] toAdd)
		{
			foreach (var key in toAdd)
			{
				keys.Add(key);
			}
		}

		#endregion

		#region Abstract Methods
		/// <summary>
		/// Contract for subclasses: LoadTables and LoadFields also return a total used only for
		/// progress. TryGetDimTable and FilterMatchesBlanks serve the dimension relations.
		/// LoadTotalingAccounts returns (account id, filter text) pairs that ConvertQueryFilters
		/// uses.
		/// </summary>
		protected abstract IEnumerator<NavTableInfo> LoadTables(out int totalCount);

		protected abstract IEnumerable<DimCode> LoadDimensionCodes();

		protected abstract IEnumerator<NavFieldInfo> LoadFields(NavTableInfo tableInfo, out int totalCount);
		protected abstract IEnumerator<string> LoadPrimaryKey(int tableNumber);

		protected abstract NavKey[] LoadKeys(NavTableInfo table);

		protected abstract List<DateTime> LoadClosingDates(out string closingDatePrefix);

		protected abstract IEnumerable<NavGlobalDimension> LoadGlobalDimensions();

		protected abstract bool TryGetDimTable(NavTableInfo sourceTable, out NavTableInfo dimTable);

		protected abstract bool FilterMatchesBlanks(NavTableInfo table, NavFieldInfo field, string filter);

		protected abstract IEnumerable<KeyValuePair<string, string>> LoadTotalingAccounts();

		#endregion

		/// <summary>
		/// Hides the base Info with the typed object. The setter updates the base and myInfo
		/// together so both always see the same info.
		/// </summary>
		public new NavDataSourceInfoBase Info
		{
			get { return this.myInfo; }
			set
			{
				base.Info = value;
				this.myInfo = value;
			}
		}

		/// <summary>
		/// Copies the delegate first, so a handler removed during the call cannot cause a null
		/// invocation.
		/// </summary>
		protected virtual void OnCentralizedTableDetailsRequested(LoadCentralizedTableDetailsEventArgs e)
		{
			var handler = this.CentralizedTableDetailsRequested;

			handler?.Invoke(this, e);
		}

		protected virtual void OnCentralizedDrilldownFormRequested(Shared.Nav.DrilldownFormRequestedEventArgs e)
		{
			var handler = this.CentralizedDrilldownFormRequested;

			handler?.Invoke(this, e);
		}
	}
}
