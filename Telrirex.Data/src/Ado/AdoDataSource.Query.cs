using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Telrirex.Data.Shared;
using GartaDex;

namespace Telrirex.Data.Ado
{
	internal abstract partial class AdoDataSource
	{
		#region Query execution

		/// <summary>
		/// A QueryString result returns the SQL the query would run instead of running it.
		/// </summary>
		public override object ExecuteQuery(IQuery query)
		{
			if (query.ResultType != ResultTypes.QueryString)
			{
				return base.ExecuteQuery(query);
			}

			VerifyConnectionOpen();
			ValidateQuery(query);
			ConvertQueryFilters(query.QueryFilters, query.StringFilters);
			switch (query.QueryType)
			{
				case QueryTypes.Count:
					return SqlQuery.BuildCountQuery(AdoSchema, query);
				case QueryTypes.Sum:
					return QuerySumString(query);
				case QueryTypes.Value:
				case QueryTypes.Record:
					return QueryRecordString(query, out bool _);
				default:
					return QueryRecordsString(query, true, out bool _, out bool _);
			}
		}

		protected override int QueryCount(ITableQuery query)
		{
			object value = ExecuteScalar(SqlQuery.BuildCountQuery(AdoSchema, query));
			return value == null ? 0 : Convert.ToInt32(value);
		}

		protected override double QuerySum(IListQuery query)
		{
			object value = ExecuteScalar(QuerySumString((IQuery)query));
			return value == null ? 0 : Convert.ToDouble(value);
		}

		protected override object[] QueryValues(ILimitableQuery query)
		{
			var queryString = QueryRecordsString(query, false, out bool distinct, out bool recordKeys);
			var table = AdoSchema.Tables[query.Table];
			if (recordKeys)
			{
				return ReadRecordKeys(queryString, table, table.PrimaryKey, query.Limit, false);
			}

			ReportQuery(queryString);
			using (Impersonator.Impersonate())
			using (var reader = OpenReader(queryString))
			{
				return ReadValues(reader, query.Table, query.Limit, !distinct && !query.IncludeDuplicates);
			}
		}

		/// <summary>
		/// Each record comes back as its record key text, built from the primary key or, when the
		/// query names fields, from those fields.
		/// </summary>
		protected override object[] QueryRecords(ILimitableQuery query)
		{
			var queryString = QueryRecordsString(query, false, out bool distinct, out bool recordKeys);
			var table = AdoSchema.Tables[query.Table];
			var fields = recordKeys ? (IList<string>)table.PrimaryKey : query.Fields;
			return ReadRecordKeys(queryString, table, fields, query.Limit, !distinct && !recordKeys && !query.IncludeDuplicates);
		}

		/// <summary>
		/// The value of the first query field in the record at RecordNumber (1 is the first, a
		/// negative number counts from the end); an empty string when there is no such record.
		/// </summary>
		protected override object QueryValue(IIndexableQuery query)
		{
			var queryString = QueryRecordString(query, out bool recordKeys);
			var table = AdoSchema.Tables[query.Table];
			var rows = ReadRows(queryString, table.Name, 0);
			int index = ValueCollection.UpdateIndex(query.RecordNumber, rows.Count);
			if (index < 0)
			{
				return string.Empty;
			}

			return recordKeys ? BuildRecordKey(table, table.PrimaryKey, rows[index]).ToString() : rows[index][0];
		}

		protected override object QueryRecord(IIndexableQuery query)
		{
			var queryString = QueryRecordString(query, out bool recordKeys);
			var table = AdoSchema.Tables[query.Table];
			var rows = ReadRows(queryString, table.Name, 0);
			int index = ValueCollection.UpdateIndex(query.RecordNumber, rows.Count);
			if (index < 0)
			{
				return string.Empty;
			}

			return BuildRecordKey(table, recordKeys ? (IList<string>)table.PrimaryKey : query.Fields, rows[index]).ToString();
		}

		/// <summary>
		/// Reads one field of the record the key names, filtering on every key field.
		/// </summary>
		protected override object QueryField(RecordKey key, string field, StringFilterCollection flowFilters)
		{
			var query = new QueryInfo(QueryTypes.Value, key.Table, field);
			foreach (var filter in key.Fields.ToStringFilters())
			{
				query.StringFilters.Add(filter);
			}

			return QueryValue(query);
		}

		/// <summary>
		/// Rows of the query fields; with no fields the table's lookup fields are used.
		/// </summary>
		protected override object[,] QueryLookup(ILimitableQuery query)
		{
			var table = AdoSchema.Tables[query.Table];
			if (query.Fields.Count == 0)
			{
				AddLookupFields(table, query.Fields, query.OrderFields);
			}

			var queryString = QueryRecordsString(query, true, out bool _, out bool _);
			var rows = ReadRows(queryString, table.Name, query.Limit);
			return LookupToArray(rows, query.Fields.Count);
		}

		#endregion

		#region Query strings

		protected virtual string QuerySumString(IQuery query)
		{
			return SqlQuery.BuildSumQuery(AdoSchema, query, Info.IsLocalDatasource);
		}

		/// <summary>
		/// Builds the value query and reports through out parameters whether DISTINCT and record
		/// keys were used. selectAll selects exactly the query fields, without DISTINCT.
		/// </summary>
		protected virtual string QueryRecordsString(ILimitableQuery query, bool selectAll, out bool distinct, out bool recordKeys)
		{
			recordKeys = false;
			var table = AdoSchema.Tables[query.Table];
			IList<string> fields = query.Fields;
			if (!selectAll && UseRecordKey(table, query.Fields))
			{
				fields = table.PrimaryKey;
				recordKeys = true;
			}

			var linkFields = fields.Where(field => query.LinkFilters.Any(linkFilter => linkFilter.ContainsLinkField(field))).ToList();
			var sortFields = fields.Except(linkFields).ToList();

			var distinctApplicable = !recordKeys && !selectAll && !query.IncludeDuplicates;
			distinct = UseDistinct(table, query.SortFields, sortFields, linkFields, query.JoinTables) && distinctApplicable;

			if (query.ApplyDefaultSort)
			{
				AppendSortFields(table, query.SortFields, sortFields, query.JoinTables);
			}

			// Without SQL DISTINCT where it would apply, the rows are de-duplicated and cut by the
			// reader, so the limit cannot go into the SQL.
			return SqlQuery.BuildValueQuery(AdoSchema, query, distinct || !distinctApplicable ? query.Limit : 0, distinct, recordKeys);
		}

		protected string QueryRecordsString(IListQuery query, bool selectAll, out bool distinct, out bool recordKeys)
		{
			return QueryRecordsString((ILimitableQuery)query, selectAll, out distinct, out recordKeys);
		}

		/// <summary>
		/// The rows up to the requested record; negative record numbers need every row.
		/// </summary>
		protected virtual string QueryRecordString(IIndexableQuery query, out bool recordKeys)
		{
			var table = AdoSchema.Tables[query.Table];
			recordKeys = UseRecordKey(table, query.Fields);
			if (query.ApplyDefaultSort)
			{
				AppendSortFields(table, query.SortFields, recordKeys ? (IList<string>)table.PrimaryKey : query.Fields, query.JoinTables);
			}

			return SqlQuery.BuildValueQuery(AdoSchema, query, Math.Max(query.RecordNumber, 0), false, recordKeys);
		}

		/// <summary>
		/// Fields that are not sorted yet are sorted ascending in the order given; binary fields
		/// cannot be sorted and are left out.
		/// </summary>
		protected virtual void AppendSortFields(TableInfo table, SortFieldCollection sortFields, IList<string> fields, TableJoinCollection joinTables = null)
		{
			foreach (string fieldName in fields)
			{
				if (!sortFields.Contains(fieldName) && table.Fields.TryGetSchemaObject(fieldName, out FieldInfo field) && !Schema.FieldIsBinary(field))
				{
					sortFields.Add(fieldName, SortTypes.Ascending);
				}
			}
		}

		/// <summary>
		/// DISTINCT needs selected fields, no binary field among them, and every sort field among
		/// the selected fields.
		/// </summary>
		protected virtual bool UseDistinct(TableInfo table, SortFieldCollection sortFields, List<string> fields, List<string> linkFields, TableJoinCollection joinTables = null)
		{
			var selected = fields.Concat(linkFields).ToList();
			if (selected.Count == 0)
			{
				return false;
			}

			if (selected.Any(fieldName => table.Fields.TryGetSchemaObject(fieldName, out FieldInfo field) && Schema.FieldIsBinary(field)))
			{
				return false;
			}

			return sortFields.Cast<SortField>().All(sortField => selected.Contains(sortField.Name, StringComparer.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Records are identified by the primary key when the query names no field.
		/// </summary>
		protected bool UseRecordKey(TableInfo table, IList<string> fields)
		{
			return fields.Count == 0 && table.PrimaryKey.Count > 0;
		}

		protected bool ContainsPrimaryKeyFields(TableInfo table, IList<string> fields)
		{
			return table.PrimaryKey.All(key => fields.Contains(key, StringComparer.CurrentCultureIgnoreCase));
		}

		#endregion

		#region Reading results

		/// <summary>
		/// The first column of each row, up to limit rows (0 reads all); distinct drops repeated
		/// values.
		/// </summary>
		protected object[] ReadValues(IDataReader reader, string table, int limit, bool distinct)
		{
			var values = new List<object>();
			var seen = new HashSet<object>();
			while ((limit <= 0 || values.Count < limit) && reader.Read())
			{
				object value = GetColumnValue(reader, table, 0, string.Empty);
				if (!distinct || seen.Add(value))
				{
					values.Add(value);
				}
			}

			return values.ToArray();
		}

		/// <summary>
		/// DBNull reads as defaultValue; text loses trailing blanks when the settings ask for it.
		/// </summary>
		protected virtual object GetColumnValue(IDataReader reader, string tableId, int columnIndex, object defaultValue = null)
		{
			if (reader.IsDBNull(columnIndex))
			{
				return defaultValue;
			}

			object value = reader.GetValue(columnIndex);
			if (value is string text && Info.TrimTrailingSpaces)
			{
				return text.TrimEnd();
			}

			return value;
		}

		protected virtual RecordKey NewRecordKey(string table)
		{
			return new RecordKey(Info.Name, CurrentCompany, table);
		}

		private RecordKey BuildRecordKey(TableInfo table, IList<string> fields, object[] values)
		{
			var key = NewRecordKey(table.Name);
			for (int i = 0; i < fields.Count && i < values.Length; i++)
			{
				key.Fields.Add(fields[i], Convert.ToString(values[i]));
			}

			return key;
		}

		private object[] ReadRecordKeys(string queryString, TableInfo table, IList<string> fields, int limit, bool distinct)
		{
			var keys = ReadRows(queryString, table.Name, distinct ? 0 : limit)
				.Select(row => BuildRecordKey(table, fields, row).ToString());
			if (distinct)
			{
				keys = keys.Distinct();
				if (limit > 0)
				{
					keys = keys.Take(limit);
				}
			}

			return keys.ToArray<object>();
		}

		private List<object[]> ReadRows(string queryString, string table, int limit)
		{
			ReportQuery(queryString);
			var rows = new List<object[]>();
			using (Impersonator.Impersonate())
			using (var reader = OpenReader(queryString))
			{
				while ((limit <= 0 || rows.Count < limit) && reader.Read())
				{
					var row = new object[reader.FieldCount];
					for (int i = 0; i < row.Length; i++)
					{
						row[i] = GetColumnValue(reader, table, i);
					}

					rows.Add(row);
				}
			}

			return rows;
		}

		private object ExecuteScalar(string queryString)
		{
			ReportQuery(queryString);
			using (Impersonator.Impersonate())
			using (var reader = OpenReader(queryString))
			{
				if (reader.Read() && reader.FieldCount > 0 && !reader.IsDBNull(0))
				{
					return reader.GetValue(0);
				}
			}

			return null;
		}

		private void ReportQuery(string queryString)
		{
			TelrirexLogger.Instance.Log(() => queryString);
			ReportQueryProgress(QueryProgressType.SqlQuery, queryString);
		}

		#endregion
	}
}
