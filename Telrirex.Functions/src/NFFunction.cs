/*
 * Parses a function call's arguments into a field query. Argument 0 is a record key, argument 1 is
 * the single field name, and the remaining arguments come in field/filter pairs. ParseArgs builds
 * QueryInfo, and the data source and company properties and the hash string read it afterwards.
 * Equality and hash code compare calls by their hash string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;
using static GartaDex.Resources.JetTags;

namespace Telrirex.Functions
{
	class NFFunction : JetFunction
	{
		public override string Name => NF;
		public override string DataSourceName => QueryInfo.Key == null ? string.Empty : QueryInfo.Key.DataSource;
		public override string CompanyName => QueryInfo.Key == null ? string.Empty : QueryInfo.Key.Company;

		public NFFunction(object[] args) : base(args) {}

		/// <summary>
		/// An empty first argument is replaced by the key's text on a cloned array, so the caller's
		/// array is left unchanged. For example, args {"", "Name"} with a key give {keyText,
		/// "Name"}.
		/// </summary>
		public static string ToHashString(object[] functionArgs, RecordKey key)
		{
			if (functionArgs == null) throw new ArgumentNullException(nameof(functionArgs));
			int replaceKeyArg = 0;
			if (String.IsNullOrEmpty(functionArgs.Length > 0 ? functionArgs[replaceKeyArg].ExtractString() : null) && key != null)
			{
				functionArgs = functionArgs.Length == 0 ? new object[1] : (object[])functionArgs.Clone();
				functionArgs[replaceKeyArg] = key.ToString();
			}
			return ToHashString(NF, functionArgs);
		}
		/// <summary>
		/// Without a key argument, the result is computed once from QueryInfo.Key and cached in
		/// HashString.
		/// </summary>
		public override string ToHashString(RecordKey key = null) => key != null ? ToHashString(Args, key) : HashString ?? (HashString = ToHashString(Args, QueryInfo.Key));

		protected override void ParseArgs()
		{
			List<string> fields = ParseFields();
			object keyArg = GetArg(0);
			object whereArg = GetArg(1);
			string keyString = keyArg.ExtractString();
			// Key text beginning with "∞||" is rejected with an error before parsing.
			if (keyString.StartsWith("∞||"))
			{
				throw new BelroTiaException(StringResources.NLLinkRecordKeyMessage);
			}
			var key = RecordKey.Parse(keyString, fields);
			string where = whereArg.ExtractString();
			// A leading "=" marks the second argument as a calculation formula.
			if (where.StartsWith("="))
			{
				ContainsCalcFormula = true;
			}
			QueryInfo = new QueryInfo(QueryTypes.Field, key, where);
			// This must run after QueryInfo is assigned, because the filters are written into it.
			ParseFilterArgs();
			TelemetryWhat = NF;
		}

		public List<string> ParseFields()
		{
			var fieldList = new List<string>();
			string secondArg = Convert.ToString(GetArg(1));
			fieldList.Add(secondArg);
			return fieldList.Distinct().ToList();
		}
		void ParseFilterArgs()
		{
			// Pairs start at index 2, and each step reads a filter field and its filter value.
			for (int i = 2; i < ArgCount; i += 2)
			{
				string filterField = GetArg(i, false, () => { return StringResources.FlowFilterFieldCaption; })
						.ExtractString();
				object filterFilter = GetArg(i + 1, false, () => { return StringResources.FlowFilterCaption; });
				ParseFilter(filterField, filterFilter.ExtractString());
			}
		}
		void ParseFilter(string filterField, string filter)
		{
			// A pair whose field and filter are both empty is skipped.
			if (String.IsNullOrEmpty(filterField) && String.IsNullOrEmpty(filter)) return;
			// Data source, company, limit and cache-table settings are consumed here and are not
			// stored as string filters.
			if (SpecifiesDataSource(filterField) || SpecifiesCompany(filterField) || SpecifiesLimit(filterField)
				|| ParseCacheTablesFilter(filterField, filter))
			{
				return;
			}
			// A leading "+" or "-" requests sorting, which is rejected here.
			if (filterField != null && (filterField.StartsWith("+") || filterField.StartsWith("-")))
			{
				throw new JetFunctionArgumentException(StringResources.SortNotAllowedOnFlowFilterFieldMessage);
			}
			QueryInfo.StringFilters.Add(filterField, filter);
		}
		bool ParseCacheTablesFilter(string filterField, string filter)
		{
			if (AreEqual(filterField, "CacheTables="))
			{
				QueryInfo.CacheTables = IsTrue(filter);
				return true;
			}
			return false;
		}

		public override bool Equals(object obj)
		{
			if (obj == null || GetType() != obj.GetType()) return false;
			var cFunct = (NFFunction)obj;
			// Each side hashes with its own key.
			return ToHashString(QueryInfo.Key).Equals(cFunct.ToHashString(cFunct.QueryInfo.Key));
		}
		public override int GetHashCode() => ToHashString(QueryInfo.Key).GetHashCode();
	}
}
