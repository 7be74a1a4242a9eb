using System;
using System.Collections.Generic;
using System.Linq;

using Telrirex.Excel;
using Telrirex.Excel.Shared;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Framework;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using Telrirex.AI.Shared.Models;
using Telrirex.AI.Utils;
using TalbeTia;


namespace Telrirex.AI.Builders
{
    /// <summary>
    /// Shared, cross‑report logic for constructing a Business Central listPage Excel worksheet and then
    /// refreshing it.  Different subclasses add their own main formulas (e.g. NL("Table"...)
    /// for lists vs. =SQLQUERY for ad‑hoc queries) and any extra per‑report rows.
    /// </summary>
    public abstract class BaseReportBuilder
    {
        // Parameters passed to the child class
        protected IReadOnlyList<TableSpec> Tables { get; }
        protected IReadOnlyList<JoinSpec> Joins { get; }
        protected IReadOnlyList<FilterSpec> Filters { get; }
        protected bool SheetPerCo { get; }
        protected bool MoveReportOptions { get; }
        protected int Limit { get; }

        // Callbacks for entering design mode and refreshing the report
        private readonly EnterDesignModeDelegate myEnterDesign;
        private readonly ReportDelegate myReport;

        protected Dictionary<string, int> FieldToColumn { get; set; }

        /// <summary>
        /// Counts every filter, visible and hidden. The link row therefore sits below both filter
        /// blocks, with one blank row between.
        /// </summary>
        protected int TotalFilters => Filters.Count;
        protected virtual int FiltersStartRow => 4;
        /// <summary>
        /// Worked example: with the base values, 3 filters and TitleRowCount 0, the links are on
        /// row 8, the headers on row 9 and the data starts on row 10.
        /// </summary>
        protected int LinksLabelRow => FiltersStartRow + TotalFilters + 1;
        protected virtual int TitleRowCount => 0;
        protected int TitleRowLabel => LinksLabelRow + TitleRowCount;
        protected int HeaderRowLabel => LinksLabelRow + TitleRowCount + 1;
        protected int DataRow => HeaderRowLabel + 1;

        /// <param name="enterDesign">Delegate to switch into Design Mode</param>
        /// <param name="runReport">Delegate to invoke `DoReport` (refresh)</param>
        protected BaseReportBuilder(IEnumerable<TableSpec> tables,
                                    IEnumerable<JoinSpec> joins,
                                    IEnumerable<FilterSpec> filters,
                                    bool sheetPerCompany,
                                    bool moveReportOptions,
                                    int limit,
                                    EnterDesignModeDelegate enterDesign,
                                    ReportDelegate runReport)
        {
            // The inputs are copied into new lists, so later changes to the caller's collections
            // do not move the layout. The spec objects themselves are shared, however, and
            // validation rewrites their fields.
            Tables = new List<TableSpec>(tables);
            Joins = new List<JoinSpec>(joins);
            Filters = new List<FilterSpec>(filters);
            SheetPerCo = sheetPerCompany;
            MoveReportOptions = moveReportOptions;
            Limit = limit;

            myEnterDesign = enterDesign ?? throw new ArgumentNullException(nameof(enterDesign));
            myReport = runReport ?? throw new ArgumentNullException(nameof(runReport));
        }

        /// <summary>
        /// Builds and executes the report.
        /// </summary>
        public void Execute()
        {
            // 1) Verify that the AI spec matches the current BC schema
            SchemaValidator.ValidatePayloadSpecs(Tables, Joins, Filters);

            // 2) Enter Design Mode if needed
            EnterDesignModeIfNeeded();

            // 3) Workbook + worksheet prep (clear entire used range first)
            using var wb = ExcelContext.Instance.Application.ActiveWorkbook;
            // The sheet is cast to the concrete type. A PickWorksheet result of another
            // IJetWorksheet implementation would throw here.
            using var sheet = (JetWorksheet)PickWorksheet(wb);
            // Clearing runs before any tags or formulas are written, so leftovers from an earlier
            // report on an active sheet cannot mix with the new layout.
            ClearSheet(sheet);

            // 4) Write option‑filter table (i.e. The part of the sheet that the user can adjust)
            WriteOptionFilters(sheet, wb);

            // 5) Write any non‑user‑specified filters (hidden rows)
            WriteNonUserFilters(sheet);

            // 6) Write join rows (if any), now that hidden rows are in place
            WriteJoins(sheet);

            // 7) Child‑specific headers & fields
            WriteHeadersAndFields(sheet);

            // 7b) Child‑specific main formula (NL(...) or =SQLQUERY(...))
            WriteMainFormula(sheet);

            // 8) Formatting
            ApplyFormatting(sheet);

            // 9) Move Report Options to a new sheet if requested
            if (MoveReportOptions)
                WorksheetUtils.MoveReportOptionsToNewSheet();

            // 10) Finally, invoke the report refresh (i.e. simulate a ribbon "Refresh")
            myReport(true, true, false, false, false, out _);
        }

        /// <summary>
        /// Enter Design Mode if we're not already in it.
        /// </summary>
        protected void EnterDesignModeIfNeeded()
        {
            if (!ExcelContext.Instance.InDesignMode)
                myEnterDesign();
        }

        /// <summary>
        /// Either pick the active worksheet (web service data source with the setting enabled), or add a new worksheet named `LineosNN`.
        /// </summary>
        internal IJetWorksheet PickWorksheet(JetWorkbook wb)
        {
            // The active sheet is reused only when the default source is a web service source of
            // type NavWS and the user setting is on. In every other case a new sheet is added.
            bool useActiveSheet =
                (JetDataSourceSettings.DataSources.Default is NavWebServiceDataSourceInfo ds) &&
                ds.Type == DataSourceType.NavisionWebService &&
                JetSettings.Instance.RunInActiveWorksheet;

            var sheet = useActiveSheet
                ? ExcelContext.Instance.Application.ActiveWorksheet
                : wb.Worksheets.Add();

            if (!useActiveSheet)
            {
                int nextNum = WorksheetUtils.GetNextLineosSheetNumber();
                sheet.Name = $"Lineos{nextNum}";
            }

            return sheet;
        }

        /// <summary>
        /// Clears entire used range (in case this sheet was used before).
        /// </summary>
        internal virtual void ClearSheet(IJetWorksheet sheet)
        {
            using var used = sheet.UsedRange;
            // Both properties are cleared, so neither formulas nor constant values survive.
            used.Formula = "";
            used.Value = "";
        }

        /// <summary>
        /// Writes the "User‑Facing Filter" block: tags and rows for each FilterSpec that has UserSpecified == true.
        /// </summary>
        internal virtual void WriteOptionFilters(JetWorksheet sheet, JetWorkbook wb)
        {
            var visibleFilters = Filters
                .Where(f => f.UserSpecified)
                .ToList();

            // The tag row for Filters and Tables and Fields is the row directly above the first
            // filter row.
            int tableFieldRow = FiltersStartRow - 1;
            using (var cell = sheet.Cell(1, 1))
            {
                cell.AddTag("Auto");
                cell.AddTag("Hide");
                cell.AddTag("Values");
            }
            using (var cell = sheet.Cell(tableFieldRow, 1))
            {
                cell.AddTag("Hide");
            }
            using (var cell = sheet.Cell(tableFieldRow, 2))
            {
                cell.AddTag("Filters");
            }
            using (var cell = sheet.Cell(tableFieldRow, 4))
            {
                cell.AddTag("Tables and Fields");
            }

            // With no visible filters, the Title, Value and Lookup column tags are not written,
            // and column C is only hidden.
            if (visibleFilters.Count > 0)
            {
                // "Title"
                using (var cell = sheet.Cell(1, 2))
                {
                    cell.AddTag("Title");
                    cell.AddTag("Hide");
                }
                // “Value”
                using (var cell = sheet.Cell(1, 3))
                {
                    cell.AddTag("Value");
                }
                // “Lookup”
                using (var cell = sheet.Cell(1, 4))
                {
                    cell.AddTag("Lookup");
                    cell.AddTag("Hide");
                }

                for (int i = 0; i < visibleFilters.Count; i++)
                {
                    var spec = visibleFilters[i];
                    int row = FiltersStartRow + i;

                    using (var cell = sheet.Cell(row, 1))
                    {
                        cell.AddTag("Option");
                        cell.AddTag("Hide");
                    }
                    using (var cell = sheet.Cell(row, 2))
                    {
                        cell.Value = spec.Field;
                    }
                    using (var cell = sheet.Cell(row, 3))
                    {
                        cell.Value = spec.Expression;
                    }
                    // Table and field names go into the formula unescaped. A name containing a
                    // double quote would break the formula text.
                    sheet.Cells[row, 4].Formula =
                        $"=NL(\"Lookup\",\"{spec.TableName}\",\"{spec.Field}\")";
                }
            }
            else
            {
                using (var cell = sheet.Cell(1, 3))
                {
                    cell.AddTag("Hide");
                }
            }
        }

        /// <summary>
        /// Writes rows (hidden) for filters with UserSpecified == false.
        /// These look like option‑filter rows (B = Field, C = Expression)
        /// </summary>
        internal virtual void WriteNonUserFilters(JetWorksheet sheet)
        {
            var hiddenFilters = Filters
                .Where(f => !f.UserSpecified)
                .ToList();

            int visibleCount = Filters.Count(f => f.UserSpecified);
            // Hidden filters continue straight after the visible ones in the same columns, keeping
            // the filter block contiguous.
            int firstHiddenRow = FiltersStartRow + visibleCount;

            for (int i = 0; i < hiddenFilters.Count; i++)
            {
                var spec = hiddenFilters[i];

                // If it's a date‑range expression, fully localize it:
                if (DateRangeLocalizer.IsDateRange(spec.Expression))
                {
                    // This overwrites the shared spec's expression, so the localised text is what
                    // any later use of the spec sees.
                    spec.Expression = DateRangeLocalizer.Localize(spec.Expression);
                }

                int row = firstHiddenRow + i;
                using (var cell = sheet.Cell(row, 1))
                {
                    cell.AddTag("Hide");
                }
                sheet.Cells[row, 2].Value = spec.Field;
                sheet.Cells[row, 3].Value = spec.Expression;
            }
        }

        /// <summary>
        /// Writes Join hidden‑rows:
        ///   A{linksLabelRow} = Tag("Hide")
        ///   D{linksLabelRow} = "Links"
        ///   E...{linksLabelRow} = NL("Link", "<table…>", , <rightField>, "=<leftField>") for each JoinSpec.
        /// </summary>
        internal virtual void WriteJoins(JetWorksheet sheet)
        {
            // With no joins, LinksLabelRow stays empty and acts as the gap before the title and
            // header rows.
            if (!Joins.Any())
                return;

            // We place this block right at “LinksLabelRow”. That way:
            // (a) It shows “Hide” tag in A for complete row‑hiding
            // (b) The E...* Link formulas are exactly “Hide” rows.
            using (var cell = sheet.Cell(LinksLabelRow, 1))
            {
                cell.AddTag("Hide");
            }
            // Label show in column D
            sheet.Cells[LinksLabelRow, 4].Value = "Links";

            // Write each join formula.  For each JoinSpec:
            //   E{linksRow} = NL("Link","<rightTable>",,"<rightField>","=<leftField>")
            for (int i = 0; i < Joins.Count; i++)
            {
                var j = Joins[i];
                // One column per join, starting at E. For example, three joins fill E, F and G.
                int col = 5 + i; // E=5, F=6, G=7, ...
                sheet.Cells[LinksLabelRow, col].Formula =
                    $"=NL(\"Link\",\"{j.RightTable}\",,\"{j.RightField}\",\"={j.LeftField}\")";
            }
        }

        /// <summary>
        /// Child classes write: Title row, blank row if needed,
        /// then the header row of field names, etc.
        /// </summary>
        internal abstract void WriteHeadersAndFields(JetWorksheet sheet);

        /// <summary>
        /// Child classes write their main data formula:
        ///  - For listPage reports: NL("Table",RowLimit,"key1;key2", field1, field2, ...)
        ///  - For ad‑hoc/SQL reports: =SQLQUERY("SELECT ...")
        /// </summary>
        internal abstract void WriteMainFormula(JetWorksheet sheet);

        /// <summary>
        /// Formatting hook for subclasses; the base implementation does nothing.
        /// </summary>
        internal virtual void ApplyFormatting(JetWorksheet sheet)
        {
        }
    }
}
