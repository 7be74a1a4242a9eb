using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Telrirex.AI.Shared.Models;
using Telrirex.AI.Utils;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Models;
using GartaDex;

namespace Telrirex.AI.Builders {

	/// <summary>
	/// Builder for creating hierarchical grouped reports from AI-generated specifications.
	/// Supports multi-level grouping with subtotals and grand totals.
	/// </summary>
	public class GroupedReportBuilder : BaseReportBuilder {

		private readonly IReadOnlyList<GroupSpec> myGroups;
		private readonly GroupingOptions myOptions;
		private readonly Dictionary<string, string> myFontFormat;
		private readonly Dictionary<string, string> myNumFormat;
		private readonly string myReportTitle;
		private int myHiddenReferenceColumn;
		private int myGroupStartRow;
		private readonly Dictionary<string, int> mySubtotalColumns;
		private readonly Dictionary<AggregateSpec, int> myAggregateColumns; // Maps aggregate specs to their columns
		private const int SUBTOTAL_FUNCTION_SUM = 9;

		protected override int TitleRowCount => 1;

		/// <summary>
		/// Creates a new grouped report builder.
		/// </summary>
		public GroupedReportBuilder(
			IEnumerable<TableSpec> tables,
			IEnumerable<JoinSpec> joins,
			IEnumerable<FilterSpec> filters,
			IEnumerable<GroupSpec> groups,
			GroupingOptions options,
			IEnumerable<ColumnFormatSpec> fontFormats,
			IEnumerable<ColumnFormatSpec> numberFormats,
			string reportTitle,
			bool sheetPerCompany,
			bool moveReportOptions,
			int limit,
			EnterDesignModeDelegate enterDesign,
			ReportDelegate runReport)
			: base(tables, joins, filters, sheetPerCompany, moveReportOptions, limit, enterDesign, runReport) {

			myGroups = new List<GroupSpec>(groups);
			myOptions = options ?? new GroupingOptions(new Newtonsoft.Json.Linq.JObject());
			// Font styles are lowercased here so they match the lowercase cases in ApplyFontStyle.
			// Duplicate field keys make ToDictionary throw.
			myFontFormat = fontFormats.ToDictionary(f => f.Field, f => f.Format.ToLower());
			myNumFormat = numberFormats.ToDictionary(n => n.Field, n => n.Format);
			myReportTitle = reportTitle ?? "Grouped Report";
			mySubtotalColumns = new Dictionary<string, int>();
			myAggregateColumns = new Dictionary<AggregateSpec, int>();
		}

		internal override void WriteHeadersAndFields(TelrirexWorksheet sheet) {
			// Validate specifications
			SchemaValidator.ValidateGroupBuilderSpecs(Tables, myGroups, myOptions.SubtotalFields, myOptions.Aggregates);

			if (myGroups == null || myGroups.Count == 0) return;

			// Set title
			sheet.Cells[TitleRowLabel, 5].Value = myReportTitle;
			sheet.Cells[TitleRowLabel, 5].Bold = true;
			sheet.Cells[TitleRowLabel, 5].SetFontSize(14);

			FieldToColumn = new Dictionary<string, int>();
			int currentCol = 5;
			int rightMostGroupField = 0;
			for (int i = 0; i < myGroups.Count; i++) {
				var group = myGroups[i];
				int fieldCol;
				// The last group needs only its own column. Every other group takes two columns: a
				// hidden one that carries its value down the rows, then the visible one that holds
				// the group formula.
				if (i == myGroups.Count - 1) {
					// Last group: just use one column
					fieldCol = currentCol;
				} else {
					// Not last group: hide this column and use next one for field name
					using (var range = sheet.Cell(1, currentCol)) {
						range.AddTag("Hide");
					}
					currentCol++;
					fieldCol = currentCol;
					currentCol++;
				}
				using (var range = sheet.Cell(1, fieldCol)) {
					range.AddTag("Fit");
				}
				var headerCell = sheet.Cells[HeaderRowLabel, fieldCol];
				headerCell.Value = group.Field;
				headerCell.Bold = true;
				FieldToColumn[group.TableName + "." + group.Field] = fieldCol;
				rightMostGroupField = fieldCol;
			}

			// The column right after the last group field holds the NL row query that every NF()
			// detail formula points to. It must stay directly left of the detail columns, because
			// the NF offsets are measured from it.
			myHiddenReferenceColumn = rightMostGroupField + 1;
			using (var range = sheet.Cell(1, myHiddenReferenceColumn)) {
				range.AddTag("Hide");
			}
			currentCol = myHiddenReferenceColumn + 1;
			// Add detail fields from primary table
			// - Include in headers if NOT a group field
			// - Create subtotals only if NOT a group field AND ShowSubtotals/ShowGrandTotal is enabled
			var primaryTable = Tables[0];
			foreach (var field in primaryTable.Fields) {
				bool isGroupField = myGroups.Any(g =>
					g.TableName.Equals(primaryTable.TableName, StringComparison.OrdinalIgnoreCase) &&
					g.Field.Equals(field, StringComparison.OrdinalIgnoreCase)
				);

				if (!isGroupField) {
					string fieldKey = primaryTable.TableName + "." + field;
					// The aggregate field is matched either as "Table.Field" or as a bare field
					// name.
					bool isAggregated = myOptions.Aggregates != null && myOptions.Aggregates.Any(a =>
						!string.IsNullOrWhiteSpace(a.Field) &&
						(a.Field.Equals(fieldKey, StringComparison.OrdinalIgnoreCase) || a.Field.Equals(field, StringComparison.OrdinalIgnoreCase))
					);
					
					// Skip if in HideDetails mode AND field is aggregated
					if (myOptions.HideDetails && isAggregated) continue;
					
					using (var range = sheet.Cell(1, currentCol)) {
						range.AddTag("Fit");
					}
					var headerCell = sheet.Cells[HeaderRowLabel, currentCol];
					headerCell.Value = field;
					headerCell.Bold = true;
					FieldToColumn[fieldKey] = currentCol;
					if (ShouldHaveSubtotal(primaryTable.TableName, field)) {
						mySubtotalColumns[fieldKey] = currentCol;
					}
					currentCol++;
				}
			}

			// Add aggregate columns if specified
			if (myOptions.Aggregates != null && myOptions.Aggregates.Count > 0) {
				foreach (var agg in myOptions.Aggregates) {
					if (!string.IsNullOrWhiteSpace(agg.Field) && !string.IsNullOrWhiteSpace(agg.Function)) {
						// Validate: either HideDetails=true OR field exists in FieldToColumn
						string aggFieldKey = agg.Field;
						// Without HideDetails, an aggregate needs its source field as a visible
						// column, or it is dropped.
						if (!myOptions.HideDetails && !FieldToColumn.ContainsKey(aggFieldKey)) continue; // Skip if field not in query results and not hiding detail
						
						using (var range = sheet.Cell(1, currentCol)) {
							range.AddTag("Fit");
						}
						// Header: aggregate title or function name
						// Extract field name from "Table.Field" format
						int tableDotIndex = aggFieldKey.IndexOf('.');
						string aggFieldName = (tableDotIndex >= 0 && tableDotIndex < aggFieldKey.Length - 1) 
							? aggFieldKey.Substring(tableDotIndex + 1) 
							: aggFieldKey;
						
						string headerText;
						if (!string.IsNullOrWhiteSpace(agg.Title)) {
							headerText = agg.Title;
						} else if (agg.Function.Equals("Count", StringComparison.OrdinalIgnoreCase)) {
							headerText = aggFieldName + " Count";
						} else {
							headerText = agg.Function + " of " + aggFieldName;
						}
						
						var headerCell = sheet.Cells[HeaderRowLabel, currentCol];
						headerCell.Value = headerText;
						headerCell.Bold = true;
						myAggregateColumns[agg] = currentCol;
						currentCol++;
					}
				}
			}
		}

		internal override void WriteMainFormula(TelrirexWorksheet sheet) {
			if (myGroups == null || myGroups.Count == 0 || Tables == null || Tables.Count == 0) return;

			myGroupStartRow = DataRow;

			// Create group cells
			for (int i = 0; i < myGroups.Count; i++) {
				// Without HideDetails each level starts one row lower than its parent, so group i
				// is written at start row + i. With HideDetails all levels share the start row.
				CreateGroupCell(sheet, myGroups[i], i, myOptions.HideDetails ? myGroupStartRow : myGroupStartRow + i);
			}

			// Create hidden column with NL() query formula for primary table
			var primaryTable = Tables[0];
			CreateHiddenReferenceCell(sheet, primaryTable);

			// Create NF() formulas for detail fields in data rows
			CreateDetailNFFormulas(sheet);

			// Create subtotals, grand totals, and HideDetails aggregates
			if (myOptions.ShowSubtotals || myOptions.ShowGrandTotal || myOptions.HideDetails) {
				CreateSubtotalFormulas(sheet);
			}

			// Create grand total if requested
			if (myOptions.ShowGrandTotal) {
				CreateGrandTotalFormulas(sheet);
			}
		}

		/// <summary>
		/// Determines if a field should have a subtotal based on options.
		/// ShowSubtotals/ShowGrandTotal requires SubtotalFields to determine which fields get subtotals.
		/// </summary>
		private bool ShouldHaveSubtotal(string tableName, string fieldName) {
			// ShowSubtotals and ShowGrandTotal require SubtotalFields
			if (!myOptions.ShowSubtotals && !myOptions.ShowGrandTotal) return false;

			var subtotalFields = myOptions.SubtotalFields;
			if (subtotalFields == null || subtotalFields.Count == 0) return false;

			// Check if the field is in SubtotalFields list
			var key = tableName + "." + fieldName;
			// A subtotal field is matched either as "Table.Field" or as a bare field name,
			// ignoring case.
			return subtotalFields.Contains(key, StringComparer.OrdinalIgnoreCase) ||
			       subtotalFields.Contains(fieldName, StringComparer.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Creates the scalar cell for a group level that calls NL with Rows and group filters.
		/// </summary>
		private void CreateGroupCell(TelrirexWorksheet sheet, GroupSpec group, int groupIndex, int targetRow) {
			var cellFormula = new StringBuilder();

			// Calculate the number of rows based on grouping structure
			int rowsPerGroup = GetRowsPerGroup(groupIndex);

			// Start the formula with row count and table
			cellFormula.Append(string.Format("=NL(\"Rows={0}\",\"{1}\",\"{2}\"",
				rowsPerGroup,
				group.TableName,
				group.Field));

			// Add filters for current and all parent groups
			var groupsToFilter = myGroups.Take(groupIndex).ToList();
			for (int i = 0; i < groupsToFilter.Count; i++) {
				var parentGroup = groupsToFilter[i];
				bool isLastInRange = IsLastIndex(i, groupsToFilter.Count);

				if (!TryGetColumn(parentGroup, out int field)) {
					continue;
				}

				// Determine row reference:
				// - If HideDetails: always use targetRow (this row)
				// - If NOT HideDetails: last group reads from row above (targetRow - 1), others use targetRow
				int row;
				int col;
				if (myOptions.HideDetails) {
					row = targetRow;
					col = field;
				} else {
					// Without HideDetails the nearest parent sits one row above, in its visible
					// column. Older ancestors are read on this row from their hidden carry-down
					// column, one column to the left.
					row = isLastInRange ? targetRow - 1 : targetRow;
					// Column reference adjustment: last group looks up one column for field name
					col = isLastInRange ? field : field - 1;
				}
				string cell = Cell(row, col);
				cellFormula.Append($",\"{parentGroup.Field}\",\"@@\"&{cell}");
			}

			AppendFiltersAndLinks(cellFormula);
			if (SheetPerCo) {
				// The company list formula sits in column D of the links row, which
				// AppendCompanyReference points every query at.
				sheet.Cells[LinksLabelRow, 4].Formula = "=NL(\"Sheets\",\"Company\",\"Name\")";
				AppendCompanyReference(cellFormula);
			}

			AppendLimit(cellFormula, Limit);

			// Add sorting for this group field
			if (myOptions.Sort.Count > 0) {
				var groupSorts = myOptions.Sort
					.Where(s => s.Field == group.Field)
					.ToList();
				if (groupSorts.Count > 0) {
					foreach (var sortSpec in groupSorts) {
						bool desc = sortSpec.Direction.Equals("DESC", StringComparison.OrdinalIgnoreCase) ||
							sortSpec.Direction.Equals("DESCENDING", StringComparison.OrdinalIgnoreCase);
						// A leading "-" on the field name requests a descending sort. Any
						// direction other than DESC or DESCENDING sorts ascending.
						cellFormula.Append($",\"{(desc ? "-" : "")}{sortSpec.Field}\"");
						cellFormula.Append(",\"*\"");
					}
				}
			}

			cellFormula.Append(")");

			if (!TryGetColumn(group, out int targetCol)) {
				return;
			}

			// Scalar cell: store the row expression in the formula
			sheet.Cells[targetRow, targetCol].Formula = cellFormula.ToString();

			// For every group except the last, the hidden column left of the group cell is filled
			// down across the whole block. The first row copies the group cell and each later row
			// copies the row above, so nested formulas on any row can see this level's value.
			if (myGroups.Count - 1 != groupIndex && !myOptions.HideDetails) {
				int prevCol = targetCol - 1;
				for (int row = targetRow; row < targetRow + rowsPerGroup; row++) {
					// First row copies the group cell; later rows copy the cell above in the hidden column
					int useRow = (row == targetRow) ? targetCol : prevCol;
					int checkRow = (row == targetRow) ? targetRow : row - 1;
					string formula = "=" + Cell(checkRow, useRow);
					sheet.Cells[row, prevCol].Formula = formula;
				}
			}
		}

		/// <summary>
		/// Creates a cell in a hidden column that contains an NL() formula querying
		/// all row IDs from the primary table based on all group criteria.
		/// This cell is used by NF() formulas to determine which rows to combine.
		/// </summary>
		private void CreateHiddenReferenceCell(TelrirexWorksheet sheet, TableSpec primaryTable) {
			var cellFormula = new StringBuilder();

			// With HideDetails only the first matching row is fetched, because each summary row
			// stands for a single record.
			var which = myOptions.HideDetails ? "First" : "Rows";
			cellFormula.Append("=NL(\"" + which + "\",\"" + primaryTable.TableName + "\",");

			// Place the row formula on the row below the last group
			int row = myOptions.HideDetails ? myGroupStartRow : myGroupStartRow + myGroups.Count;
			// Add all group fields from all groups
			for (int i = 0; i < myGroups.Count; i++) {
				var group = myGroups[i];
				bool isLastInRange = IsLastIndex(i, myGroups.Count);

				if (!TryGetColumn(group, out int col)) {
					continue;
				}

				// Determine row reference:
				// - If HideDetails: always use row (this row)
				// - If NOT HideDetails: last group reads from row above (row - 1), others use row
				int refRow;
				int refCol;
				if (myOptions.HideDetails) {
					refRow = row;
					refCol = col;
				} else {
					refRow = isLastInRange ? row - 1 : row;
					refCol = isLastInRange ? col : col - 1;
				}
				string cell = Cell(refRow, refCol);
				cellFormula.Append($",\"{group.Field}\",\"@@\"&{cell}");
			}

			AppendFiltersAndLinks(cellFormula);
			if (SheetPerCo) {
				AppendCompanyReference(cellFormula);
			}
			// Add sorting if requested
			if (myOptions.Sort.Count > 0) {
				foreach (var sortSpec in myOptions.Sort) {
					bool desc = sortSpec.Direction.Equals("DESC", StringComparison.OrdinalIgnoreCase) ||
						sortSpec.Direction.Equals("DESCENDING", StringComparison.OrdinalIgnoreCase);
					cellFormula.Append($",\"{(desc ? "-" : "")}{sortSpec.Field}\"");
					cellFormula.Append(",\"*\"");
				}
			}
			// Add limit per group (0 means no limit)
			AppendLimit(cellFormula, myOptions.LimitPerGroup);
			cellFormula.Append(")");

			// Set formula in the hidden column
			sheet.Cells[row, myHiddenReferenceColumn].Formula = cellFormula.ToString();
		}

		/// <summary>
		/// Creates NF() formulas for detail fields in data rows.
		/// These formulas extract specific fields from the rows matched by the hidden NL formula.
		/// Syntax: =NF([Hidden Column],"Field Name")
		/// </summary>
		private void CreateDetailNFFormulas(TelrirexWorksheet sheet) {
			if (Tables == null || Tables.Count == 0 || FieldToColumn == null || FieldToColumn.Count == 0) return;

			// Calculate row for detail fields
			int row = myOptions.HideDetails ? myGroupStartRow : myGroupStartRow + myGroups.Count;

			// Build set of group field keys for quick lookup
			var groupFieldKeys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var group in myGroups) {
				groupFieldKeys.Add(group.TableName + "." + group.Field);
			}

			// Build set of aggregate source fields to skip
			var aggregateSourceFields = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			if (myOptions.Aggregates != null && myOptions.Aggregates.Count > 0) {
				foreach (var agg in myOptions.Aggregates) {
					if (!string.IsNullOrWhiteSpace(agg.Field)) {
						aggregateSourceFields.Add(agg.Field);
					}
				}
			}

			// Create NF() formulas for non-group fields on the row below the group rows
			foreach (var kvp in FieldToColumn) {
				var fieldKey = kvp.Key;
				var targetCol = kvp.Value;

				// Skip group fields (they're at the top, already have formulas)
				if (groupFieldKeys.Contains(fieldKey)) continue;

				// Skip aggregate source fields if HideDetails (they're used by the aggregate, not displayed)
				if (myOptions.HideDetails && aggregateSourceFields.Contains(fieldKey)) continue;

				// Extract field name from "Table.Field" format
				// But skip if the bare field name matches an aggregate source (like "Number")
				int dotIndex = fieldKey.IndexOf('.');
				string fieldName; 
				if (dotIndex >= 0 && dotIndex < fieldKey.Length - 1) {
					// Check if this is an aggregate source field in "Table.Field" format
					string strippedName = fieldKey.Substring(dotIndex + 1);
					// Skips a field whose bare name is listed as an aggregate source. This applies
					// only when HideDetails is on.
					if (myOptions.HideDetails && aggregateSourceFields.Contains(strippedName)) {
						continue; // Skip aggregate sources
					}
				} else {
					continue; // Ignore "Table." fieldKey
				}

				fieldName = fieldKey.Substring(dotIndex + 1);

				// Calculate relative offset: how many columns to the left is the hidden column?
				int relativeOffset = targetCol - myHiddenReferenceColumn;

				// Formula: =NF(RC[-offset],"FieldName")
				// RC[-offset] refers to the hidden column in the same row
				string formula = $"=NF(RC[-{relativeOffset}],\"{fieldName}\")";
				sheet.Cells[row, targetCol].Formula = formula;
			}
		}

		/// <summary>
		/// Creates subtotal and aggregate formulas at the end of each group's related detail rows.
		/// Uses SUM for a single group without grand total, otherwise SUBTOTAL.
		/// </summary>
		private void CreateSubtotalFormulas(TelrirexWorksheet sheet) {
			// Exit early if no subtotal/aggregate/grand total features are needed
			if (!myOptions.ShowSubtotals && !myOptions.ShowGrandTotal && 
				!mySubtotalColumns.Any() && !myAggregateColumns.Any() && !FieldToColumn.Any()) {
				return;
			}

			int detailStartRow = myOptions.HideDetails ? myGroupStartRow : myGroupStartRow + myGroups.Count;
			// Plain SUM is used only when there is a single level and no grand total. Otherwise
			// SUBTOTAL(9, ...) is used, so that the grand total's range does not count nested
			// subtotals a second time.
			bool simpleGroup = myGroups.Count == 1 && !myOptions.ShowGrandTotal;

			// Get the last column dynamically based on FieldToColumn and AggregateColumns
			int maxCol = GetLastColumn();

			// In HideDetails mode, create subtotal + aggregates for group at index 0
			// In normal mode, create subtotal + aggregates for all groups iteratively
			for (int groupIndex = 0; groupIndex < myGroups.Count; groupIndex++) {
				// Skip in HideDetails: only process first group
				if (myOptions.HideDetails && groupIndex > 0) break;

				var group = myGroups[groupIndex];
				int rowsPerGroup = GetRowsPerGroup(groupIndex);
				bool isLastInGroup = groupIndex == myGroups.Count - 1;

				// In HideDetails mode: write subtotal to the current group row (not separate row)
				int groupRow = myGroupStartRow + groupIndex + rowsPerGroup - 1;
				int detailFirstRow = detailStartRow;
				int detailLastRow = myOptions.HideDetails ? groupRow : groupRow - 1;

				// Skip if no detail rows to subtotal
				if (detailLastRow < detailFirstRow) continue;

				if (TryGetColumn(group, out int col)) {
					int labelRow;
					int labelCol;
					if (myOptions.HideDetails) {
						labelRow = groupRow;
						labelCol = col;
					} else {
						// For the last group, the value label is read three rows above the total
						// row, which is its group cell in this layout. Outer groups read the label
						// from their hidden carry-down column on the total row itself.
						labelRow = isLastInGroup ? groupRow - 3 : groupRow;
						labelCol = isLastInGroup ? col : col - 1;
						// Create the "Total for X" label cell
						string labelCell = Cell(labelRow, labelCol);
						sheet.Cells[groupRow, col].Formula = "=\"Total for \" & " + labelCell;
						sheet.Cells[groupRow, col].Bold = true;
					}

					// Create subtotal formulas for each subtotal column
					foreach (var kvp in mySubtotalColumns) {
						var fieldKey = kvp.Key;
						var subtotalCol = kvp.Value;
						string colLetter = ExcelReference.GetColumnLetter(subtotalCol);
						string formula = simpleGroup
							? $"=SUM({colLetter}{detailFirstRow}:{colLetter}{detailLastRow})"
							: $"=SUBTOTAL({SUBTOTAL_FUNCTION_SUM},{colLetter}{detailFirstRow}:{colLetter}{detailLastRow})";

						sheet.Cells[groupRow, subtotalCol].Formula = formula;
						sheet.Cells[groupRow, subtotalCol].Bold = true;

						// Apply number format if configured
						if (myNumFormat.TryGetValue(fieldKey, out var numFormat)) {
							sheet.Cells[groupRow, subtotalCol].NumberFormat = numFormat;
						}
					}

					// Create aggregate formulas
					string groupLabelCell = Cell(labelRow, labelCol);
					foreach (var kvp in myAggregateColumns) {
						var agg = kvp.Key;
						var aggCol = kvp.Value;
						string aggField = agg.Field;
						
						// Validate: either HideDetails=true OR field exists in FieldToColumn
						if (FieldToColumn.ContainsKey(aggField) || myOptions.HideDetails) {
							// Parse aggregate field (format: "Table.Field")
							int tableSepIndex = aggField.IndexOf('.');
							// A bare field name with no dot is taken from the primary table.
							string aggTableName = tableSepIndex >= 0 ? aggField.Substring(0, tableSepIndex) : Tables[0].TableName;
							string aggFieldName = aggField.Substring(tableSepIndex + 1);

							// Build the aggregate NL formula
							var sb = new StringBuilder();
							// The aggregate is its own NL query, filtered to the group's value,
							// rather than a formula over the cells on the sheet.
							sb.Append($"=NL(\"{agg.Function}\",\"{aggTableName}\",");
							sb.Append($"\"{aggFieldName}\"");

							// Add group filters: in HideDetails mode use all groups, otherwise use the subtotal group and its parents
							if (myOptions.HideDetails) {
								for (int i = 0; i < myGroups.Count; i++) {
									if (TryGetColumn(myGroups[i], out int groupCol)) {
										sb.Append($",\"{myGroups[i].Field}\",\"@@\"&{Cell(groupRow, groupCol)}");
									}
								}
							} else {
								for (int i = 0; i < groupIndex; i++) {
									if (TryGetColumn(myGroups[i], out int parentCol)) {
										sb.Append($",\"{myGroups[i].Field}\",\"@@\"&{Cell(groupRow, parentCol - 1)}");
									}
								}
								sb.Append($",\"{group.Field}\",\"@@\"&{groupLabelCell}");
							}

							AppendFiltersAndLinks(sb);
							if (SheetPerCo) {
								AppendCompanyReference(sb);
							}
							sb.Append(")");

							sheet.Cells[groupRow, aggCol].Formula = sb.ToString();
							sheet.Cells[groupRow, aggCol].Bold = true;

							// Apply number format if specified for this aggregate field
							// Skip for Count aggregates - they return numbers but should not be formatted
							if (!agg.Function.Equals("Count", StringComparison.OrdinalIgnoreCase) && 
								myNumFormat.TryGetValue(aggField, out var numFormat)) {
								sheet.Cells[groupRow, aggCol].NumberFormat = numFormat;
							}
						}
					}
					
					// Only apply borders if there's an actual subtotal/total row
					if (!myOptions.HideDetails) {
						ApplyRowBorderRange(sheet, groupRow, col, maxCol, top: true, bottom: true);
					}
				}
			}
		}

		/// <summary>
		/// Creates a grand total SUBTOTAL at the end of the entire grouped structure
		/// </summary>
		private void CreateGrandTotalFormulas(TelrirexWorksheet sheet) {
			// Exit early if grand total not enabled
			if (!myOptions.ShowGrandTotal || myGroups.Count == 0 ||
				(!mySubtotalColumns.Any() && !myAggregateColumns.Any() && !FieldToColumn.Any())) {
				return;
			}
			
			int detailStartRow = myOptions.HideDetails ? myGroupStartRow : myGroupStartRow + myGroups.Count;
			int maxCol = GetLastColumn();
			int firstGroupStartRow = myGroupStartRow;
			int firstRowsPerGroup = GetRowsPerGroup(0);
			int firstGroupEndRow = firstGroupStartRow + firstRowsPerGroup - 1;
			
			// Skip two rows after the last group line for clear visual separation
			int grandTotalRow = firstGroupEndRow + 2;
			
			// Add "Grand Total" label in the first group column
			if (!TryGetColumn(myGroups.FirstOrDefault(), out int labelCol)) {
				return;
			}
			sheet.Cells[grandTotalRow, labelCol].Value = "Grand Total";
			sheet.Cells[grandTotalRow, labelCol].Bold = true;
			
			// Create SUBTOTAL formula for each subtotal column
			foreach (var kvp in mySubtotalColumns) {
				var fieldKey = kvp.Key;
				var subtotalCol = kvp.Value;
				string colLetter = ExcelReference.GetColumnLetter(subtotalCol);
				// The range runs from the first detail row to one row past the first group's
				// block. SUBTOTAL skips nested SUBTOTAL cells, so group totals in that range are
				// not added twice.
				string formula = $"=SUBTOTAL({SUBTOTAL_FUNCTION_SUM},{colLetter}{detailStartRow}:{colLetter}{firstGroupEndRow + 1})";
				
				sheet.Cells[grandTotalRow, subtotalCol].Formula = formula;
				sheet.Cells[grandTotalRow, subtotalCol].Bold = true;
				
				// Apply number format if configured
				if (myNumFormat.TryGetValue(fieldKey, out var numFormat)) {
					sheet.Cells[grandTotalRow, subtotalCol].NumberFormat = numFormat;
				}
			}
			
			// Create aggregate formulas for grand total
			foreach (var kvp in myAggregateColumns) {
				var agg = kvp.Key;
				var aggCol = kvp.Value;
				string aggField = agg.Field;
				
				// Create SUBTOTAL formula for grand total (only works with Sum; other aggregates are not supported for grand totals)
				if (agg.Function.Equals("Sum", StringComparison.OrdinalIgnoreCase)) {
					string colLetter = ExcelReference.GetColumnLetter(aggCol);
					string formula = $"=SUBTOTAL({SUBTOTAL_FUNCTION_SUM},{colLetter}{detailStartRow}:{colLetter}{firstGroupEndRow + 1})";
					if (myGroups.Count > 1 && !myOptions.HideDetails) {
						// Nested group totals would be summed more than once, so the total is queried directly
						int sepIndex = aggField.IndexOf('.');
						var sb = new StringBuilder();
						sb.Append($"=NL(\"Sum\",\"{(sepIndex >= 0 ? aggField.Substring(0, sepIndex) : Tables[0].TableName)}\",\"{aggField.Substring(sepIndex + 1)}\"");
						AppendFiltersAndLinks(sb);
						if (SheetPerCo) {
							AppendCompanyReference(sb);
						}
						sb.Append(")");
						formula = sb.ToString();
					}
					
					sheet.Cells[grandTotalRow, aggCol].Formula = formula;
					sheet.Cells[grandTotalRow, aggCol].Bold = true;
					
					// Apply number format if specified for this aggregate field
					if (myNumFormat.TryGetValue(aggField, out var numFormat)) {
						sheet.Cells[grandTotalRow, aggCol].NumberFormat = numFormat;
					}
				}
			}
			
			// Add borders
			ApplyRowBorderRange(sheet, grandTotalRow, labelCol, maxCol, top: true, bottom: true);
		}

		/// <summary>
		/// Applies number formatting and the font formatting defined in fontFormat.
		/// </summary>
		internal override void ApplyFormatting(TelrirexWorksheet sheet) {
			if (FieldToColumn == null || FieldToColumn.Count == 0) return;

			int firstDataRow = myGroupStartRow;
			// Formats are applied only to the group rows and the first detail row below them. Rows
			// added later by the query are not covered here.
			int lastGroupRow = myGroupStartRow + myGroups.Count - 1;
			int subtotalRow = myGroupStartRow + myGroups.Count;

			foreach (var kvp in FieldToColumn) {
				var fieldName = kvp.Key;
				var col = kvp.Value;

				// Apply number formatting if specified
				if (myNumFormat.TryGetValue(fieldName, out var numFormat)) {
					for (int row = firstDataRow; row <= lastGroupRow; row++) {
						sheet.Cells[row, col].NumberFormat = numFormat;
					}
					sheet.Cells[subtotalRow, col].NumberFormat = numFormat;
				}

				// Apply font formatting if specified
				if (myFontFormat.TryGetValue(fieldName, out var fontStyle)) {
					for (int row = firstDataRow; row <= lastGroupRow; row++) {
						ApplyFontStyle(sheet.Cells[row, col], fontStyle);
					}
					ApplyFontStyle(sheet.Cells[subtotalRow, col], fontStyle);
				}
			}
		}

		/// <summary>
		/// Applies horizontal row borders across a column range without altering vertical borders.
		/// </summary>
		private void ApplyRowBorderRange(TelrirexWorksheet sheet, int row, int startCol, int endCol, bool top, bool bottom) {
			if (startCol <= 0 || endCol <= 0 || endCol < startCol) return;
			for (int col = startCol; col <= endCol; col++) {
				var cell = sheet.Cells[row, col];
				if (top) {
					cell.SetBorder(BorderIndex.Top, BorderStyle.Continuous);
				}
				if (bottom) {
					cell.SetBorder(BorderIndex.Bottom, BorderStyle.Continuous);
				}
			}
		}

		/// <summary>
		/// Applies font style (regular, bold, italic, or bold+italic) to a cell.
		/// </summary>
		private void ApplyFontStyle(ITelrirexRange cell, string style) {
			// Both flags are cleared first, so an unknown style leaves the cell plain rather than
			// keeping earlier bold from a total row.
			cell.Bold = false;
			cell.Italic = false;

			switch (style?.ToLowerInvariant()) {
				case "bold":
					cell.Bold = true;
					break;
				case "italic":
					cell.Italic = true;
					break;
				case "bolditalic":
					cell.Bold = true;
					cell.Italic = true;
					break;
			}
		}

		/// <summary>
		/// Gets the number of rows for a group level.
		/// When HideDetails=true: returns 1 (only one summary row per group).
		/// When ShowSubtotals/ShowGrandTotal=false: 2 + nestedGroupCount.
		/// When ShowSubtotals/ShowGrandTotal=true: 4 + nestedGroupCount*3.
		/// </summary>
		private int GetRowsPerGroup(int groupIndex) {
			// With HideDetails every group level shares one summary row, so each level spans
			// exactly one row starting at the group start row.
			if (myOptions.HideDetails) return 1;
			// Levels nested below this one; the last group has zero. Example with three groups:
			// index 0 has 2 nested levels, index 2 has none.
			int nestedGroupCount = myGroups.Count - 1 - groupIndex;
			// Without totals each level takes its own row, its nested levels' rows and one detail
			// row. Example with three groups: index 0 gets 2 + 2 = 4 rows.
			if (!myOptions.ShowSubtotals && !myOptions.ShowGrandTotal) {
				return 2 + nestedGroupCount;
			}
			// With totals each nested level adds three rows. Example with three groups: index 0
			// gets 4 + 2 * 3 = 10 rows, index 2 gets 4.
			return 4 + nestedGroupCount * 3;
		}

		/// <summary>
		/// Determines whether an index is the last element in a sequence.
		/// </summary>
		private bool IsLastIndex(int index, int count) {
			return index == count - 1;
		}

		/// <summary>
		/// Gets the column for a group or subgroup.
		/// </summary>
		private bool TryGetColumn(GroupSpec group, out int col) {
			return FieldToColumn.TryGetValue(group.TableName + "." + group.Field, out col);
		}

		/// <summary>
		/// Builds a cell reference string. Wraps ExcelReference.GetString.
		/// </summary>
		private string Cell(int row, int col, bool absRow = false, bool absCol = false) {
			return ExcelReference.GetString(string.Empty, row, col, absRow, absCol);
		}

		/// <summary>
		/// Get the last column based on FieldToColumn and AggregateColumns.
		/// </summary>
		private int GetLastColumn() {
			int maxFieldCol = FieldToColumn.Any() ? FieldToColumn.Values.Max() : 0;
			int maxAggCol = 0;
			
			if (myOptions.Aggregates != null && myOptions.Aggregates.Count > 0 && myAggregateColumns.Count > 0) {
				// Use pre-calculated aggregate columns
				maxAggCol = myAggregateColumns.Values.Max();
			}
			
			return Math.Max(maxFieldCol, maxAggCol);
		}

		private void AppendFiltersAndLinks(StringBuilder sb) {
			if (TotalFilters > 0) {
				int lastFilterRowIndex = FiltersStartRow + TotalFilters - 1;
				// The filters block is taken as the absolute range from column B to column C,
				// across TotalFilters rows.
				var first = Cell(FiltersStartRow, 2, absRow: true, absCol: true);
				var last = Cell(lastFilterRowIndex, 3, absRow: true, absCol: true);
				sb.Append(",\"Filters=\"," + first + ":" + last);
			}

			// Add link references only if we have links (joins to detail tables)
			if (Joins.Count > 0) {
				for (int i = 0; i < Joins.Count; i++) {
					// Link cells start at column E of the links row, one column per join, in join
					// order.
					int col = 5 + i; // Start at E
					string linkCell = Cell(LinksLabelRow, col, absRow: true, absCol: true);
					sb.Append(",\"LINK=\"," + linkCell);
				}
			}
		}

		private void AppendCompanyReference(StringBuilder sb) {
			string companyCell = Cell(LinksLabelRow, 4, absRow: true, absCol: true);
			sb.Append(",\"Company=\"," + companyCell);
		}

		private void AppendLimit(StringBuilder sb, int limit) {
			// Add limit parameter if limit > 0
			if (limit > 0) {
				sb.Append(string.Format(",\"Limit=\",{0}", limit));
			}
		}
	}
}
