/*
 * Turns a field's calc formula XML metadata into the structured CalcFormula of a
 * NavCalcFormulaCollection plus readable text lines. LoadObjectMetadata reads sign, flow type,
 * table and field, and starts a line such as -Sum(Sales Line.Amount WHERE (. It passes that line
 * to ParseTableFilters, which completes one line per resolved filter and adds it to the
 * collection. ParseFilterValue and ConvertFilterValue render each value, mapping option numbers to
 * option names and field IDs to captions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;

namespace Telrirex.Data.Nav
{
	internal static class NavCalcFormulaCollectionExtensions
	{
		#region Methods
		private const string XmlNavMetadataNamespace = "urn:schemas-microsoft-com:dynamics:NAV:MetaObjects";

		/// <summary>
		/// calcFormulaTable receives the raw Table attribute even when no such table is found; in
		/// that case only the sign and flow type are set.
		/// </summary>
		public static void LoadObjectMetadata(
			this NavCalcFormulaCollection calcFormula,
			XElement calcFormulaElement,
			NavTableInfo baseTable,
			NavTableDictionary tables,
			out string calcFormulaTable)
		{
			calcFormula.CalcFormula.ReverseSign = (calcFormulaElement.Attribute("ReverseSign")?.Value == "1");

			string reverseSign = (calcFormula.CalcFormula.ReverseSign ? "-" : string.Empty);
			string flowType = calcFormulaElement.Attribute("FlowType")?.Value;
			if (Enum.TryParse(flowType, out FlowType calcFormulaFlowType))
			{
				calcFormula.CalcFormula.FlowType = calcFormulaFlowType;
			}
			calcFormulaTable = calcFormulaElement.Attribute("Table")?.Value;
			string calcFormulaField = calcFormulaElement.Attribute("Field")?.Value;

			var tableFieldInfo = new NavFieldInfo();

			// A Field attribute of "0" means the formula targets the table without a field, so no
			// field lookup is made and Field stays unset.
			if (tables.TryGetSchemaObject(calcFormulaTable, out NavTableInfo flowTable)
				&& (calcFormulaField == "0" || flowTable.NavFields.TryGetSchemaObject(calcFormulaField, out tableFieldInfo)))
			{
				calcFormula.CalcFormula.Table = flowTable.Number;
				string sumTableCaption = QuoteSpecialCharacters(flowTable.Caption);
				StringBuilder line = new StringBuilder();

				line.AppendFormat("{0}{1}({2}", reverseSign, flowType, sumTableCaption);

				if (calcFormulaField != "0")
				{
					calcFormula.CalcFormula.Field = tableFieldInfo?.Number;

					string sumFieldCaption = QuoteSpecialCharacters(tableFieldInfo?.Caption);
					line.Append(".");
					line.AppendFormat(sumFieldCaption);
				}

				line.Append(" WHERE (");

				XElement tableFilters = calcFormulaElement.Element(XName.Get("TableFilters", XmlNavMetadataNamespace));
				if (tableFilters != null)
				{
					ParseTableFilters(calcFormula, baseTable, flowTable, line, tableFilters);
				}
			}
		}

		/// <summary>
		/// Each resolved filter appends Caption=Type(Value), to the current line, adds that line to
		/// calcFormula and starts a new one, so the formula header appears on the first line only.
		/// The filter that is last in the element list drops its trailing comma and closes both
		/// parentheses. Filters whose FieldID is not a field of the flow table are skipped.
		/// </summary>
		private static void ParseTableFilters(NavCalcFormulaCollection calcFormula, NavTableInfo baseTable, NavTableInfo table, StringBuilder line, XElement tableFiltersElement)
		{
			var filterCount = tableFiltersElement.Elements(XName.Get("Filter", XmlNavMetadataNamespace)).ToList();

			foreach (XElement filterElement in filterCount)
			{
				string filterFieldId = filterElement.Attribute("FieldID").Value;
				if (table.NavFields.TryGetSchemaObject(filterFieldId, out NavFieldInfo filterField))
				{
					var tableFilter = new NavCalcFormulaTableFilter { Field = filterField.Number };
					if (Enum.TryParse(filterElement.Attribute("FilterType").Value, out NavCalcFormulaTableFilterType filterType))
					{
						tableFilter.Type = filterType;
					}

					string filterValue = ParseFilterValue(baseTable, filterElement, filterField, tableFilter, filterType);

					line.AppendFormat("{0}={1},", filterField.Caption, filterValue);

					if (filterCount.IndexOf(filterElement) == filterCount.Count - 1)
					{
						line.Remove(line.Length - 1, 1);
						line.Append("))");
					}
					calcFormula.Add(line.ToString());
					line = new StringBuilder();
					calcFormula.CalcFormula.TableFilters.Add(tableFilter);
				}
			}
		}


		/// <summary>
		/// Wrappers nest in a fixed order: FILTER for a FIELD filter marked ValueIsFilter, then
		/// UPPERLIMIT, then the filter type. A FIELD filter on base field caption Date Filter with
		/// both flags gives FIELD(UPPERLIMIT(FILTER(Date Filter))).
		/// </summary>
		private static string ParseFilterValue(NavTableInfo baseTable, XElement filterElement, NavFieldInfo filterField, NavCalcFormulaTableFilter tableFilter, NavCalcFormulaTableFilterType filterType)
		{
			string filterValue = filterElement.Attribute("FilterValue").Value;
			filterValue = ConvertFilterValue(tableFilter, filterType, filterField, filterValue, baseTable);

			XAttribute valueIsFilterAttribute = filterElement.Attribute("ValueIsFilter");
			if (valueIsFilterAttribute != null && valueIsFilterAttribute.Value == "1" && filterType == NavCalcFormulaTableFilterType.FIELD)
			{
				tableFilter.ValueIsFilter = true;
				filterValue = string.Format("FILTER({0})", filterValue);
			}

			XAttribute onlyMaxLimitAttribute = filterElement.Attribute("OnlyMaxLimit");
			if (onlyMaxLimitAttribute != null && onlyMaxLimitAttribute.Value == "1")
			{
				tableFilter.OnlyMaxLimit = true;
				filterValue = string.Format("UPPERLIMIT({0})", filterValue);
			}

			filterValue = string.Format("{0}({1})", filterType, filterValue);
			return filterValue;
		}

		private static string QuoteSpecialCharacters(string value)
		{
			if (!ContainsSpecialCharacters(value))
			{
				return value;
			}
			return value.Quote(@"""");
		}

		/// <summary>
		/// CONST and FILTER values are kept, with option numbers turned into names for option
		/// fields. FIELD values name a base table field, which is stored by number and shown by
		/// caption, or the value is kept raw when no such field exists.
		/// </summary>
		private static string ConvertFilterValue(NavCalcFormulaTableFilter tableFilter, NavCalcFormulaTableFilterType filterType, NavFieldInfo filterField, string filterValue, NavTableInfo baseTable)
		{
			if (filterType == NavCalcFormulaTableFilterType.CONST || filterType == NavCalcFormulaTableFilterType.FILTER)
			{
				if (filterField.Type == NavFieldType.Option)
				{
					filterValue = OptionNumbersToValue(filterField, filterValue);
				}
				tableFilter.Value = filterValue;
			}
			else if (filterType == NavCalcFormulaTableFilterType.FIELD)
			{
				if (baseTable.NavFields.TryGetSchemaObject(filterValue, out NavFieldInfo baseField))
				{
					tableFilter.Value = baseField.Number.ToString();
					filterValue = baseField.Caption;
				}
				else
				{
					tableFilter.Value = filterValue;
				}
			}
			return filterValue;
		}

		/// <summary>
		/// Replaces each numeric literal token with the option at that index. With OptionString
		/// ",Sale,Purchase", token 2 becomes Purchase, while 5 is out of range and becomes a single
		/// space, which is then quoted because it is blank.
		/// </summary>
		private static string OptionNumbersToValue(NavFieldInfo filterField, string filterValue)
		{
			string[] options = filterField.OptionString.Split(',');
			StringBuilder valueStringBuilder = new StringBuilder();

			FilterTokenizer filterTokenizer = new FilterTokenizer(filterValue);

			while (filterTokenizer.MoveNext())
			{
				string token = filterTokenizer.Token.Value;
				if (filterTokenizer.CurrentTokenIs(FilterTokenType.Literal))
				{
					if (int.TryParse(token, out int integer))
					{
						token = integer < options.Length ? options[integer] : " ";
					}

					if (string.IsNullOrEmpty(token.Trim()) || ContainsSpecialCharacters(token))
					{
						token = token.Quote("'");
					}
				}
				valueStringBuilder.Append(token);
			}
			return valueStringBuilder.ToString();
		}

		/// <summary>
		/// True when any character is neither a letter, a digit nor a space; a caption like G/L
		/// Entry counts because of the slash.
		/// </summary>
		private static bool ContainsSpecialCharacters(string value)
		{
			return value.Any(character =>
			{
				return !char.IsLetterOrDigit(character)
					&& character != ' ';
			});
		}
		#endregion
	}
}
