/*
 * Builds the worksheet layout for a table report: an optional filters block, a row of link
 * formulas, a header row and a field row, and then one table formula that points at those ranges.
 * PerformLayout fixes the order, and each step moves the shared CurrentRow/CurrentColumn cursor
 * down or right for the next. FilterReferences maps each filtered table, link filter or field
 * object to the cached index of its filter range, so that later link and field formulas can add a
 * Filters= argument. Cells go to the base LayoutElements, and ranges go to ReferenceCache as
 * absolute references.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Telrirex.Data.Shared;
using Telrirex.Excel.Shared;
using Telrirex.Excel.Shared.Models;
using Telrirex.Framework;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.TableUI
{
	internal class TableReportLayout : ReportLayout
	{
		/// <summary>
		/// Row 0 and column 0 hold the row and column tags written by AddRowTagElement and
		/// AddColumnTagElement, so content starts at 2 in both directions.
		/// </summary>
		private const int StartColumn = 2;
		private const int StartRow = 2;
		private FormatInfo myHeaderFormat;
		private FormatInfo myBorderedHeaderFormat;
		private FormatInfo myFilteredTableFormat;
		private FormatInfo myFilteredFieldFormat;
		private FormatInfo myFilterFieldFormat;
		private FormatInfo myFilterValueFormat;

		#region Properties

		private TableReportInfo Report
		{
			get;
			set;
		}

		/// <summary>
		/// Keys are the report's table name, LinkFilterInfo objects or TableReportField objects;
		/// values are ReferenceCache indexes of their filter ranges.
		/// </summary>
		private Dictionary<object, int> FilterReferences
		{
			get;
			set;
		}

		private int CurrentRow
		{
			get;
			set;
		}

		private int CurrentColumn
		{
			get;
			set;
		}

        private Color BorderColor
        {
            get { return Color.DarkGray; }
        }

        private Color FilterForegroundColor
        {
            get { return Color.FromArgb(89, 89, 89); }
        }

		/// <summary>
		/// Each format getter creates its FormatInfo on first use and then returns the same
		/// instance, so every element given it shares one object.
		/// </summary>
		private FormatInfo HeaderFormat
		{
			get
			{
				return myHeaderFormat =
					myHeaderFormat ?? new FormatInfo {Bold = true};
			}
		}

		private FormatInfo BorderedHeaderFormat
		{
			get
			{
				return myBorderedHeaderFormat =
					myBorderedHeaderFormat ?? new FormatInfo(true, BorderColor) {Bold = true};
			}
		}

		/// <summary>
		/// The double, thick bottom border sets the table row apart from the filter rows written
		/// beneath it.
		/// </summary>
		private FormatInfo FilteredTableFormat
		{
			get
			{
				if(myFilteredTableFormat == null)
				{
					myFilteredTableFormat = new FormatInfo(true, BorderColor);

					foreach(BorderInfo border in myFilteredTableFormat.Borders)
					{
						if(border.Index == BorderIndex.Bottom)
						{
							border.Style = BorderStyle.Double;
							border.Weight = BorderWeight.Thick;
						}
					}

					myFilteredTableFormat.Bold = true;
				}

				return myFilteredTableFormat;
			}
		}

		private FormatInfo FilteredFieldFormat
		{
			get
			{
				return myFilteredFieldFormat =
					myFilteredFieldFormat ?? new FormatInfo(true, BorderColor) {Italics = true, ForegroundColor = FilterForegroundColor};
			}
		}

		private FormatInfo FilterFieldFormat
		{
			get
			{
				return myFilterFieldFormat =
					myFilterFieldFormat ?? new FormatInfo(true, BorderColor) {Indent = 2, ForegroundColor = FilterForegroundColor};
			}
		}

		private FormatInfo FilterValueFormat
		{
			get
			{
				return myFilterValueFormat =
					myFilterValueFormat ?? new FormatInfo(true, BorderColor) {ForegroundColor = FilterForegroundColor};
			}
		}

		#endregion

		#region Constructors

		public TableReportLayout(TableReportInfo report)
		{
			if(report == null)
			{
				throw new ArgumentNullException("report");
			}

			if(report.Fields.Count == 0)
			{
				throw new ArgumentException("The report must have at least one field.", "report");
			}

			// Report is assigned before ValidateLinkFilters because that method reads
			// Report.LinkFilters.
			Report = report;
			ValidateLinkFilters();

			CurrentColumn = StartColumn;
			CurrentRow = StartRow;

            // The reference-equality comparer gives each field or link object its own entry even
            // when two of them would compare equal by value.
            FilterReferences = new Dictionary<object, int>(new EqualityEvaluator<object>(object.ReferenceEquals));
		}

		#endregion

		/// <summary>
		/// The order matters: filters must be laid out first so that FilterReferences is filled
		/// before links and fields look it up. Fields come last because they insert their two
		/// ranges at the front of references. With no filters, one link and two fields, the links
		/// go on row 2, headers on row 3, fields on row 4, and the table formula lands at column 2,
		/// row 5.
		/// </summary>
		protected override void PerformLayout()
		{
			base.PerformLayout();

			var references = new List<int>();

			LayoutFilters(references);
			LayoutLinks(references);
			LayoutFields(references);

			FunctionBuilder tableFunction = BuildTableFunction(references);
			var location = new Location(ReportGridIndex, CurrentColumn, CurrentRow);
			var layoutElement = new LayoutElementInfo(tableFunction.ToString(), location, references);
			LayoutElements.Add(layoutElement);
		}

		/// <summary>
		/// lastFilterRow holds the last row written by any string-filter block and later sets where
		/// the next section begins.
		/// </summary>
		private void LayoutFilters(List<int> references)
		{
			int lastFilterRow = 0;

			bool multiWayFilter;
			if(Report.HasFilters(out multiWayFilter))
			{
				// Set up the header.
				if(multiWayFilter)
				{
					AddColumnTagElement(TagResources.Title + "+" + TagResources.Fit, CurrentColumn);
					AddColumnTagElement(TagResources.Value, CurrentColumn + 1);
					AddColumnTagElement(TagResources.Lookup + "+" + TagResources.Hide, CurrentColumn + 2);
				}
				else
				{
					AddRowTagElement(TagResources.Hide, CurrentRow);
				}

				AddFormattedElement(StringResources.TablesAndFieldsCaption, CurrentColumn, CurrentRow, BorderedHeaderFormat);
				AddFormattedElement(StringResources.FiltersCaption, CurrentColumn + 1, CurrentRow++, BorderedHeaderFormat);

				LayoutPrimaryTableFilters(ref lastFilterRow, references);
				// Link filters are handled in list order, and each one follows its own nested
				// chain.
				Report.LinkFilters.ForEach(linkFilter => LayoutLinkTableFilters(ref lastFilterRow, linkFilter));

				// Add the bottom borders.
				if(multiWayFilter)
				{
					var format = new FormatInfo();
					format.Borders.Add(new BorderInfo(BorderIndex.Bottom, BorderColor));

					AddFormattedElement(null, CurrentColumn, lastFilterRow + 1, format);
					AddFormattedElement(null, CurrentColumn + 1, lastFilterRow + 1, format);
				}

				// Later blocks are anchored one column to the right, at the filter value column,
				// and one blank row is left below the last filter row; in the multi-way case that
				// row carries the bottom borders.
				CurrentColumn = CurrentColumn + 1;
				CurrentRow = lastFilterRow + 2;
			}
		}

		/// <summary>
		/// Writes the main table's filter block and then a block for each FlowField field. Only the
		/// main table's filter range is added to references, where BuildTableFunction reads it.
		/// </summary>
		private void LayoutPrimaryTableFilters(ref int lastFilterRow, List<int> references)
		{
			bool hasOptions;
			if(Report.HasPrimaryTableFilters(out hasOptions))
			{
				// Layout the filters.
				int reference;
				if(TryLayoutTableFilters(Report.Table, Report.StringFilters, hasOptions, ref lastFilterRow, out reference))
				{
					FilterReferences[Report.Table] = reference;
					references.Add(reference);
				}

				// Layout the field filters.
				foreach(TableReportField field in Report.Fields)
				{
					var specialField = field.Field as SpecialFieldInfo;
					if(specialField != null && specialField.Type == SpecialFieldType.FlowField)
					{
						LayoutFieldFilters(field, specialField.Filters, ref lastFilterRow);
					}
				}
			}
		}

		/// <summary>
		/// Link-table filter ranges go only into FilterReferences, and LinkSum fields of that link
		/// table get their own blocks. Recursion follows only the first nested link, and it runs
		/// even when this level has no filters.
		/// </summary>
		private void LayoutLinkTableFilters(ref int lastFilterRow, LinkFilterInfo linkFilter)
		{
			bool hasOptions;
			if(Report.HasLinkTableFilters(linkFilter, out hasOptions))
			{
				// Layout the filters.
				int reference;
				if(TryLayoutTableFilters(linkFilter.LinkTable, linkFilter.StringFilters, hasOptions, ref lastFilterRow, out reference))
				{
					FilterReferences[linkFilter] = reference;
				}

				// Layout the field filters.
				foreach(TableReportField field in Report.Fields)
				{
					if(field.Table == linkFilter.LinkTable)
					{
						var specialField = field.Field as SpecialFieldInfo;

						if(specialField != null && specialField.Type == SpecialFieldType.LinkSum)
						{
							LayoutFieldFilters(field, specialField.Filters, ref lastFilterRow);
						}
					}
				}
			}

			// Do the next filter.
			LinkFilterInfo nestedFilter = linkFilter.NestedLinks.FirstOrDefault();
			if(nestedFilter != null)
			{
				LayoutLinkTableFilters(ref lastFilterRow, nestedFilter);
			}
		}

		/// <summary>
		/// The field caption row stays visible only when some filter is a report option. The cached
		/// range spans both columns, from the first filter row to lastFilterRow, and it is later
		/// attached to the field's formula by AddFilterReference.
		/// </summary>
		private void LayoutFieldFilters(TableReportField reportField, StringFilterCollection filters, ref int lastFilterRow)
		{
			if(filters.Count > 0)
			{
				// Layout the field attributes.
				AddFormattedElement(reportField.Header, CurrentColumn, CurrentRow, FilteredFieldFormat);
				AddFormattedElement(null, CurrentColumn + 1, CurrentRow, FilteredFieldFormat);

				if(!filters.HasReportOptions())
				{
					AddRowTagElement(TagResources.Hide, CurrentRow);
				}

				CurrentRow++;

				// Layout the string filters.
				lastFilterRow = LayoutStringFilters(filters, reportField.Table);

				FilterReferences[reportField] = CacheReference(CurrentColumn, CurrentRow, CurrentColumn + 1, lastFilterRow);

				CurrentRow = lastFilterRow + 1;
			}
		}

		/// <summary>
		/// Always writes the table caption row; it returns false, with reference left at 0, when
		/// there are no string filters to give a range.
		/// </summary>
		private bool TryLayoutTableFilters(string table, StringFilterCollection filters, bool hasOptions, ref int lastFilterRow, out int reference)
		{
			reference = 0;

			// Layout the table attributes.
			AddFormattedElement(table, CurrentColumn, CurrentRow, FilteredTableFormat);
			AddFormattedElement(null, CurrentColumn + 1, CurrentRow, FilteredTableFormat);

			if(!hasOptions)
			{
				AddRowTagElement(TagResources.Hide, CurrentRow);
			}

			CurrentRow++;

			// Layout the string filters.
			if(filters.Count > 0)
			{
				lastFilterRow = LayoutStringFilters(filters, table);

				reference = CacheReference(CurrentColumn, CurrentRow, CurrentColumn + 1, lastFilterRow);

				CurrentRow = lastFilterRow + 1;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Each filter takes one row: a column-0 tag, the field name at startColumn and the value
		/// at startColumn + 1. The paired ++ and -- move between the two columns and restore the
		/// column within each iteration. Returns the last row written: from CurrentRow 5 with three
		/// filters, rows 5 to 7 are used and 7 is returned. An empty collection returns CurrentRow
		/// - 1.
		/// </summary>
		private int LayoutStringFilters(StringFilterCollection filters, string table)
		{
			int startColumn = CurrentColumn;
			int row = CurrentRow;

			foreach(StringFilterPair filter in filters)
			{
				// Add the options.
				if(filter.IsReportOption)
				{
					AddRowTagElement(TagResources.Option, row);

					// The lookup formula goes in the third column only outside express and
					// simulated-express modes; option rows get the Option tag either way.
					if(!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress)
					{
						// Add the value lookup.
						var nl = new FunctionBuilder("NL");
						nl.AddArgument(TagResources.Lookup);
						nl.AddArgument(table);
						nl.AddArgument(filter.Field);

						LayoutElements.Add(new LayoutElementInfo(nl.ToString(), new Location(ReportGridIndex, startColumn + 2, row)));
					}
				}
				else
				{
					AddRowTagElement(TagResources.Hide, row);
				}

				AddFormattedElement(filter.Field, startColumn++, row, FilterFieldFormat);

				// The shared FilterValueFormat is copied so that setting a date number format
				// changes only this cell.
				FormatInfo format = new FormatInfo();
				format.Copy(FilterValueFormat);

				if(filter.IsDateFilter)
				{
					format.NumberFormat = NumberFormats.Date;
				}

				AddFormattedElement(filter.Value, startColumn--, row++, format);
			}

			return row - 1;
		}

		/// <summary>
		/// Writes two hidden rows, headers above field names, with one column per report field to
		/// the right of the captions. Normal fields hold their field name as plain text; other
		/// fields get a formula, with a Filters= reference when their filter range was cached.
		/// </summary>
		private void LayoutFields(List<int> references)
		{
			int startColumn = CurrentColumn;
			int row = CurrentRow;

			AddRowTagElement(TagResources.Hide, row);
			AddFormattedElement(StringResources.HeadersHeaderCaption, startColumn, row, HeaderFormat);

			AddRowTagElement(TagResources.Hide, row + 1);
			AddFormattedElement(StringResources.FieldsHeaderCaption, startColumn++, row + 1, HeaderFormat);

			foreach(TableReportField reportField in Report.Fields)
			{
				var location = new Location(ReportGridIndex, startColumn, row);
				var layoutElement = new LayoutElementInfo(reportField.Header, location);
				LayoutElements.Add(layoutElement);

				location = new Location(ReportGridIndex, startColumn, row + 1);

				if(reportField.Type == TableReportFieldTypes.Normal)
				{
					layoutElement = new LayoutElementInfo((string)reportField.Field, location);
					LayoutElements.Add(layoutElement);
				}
				else
				{
					var filterIndices = new List<int>();
					FunctionBuilder function = BuildFieldFunction(reportField);
					AddFilterReference(function, reportField, filterIndices);

					layoutElement = new LayoutElementInfo(function.ToString(), location, filterIndices);
					LayoutElements.Add(layoutElement);
				}

				startColumn++;
			}

			// Inserting at index 0 twice leaves the field-row range first and the header-row range
			// second, the order BuildTableFunction reads. With CurrentColumn 2 and three fields,
			// the fields fill columns 3 to 5, startColumn ends at 6, and both ranges span columns
			// 3 to 5.
			references.Insert(0, CacheReference(CurrentColumn + 1, CurrentRow, startColumn - 1, CurrentRow));
			references.Insert(0, CacheReference(CurrentColumn + 1, CurrentRow + 1, startColumn - 1, CurrentRow + 1));

			CurrentRow = CurrentRow + 2;
		}

		/// <summary>
		/// Each top-level link chain starts in the next free column; LayoutLink moves column past
		/// any nested links, so chains sit in adjacent columns. Only the top-level cell of each
		/// chain is added to references, in LinkFilters order.
		/// </summary>
		private void LayoutLinks(List<int> references)
		{
			if(Report.LinkFilters.Count > 0)
			{
				int column = CurrentColumn + 1;
				int row = CurrentRow;

				AddRowTagElement(TagResources.Hide, row);
				AddFormattedElement(StringResources.LinksHeaderCaption, column - 1, row, HeaderFormat);

				foreach(LinkFilterInfo linkFilter in Report.LinkFilters)
				{
					Location location = LayoutLink(ref column, row, linkFilter);
					int referenceIndex = CacheReference(location);

					references.Add(referenceIndex);
					column++;
				}

				CurrentRow++;
			}
		}

		/// <summary>
		/// The nested link is laid out first, one column to the right, so that its cell reference
		/// can be appended to this level's formula with a link or inclusive-link argument. Nested
		/// elements therefore enter LayoutElements before their parent.
		/// </summary>
		private Location LayoutLink(ref int column, int row, LinkFilterInfo linkFilter)
		{
			var filterIndices = new List<int>();

			// Create the new layout element for this level of the link io.
			Location location = new Location(ReportGridIndex, column, row);
			FunctionBuilder function = BuildLinkFunction(linkFilter);
			AddFilterReference(function, linkFilter, filterIndices);

			// Handle the nested link ios properly.
			var nestedLink = linkFilter.NestedLinks.FirstOrDefault();
			if(nestedLink != null)
			{
				column++;
				Location nestedLocation = LayoutLink(ref column, row, nestedLink);
				int nestedReference = CacheReference(nestedLocation);

				if(nestedLink.IsInclusive)
				{
					function.AddArgument(TagResources.InclusiveLinkEquals);
				}
				else
				{
					function.AddArgument(TagResources.LinkEquals);
				}

				function.AddReference(nestedReference);
				filterIndices.Add(nestedReference);
			}

			// Add the new layout element.
			var layoutElement = new LayoutElementInfo(function.ToString(), location, filterIndices);
			LayoutElements.Add(layoutElement);

			return location;
		}

		/// <summary>
		/// Adds nothing when the object has no cached filter range. Otherwise it appends the
		/// Filters= argument and records the index as a dependency of the element.
		/// </summary>
		private void AddFilterReference(FunctionBuilder function, object element, List<int> references)
		{
			int reference;
			if(FilterReferences.TryGetValue(element, out reference))
			{
				function.AddArgument(TagResources.FiltersEquals);
				function.AddReference(reference);

				references.Add(reference);
			}
		}

		private FunctionBuilder BuildLinkFunction(LinkFilterInfo linkFilter)
		{
			// Passing string.Empty rather than null still emits an empty field argument, which
			// BuildNLFunction leaves out only for null.
			FunctionBuilder function = BuildNLFunction(TagResources.Link, linkFilter.LinkTable, string.Empty);

			// Each link pair becomes two arguments: the field name and then the value prefixed
			// with "=".
			foreach(StringFilterPair link in linkFilter.Links)
			{
				function.AddArgument(link.Field);
				function.AddArgument("=" + link.Value);
			}

			return function;
		}

		private FunctionBuilder BuildNLFunction(string what, string table, string field = null)
		{
			FunctionBuilder function = new FunctionBuilder("NL");
			function.AddArgument(what);
			function.AddArgument(table);

			if(field != null)
			{
				function.AddArgument(field);
			}

			return function;
		}

		private FunctionBuilder BuildFormulaFunction(string formula)
		{
			FunctionBuilder function = new FunctionBuilder("NP");
			function.AddArgument(TagResources.Formula);
			function.AddArgument(formula);
			return function;
		}

		/// <summary>
		/// Argument order follows the order of references: the field-row range, then Headers=, then
		/// the main filter range if the report has string filters. Each remaining reference is
		/// taken as one top-level link in Report.LinkFilters order. The walk assumes the main
		/// filter range is present exactly when StringFilters is non-empty, and that one reference
		/// follows for each link filter.
		/// </summary>
		private FunctionBuilder BuildTableFunction(List<int> references)
		{
			int index = 0;
			int linkFilterIndex = 0;

			FunctionBuilder function = BuildNLFunction(TagResources.Table, Report.Table);
			function.AddReference(references[index++]);

			function.AddArgument(TagResources.HeadersEquals);
			function.AddReference(references[index++]);

			function.AddArgument(TagResources.TableNameEquals);
			function.AddArgument(Report.Table);

			if(Report.HasFormulaFields())
			{
				function.AddArgument(TagResources.UseLocalFormulasEquals);
				function.AddArgument(TagResources.True);
			}

			if(Report.StringFilters.Count > 0)
			{
				function.AddArgument(TagResources.FiltersEquals);
				function.AddReference(references[index++]);
			}

			for(int i = index; i < references.Count; i++)
			{
				// Only the top-level link decides inclusive or plain here; ValidateLinkFilters
				// requires nested links to match it.
				if(Report.LinkFilters[linkFilterIndex].IsInclusive)
				{
					function.AddArgument(TagResources.InclusiveLinkEquals + Report.Table);
				}
				else
				{
					function.AddArgument(TagResources.LinkEquals + Report.Table);
				}

				function.AddReference(references[i]);
				linkFilterIndex++;
			}

			function.AddArgument(TagResources.IncludeDuplicatesEquals);
			function.AddArgument(TagResources.True);

			return function;
		}

		/// <summary>
		/// Normal fields are never passed here; LayoutFields writes their plain field name instead.
		/// Any type this switch does not list throws.
		/// </summary>
		private FunctionBuilder BuildFieldFunction(TableReportField reportField)
		{
			switch(reportField.Type)
			{
			case TableReportFieldTypes.FlowField:
				return BuildNLFunction(TagResources.FlowField, reportField.Table, ((SpecialFieldInfo)reportField.Field).Name);
			case TableReportFieldTypes.LinkField:
				return BuildNLFunction(TagResources.LinkField, reportField.Table, ((SpecialFieldInfo)reportField.Field).Name);
			case TableReportFieldTypes.LinkSum:
				return BuildNLFunction(TagResources.LinkSum, reportField.Table, ((SpecialFieldInfo)reportField.Field).Name);
			case TableReportFieldTypes.FormulaField:
				return BuildFormulaFunction(reportField.Field as string);
			default:
				throw new ArgumentException("Field is of an unexpected type.");
			}
		}

		private void AddRowTagElement(string tag, int row)
		{
			Location location = new Location(ReportGridIndex, 0, row);
			LayoutElementInfo layoutElement = new LayoutElementInfo(tag, location);
			LayoutElements.Add(layoutElement);
		}

		private void AddColumnTagElement(string tag, int column)
		{
			Location location = new Location(ReportGridIndex, column, 0);
			LayoutElementInfo layoutElement = new LayoutElementInfo(tag, location);
			LayoutElements.Add(layoutElement);
		}

		private void AddFormattedElement(string value, int column, int row, FormatInfo format)
		{
			Location location = new Location(ReportGridIndex, column, row);
			LayoutElementInfo elementInfo = new LayoutElementInfo(value, location) {Format = format};
			LayoutElements.Add(elementInfo);
		}

		/// <summary>
		/// Builds a rectangular range from its start and end corners and caches it like a single
		/// cell.
		/// </summary>
		private int CacheReference(int startColumn, int startRow, int endColumn, int endRow)
		{
			Location location = new Location(ReportGridIndex, startColumn, startRow, endColumn, endRow);
			return CacheReference(location);
		}

		private int CacheReference(Location location)
		{
			// The reference is absolute, and the returned value is its index in ReferenceCache,
			// which formulas use through AddReference.
			var reference = new Reference(location, AddressMode.Absolute);
			return ReferenceCache.Add(reference);
		}

		/// <summary>
		/// Walks each top-level link's first-nested chain and throws ArgumentException when any
		/// level's IsInclusive differs from the top-level link's.
		/// </summary>
		private void ValidateLinkFilters()
		{
            Report.LinkFilters.ForEach(lf =>
			{
				bool isInclusive = lf.IsInclusive;
				var nestedLink = lf.NestedLinks.FirstOrDefault();
				while(nestedLink != null)
				{
					if(nestedLink.IsInclusive != isInclusive)
					{
						throw new ArgumentException("A nested link's IsInclusive property is not equal to the first link's IsInclusive property.", "report");
					}

					nestedLink = nestedLink.NestedLinks.FirstOrDefault();
				}
			});
		}
	}
}
