/*
 * Builds SQL text for an ADO data source: it quotes, qualifies and aliases tables and fields,
 * formats literals and LIKE patterns, and caches parsed filter strings. The dialect strings come
 * from a literals object fetched lazily through the LiteralsRequested event, and data views are
 * fetched the same way through DataViewsRequested. Each is requested on first read under its own
 * lock and kept afterwards. Subclasses supply field creation, literal formatting and Unicode
 * detection, and may override casting, trimming, aliasing and table qualification. The parsed
 * filter cache is emptied whenever trimming, blank-null matching or any literal changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Telrirex.Data.Shared.Ado;
using GartaDex;

namespace Telrirex.Data.Ado
{
	internal abstract class AdoDataSourceSchema : DataSourceSchema
	{
		#region Constructors

		/// <summary>
		/// caseSensitive fixes how CreateTableDictionary compares table names, and it cannot change
		/// later.
		/// </summary>
		protected AdoDataSourceSchema(bool caseSensitive, bool isSqliteSchema = false)
		{
			CaseSensitive = caseSensitive;
			IsSqliteSchema = isSqliteSchema;
		}

		#endregion

		#region Events

		/// <summary>
		/// Raised on the first read of Literals; a handler must put the literals in Items, which
		/// are then kept for later reads.
		/// </summary>
		public event EventHandler<ItemsRequestedEventArgs<AdoDataSourceSchemaLiterals>> LiteralsRequested;

		/// <summary>
		/// Raised on the first read of DataViews; if no handler sets Items, myDataViews stays null
		/// and the next read raises it again.
		/// </summary>
		public event EventHandler<ItemsRequestedEventArgs<NlDataViewCollection>> DataViewsRequested;

		protected virtual void OnDataViewsRequested(ItemsRequestedEventArgs<NlDataViewCollection> e)
		{
			DataViewsRequested?.Invoke(this, e);
		}

		#endregion

		#region Fields

		private AdoDataSourceSchemaLiterals myLiterals;

		/// <summary>
		/// Cache of parsed filter text, keyed by every input that shapes it; ParsedFilters creates
		/// it on first use.
		/// </summary>
		private LargeDictionary<FilterKey, string> myParsedFilters;

		private bool myTrimTrailingSpaces;

		private bool myBlankMatchesNull;

		private NlDataViewCollection myDataViews;

		#endregion

		#region Properties

		public bool TrimTrailingSpaces
		{
			get => myTrimTrailingSpaces;
			set
			{
				if (myTrimTrailingSpaces != value)
				{
					myTrimTrailingSpaces = value;
					// Filter text cached under the old setting may no longer match, so the cache
					// is emptied; assigning the same value keeps it.
					ParsedFilters.Clear();
				}
			}
		}

		public bool BlankMatchesNull
		{
			get => myBlankMatchesNull;
			set
			{
				if (myBlankMatchesNull != value)
				{
					myBlankMatchesNull = value;
					// Same rule as TrimTrailingSpaces: only a real change empties the cache.
					ParsedFilters.Clear();
				}
			}
		}

		public AdoDataSourceSchemaLiterals Literals
		{
			get
			{
				// Lock-free fast path once loaded; the second check inside the lock stops two
				// threads that both saw null from raising the event twice.
				if (myLiterals != null)
				{
					return myLiterals;
				}

				lock (LiteralsLock)
				{
					if (myLiterals != null)
					{
						return myLiterals;
					}

					var args = new ItemsRequestedEventArgs<AdoDataSourceSchemaLiterals>();
					OnLiteralsRequested(args);

					myLiterals = args.Items;
					// Cached filters may embed the old quoting and wildcard strings, so any later
					// literal change empties the cache.
					myLiterals.LiteralChanged += (sender, eventArgs) => ParsedFilters.Clear();
				}

				return myLiterals;
			}
		}

		public virtual bool SupportsSpecialLinkFilters => false;

		public virtual bool SupportsSpecialLinkFields => false;

		private object LiteralsLock { get; } = new object();

		private bool CaseSensitive { get; }

		public bool IsSqliteSchema { get; }

		/// <summary>
		/// Created lazily, without a lock.
		/// </summary>
		private LargeDictionary<FilterKey, string> ParsedFilters => myParsedFilters ?? (myParsedFilters = new LargeDictionary<FilterKey, string>());

		public NlDataViewCollection DataViews
		{
			get
			{
				if (myDataViews != null)
				{
					return myDataViews;
				}

				lock (DataViewsLock)
				{
					if (myDataViews != null)
					{
						return myDataViews;
					}

					var args = new ItemsRequestedEventArgs<NlDataViewCollection>();
					OnDataViewsRequested(args);
					myDataViews = args.Items;
				}

				return myDataViews;
			}
		}

		private object DataViewsLock { get; } = new object();

		#endregion

		#region Methods

		public abstract FieldInfo CreateField(string name, FieldCategories category);

		/// <summary>
		/// Turns a pattern that uses * and ? into a LIKE pattern. Existing LIKE wildcards are first
		/// swapped for their replacement strings, and only then are * and ? converted; reversing
		/// the order would escape the wildcards just produced. With LikePercent "%" and
		/// LikeUnderscore "_", "a*b?" becomes "a%b_" before FormatString quotes it in Unicode or
		/// plain form by fieldType.
		/// </summary>
		public string FormatLikeString(string filterString, int fieldType)
		{
			var value = filterString;
			value = value.Replace(Literals.LikePercent, Literals.PercentReplacement);
			value = value.Replace(@"*", Literals.LikePercent);

			value = value.Replace(Literals.LikeUnderscore, Literals.UnderscoreReplacement);
			value = value.Replace(@"?", Literals.LikeUnderscore);

			return Literals.FormatString(value, IsUnicodeType(fieldType));
		}

		/// <summary>
		/// Time literals are formatted as SqlDbType.Time whatever the field's own type; all others
		/// use the type from GetFieldType.
		/// </summary>
		public string FormatLiteral(FieldInfo field, string value, bool isTimeLiteral = false)
		{
			if (!isTimeLiteral)
			{
				return FormatLiteral(GetFieldType(field), value);
			}

			return FormatLiteral(Convert.ToInt32(SqlDbType.Time), value);
		}

		public string FormatField(FieldInfo field)
		{
			return FormatField(null, field, FieldFormats.Default);
		}

		public string FormatField(AdoTableInfo table, FieldInfo field)
		{
			return FormatField(table, field, FieldFormats.Qualified);
		}

		/// <summary>
		/// Builds the expression inside out: quoted name, optional table prefix, cast, trim, then
		/// time conversion, so each wrapper encloses the one before. With double-quote quoting,
		/// TrimTrailingSpaces on, a text field and the DB2 trim format, Name becomes RTRIM("Name").
		/// FieldFormats.None returns the bare name with none of these steps.
		/// </summary>
		public string FormatField(AdoTableInfo table, FieldInfo field, FieldFormats format, bool isTimeField = false)
		{
			if (format == FieldFormats.None)
			{
				return field.Name;
			}

			var clause = QuoteIdentifier(field.Name);

			// Qualified with no table behaves like Default.
			if (format == FieldFormats.Qualified && table != null)
			{
				var clone = table.Clone(table.Schema);
				clause = QualifyField(clone, clause);
			}

			clause = CastField(field.Type, clause, field.IsCodeField);
			clause = TrimField(field.Type, clause);

			if (isTimeField)
			{
				clause = string.Format(Literals.ConvertTimeFormatString, clause);
			}

			return clause;
		}

		/// <summary>
		/// An explicit alias overrides the table's own.
		/// </summary>
		public string QualifyTable(AdoTableInfo table, bool appendHints = true, bool isIndexedView = false, string alias = null)
		{
			return QualifyTable(
				table.Catalog,
				table.Schema,
				table.Name,
				alias ?? table.Alias,
				table.Postfix,
				isIndexedView,
				appendHints);
		}

		/// <summary>
		/// Doubles any suffix inside the name so it cannot close the quote early: with [ and ], a]b
		/// becomes [a]]b]. "*" passes through unquoted so it still means all columns.
		/// </summary>
		public string QuoteIdentifier(string identifier)
		{
			if (identifier == "*")
			{
				return identifier;
			}

			var result = new StringBuilder(Literals.QuotePrefix);
			var replacement = identifier;
			if (!string.IsNullOrEmpty(Literals.QuoteSuffix))
			{
				replacement = identifier.Replace(
					Literals.QuoteSuffix,
					Literals.QuoteSuffix + Literals.QuoteSuffix);
			}

			result.Append(replacement);
			result.Append(Literals.QuoteSuffix);

			return result.ToString();
		}

		/// <summary>
		/// Dialects without a row-limit prefix keep this empty default.
		/// </summary>
		public virtual string TopClause(int limit)
		{
			return string.Empty;
		}

		public virtual string CastValue(int fieldType, string value)
		{
			return value ?? throw new ArgumentNullException(nameof(value));
		}

		/// <summary>
		/// The key compares table, table alias, field, format, time flag, filter value and code
		/// flag, so cached text is shared only when all of them agree; parseFilter goes to the
		/// cache's TryAdd with the key.
		/// </summary>
		public string TryAddParsedFilter(AdoTableInfo table, FieldInfo field, FieldFormats fieldFormat, bool isTimeFilter, string filterValue, bool isCodeFilter, Func<string> parseFilter)
		{
			if (field == null)
			{
				throw new ArgumentNullException(nameof(field));
			}

			return ParsedFilters.TryAdd(
				new FilterKey(table, field, fieldFormat, isTimeFilter, filterValue, isCodeFilter),
				parseFilter);
		}

		protected abstract string FormatLiteral(int fieldType, string literal);

		protected abstract bool IsUnicodeType(int fieldType);

		/// <summary>
		/// Table names match ignoring case unless the schema was built case-sensitive; both
		/// comparers use the current culture.
		/// </summary>
		protected override TableDictionary CreateTableDictionary(IEnumerable<TableInfo> tables)
		{
			if (!CaseSensitive)
			{
				return new TableDictionary(tables, StringComparer.CurrentCultureIgnoreCase);
			}

			return new TableDictionary(tables, StringComparer.CurrentCulture);
		}

		protected virtual void OnLiteralsRequested(ItemsRequestedEventArgs<AdoDataSourceSchemaLiterals> e)
		{
			LiteralsRequested?.Invoke(this, e);
		}

		/// <summary>
		/// Wraps a field in the dialect's trim format only while TrimTrailingSpaces is on and the
		/// field type counts as text.
		/// </summary>
		protected virtual string TrimField(int fieldType, string field)
		{
			return !TrimTrailingSpaces || !IsTextType(fieldType)
				? field
				: string.Format(Literals.TrimFormatString, field);
		}

		protected virtual string CastField(int fieldType, string field, bool isCodeField = false)
		{
			return field;
		}

		protected virtual string AliasTable(string table, string alias)
		{
			return table + @" AS " + alias;
		}

		/// <summary>
		/// Table and postfix are quoted as one identifier, and a catalog is added only when a
		/// schema is present. Catalog C, schema S, table T and alias a with bracket quoting give
		/// [C].[S].[T] AS [a]; with no schema the catalog is dropped.
		/// </summary>
		protected virtual string QualifyTable(string catalog, string schema, string table, string alias, string postfix, bool isIndexedView, bool appendHints)
		{
			var result = QuoteIdentifier(table + postfix);
			if (!string.IsNullOrEmpty(schema))
			{
				result = QuoteIdentifier(schema) + @"." + result;
				if (!string.IsNullOrEmpty(catalog))
				{
					result = QuoteIdentifier(catalog) + @"." + result;
				}
			}

			if (!string.IsNullOrEmpty(alias))
			{
				result = AliasTable(result, QuoteIdentifier(alias));
			}

			return result;
		}

		/// <summary>
		/// Prefers the alias, because an aliased table is referenced by its alias; otherwise the
		/// full table name is used, without hints.
		/// </summary>
		private string QualifyField(AdoTableInfo table, string field)
		{
			var result = string.IsNullOrEmpty(table.Alias)
				? QualifyTable(table, false)
				: QuoteIdentifier(table.Alias);

			return result + @"." + field;
		}

		#endregion

		#region Classes

		/// <summary>
		/// Cache key for parsed filters. The table's alias is copied at construction and compared
		/// apart from Table. A null filter value is stored as empty, so null and "" filters share a
		/// key.
		/// </summary>
		private class FilterKey
		{
			private AdoTableInfo Table { get; }

			private string TableAlias { get; }

			private FieldInfo Field { get; }

			private FieldFormats FieldFormat { get; }

			private bool IsTimeFilter { get; }

			private bool IsCodeFilter { get; }

			private string FilterValue { get; }

			public FilterKey(AdoTableInfo table, FieldInfo field, FieldFormats fieldFormat, bool isTimeFilter, string filterValue, bool isCodeFilter)
			{
				Table = table;
				TableAlias = table?.Alias ?? string.Empty;
				Field = field;
				FieldFormat = fieldFormat;
				IsTimeFilter = isTimeFilter;
				IsCodeFilter = isCodeFilter;
				FilterValue = filterValue ?? string.Empty;
			}

			#region Overrides

			public override bool Equals(object obj)
			{
				if (obj == null || GetType() != obj.GetType())
				{
					return false;
				}

				var other = (FilterKey)obj;
				// Keys differ when exactly one has a table; two null tables match.
				if ((Table == null) ^ (other.Table == null))
				{
					return false;
				}

				if (Table != null && !Table.Equals(other.Table))
				{
					return false;
				}

				if (!TableAlias.Equals(other.TableAlias))
				{
					return false;
				}

				// A null Field never matches, not even another null Field.
				if (!(Field?.Equals(other.Field) ?? false))
				{
					return false;
				}
				
				if (FieldFormat != other.FieldFormat)
				{
					return false;
				}

				if (IsTimeFilter != other.IsTimeFilter)
				{
					return false;
				}

				// Filter values compare ordinally, so case matters.
				if (!FilterValue.Equals(other.FilterValue))
				{
					return false;
				}

				if (IsCodeFilter != other.IsCodeFilter)
				{
					return false;
				}

				return true;
			}

			/// <summary>
			/// Sums the member hashes, so keys that are equal under Equals hash alike, provided
			/// Table and Field hash consistently with their own Equals.
			/// </summary>
			public override int GetHashCode()
			{
				return (Table?.GetHashCode() ?? 0)
					+ TableAlias.GetHashCode()
					+ (Field?.GetHashCode() ?? 0)
					+ FieldFormat.GetHashCode()
					+ IsTimeFilter.GetHashCode()
					+ FilterValue.GetHashCode()
					+ IsCodeFilter.GetHashCode();
			}

			#endregion
		}

		#endregion
	}
}
