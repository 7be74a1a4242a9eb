using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using GartaDex;
using OfficeOpenXml;
using PririNor.Application.Models;
using PririNor.Conversion;
using PririNor.Engine;
using PririNor.Functions;
using PririNor.Models;
using Telrirex.Data.Shared;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Client.MessageHeaderProviders;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;

namespace PririNor.Application
{
    /// <summary>
    /// Runs the report engine on one report for the service tier: conversion of an uploaded
    /// workbook into a report template, report runs, option cell values and option lookups. Each
    /// job reports its failure in the result's Error instead of throwing.
    /// </summary>
    internal sealed class NimbusApplication : IDisposable
    {
        /// <summary>
        /// The engine keeps per-run state in static members, so one job runs at a time in a process.
        /// </summary>
        private static readonly object EngineLock = new object();

        /// <summary>
        /// Created on first need and reused by later jobs of this instance until Dispose.
        /// </summary>
        private IBudgetDataSource myBudgetDataSource;

        public NimbusApplication(NimbusApplicationArgs args)
        {
            Args = args ?? throw new ArgumentNullException(nameof(args));
        }

        public NimbusApplicationArgs Args { get; }

        /// <summary>
        /// Turns the uploaded workbook into a template: generated content is removed, the report
        /// model is built and stored inside the workbook, and the report options are returned.
        /// </summary>
        public ConvertReportWorkResult ConvertReport(CancellationToken cancellationToken, NimbusConversionOperationTypes operationTypes = NimbusConversionOperationTypes.Normal)
        {
            try
            {
                lock (EngineLock)
                {
                    using (ExcelPackage package = OpenWorkbook())
                    {
                        // Design mode is entered before Convert, so the model is built from the
                        // workbook without generated content.
                        ReportConverter.EnterDesignMode(package);
                        ReportModel report = new WorkbookConverter(f => f, operationTypes, new CultureInfo(Args.CultureLcid)).Convert(package.Workbook, Args.ReportOptionIds);
                        // Cancellation is checked only once Convert has finished. As with any
                        // exception, it ends up as an Error result.
                        cancellationToken.ThrowIfCancellationRequested();

                        using (var workbook = new MemoryStream())
                        {
                            package.SaveAs(workbook);
                            // The report XML is added to the saved bytes rather than to the
                            // package, so it must come after SaveAs.
                            OpenXmlUtility.AddReportToWorkbook(workbook, report.Serialize(), nameof(ReportModel));
                            return new ConvertReportWorkResult
                            {
                                Status = ReportVersionStatus.Ready,
                                Workbook = workbook.ToArray(),
                                ReportOptions = report.ReportOptions.Select(o => new ReportOption(o.Id, o.Title, o.CurrentValue.ExtractString(), o.LookupCell != null, o.IsDataSource)).ToList()
                            };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new ConvertReportWorkResult { Status = ReportVersionStatus.Error, Error = ex.Serialize() };
            }
        }

        /// <summary>
        /// Runs the report of a converted template with the given option values. With logging the
        /// engine's log is stored in the output workbook.
        /// </summary>
        public RunReportWorkResult RunReport(CancellationToken cancellationToken, bool runWithLogging = false, bool scheduled = false, IEnumerable<ReportOption> options = null)
        {
            var definition = new RunReportWorkDefinition(Args, options, runWithLogging, scheduled);
            // Started before taking EngineLock, so Runtime includes waiting for other jobs. It is
            // truncated to whole seconds, e.g. 2.9 s gives 2.
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                lock (EngineLock)
                {
                    using (ExcelPackage package = OpenWorkbook())
                    {
                        ReportModel report = ReadReport(definition.Options);
                        ReportStatus status;
                        // A null using resource is allowed, so the log scope exists only when
                        // logging.
                        using (definition.RunWithLogging ? LogBuilder.BeginLog(LogLevel.All) : null)
                        using (ExecutionContext context = Begin(definition, report, package, false))
                        using (cancellationToken.Register(context.CancelQuery))
                        {
                            // Every status other than Complete is reported as Error.
                            status = ReportEngine.Run(report) == ReportStatus.Complete ? ReportStatus.Complete : ReportStatus.Error;
                        }

                        using (var workbook = new MemoryStream())
                        {
                            package.SaveAs(workbook);
                            // The log is read after its scope closes and before the finally clears
                            // it.
                            string log = definition.RunWithLogging ? LogBuilder.GetLog() : null;
                            if (!string.IsNullOrEmpty(log))
                            {
                                OpenXmlUtility.AddLogToWorkbook(workbook, log);
                            }

                            return new RunReportWorkResult { Status = status, Workbook = workbook.ToArray(), Runtime = (long)stopwatch.Elapsed.TotalSeconds };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new RunReportWorkResult { Status = ReportStatus.Error, Error = ex.Serialize(), Runtime = (long)stopwatch.Elapsed.TotalSeconds };
            }
            finally
            {
                // Runs on success and on failure, so no log from this run is left for the next
                // job.
                LogBuilder.ClearLog();
            }
        }

        /// <summary>
        /// Calculates the given cells (sheet, row, column) of the template and returns their text.
        /// </summary>
        public CalculateReportCellsWorkResult CalculateCells(IEnumerable<Tuple<string, int, int>> cells)
        {
            // Cells are given as (sheet name, row, column). Results follow the input order. An
            // unknown sheet or an empty sequence gives an Error result or an empty list
            // respectively.
            try
            {
                lock (EngineLock)
                {
                    using (ExcelPackage package = OpenWorkbook())
                    using (Begin(new RunReportWorkDefinition(Args), ReadReport(null), package, false))
                    {
                        var results = new List<string>();
                        foreach (Tuple<string, int, int> cell in cells)
                        {
                            // Row and column are 1-based in EPPlus.
                            ExcelRange range = package.Workbook.Worksheets[cell.Item1].Cells[cell.Item2, cell.Item3];
                            range.Calculate();
                            results.Add(range.Text);
                        }

                        return new CalculateReportCellsWorkResult { CellResults = results };
                    }
                }
            }
            catch (Exception ex)
            {
                return new CalculateReportCellsWorkResult { Error = ex.Serialize() };
            }
        }

        /// <summary>
        /// Evaluates the lookup of the option at optionIndex with the other options set to the
        /// given values, and returns the lookup's headers and rows.
        /// </summary>
        public ReportOptionLookupWorkResult PerformReportOptionLookup(int optionIndex, string[] options)
        {
            try
            {
                lock (EngineLock)
                {
                    using (ExcelPackage package = OpenWorkbook())
                    {
                        ReportModel report = ReadReport(null);
                        // Values are applied by position, not by id, up to the shorter of the two
                        // lengths. For example, 3 options with 2 values sets the first two, and
                        // null leaves all stored values.
                        for (int i = 0; i < report.ReportOptions.Count && i < (options?.Length ?? 0); i++)
                        {
                            report.ReportOptions[i].CurrentValue = options[i];
                        }

                        // An optionIndex out of range throws and is returned as an Error result.
                        CellModel lookupCell = report.ReportOptions[optionIndex].LookupCell;
                        ExcelRange cell = lookupCell == null ? null : package.Workbook.Worksheets[lookupCell.SheetName].Cells[lookupCell.Row, lookupCell.Column];
                        if (string.IsNullOrEmpty(cell?.Formula))
                        {
                            throw new ReportOptionLookupNotDefinedException();
                        }

                        using (ExecutionContext context = Begin(new RunReportWorkDefinition(Args), report, package, true))
                        {
                            package.Workbook.UpdateReportOptions(report.ReportOptions, context.ConvertToInvariant);
                            try
                            {
                                cell.Calculate();
                            }
                            catch (Exception ex)
                            {
                                // Any calculation failure is reported as an invalid formula,
                                // carrying the formula text.
                                throw new ReportOptionLookupInvalidFormulaException(cell.Formula);
                            }

                            // Null means no function in the calculation supplied lookup values.
                            // The cell's comment text then goes into the error.
                            object[,] values = context.LastFunction?.LookupValues;
                            if (values == null)
                            {
                                throw new ReportOptionLookupFailedException(cell.Comment?.Text);
                            }

                            return new ReportOptionLookupWorkResult { LookupResult = new ReportOptionLookupResult(context.LastFunction.LookupHeaders.Cast<string>(), values) };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new ReportOptionLookupWorkResult { Error = ex.Serialize() };
            }
        }

        /// <summary>
        /// Only the budget data source outlives a call. Packages are opened and disposed per job.
        /// </summary>
        public void Dispose()
        {
            (myBudgetDataSource as IDisposable)?.Dispose();
            myBudgetDataSource = null;
        }

        private ExcelPackage OpenWorkbook()
        {
            // Every job opens a fresh package from the same bytes, so no changes carry between
            // jobs. The custom functions must be loaded on each one.
            var package = new ExcelPackage(new MemoryStream(Args.Workbook));
            package.Workbook.FormulaParserManager.LoadFunctionModule(new FunctionModule());
            return package;
        }

        /// <summary>
        /// The report model stored in the template by ConvertReport, with the given option values.
        /// </summary>
        private ReportModel ReadReport(IEnumerable<ReportOption> options)
        {
            // The report is read from Args.Workbook, not from an open package. Option ids that are
            // not in the report are ignored.
            using (var workbook = new MemoryStream(Args.Workbook))
            {
                if (!OpenXmlUtility.TryGetReportFromWorkbook(workbook, out string xml, nameof(ReportModel)))
                {
                    throw new WorkbookDoesNotContainReportException();
                }

                ReportModel report = ReportModel.Deserialize(xml);
                foreach (ReportOption option in options ?? Enumerable.Empty<ReportOption>())
                {
                    ReportOptionModel model = report.ReportOptions.FirstOrDefault(o => o.Id == option.Id);
                    if (model != null)
                    {
                        model.CurrentValue = option.Value;
                    }
                }

                return report;
            }
        }

        private ExecutionContext Begin(RunReportWorkDefinition definition, ReportModel report, ExcelPackage package, bool performingLookup)
        {
            // NoDataSource entries become NoDataSourceInfo, the others are decrypted on every
            // Begin, and infos that Create returns as null are dropped.
            DataSourceInfo[] dataSources = Args.DataSources.Select(d => d.Type == DataSourceType.NoDataSource ? new NoDataSourceInfo() : DataSourceInfo.Create(d.Decrypt())).Where(d => d != null).ToArray();
            return ExecutionContext.Begin(report, package, dataSources, Args.DataSourceName, Args.Company, GetBudgetDataSource(definition),
                Args.SessionId, Args.CeipOptIn, null, performingLookup, Args.RefreshPivotTables, Args.CultureLcid, string.Empty, Args.CultureLcid);
        }

        /// <summary>
        /// Budget functions read through the service's budget service, as the report's user.
        /// </summary>
        private IBudgetDataSource GetBudgetDataSource(RunReportWorkDefinition definition)
        {
            // The client is built once, from the first definition's session and user. Without a
            // license, host or positive port, null is passed and no client is created.
            if (myBudgetDataSource == null && Args.IsBudgetingLicensed && !string.IsNullOrEmpty(Args.ServiceHost) && Args.ServicePort > 0)
            {
                var service = new NimbusServiceClientProviderConfiguration(definition);
                myBudgetDataSource = new BudgetServiceClient(
                    new IMessageHeaderProvider[]
                    {
                        new GenericMessageHeaderProvider<Guid>("sessionIdentifier", service.SessionId),
                        new ImpersonationTokenMessageHeaderProvider(new NimbusImpersonationClientProviderConfiguration(definition))
                    },
                    JetServiceBindings.CreateBasicHttpsBinding(false, false),
                    new EndpointAddress($"https://{service.Host}:{service.Port}/Jet.Services/BudgetService/v1.0/"));
            }

            return myBudgetDataSource;
        }
    }
}
