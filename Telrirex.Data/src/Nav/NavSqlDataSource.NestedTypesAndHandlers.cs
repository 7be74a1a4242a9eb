/*
 * Supports a SQL-backed data source: it turns lookup query results into record keys, checks that a
 * batch of queries can all be translated to SQL, and answers table metadata requests from cached
 * XML elements keyed by table number. It also defines private key types used as dictionary keys: a
 * flow-field value cache keyed by company, table, field and filter pairs, and an indexed-view key
 * made of a table and a set of field names. Stored object metadata is read once from an embedded
 * resource into a two-column array of table ids and byte blobs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav
{
	internal partial class NavSqlDataSource : NavRtcDataSourceBase
	{
		// Lookups don't provide all of the information that an indexed view does, 
		// so process paging manually
		private object ProcessLookupQueryResult(IQuery query, NavTableInfo table, List<NavFieldInfo> fields, object result)
		{
			// The result is a grid: one row per record, one column per entry in fields, in the
			// same order.
			object[,] entries = (object[,])result;

			// UpdateIndex picks the row from the query's RecordNumber and the row count; a
			// negative index means there is no row and the method returns an empty string.
			int index = ValueCollection.UpdateIndex(((IIndexableQuery)query).RecordNumber, entries.GetLength(0));

			if (index >= 0)
			{
				List<object> record = new List<object>();
				for (int x = 0; x < entries.GetLength(1); x++)
				{
					NavFieldInfo field = fields[x];
					// Each cell is parsed using the field at the same column position, so fields
					// must have at least as many entries as the grid has columns.
					record.Add(ParseFieldValue(field, entries[index, x], true));
				}

				return BuildRecordKey(table, fields, record).ToString();
			}

			return String.Empty;
		}

		/// <summary>
		/// All-or-nothing. The out lists are filled in query order, so tables[i], fields[i] and
		/// adoQueries[i] describe queries[i]. The method returns false at the first query that
		/// cannot be joined, and the lists then hold only the queries before it.
		/// </summary>
		private bool TryGetAdoQueries(IQuery[] queries, out List<NavTableInfo> tables, out List<List<NavFieldInfo>> fields, out List<QueryInfo> adoQueries)
		{
			adoQueries = new List<QueryInfo>();
			tables = new List<NavTableInfo>();
			fields = new List<List<NavFieldInfo>>();
			foreach (IQuery query in queries)
			{
				// Convert query filters from native to SQL format
				ConvertQueryFilters(query.QueryFilters, query.StringFilters);
				NavTableInfo table;
				List<NavFieldInfo> queryFields;
				QueryInfo adoQuery;
				bool success = TryGetAdoQuery(query, out table, out queryFields, out adoQuery);
				if (!success || table.IsAppDatabaseTable)
				{
					// Query is not suitable for a join with another DB
					return false;
				}

				tables.Add(table);
				fields.Add(queryFields);
				adoQueries.Add(adoQuery);
			}
			return true;
		}

		private bool TryGetAdoQuery(IQuery query, out NavTableInfo navTable, out List<NavFieldInfo> navFields, out QueryInfo adoQuery)
		{
			// The other outputs are discarded. A virtual table counts as a failure even when the
			// translation itself succeeded.
			bool success = TryGetAdoQuery(query, false, out AdoTableInfo _, out navTable, out FilterSet _, out navFields, out int _, out adoQuery);
			return success && !navTable.IsVirtual;
		}

		private void ValidateBinaryFields(List<NavFieldInfo> fields)
		{
			// Only the first binary field found is reported in the exception.
			NavFieldInfo binaryField = fields.Find(f => Schema.FieldIsBinary(f));
			if (binaryField != null)
			{
				throw new BinaryFieldNotSupportedException(binaryField.Name);
			}
		}

		private void Table_TableDetailsRequested(object sender, LoadTableDetailsEventArgs e)
		{
			NavTableInfo table = sender as NavTableInfo;
			// Nothing is loaded when the sender is not a table or has no cached metadata; the
			// event args are then left unchanged.
			if (table != null && TableMetadataElements.ContainsKey(table.Number))
			{
				XElement metadata = TableMetadataElements[table.Number];
				LoadFieldDetails(e, metadata, table);
				// Related-field lookups raised later by this request's table relations are handled
				// by LoadRelatedField.
				e.TableRelations.LoadTableRelatedField += LoadRelatedField;
			}
		}

		private void Table_DrilldownPageIdRequested(object sender, EventArgs<int> e)
		{
			NavTableInfo table = sender as NavTableInfo;
			if (table != null && TableMetadataElements.ContainsKey(table.Number))
			{
				XElement metadata = TableMetadataElements[table.Number];
				// When no metadata is cached, e.Data keeps whatever value it already had.
				e.Data = GetDrilldownPageId(metadata);
			}
		}

		#region Native Filter Collection Classes

		/// <summary>
		/// Caches flow-field values under a write lock. TryAdd loads a dataset once per company,
		/// table, field and filter-field set. TryGetValue then finds a single value by the concrete
		/// filter values.
		/// </summary>
		private class FilteredFlowFieldValueCollection
		{
			private HashSet<HashKey<NavFieldInfo>> Datasets { get; set; } = new HashSet<HashKey<NavFieldInfo>>();
			private LargeDictionary<HashKey<NavFieldValuePair>, object> Values { get; set; } = new LargeDictionary<HashKey<NavFieldValuePair>, object>();
			private ReadWriteLock Lock { get; } = new ReadWriteLock();

			public void TryAdd(string company, NavTableInfo table, NavFieldInfo field, IEnumerable<NavFieldInfo> filterFields, Func<object[,]> getValues)
			{
				HashKey<NavFieldInfo> key = new HashKey<NavFieldInfo>(company, table, field);
				key.Values.AddRange(filterFields);

				// The existence check and the load both run inside one write lock, so concurrent
				// callers with the same key cannot load the dataset twice.
				using (Lock.EnterWrite())
				{
					// Load values if they don't already exist
					if (!Datasets.Contains(key))
					{
						// Retrieve dataset
						object[,] values = getValues();

						Add(company, table, field, filterFields, values);
					}
				}
			}

			public bool TryGetValue(string company, NavTableInfo table, NavFieldInfo field, IEnumerable<NavFieldValuePair> filterValues, out object value)
			{
				using (Lock.EnterRead())
				{
					value = null;

					HashKey<NavFieldValuePair> key = new HashKey<NavFieldValuePair>(company, table, field);
					// The filter pairs are held in a set, so the order in which the caller passes
					// them does not affect the match.
					key.Values.AddRange(filterValues);

					if (Values.ContainsKey(key))
					{
						value = Values[key];
						return true;
					}

					return false;
				}
			}

			public void Clear()
			{
				using (Lock.EnterWrite())
				{
					Datasets.Clear();
					Values.Clear();
				}
			}

			private void Add(string company, NavTableInfo table, NavFieldInfo field, IEnumerable<NavFieldInfo> filterFields, object[,] values)
			{
				HashKey<NavFieldInfo> key = new HashKey<NavFieldInfo>(company, table, field);
				key.Values.AddRange(filterFields);

				Datasets.Add(key);

				// Column 0 of each row is the cached value. Columns 1 onward are filter values
				// that line up with filterFields, in enumeration order. For example, the row [42,
				// "A", 2024] with filter fields (F1, F2) stores 42 under {F1="A", F2=2024}.
				for (int x = 0; x < values.GetLength(0); x++)
				{
					HashKey<NavFieldValuePair> valueKey = new HashKey<NavFieldValuePair>(company, table, field);
					for (int y = 1; y < values.GetLength(1); y++)
					{
						NavFieldValuePair filterValue = new NavFieldValuePair(filterFields.ElementAt(y - 1), values[x, y]);
						valueKey.Values.Add(filterValue);
					}

					Values.Add(valueKey, values[x, 0]);
				}
			}

			/// <summary>
			/// Set-based key: two keys are equal when company, table and field match and their
			/// Values sets hold the same elements in any order.
			/// </summary>
			private class HashKey<T>
			{
				public HashSet<T> Values { get; private set; } = new HashSet<T>();
				private string Company { get; set; }
				private NavTableInfo Table { get; set; }
				private NavFieldInfo Field { get; set; }

				public HashKey(string company, NavTableInfo table, NavFieldInfo field)
				{
					Company = company;
					Table = table;
					Field = field;
				}

				public override bool Equals(object obj)
				{
					if (obj == null || GetType() != obj.GetType())
					{
						return false;
					}
					HashKey<T> other = (HashKey<T>)obj;
					if (Company != other.Company)
					{
						return false;
					}
					if (!Table.Equals(other.Table))
					{
						return false;
					}
					if (!Field.Equals(other.Field))
					{
						return false;
					}
					return Values.Count == other.Values.Count && !Values.Any(f => !other.Values.Contains(f));
				}

				public override int GetHashCode()
				{
					// XOR ignores element order, which matches the order-free equality above.
					int hashCode = 0;
					hashCode ^= Company.GetHashCode();
					hashCode ^= Table.GetHashCode();
					hashCode ^= Field.GetHashCode();
					foreach (T value in Values)
					{
						hashCode ^= value.GetHashCode();
					}
					return hashCode;
				}
			}
		}

		private class NavFieldValuePair
		{
			public NavFieldInfo Field { get; private set; }
			public object Value { get; private set; }

			public NavFieldValuePair(NavFieldInfo field, object value)
			{
				if (field == null)
				{
					throw new ArgumentNullException("field");
				}

				Field = field;
				Value = value;
			}

			public override bool Equals(object obj)
			{
				if (obj == null || GetType() != obj.GetType())
				{
					return false;
				}
				NavFieldValuePair other = (NavFieldValuePair)obj;
				if (!Field.Equals(other.Field))
				{
					return false;
				}
				// Two null values are equal. One null and one non-null are not equal. Otherwise
				// the values' own Equals decides.
				return !((Value == null) ^ (other.Value == null)) && (Value == null || Value.Equals(other.Value));
			}

			public override int GetHashCode()
			{
				int hashCode = 0;
				hashCode ^= Field.GetHashCode();
				// A null value contributes 0, so only the field affects the hash.
				hashCode ^= (Value != null) ? Value.GetHashCode() : 0;
				return hashCode;
			}
		}

		#endregion

		#region IndexedView

		/// <summary>
		/// Identifies an indexed view by table name and a set of field names. Both are compared
		/// ignoring case under the current culture, and field order is irrelevant.
		/// </summary>
		private class IndexedViewKey
		{
			private string Table { get; }
			private HashSet<string> Fields { get; }

			public IndexedViewKey(string table, IEnumerable<string> fields)
			{
				// An empty table name is rejected as well as null.
				if (string.IsNullOrEmpty(table)) { throw new ArgumentNullException("table"); }
				if (fields == null) { throw new ArgumentNullException("fields"); }

				Table = table;
				Fields = new HashSet<string>(fields, StringComparer.CurrentCultureIgnoreCase);
			}

			public override bool Equals(object obj)
			{
				if (obj == null || GetType() != obj.GetType())
				{
					return false;
				}
				IndexedViewKey other = (IndexedViewKey)obj;
				if (!Table.Equals(other.Table, StringComparison.CurrentCultureIgnoreCase))
				{
					return false;
				}
				return Fields.Count == other.Fields.Count && !Fields.Any(f => !other.Fields.Contains(f));
			}

			public override int GetHashCode()
			{
				// The table and field hashes ignore case under the current culture, matching Equals.
				int hashCode = StringComparer.CurrentCultureIgnoreCase.GetHashCode(Table);
				// Summing the hashes keeps the result independent of field order, as Equals
				// requires.
				Fields.ForEach(f => hashCode += StringComparer.CurrentCultureIgnoreCase.GetHashCode(f));
				return hashCode;
			}
		}

		#endregion

		// Lazy-loaded cache for stored object metadata (table id -> blob pairs).
		private static readonly Lazy<object[,]> CachedStoredObjectMetadataLazy = new Lazy<object[,]>(LoadStoredObjectMetadataFromResource, LazyThreadSafetyMode.ExecutionAndPublication);

		// Loads object metadata from the Nav.Metadata.ObjectMetadataTable_BC26 resource (RESX)
		private static object[,] LoadStoredObjectMetadataFromResource()
		{
			// Every failure is caught and logged. An empty 0x0 array is returned instead, and the
			// Lazy then keeps that empty result for the life of the process.
			try
			{
				System.Resources.ResourceSet resourceSet = Nav.Metadata.ObjectMetadataTable_BC26.ResourceManager.GetResourceSet(System.Globalization.CultureInfo.InvariantCulture, true, true);
				List<Tuple<int, byte[]>> pairs = new List<Tuple<int, byte[]>>();

				if (resourceSet == null)
				{
					return new object[0, 0];
				}

				// Convert the resource set to a list of tuples.
				foreach (DictionaryEntry entry in resourceSet)
				{
					int tableId;
					if (entry.Value == null)
					{
						continue;
					}
					// Integer keys are used directly. String keys lose one leading underscore and
					// must then parse as an int, so "_5" becomes 5 and a key that is not numeric
					// is skipped. Keys "18" and "_18" would both produce table 18, and both rows
					// are kept.
					if (entry.Key is int p)
					{
						tableId = p;
					}
					else
					{
						// Resource keys starting with "_" indicate numeric keys (e.g., _18).
						string keyStr = entry.Key.ToString();
						if (keyStr.StartsWith("_"))
						{
							keyStr = keyStr.Substring(1);
						}

						if (!int.TryParse(keyStr, out tableId))
						{
							continue;
						}
					}

					// Convert the hex string value to a byte array.
					string hexValue = entry.Value.ToString();
					// Null, empty or whitespace values are skipped and produce no row.
					if (string.IsNullOrWhiteSpace(hexValue))
					{
						continue;
					}

					byte[] blob;
					try
					{
						blob = GartaDex.StringExtensions.ConvertToBytesFromHex(hexValue);
					}
					catch (ArgumentException ex)
					{
						GartaDex.TelrirexLogger.Instance.Log(() => string.Format(
							"Failed to convert hex string to bytes for table '{0}': {1}.",
							tableId,
							ex.GetType().Name));
						GartaDex.TelrirexLogger.Instance.Log(ex);
						// A value that fails to convert is logged and skipped, so the remaining
						// entries still load.
						continue;
					}
					catch (Exception ex)
					{
						GartaDex.TelrirexLogger.Instance.Log(() => string.Format(
							"Unexpected error converting hex string to bytes for table '{0}'.",
							tableId));
						GartaDex.TelrirexLogger.Instance.Log(ex);
						continue;
					}

					pairs.Add(Tuple.Create(tableId, blob));
				}

				// Convert the list of tuples to a two-dimensional array.
				object[,] result = new object[pairs.Count, 2];
				for (int i = 0; i < pairs.Count; i++)
				{
					result[i, 0] = pairs[i].Item1;
					result[i, 1] = pairs[i].Item2;
				}

				return result;
			}
			catch (Exception ex)
			{
				GartaDex.TelrirexLogger.Instance.Log(ex);
				return new object[0, 0];
			}
		}

		static readonly DateTime BlankDateValue = new DateTime(1753, 1, 1);
		static readonly byte[] BlobMagic = { 0x02, 0x45, 0x7D, 0x5B };

		private void DataSource_QueryProgressReported(object sender, QueryProgressReportedEventArgs e)
		{
			// Forwards the event args unchanged to this source's own subscribers; the sender is
			// not passed on.
			OnQueryProgressReported(e);
		}
	}
}
