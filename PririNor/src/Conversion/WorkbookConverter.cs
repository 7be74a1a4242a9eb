using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telrirex.Functions;
using PririNor.EPPlus;
using PririNor.Models;
using Telrirex.Services.Shared.Models;
using GartaDex;
using OfficeOpenXml;

namespace PririNor.Conversion
{
    class WorkbookConverter
    {
        /// <summary>
        /// A report option is marked volatile when its formula, or any formula it references, calls
        /// one of these functions or any Telrirex function. The names are compared
        /// case-insensitively.
        /// </summary>
        readonly ISet<string> VolatileFunctions = 
            new HashSet<string>(
                TelrirexFunction.FunctionNames.Union(
                        new[]
                        {
                            "NOW",
                            "TODAY",
                            "RAND",
                            "RANDBETWEEN",
                            "OFFSET",
                            "INDIRECT",
                            "INFO",
                            "CELL",
                            "SUMIF"
                        }), 
                StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// This is the id given to the next converted function. It is reset to 0 on every Convert
        /// call.
        /// </summary>
        private int CurrentId { get; set; }
        private ReportModel CurrentReport { get; set; }
        private WorksheetConverter WorksheetConverter { get; }
        private NimbusConversionOperationTypes OperationTypes { get; }
        private ExcelWorkbook Workbook { get; set; }
        private CultureInfo CultureInfo { get; set; }
        /// <summary>
        /// Holds pairs of a data source formula and the cell it came from. Both the DataSource= and
        /// Filters= handlers add entries. The list is cleared at the start of every Convert call.
        /// </summary>
        private List<Tuple<string, CellModel>> DataSourceEqualsArguments { get; } = new List<Tuple<string, CellModel>>();

        public WorkbookConverter(
            Func<string, string> convertToInvariant,
            NimbusConversionOperationTypes operationTypes = NimbusConversionOperationTypes.Normal,
            CultureInfo cultureInfo = null)
        {
            if (convertToInvariant == null) throw new ArgumentNullException(nameof(convertToInvariant));

            var formulaConverter = new FormulaConverter(convertToInvariant);
            formulaConverter.OnFormulaConverted += FormulaConverter_OnFormulaConverted;
            formulaConverter.OnDataSourceEqualsConverted += FormulaConverter_OnDataSourceEqualsConverted;
            formulaConverter.OnFiltersEqualsConverted += FormulaConverter_OnFiltersEqualsConverted;
            WorksheetConverter = new WorksheetConverter(formulaConverter);
            WorksheetConverter.OnReportOptionConverted += WorksheetConverter_OnReportOptionConverted;
            OperationTypes = operationTypes;
            CultureInfo = cultureInfo;
        }

        /// <summary>
        /// Uses the identity conversion, so formulas are passed on as they are written.
        /// </summary>
        public WorkbookConverter() : this(f => f)
        {
        }

        public ReportModel Convert(ExcelWorkbook excelWorkbook, Guid[] reportOptionIds = null)
        {
            CurrentId = 0;   // Always start the CurrentId at 0, we want zero based ids for each sheet.
            CurrentReport = new ReportModel();
            Workbook = excelWorkbook ?? throw new ArgumentNullException(nameof(excelWorkbook));
            DataSourceEqualsArguments.Clear();
            WorksheetConverter.OnReportOptionConverted -= WorksheetConverter_OnReportOptionConverted;
            WorksheetConverter.OnReportOptionConverted += WorksheetConverter_OnReportOptionConverted;
            ExcelWorksheet reportOptionsSheet = null;
            // Very hidden sheets are skipped entirely.
            foreach (var worksheet in Workbook.Worksheets.Where(ws => ws.Hidden != eWorkSheetHidden.VeryHidden))  // Must convert hidden worksheets as well. This includes worksheets with Report Options.
            {
                var sheet = WorksheetConverter.Convert(worksheet, OperationTypes);
                CurrentReport.Sheets.Add(sheet);  // Add worksheet to report whether or not there are Report Option cells in it. The spreadsheets are part of the report regardless.

                // This check relies on the options list being filled only by the handler. Once any
                // option exists, the handler is unsubscribed, so only the first sheet that
                // contains options contributes them. It is subscribed again on each Convert call.
                if (CurrentReport.ReportOptions.Count > 0)
                {
                    // The worksheet that contains report options is not tagged and is the one that is being converted when report options are encountered.
                    // We should therefore capture the sheet that encountered Report Options and stop looking for them after we have found one.
                    if (reportOptionsSheet == null)
                        reportOptionsSheet = worksheet;
                    WorksheetConverter.OnReportOptionConverted -= WorksheetConverter_OnReportOptionConverted;
                }
            }

            CurrentReport.ReportCultureLcid = CultureInfo?.LCID ?? 0;

            SetReportOptionIds(reportOptionIds);
            MarkDataSourceReportOptions();
            MarkVolatileReportOptions(reportOptionsSheet);

            return CurrentReport;
        }

        private void SetReportOptionIds(Guid[] reportOptionIds)
        {
            // Ids are assigned by position. Ids beyond the options found are ignored, and options
            // beyond the ids keep an empty id.
            for (var reportOption = 0; reportOption < Math.Min(reportOptionIds?.Length ?? 0, CurrentReport.ReportOptions.Count); ++reportOption)
                CurrentReport.ReportOptions[reportOption].Id = reportOptionIds[reportOption];
        }

        private void MarkDataSourceReportOptions()
        {
            //
            // The text within the range below is a hack that is here to keep us within a reasonable budget.  If we had a
            // lot of time, we'd find a different mechanism to detect the data source.  Unfortunately, we have a list of
            // CellModels that reference the datasource formulas based only on cell (we don't save the entity formula, we
            // just keep the reference to the cell).  When it's time to mark the referenced cell in the Workbook as a data
            // source, we can't do that because we don't know which Workbook cell we're matching against since our list of
            // CellModels can contain formulas in any cell (possibly coincidentally having the same syntax as a datasource)
            //
            // If we ever trip over this text more than once, then its probably time to find a better way.
            //
            var allFollower = new ReferenceGraphFollower(Workbook, range => CurrentReport.ReportOptions.Exists(r =>
                        EPPlusUtility.GetWorkSheetName(range).IsEquivalentTo(r.ValueCell.SheetName)
                        && range.Start.Row == r.ValueCell.Row
                        && range.Start.Column == r.ValueCell.Column)
            );

            // A set is used so that a cell reached from several arguments is marked only once.
            var datasources = new HashSet<CellModel>();
            foreach (var dataSourceEqualsArgument in DataSourceEqualsArguments)
            {
                CellModel matchingCell;
                if (allFollower.Follow(dataSourceEqualsArgument.Item1, dataSourceEqualsArgument.Item2, out matchingCell))
                    datasources.Add(matchingCell);
            }

            foreach (var matchingCell in datasources)
            {
                var ro = CurrentReport.ReportOptions.Find(r => r.ValueCell.Equals(matchingCell));
                if (ro != null)
                    ro.IsDataSource = true;
            }
        }

        private void MarkVolatileReportOptions(ExcelWorksheet reportOptionsSheet)
        {
            // The tokenizer needs a leading "=", so one is added to formulas stored without it.
            var allFollower = new ReferenceGraphFollower(Workbook, range =>
                new FunctionTokenizer(
                        range.Formula.StartsWith("=")
                            ? range.Formula
                            : "=" + range.Formula)
                    .Any(t => t.Type == FunctionTokenType.Function
                              && t.Subtype == FunctionTokenSubtype.Start
                              && VolatileFunctions.Contains(t.Value)));

            foreach (var report in CurrentReport.ReportOptions)
            {
                // The formula is read from the sheet that supplied the options. If options exist,
                // that sheet is never null, because it is set when the first option appears.
                var formula = reportOptionsSheet.Cells[report.ValueCell.Row, report.ValueCell.Column].Formula;
                CellModel _;
                report.IsVolatile = allFollower.Follow(formula, report.ValueCell, out _);
            }
        }

        private void FormulaConverter_OnFormulaConverted(object sender, FormulaConverter.FormulaConversionEventArgs e)
        {
            // Ids follow the order of conversion and are zero-based, so each id matches the
            // function's index in Functions.
            e.Function.Id = CurrentId++;
            CurrentReport.Functions.Add(e.Function);
        }

        private void FormulaConverter_OnDataSourceEqualsConverted(object sender, FormulaConverter.FilterValueConversionEventArgs e)
        {
            DataSourceEqualsArguments.Add(new Tuple<string, CellModel>(e.Value, new CellModel(e.Sheet, e.Row, e.Column)));
        }

        /// <summary>
        /// MECH-3130 - Cache the formula cell after DataSource in the Filters={T1:A1;"value", ...} argument.
        /// If it points to an early bound cell that contains a datasource, then we need to know about it so that
        /// we can tell the server side to evaluate it and get this option flagged as a DataSource.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FormulaConverter_OnFiltersEqualsConverted(object sender, FormulaConverter.FilterValueConversionEventArgs e)
        {
            // We don't want an Excercise in Exception Handling here, if the string isn't an expected one then
            // we don't care, and can skip it and move on.
            ExcelAddress addressRange;
            try
            {
                // Values that are not a valid address are ignored without an error.
                addressRange = new ExcelAddress(e.Value);
            }
            catch
            {
                return;
            }

            if (!addressRange.IsValidRowCol())
                return;

            // Uses the sheet named in the address when there is one, and otherwise the sheet that
            // contains the formula.
            var worksheetName = EPPlusUtility.GetProperty(addressRange.GetType(), addressRange, "WorkSheet")?.ToString() ?? e.Sheet;

            if (!(Workbook.Worksheets[worksheetName]?.Cells[addressRange.Address] is ExcelRange ers) || !ers.IsValidRowCol())
                return;

            var cells = ers.ToList();
            // Finds the first cell in the range that names a data source. The cell after it holds
            // the data source value, and it is recorded only when it contains a formula.
            var idxDataSource = cells.FindIndex(c => TelrirexFunction.SpecifiesDataSource(c.Value.ExtractString()));
            if (idxDataSource != -1 && (cells.Count > idxDataSource + 1))
            {
                var cell = cells[idxDataSource + 1];
                if (!string.IsNullOrEmpty(cell?.Formula))
                    DataSourceEqualsArguments.Add(
                        new Tuple<string, CellModel>(cell.Formula,
                            new CellModel(cell.GetWorkSheetName(), cell.Start.Row, cell.Start.Column)));
            }
        }

        private void WorksheetConverter_OnReportOptionConverted(Object sender, WorksheetConverter.ReportOptionConvertedEventArgs e)
        {
            if (e?.ReportOption != null)
                CurrentReport.ReportOptions.Add(e.ReportOption);
        }
    }
}
