/*
 * Converts one report version and writes the result back to the database. Run loads the version
 * and its parent report, converts the report with a NimbusApplication built from the given
 * arguments, and sets status, options and workbook on the version entity before one save. A failed
 * conversion stores the error text and leaves the version flagged for conversion. A successful one
 * handles options in one of two ways, depending on whether the version already holds a stored
 * workbook.
 */
using BelviDor.Database.Entities;
using PririNor.Application;
using Telrirex.Services.Shared.Models;
using System;
using System.Linq;
using System.Threading;

namespace Telrirex.Services
{
    internal class ReportConversionTask : ICancellableTask
    {
        private long UserId { get; }

        private NimbusApplicationArgs ApplicationArgs { get; set; }

        /// <summary>
        /// The id passed here becomes TaskId and names the report version; the parent report is
        /// found through ApplicationArgs.ReportId instead.
        /// </summary>
        public ReportConversionTask(long reportVersionId, NimbusApplicationArgs applicationArgs)
        {
            TaskId = reportVersionId;
            ApplicationArgs = applicationArgs ?? throw new ArgumentNullException(nameof(applicationArgs));
        }

        public long TaskId { get; }

        /// <summary>
        /// Passed straight to ConvertReport; if it is never set it stays the default token, which
        /// never signals cancellation.
        /// </summary>
        public CancellationToken CancellationToken { private get; set; }

        public TaskType Type => TaskType.Conversion;

        public void Run()
        {
            using (var context = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                var reportVersion = context.ReportVersions.Find(TaskId);
                var user = context.FindUser(UserId);
                // First throws if no report has that id.
                var report = context.Reports.First(r => r.Id == ApplicationArgs.ReportId);
                using (var nimbus = new NimbusApplication(ApplicationArgs))
                {
                    // Both flags are combined, so one call produces the workbook and the report
                    // options.
                    var convertResult = nimbus.ConvertReport(CancellationToken, NimbusConversionOperationTypes.Normal | NimbusConversionOperationTypes.ReportOptions);
                    // The status is stored as a short on every outcome, error or not.
                    reportVersion.Status = (short)convertResult.Status;
                    if (convertResult.Status == ReportVersionStatus.Error)
                    {
                        reportVersion.ExceptionInfo = convertResult.Error?.ToString();
                        reportVersion.ConvertRequired = true;
                    }
                    else
                    {
                        // A null template means no workbook has been stored yet, so the converted
                        // options replace the version's options outright.
                        if (reportVersion.ReportVersionTemplate.NimbusTemplate == null)
                        {
                            reportVersion.Options = convertResult.ReportOptions.ToEntities();
                            if (report.Versions.Count > 1)
                            {
                                // Takes the second-highest version number: with versions 1, 2 and
                                // 3 this yields 2. The Count > 1 check guarantees First finds an
                                // element.
                                ReportVersionEntity oldReportVersion =
                                    report.Versions.OrderByDescending(v => v.Version)
                                        .Skip(1)
                                        .Take(1)
                                        .First();
                                reportVersion.MigrateUserReportOptions(oldReportVersion, reportVersion.Report.DataSource?.Users);
                                reportVersion.CreateScheduledTaskReportOptionsFromReportVersion(oldReportVersion, report.ScheduledTasks);
                            }
                        }
                        else
                        {
                            // Merges by option Id: options not yet present are added, while
                            // existing ones keep their data and take only IsDataSource from the
                            // conversion.
                            foreach (var reportOption in convertResult.ReportOptions.ToEntities())
                            {
                                ReportOptionEntity option = reportVersion.Options.FirstOrDefault(o => o.Id == reportOption.Id);
                                if (option == null)
                                {
                                    reportVersion.Options.Add(reportOption);
                                }
                                else
                                {
                                    option.IsDataSource = reportOption.IsDataSource;
                                }
                            }
                        }
                        reportVersion.ReportVersionTemplate.NimbusTemplate = convertResult.Workbook;
                        reportVersion.ConvertRequired = false;
                    }
                }
                // Nothing is saved until this single call, so an exception from ConvertReport
                // leaves the stored entities unchanged.
                context.SaveChanges();
            }
        }
    }
}
