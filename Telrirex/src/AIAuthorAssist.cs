using ExcelDna.Integration.CustomUI;
using Telrirex.AI;
using Telrirex.AI.Shared.Models;
using GartaDex.Resources;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace Telrirex
{
    /// <summary>
    /// Adapter that turns the assistant's JSON specifications into report builder calls. Init must
    /// run before AiAssistManager calls any of these delegates.
    /// </summary>
    public static class AIAuthorAssist
    {
        /// <summary>
        /// Builds a plain table report. The builder's success or failure is always reported to the
        /// caller as an ArgumentException carrying only the error message.
        /// </summary>
        private static void DoCreateReport(JArray tablesSpec, JArray joinSpecs,
            JArray filterSpecs, bool sheetPerCompany, bool moveReportOptions,
            int limit = 0)
        {
            // Cast throws at once if tablesSpec is null, which happens outside the try below.
            // Select is deferred, so each TableSpec is built only when the builder enumerates the
            // sequence. A non-object element fails with InvalidCastException at that point.
            var tables = tablesSpec.Cast<JObject>().Select(o => new TableSpec(o));
            var joins = joinSpecs.Cast<JObject>().Select(o => new JoinSpec(o));
            var filters = filterSpecs.Cast<JObject>().Select(o => new FilterSpec(o));
            // The design-mode lambda is handed over rather than called here, so the builder
            // decides when, and whether, the report enters design mode (saving user data first).
            var builder = new Telrirex.AI.Builders.TableReportBuilder(tables, joins, filters,
                sheetPerCompany, moveReportOptions, limit,
                () => ReportManager.Instance.EnterDesignMode(UserDataSaving.Save, false, false),
                ReportManager.Instance.Report);
            try
            {
                builder.Execute();
            } catch(Exception ex)
            {
                // Only the message survives. The original exception type and stack are not passed
                // on, so the caller sees one failure type for every cause.
                throw new ArgumentException(ex.GetErrorMessage(false));
            }
            // Some failures are recorded in ErrorHandler.LastError instead of being thrown, so a
            // normal return from Execute still has to be checked.
            var error = TalbeTia.ErrorHandler.LastError;
            if (error != null)
            {
                throw new ArgumentException(error.GetErrorMessage(false));
            }
        }

        /// <summary>
        /// Same flow as DoCreateReport, with optional font and number column formats and a report
        /// title.
        /// </summary>
        private static void DoCreateReportWithColumnFormatting(JArray tablesSpec, JArray joinSpecs,
            JArray filtersSpecs, JArray fontFormatsSpecs, JArray numberFormatsSpecs,
            string reportTitle, bool sheetPerCompany, bool moveReportOptions,
            int limit = 0)
        {
            var tables = tablesSpec.Cast<JObject>().Select(o => new TableSpec(o));
            var joins = joinSpecs.Cast<JObject>().Select(o => new JoinSpec(o));
            var filters = filtersSpecs.Cast<JObject>().Select(o => new FilterSpec(o));
            // Missing format arrays are treated as empty, so callers may pass null for them.
            // Tables, joins and filters have no such default.
            var fontFormats = (fontFormatsSpecs ?? new JArray()).Cast<JObject>().Select(o => new ColumnFormatSpec(o));
            var numberFormats = (numberFormatsSpecs ?? new JArray()).Cast<JObject>().Select(o => new ColumnFormatSpec(o));

            // reportTitle is passed through unchanged. Any handling of a null or empty title is
            // left to the builder.
            var builder = new Telrirex.AI.Builders.FormattedReportBuilder(tables, joins, filters,
                fontFormats, numberFormats,reportTitle,
                sheetPerCompany, moveReportOptions, limit,
                () => ReportManager.Instance.EnterDesignMode(UserDataSaving.Save, false, false),
                ReportManager.Instance.Report);
            try
            {
                builder.Execute();
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.GetErrorMessage(false));
            }
            // A normal return from Execute can still have recorded an error here, so this check
            // must stay after the try block.
            var error = TalbeTia.ErrorHandler.LastError;
            if (error != null)
            {
                throw new ArgumentException(error.GetErrorMessage(false));
            }
        }

        /// <summary>
        /// Same flow again, adding group specifications and optional grouping options.
        /// </summary>
        private static void DoCreateGroupedReport(JArray tablesSpec, JArray joinSpecs,
            JArray filtersSpecs, JArray groupsSpec, JObject optionsSpec,
            JArray fontFormatsSpecs, JArray numberFormatsSpecs,
            string reportTitle, bool sheetPerCompany, bool moveReportOptions,
            int limit = 0)
        {
            var tables = tablesSpec.Cast<JObject>().Select(o => new TableSpec(o));
            var joins = joinSpecs.Cast<JObject>().Select(o => new JoinSpec(o));
            var filters = filtersSpecs.Cast<JObject>().Select(o => new FilterSpec(o));
            // groupsSpec is required: a null value throws ArgumentNullException here, before the
            // builder is created.
            var groups = groupsSpec.Cast<JObject>().Select(o => new GroupSpec(o));
            // A missing options object becomes null, not default options. The builder is
            // responsible for handling null.
            GroupingOptions options = optionsSpec == null ? null : new GroupingOptions(optionsSpec);
            var fontFormats = (fontFormatsSpecs ?? new JArray()).Cast<JObject>().Select(o => new ColumnFormatSpec(o));
            var numberFormats = (numberFormatsSpecs ?? new JArray()).Cast<JObject>().Select(o => new ColumnFormatSpec(o));

            var builder = new Telrirex.AI.Builders.GroupedReportBuilder(tables, joins, filters, groups,
                options, fontFormats, numberFormats, reportTitle,
                sheetPerCompany, moveReportOptions, limit,
                () => ReportManager.Instance.EnterDesignMode(UserDataSaving.Save, false, false),
                ReportManager.Instance.Report);
            try
            {
                builder.Execute();
            }
            catch (Exception ex)
            {
                throw new ArgumentException(ex.GetErrorMessage(false));
            }
            // Errors recorded rather than thrown are turned into ArgumentException, just like the
            // thrown ones.
            var error = TalbeTia.ErrorHandler.LastError;
            if (error != null)
            {
                throw new ArgumentException(error.GetErrorMessage(false));
            }
        }

        private static void DoMoveReportOptions()
        {
            Telrirex.AI.Utils.WorksheetUtils.MoveReportOptionsToNewSheet();
        }

        /// <summary>
        /// Creates table report
        /// </summary>
        /// <param name="tablesSpec">Table specifications</param>
        /// <param name="joinSpecs">Join specifications</param>
        /// <param name="filterSpecs">Filter specifications</param>
        /// <param name="sheetPerCompany">Whether or not to use sheet per company</param>
        /// <param name="moveReportOptions">Whether or not to create a separate report options sheet</param>
        /// <param name="limit">Record retrieval limit</param>
        public static void CreateReport(JArray tablesSpec, JArray joinSpecs,
            JArray filterSpecs, bool sheetPerCompany, bool moveReportOptions,
            int limit = 0)
        {
            DoCreateReport(tablesSpec, joinSpecs, filterSpecs, sheetPerCompany, moveReportOptions, limit);
        }

        /// <summary>
        /// Creates table report
        /// </summary>
        /// <param name="tablesSpec">Table specifications</param>
        /// <param name="joinSpecs">Join specifications</param>
        /// <param name="filtersSpecs">Filter specifications</param>
        /// <param name="numberFormatsSpecs">Number formatting specifications</param>
        /// <param name="fontFormatsSpecs">Font formatting specifications</param>
        /// <param name="reportTitle">Optional report title</param>
        /// <param name="sheetPerCompany">Whether or not to use sheet per company</param>
        /// <param name="moveReportOptions">Whether or not to create a separate report options sheet</param>
        /// <param name="limit">Record retrieval limit</param>
        public static void CreateFormattedReport(JArray tablesSpec, JArray joinSpecs,
            JArray filtersSpecs, JArray fontFormatsSpecs, JArray numberFormatsSpecs,
            string reportTitle, bool sheetPerCompany, bool moveReportOptions,
            int limit = 0)
        {
            DoCreateReportWithColumnFormatting(tablesSpec, joinSpecs, filtersSpecs,
                fontFormatsSpecs, numberFormatsSpecs, reportTitle, sheetPerCompany, moveReportOptions, limit);
        }

        /// <summary>
        /// Creates a grouped report
        /// </summary>
        /// <param name="tablesSpec">Table specifications</param>
        /// <param name="joinSpecs">Join specifications</param>
        /// <param name="filtersSpecs">Filter specifications</param>
        /// <param name="numberFormatsSpecs">Number formatting specifications</param>
        /// <param name="fontFormatsSpecs">Font formatting specifications</param>
        /// <param name="groupsSpec">Grouping specifications</param>
        /// <param name="optionsSpec">Grouping options</param>
        /// <param name="reportTitle">Optional report title</param>
        /// <param name="sheetPerCompany">Whether or not to use sheet per company</param>
        /// <param name="moveReportOptions">Whether or not end result should have report options on separate sheet</param>
        /// <param name="limit">Record retrieval limit</param>
        public static void CreateGroupedReport(JArray tablesSpec, JArray joinSpecs,
            JArray filtersSpecs, JArray groupsSpec, JObject optionsSpec,
            JArray fontFormatsSpecs, JArray numberFormatsSpecs,
            string reportTitle, bool sheetPerCompany, bool moveReportOptions,
            int limit = 0)
        {
            DoCreateGroupedReport(tablesSpec, joinSpecs, filtersSpecs, groupsSpec,
                optionsSpec,
                fontFormatsSpecs, numberFormatsSpecs, reportTitle, sheetPerCompany, moveReportOptions, limit);
        }

        /// <summary>
        /// Move report options to new sheet
        /// </summary>
        public static void MoveReportOptions()
        {
            DoMoveReportOptions();
        }

        /// <summary>
        /// Initialize
        /// </summary>
        public static void Init()
        {
            // The manager calls these delegates. Until Init runs they hold whatever the manager
            // had before.
            AiAssistManager.CreateReport = CreateReport;
            AiAssistManager.CreateFormattedReport = CreateFormattedReport;
            AiAssistManager.CreateGroupedReport = CreateGroupedReport;
            AiAssistManager.MoveReportOptions = MoveReportOptions;

            // The assistant's task pane beside the workbook, hidden until its ribbon button shows
            // it. Its page loads the assistant's script and calls back into Bridge.
            var pane = new PaneAiAssist();
            pane.Init("bridge", JetAddIn.Instance.AiConfigurationUrl, new Bridge());
            AiAssistManager.SetAIPane(CustomTaskPaneFactory.CreateCustomTaskPane(pane, StringResources.LineosCaption), pane);
        }

    }

}
