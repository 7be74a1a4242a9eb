/*
 * Runs one report run as a cancellable task and records its outcome on the run's database row. Run
 * first checks whether the run's report version needs converting and, if so, runs a blocking
 * conversion task. It then starts the stopwatch and builds the application arguments through
 * ConstructApplicationArgs, which also stamps the run's start time and saves its options. It runs
 * the report in a NimbusApplication and hands the result to SaveWorkResult. Any exception along
 * this path is turned into an Error result, which is saved the same way.
 */
namespace Telrirex.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.Linq;

    using BelviDor.Database.Entities;

    using Telrirex.Services.Shared.Models;

    using PririNor.Application;
    using PririNor.Application.Models;

    using GartaDex;
    using GartaDex.Resources;

    /// <summary>
    /// TaskId is the report run id, so this task is known to its callers by the ReportRun row it
    /// updates.
    /// </summary>
    class RunReportTask : ICancellableTask
    {
        long ReportRunId { get; }
        long UserId { get; }

        /// <summary>
        /// May be null at construction; ConstructApplicationArgs then fills it from the report
        /// version's model, and that same sequence is stored on the run and sent to RunReport.
        /// </summary>
        IEnumerable<ReportOption> Options { get; set; }
        CultureInfo Culture { get; }
        /// <summary>
        /// Started in Run only after any conversion has finished. SaveWorkResult falls back to its
        /// elapsed seconds when the result carries no runtime.
        /// </summary>
        Stopwatch Stopwatch { get; }

        bool RunWithLogging { get; }
        Guid SessionId { get; }
        bool Scheduled { get; }

        /// <summary>
        /// Used only for the run arguments; conversion arguments take the timeout from
        /// JetServicesSettings instead.
        /// </summary>
        int PipeClientTimeOut { get; set; }
        string ServiceHost { get; set; }
        int ServicePort { get; set; }

        bool IsBudgetingLicensed { get; set; }

        DataSourceSettings[] DataSources { get; set; }
        Guid Uuid { get; set; }
        string JetHubUri { get; set; }
        bool RefreshPivotTables { get; set; }

        public RunReportTask(
            long reportRunId,
            long userId,
            Guid uuid,
            Guid sessionId,
            int pipeClientTimeout,
            string serviceHost,
            int servicePort,
            string jetHubUri,
            bool isBudgetingLicensed,
            bool refreshPivotTables,
            DataSourceSettings[] dataSources,
            CultureInfo culture = null,
            IEnumerable<ReportOption> options = null,
            bool runWithLogging = false,
            bool scheduled = false
        )
        {
            this.ReportRunId = reportRunId;
            this.UserId = userId;
            this.SessionId = sessionId;
            this.PipeClientTimeOut = pipeClientTimeout;
            this.ServiceHost = serviceHost;
            this.ServicePort = servicePort;
            this.JetHubUri = jetHubUri;
            this.IsBudgetingLicensed = isBudgetingLicensed;
            this.DataSources = dataSources;
            // When no culture is passed the OS culture is used; its LCID goes into both the
            // conversion and the run arguments.
            this.Culture = culture ?? EnvironmentUtility.CurrentOSCulture;
            this.Options = options;
            this.RunWithLogging = runWithLogging;
            this.Scheduled = scheduled;
            this.Stopwatch = new Stopwatch();
            this.SessionId = sessionId;
            this.Scheduled = scheduled;
            this.PipeClientTimeOut = pipeClientTimeout;
            this.Uuid = uuid;
            this.RefreshPivotTables = refreshPivotTables;
        }

        /// <inheritdoc />
        public long TaskId => ReportRunId;

        /// <inheritdoc />
        public System.Threading.CancellationToken CancellationToken { private get; set; }

        /// <inheritdoc />
        public TaskType Type => TaskType.Run;

        /// <inheritdoc />
        public void Run()
        {
            try
            {
                using (JetServiceEntities context = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var reportRun = context.ReportRuns.Find(this.ReportRunId);
                    var reportVersion = reportRun.ReportVersion;
                    // Conversion uses a separate context from the run, and its arguments are built
                    // from ReportVersionTemplate.Template, whereas the run later uses
                    // NimbusTemplate.
                    if (reportVersion.ConvertRequired)
                    {
                        UserEntity user = context.FindUser(this.UserId);
                        // Option ids are ordered by Sort; the result is null when the version has
                        // no option collection.
                        var reportOptions = reportVersion.Options?.OrderBy(o => o.Sort).Select(o => o.Id).ToArray();
                        var report = context.Reports.First(r => r.Id == reportVersion.Report.Id);
                        // Unlike the run arguments, these carry no service host, port, budgeting
                        // flag or hub URI.
                        NimbusApplicationArgs args = new NimbusApplicationArgs(
                            Culture.LCID,
                            reportVersion.Report.DataSource?.Name ?? string.Empty,
                            report.Company,
                            DataSources,
                            reportVersion.ReportVersionTemplate.Template,
                            reportVersion.Report.Id,
                            reportOptions,
                            ".",
                            JetServicesSettings.Instance.PipeClientTimeout,
                            SessionId,
                            user.CeipOptIn ?? false,
                            user.Uuid,
                            refreshPivotTables: RefreshPivotTables);
                        // Convert blocks until it completes.
                        TaskManager.TryRunBlockingTask(new ReportConversionTask(reportVersion.Id, args));
                    }
                }

                // Because timing starts here, conversion time is not counted in the fallback
                // duration. If an exception is thrown before this line, Elapsed is zero, so the
                // saved duration is 0.
                Stopwatch.Start();

                using (NimbusApplication nimbusApplication = new NimbusApplication(ConstructApplicationArgs()))
                {
                    // The cancellation token is passed in, so RunReport can stop early.
                    var workResult = nimbusApplication.RunReport(CancellationToken, RunWithLogging, Scheduled, Options);
                    // Checked after RunReport returns: once cancellation was requested, its result
                    // is replaced by a Cancelled result with no workbook or error set.
                    if (this.CancellationToken.IsCancellationRequested)
                    {
                        workResult = new RunReportWorkResult { Status = ReportStatus.Cancelled };
                    }
                    SaveWorkResult(workResult);
                }
            }
            catch (Exception ex)
            {
                // This also catches exceptions thrown by SaveWorkResult in the try block, in which
                // case SaveWorkResult is called a second time with this Error result.
                var workResult = new RunReportWorkResult { Status = ReportStatus.Error, Error = new ReportFatalErrorException(ex).Serialize() };
                SaveWorkResult(workResult);
            }
        }

        /// <summary>
        /// Builds the arguments for the run itself and has side effects: it writes Runtime and the
        /// run's option rows, and it may set Options, before returning.
        /// </summary>
        NimbusApplicationArgs ConstructApplicationArgs()
        {
            using (JetServiceEntities context = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                var reportRun = context.ReportRuns.Find(this.ReportRunId);
                var reportVersion = reportRun.ReportVersion;
                var report = reportVersion.Report;
                var reportId = report.Id;
                var user = context.FindUser(this.UserId);

                var previousRun = reportVersion.ReportRuns
                    .Where(h => h.UserId == user.Id)
                    .Where(h => h.ScheduledTaskId == reportRun.ScheduledTaskId && h.Id != reportRun.Id)
                    .OrderByDescending(v => v.Runtime)
                    .FirstOrDefault();

                // A user with no recorded choice is treated as not opted in.
                bool ceipOptIn = user.CeipOptIn ?? false;

                var dataSource = report.DataSource?.Name ?? string.Empty;
                var company = report.Company;

                // Mark start of execution.
                reportRun.Runtime = DateTime.UtcNow;

                // Options supplied by the caller take precedence over the version's stored options
                // for this user.
                if (Options == null)
                {
                    Options = reportVersion.ToModel(context, user).Options;
                }

                // "Local" options require work to be stored with the ReportRun object - this
                // save is explicit - this also saves the runtime.
                reportRun.Options = Options?
                    .Select(o => new ReportRunOption
                    {
                        OptionId = o.Id,
                        ReportRunId = this.TaskId,
                        Value = o.Value
                    })
                    .ToList();

                // A single save persists both the start time and the option rows.
                context.SaveChanges();

                // Now fetch the workbook that must be used for this run.
                byte[] workbook = reportVersion.ReportVersionTemplate.NimbusTemplate;

                int culture = Culture.LCID;

                // The option ids are taken in the order of Options, not sorted as they are for
                // conversion.
                return new NimbusApplicationArgs(
                    culture,
                    dataSource,
                    company,
                    DataSources,
                    workbook,
                    reportId,
                    Options.Select(o => o.Id).ToArray(),
                    ".",
                    PipeClientTimeOut,
                    SessionId,
                    ceipOptIn,
                    this.Uuid,
                    ServiceHost,
                    ServicePort,
                    IsBudgetingLicensed,
                    JetHubUri,
                    RefreshPivotTables);
            }
        }

        /// <summary>
        /// Writes the final status, output, error text and duration in a fresh context and stops
        /// the stopwatch.
        /// </summary>
        void SaveWorkResult(RunReportWorkResult result)
        {
            // Example: Runtime 0 with 12.7 seconds elapsed gives a duration of 12, because the
            // cast truncates.
            long executeTime = result.Runtime;
            if (executeTime == 0)
            {
                executeTime = (long)Stopwatch.Elapsed.TotalSeconds;
            }

            Stopwatch.Stop();

            using (var context = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                ReportRun reportRun = context.ReportRuns.Find(TaskId);

                // When the run or its output row is missing, the method returns without saving
                // anything.
                if (reportRun == null || reportRun.ReportRunOutput == null)
                {
                    return;
                }

                // Update status and output.
                reportRun.Status = (short)result.Status;
                // For Cancelled and Error results no workbook is set, so the stored output is
                // whatever default the result carries.
                reportRun.ReportRunOutput.Output = result.Workbook;
                reportRun.ExceptionInfo = result.Error?.ToString();
                reportRun.Duration = executeTime;

                try
                {
                    context.SaveChanges();
                }
                catch (System.Data.Entity.Infrastructure.DbUpdateConcurrencyException e)
                {
                    using (EventLog eventLog = new EventLog("Application"))
                    {
                        eventLog.Source = System.Reflection.Assembly.GetExecutingAssembly().FullName;
                        eventLog.WriteEntry("RunReportTask.SaveWorkResult() caught an DbUpdateConcurrencyException exception: " + e.Message, EventLogEntryType.Warning, 2000, 100);
                    }
                }
            }
        }
    }
}
