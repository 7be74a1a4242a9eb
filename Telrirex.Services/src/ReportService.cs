/*
 * Implements a single-instance WCF report service that keeps reports, versions, run history,
 * folders, sharing, scheduled tasks and SMTP settings in an Entity Framework context. Nearly every
 * public method follows the same path. It opens a trace scope and a fresh JetServiceEntities
 * context, builds an AuthorizationManager from the caller's claims and loads entities by id. It
 * then runs ownership or access checks that throw typed FaultExceptions, changes entities and
 * calls SaveChanges. Spreadsheet work (conversion, runs, option lookups, cell calculation) is
 * packed into NimbusApplicationArgs and handed to TaskManager or a NimbusApplication only after
 * the records it names are saved. Upload, run and cancel flows share private helpers for
 * name-conflict detection, version status checks and task cancellation.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Data.Entity;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Claims;
using System.ServiceModel;
using System.Text;
using Telrirex.Analytics.Models;
using Telrirex.Data.Shared;
using Jet.Encryption;
using PririNor;
using PririNor.Application;
using PririNor.Application.Models;
using PririNor.Models;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.CustomContexts;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Activation;
using Telrirex.Services.Shared.Models.Email;
using GartaDex;
using BelviDor.Database.Entities;
using ServiceStack.Common;

using Environment=System.Environment;
using FileData=Telrirex.Services.Shared.Models.FileData;
using Identity=Telrirex.Services.Shared.Models.Identity;
using Report=BelviDor.Database.Entities.ReportEntity;
using ReportVersion=BelviDor.Database.Entities.ReportVersionEntity;
using ReportRun=BelviDor.Database.Entities.ReportRun;
using DataSource=BelviDor.Database.Entities.DataSource;
using Group=BelviDor.Database.Entities.GroupEntity;
using User=BelviDor.Database.Entities.UserEntity;

#endregion

namespace Telrirex.Services
{
    [
#pragma warning disable CS0618
        ObfuscationAttribute(Exclude = true),
#pragma warning restore CS0618
        ServiceErrorHandler,
        ServiceBehavior(InstanceContextMode = InstanceContextMode.Single,
            Name = "ReportService",
            Namespace = "http://BelroTia/PrinoRio/Services/2018/9")
    ]
    internal partial class ReportService : JetServiceBase, IReportService
    {
        #region Private Constants

        /// <summary>
        /// Class name passed to every TraceActivity and to ServiceLogger.LogException, so trace and
        /// error records from this service can be attributed to it.
        /// </summary>
        private const string ClassName = "ReportService";

        #endregion

        #region IReportService Members

        /// <summary>
        /// Modifies basic information about a report, such as the name, description/comments or company
        /// </summary>
        /// <param name="report">The report object containing the report's information to be modified</param>
        /// <remarks>
        /// Only the following report properties are checked by this method to see if they need to be set:
        ///     <see cref="Report.Name"/>, <see cref="Report.Description"/>, <see cref="Report.Company"/>
        /// </remarks>
        public void UpdateReport(Services.Shared.Models.Report report)
        {
            // Every public method opens a TraceActivity scope and then a new context, and both are
            // disposed on exit. Each call is therefore its own unit of work, and anything returned
            // must be built before the inner using block ends.
            using (new TraceActivity("UpdateReport", ClassName, "UpdateReport", "Report ID: {0}", report.Id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // The manager shares this context. Other methods, such as SaveGeneralSettings,
                    // change CurrentUser and persist it with this same context's SaveChanges.
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User userEntity = authorizationManager.CurrentUser;

                    // DbSet.Find returns null for an unknown id, which becomes ReportNotFoundFault
                    // before any permission check runs.
                    Report reportEntity = jetEntities.Reports.Find(report.Id);
                    if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                    // Data source access is checked against the report's current data source,
                    // before ownership. Both checks throw, so nothing changes unless the caller
                    // owns the report and can still reach its data source.
                    ValidateCurrentUserDataSourceAccess(jetEntities, reportEntity, authorizationManager);
                    ValidateIsReportOwner(reportEntity, userEntity);

                    // Name uses IsNullOrEmpty while Description and Company test only for null. A
                    // caller can therefore clear the description or company with an empty string,
                    // but can never blank the name.
                    if (!string.IsNullOrEmpty(report.Name))
                    {
                        reportEntity.Name = report.Name;
                    }

                    if (report.Description != null)
                    {
                        reportEntity.Description = report.Description;
                    }

                    if (report.Company != null)
                    {
                        reportEntity.Company = report.Company;
                    }

                    // A data source id of zero or less, or the id the report already has, leaves
                    // the data source alone. Any other id is resolved through the authorization
                    // manager, and the result is assigned as the new data source.
                    if (report.DataSourceId > 0 && report.DataSourceId != reportEntity.DataSourceId)
                    {
                        reportEntity.DataSource = authorizationManager.GetDataSource(report.DataSourceId);
                    }

                    // All field changes above are committed together by this single save.
                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Install a report into the server's object store
        /// </summary>
        /// <param name="context">Includes the report to upload and metadata. For upload from add-in, the report can be in serialized JSON format. 
        /// For upload from web portal the report has to be Excel file.</param>
        /// <remarks>
        /// <para>
        /// If the workbook is uploaded from add-in, the workbook can contain a hidden JSON file designed to store report model information,
        /// which is RSE specific content and should not be used by other parts. 
        /// </para>
        /// </remarks>
        public void UploadReport(ReportUploadContext context)
        {

            // Only the add-in source takes the add-in path. Every other ReportUploadSource value
            // is handled as a web-portal upload.
            if (context.ReportUploadSource == ReportUploadSource.AddIn) {
                UploadReportAddIn(context);
            } else {
                UploadReportWebPortal(context);
            }
        }

        /// <summary>
        /// Delete one or more reports from the object store
        /// </summary>
        /// <param name="ids">An Id of reports to delete</param>
        /// <remarks>
        /// <para>
        /// Only reports owned by the current user may be deleted.  If a supplied report Id does not exist, or
        /// isn't owned by the current user, it will be skipped
        /// </para>
        /// <para>
        /// Deleting a report will additionally cause all the report history for the current user to be deleted as well
        /// </para>
        /// </remarks>
        public void DeleteReports(Guid[] ids)
        {
            // The joined id list is used only for the trace text. An empty array deletes nothing
            // and performs an empty save.
            using (new TraceActivity("DeleteReports", ClassName, "DeleteReports", "Report IDs: {0}", ids.Join(", ")))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    // Removals are staged and committed by the single SaveChanges at the end, so a
                    // fault thrown for any id aborts the whole batch. Ids that are not found are
                    // passed over silently.
                    foreach (Guid id in ids)
                    {
                        Report reportEntity = jetEntities.Reports.Find(id);

                        if (reportEntity != null)
                        {
                            // Admins skip the ownership check. For any other caller, a report they
                            // do not own raises ReportOwnershipRequiredFault and stops the loop
                            // rather than being skipped.
                            if (authorizationManager.ToIdentity().SecurityLevel != SecurityLevel.Admin)
                            {
                                ValidateIsReportOwner(reportEntity, authorizationManager.CurrentUser);
                            }

                            // Tasks for every version of the report are cancelled before the
                            // entities are removed. Cancellations already issued are not undone if
                            // a later id faults.
                            CancelReportTasks(reportEntity);

                            foreach (ReportRun run in reportEntity.CurrentVersion().ReportRuns)
                            {
                                // This forces EntityFramework to fetch the run output that could be orphaned as a result of report deletion.
                                // Fetching forces constraint breakage
                                ReportRunOutput ignore = run.ReportRunOutput;
                            }

                            // The templates of every version, not just the current one, are
                            // removed explicitly before the report row itself.
                            reportEntity.Versions.ForEach(v => jetEntities.ReportVersionTemplates.Remove(v.ReportVersionTemplate));
                            jetEntities.Reports.Remove(reportEntity);
                        }
                    }

                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Deletes all report history for the given report run
        /// </summary>
        /// <param name="reportRunId">The id of the report run to delete</param>
        public void DeleteReportRun(long reportRunId)
        {
            using (new TraceActivity("DeleteReportRun", ClassName, "DeleteReportRun",
                                     "Report Run ID: {0}", reportRunId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    // An unknown run id is ignored without error. Only the user recorded on the
                    // run may delete it, and there is no admin override.
                    ReportRun runEntity = jetEntities.ReportRuns.Find(reportRunId);

                    if (runEntity != null)
                    {
                        if (runEntity.UserId != authorizationManager.CurrentUser.Id)
                            throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                        // The run's output row is removed alongside the run and committed in the
                        // same save.
                        jetEntities.ReportRunOutputs.Remove(runEntity.ReportRunOutput);
                        jetEntities.ReportRuns.Remove(runEntity);
                        jetEntities.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a report version for the given id
        /// </summary>
        /// <param name="reportVersionId">The id of the report version to be deleted</param>
        /// <remarks>
        /// If the report to which the version is mapped contains no other versions, the report will be deleted
        /// </remarks>
        public void DeleteReportVersion(long reportVersionId)
        {
            using (new TraceActivity("DeleteReportVersion", ClassName, "DeleteReportVersion",
                                     "Report Version ID: {0}", reportVersionId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    // An unknown version id returns without error. Only the owner of the parent
                    // report may delete one of its versions.
                    ReportVersion reportVersionEntity = jetEntities.ReportVersions.Find(reportVersionId);
                    if (reportVersionEntity != null)
                    {
                        ValidateIsReportOwner(reportVersionEntity.Report, authorizationManager.CurrentUser);
                        jetEntities.ReportVersionTemplates.Remove(reportVersionEntity.ReportVersionTemplate);
                        jetEntities.ReportVersions.Remove(reportVersionEntity);
                        // The deletion is saved before any conversion task is cancelled. A failing
                        // save therefore leaves a running conversion untouched.
                        jetEntities.SaveChanges();

                        // The ContainsTask guard means a version with no queued conversion needs
                        // no cancel call.
                        if (TaskManager.ContainsTask(reportVersionId, TaskType.Conversion))
                        {
                            TaskManager.CancelTask(reportVersionId, TaskType.Conversion);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads a report object from the server but requests report information from the context of a scheduled task
        /// </summary>
        /// <param name="reportId">The Id of the report to read</param>
        /// <param name="scheduledTaskId">The Id of the scheduled task that is requesting the report information</param>
        /// <returns>A report model for the given report</returns>
        /// <remarks>
        /// If the specified report Id does not exist, a <see cref="FaultException{ReportNotFoundFault}"/> will be
        /// thrown.  Additionally, if the ID exists, but the requesting user does not own it, a
        /// <see cref="FaultException{InadequatePrivilegesFault}"/> will be thrown
        /// </remarks>
        public Services.Shared.Models.Report ReadReportForScheduledTask(Guid reportId, long scheduledTaskId)
        {
            using (new TraceActivity("ReadReportForScheduledTask", ClassName, "ReadReportForScheduledTask",
                                     "Report ID: {0}, Scheduled Task ID {1}", reportId, scheduledTaskId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    Report reportEntity = jetEntities.Reports.Find(reportId);
                    if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                    // Report access is checked before the task id is examined. A caller without
                    // report access gets InadequatePrivilegesFault even when the task id is also
                    // unknown.
                    ValidateReportAuthorization(reportEntity, authorizationManager);

                    // Looking in the full table first separates a task that does not exist
                    // (ScheduledTaskNotFoundFault) from one that exists but is not in the caller's
                    // own ScheduledTasks (InadequatePrivilegesFault below).
                    if (jetEntities.ScheduledTaskEntities.Find(scheduledTaskId) == null)
                    {
                        throw new FaultException<ScheduledTaskNotFoundFault>(new ScheduledTaskNotFoundFault{});
                    }

                    ScheduledTaskEntity scheduledTaskEntity = authorizationManager.CurrentUser.ScheduledTasks.FirstOrDefault(t => t.Id == scheduledTaskId);

                    if (scheduledTaskEntity == null)
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    return reportEntity.ToModel(jetEntities, authorizationManager, scheduledTaskEntity);
                }
            }
        }

        /// <summary>
        /// Reads a report object from the server
        /// </summary>
        /// <param name="id">The Id of the report to read</param>
        /// <param name="isAdmin">Should the user be validated as admin and load report as any owner</param>
        /// <returns>A report model for the given report</returns>
        /// <remarks>
        /// If the specified report Id does not exist, a <see cref="FaultException{ReportNotFoundFault}"/> will be
        /// thrown.  Additionally, if the ID exists, but the requesting user does not own it, a
        /// <see cref="FaultException{InadequatePrivilegesFault}"/> will be thrown
        /// </remarks>
        public Services.Shared.Models.Report ReadReport(Guid id, bool isAdmin = false)
        {
            using (new TraceActivity("ReadReport", ClassName, "ReadReport", "Report ID: {0}", id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(),
                                                                                         jetEntities);

                    // Load all folders for folder coverage
                    jetEntities.FolderEntities.Load();

                    // The admin path applies no per-report access check once AuthorizeAdmin has
                    // been called. The normal path requires UserHasAccess on the report.
                    if (isAdmin)
                    {
                        authorizationManager.AuthorizeAdmin();
                        Report reportEntity = jetEntities.Reports.Find(id);
                        if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                        return reportEntity.ToModel(jetEntities, authorizationManager);
                    }
                    else
                    {
                        Report reportEntity = jetEntities.Reports.Find(id);
                        if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                        ValidateReportAuthorization(reportEntity, authorizationManager);

                        return reportEntity.ToModel(jetEntities, authorizationManager);
                    }
                }
            }
        }

        /// <summary>
        /// Reads a list of reports from the server
        /// </summary>
        /// <param name="isAdmin">Should the user be validated as admin and load all reports</param>
        /// <param name="filters">Optional filters</param>
        /// <returns>A list of report models</returns>
        public IEnumerable<Services.Shared.Models.Report> ReadReports(bool isAdmin, ReadReportsFilter filters)
        {
            using (new TraceActivity("ReadReports", ClassName, "ReadReports"))
            {
                using (JetServiceEntities jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(),
                                                                                         jetEntities);

                    // Load all folders for folder coverage
                    jetEntities.FolderEntities.Load();

                    // A null filter means only reports whose current version is Ready or
                    // Incompatible are returned, the same set IsCurrentVersionAvailable accepts.
                    if (filters == null)
                    {
                        filters = new ReadReportsFilter();
                        filters.AllowedVersionStatuses.Add(ReportVersionStatus.Ready);
                        filters.AllowedVersionStatuses.Add(ReportVersionStatus.Incompatible);
                    }

                    var reports = new List<Services.Shared.Models.Report>();
                    if (isAdmin)
                    {
                        authorizationManager.AuthorizeAdmin();
                        // Iterating the DbSet reads every report row. The status filter then runs
                        // in memory against each report's current version.
                        jetEntities.Reports.ForEach(r =>
                        {
                            var versionStatus = r.CurrentVersion().Status;
                            // Version statuses are stored as short, so each allowed enum value is
                            // cast before the comparison.
                            if (filters.AllowedVersionStatuses.Any(allowed => (short) allowed == versionStatus))
                            {
                                reports.Add(r.ToModel(jetEntities, authorizationManager));
                            }
                        });
                    }
                    else
                    {
                        jetEntities.Reports.ForEach(r =>
                        {
                            var versionStatus = r.CurrentVersion().Status;
                            // Non-admins need both UserHasAccess and an allowed status. The access
                            // check is evaluated first.
                            if (authorizationManager.UserHasAccess(r) && filters.AllowedVersionStatuses.Any(allowed => (short) allowed == versionStatus))
                            {
                                reports.Add(r.ToModel(jetEntities, authorizationManager));
                            }
                        });
                    }
                    // The models are copied into an array before the context is disposed, and only
                    // that array leaves the method.
                    return reports.ToArray();
                }
            }
        }

        /// <summary>
        /// Get a list of all the versions of the supplied report
        /// </summary>
        /// <param name="id">Unique Id of the report</param>
        /// <returns>A list of report versions for the given report</returns>
        /// <remarks>
        /// The returned list will be sorted in increasing order of version number.  For instance, the first item in the
        /// list will be the oldest version
        /// </remarks>
        public IEnumerable<Services.Shared.Models.ReportVersion> ReadReportVersions(Guid id)
        {
            using (new TraceActivity("ReadReportVersions", ClassName, "ReadReportVersions", "Report ID: {0}", id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(),
                                                                                         jetEntities);
                    Report reportEntity = jetEntities.Reports.Find(id);
                    if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());
                    ValidateReportAuthorization(reportEntity, authorizationManager);

                    var versions = new List<Services.Shared.Models.ReportVersion>();
                    // Versions are mapped in the order the navigation collection yields them. No
                    // explicit sort is applied here.
                    reportEntity.Versions.ForEach(v => { versions.Add(v.ToModel(jetEntities, authorizationManager.CurrentUser)); });

                    return versions;
                }
            }
        }

        /// <summary>
        /// Gets the report's culture
        /// </summary>
        /// <param name="id">The Id of the report version</param>
        /// <returns>The report's culture identifier (LCID)</returns>
        public int ReadReportVersionCulture(long id)
        {
            using (new TraceActivity("ReadReportVersionCulture", ClassName, "ReadReportVersionCulture",
                                     "Report version ID: {0}", id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    // The lookup is by version id, so a missing id gives
                    // ReportVersionNotFoundFault. Access is then checked on the report the version
                    // belongs to.
                    ReportVersion version = jetEntities.ReportVersions.Find(id);
                    if (version == null) throw new FaultException<ReportVersionNotFoundFault>(new ReportVersionNotFoundFault());

                    ValidateReportAuthorization(version.Report, authorizationManager);

                    // The culture comes from the report model embedded in the converted
                    // NimbusTemplate bytes, not from the uploaded Template.
                    using (Stream input = new MemoryStream(version.ReportVersionTemplate.NimbusTemplate))
                    {
                        string model;
                        OpenXmlUtility.TryGetReportFromWorkbook(input, out model, nameof(ReportModel));
                        return ReportModel.Deserialize(model).ReportCultureLcid;
                    }
                }
            }
        }

        /// <summary>
        /// Get a list of all the report history for the supplied report
        /// </summary>
        /// <param name="id">Unique Id of the report</param>
        /// <returns>A list of report run models</returns>
        public IEnumerable<ReportRunInfo> ReadReportRuns(Guid id)
        {
            using (new TraceActivity("ReadReportRuns", ClassName, "ReadReportRuns", "Report ID: {0}", id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(),
                                                                                         jetEntities);

                    Report reportEntity = jetEntities.Reports.Find(id);
                    if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                    ValidateReportAuthorization(reportEntity, authorizationManager);

                    var runs = new List<ReportRunInfo>();

                    // Only runs of this report made by the current user are listed, across all of
                    // the report's versions.
                    IQueryable<BelviDor.Database.Entities.ReportRun> query = jetEntities.ReportRuns
                        .Where(r => r.ReportVersion.Report.Id == id && r.UserId == authorizationManager.CurrentUser.Id);

                    int maxRunRecords;
                    // ReportRunMaxRecords caps the list. When it parses, runs are ordered newest
                    // first and the first N are kept; for example, 50 keeps the 50 latest runs.
                    // When the setting is missing or not an integer, every matching run is
                    // returned in query order.
                    if (Int32.TryParse(ConfigurationManager.AppSettings["ReportRunMaxRecords"], out maxRunRecords))
                    {
                        query = query.OrderByDescending(r => r.Runtime).Take(maxRunRecords);
                    }

                    foreach (ReportRun r in query)
                    {
                        // Each run's scheduled task entity is looked up by the run's
                        // ScheduledTaskId and passed to the model, so the returned info can
                        // describe the task that produced the run.
                        var schEnt = jetEntities.ScheduledTaskEntities.Find(r.ScheduledTaskId);
                        runs.Add(r.ToModel(schEnt));
                    }

                    return runs;
                }
            }
        }

        /// <summary>
        /// Reads the run information for a report history object
        /// </summary>
        /// <param name="id">The id of the report run</param>
        /// <returns>A report execution history run object containing information about said report run</returns>
        public ReportRunInfo ReadReportRun(long id)
        {
            using (new TraceActivity("ReadReportRun", ClassName, "ReadReportRun", "Report Run ID: {0}", id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    ReportRun runEntity = jetEntities.ReportRuns.Find(id);
                    if (runEntity == null) throw new FaultException<ReportRunNotFoundFault>(new ReportRunNotFoundFault());
                    // Ownership here is the run's UserId, so even the report owner cannot read a
                    // run made by another user.
                    if (runEntity.UserId != authorizationManager.CurrentUser.Id)
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    var schEnt = jetEntities.ScheduledTaskEntities.Find(runEntity.ScheduledTaskId);
                    return runEntity.ToModel(schEnt);
                }
            }
        }

        /// <summary>
        /// Reads in the contents of an entire report history run output file
        /// </summary>
        /// <param name="id">The Id of the report's output file</param>
        /// <returns>FileData of the report see <see cref="FileData"/></returns>
        public FileData DownloadReportRunOutput(long id)
        {
            using (new TraceActivity("DownloadReportRunOutput", ClassName, "DownloadReportRunOutput",
                                     "Report Run ID: {0}", id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    ReportRun reportRun = jetEntities.ReportRuns.Find(id);
                    if (reportRun == null) throw new FaultException<ReportRunNotFoundFault>(new ReportRunNotFoundFault());
                    if (reportRun.UserId != authorizationManager.CurrentUser.Id)
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    // The download is named after the report, and its bytes are the stored run
                    // output. Both are read while the context is still open.
                    return new FileData(reportRun.ReportVersion.Report.Name, reportRun.ReportRunOutput.Output);
                }
            }
        }

        /// <summary>
        /// Execute a series of reports at one time using the default options for each report
        /// </summary>
        /// <param name="ids">A collection of report Ids to run</param>
        /// <remarks>
        /// This method only validates that the current user owns the report prior to being run.  If that fails, the
        /// report will not run.
        /// </remarks>
        public void RunReports(Guid[] ids)
        {
            // Tasks are gathered in a list declared outside both using blocks. They are only
            // started after the context is disposed, once every run record has been saved.
            var tasks = new List<RunReportTask>();

            using (new TraceActivity("RunReports", ClassName, "RunReports", "Report IDs: {0}", ids.Join(", ")))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    foreach (Guid reportId in ids)
                    {
                        Report reportEntity = jetEntities.Reports.Find(reportId);
                        // An unknown id throws partway through the loop. Runs already saved for
                        // earlier ids remain in the database, but their tasks never start because
                        // StartTasks is not reached.
                        if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                        ValidateReportAuthorization(reportEntity, authorizationManager);
                        ValidateCurrentUserDataSourceAccess(jetEntities, reportEntity, authorizationManager);

                        ReportVersion reportVersionEntity = reportEntity.CurrentVersion();

                        // Create a new run history record
                        var newRun = new ReportRun {
                            ReportVersionId = reportVersionEntity.Id,
                            Status = (short) ReportStatus.Started,
                            UserId = user.Id,
                            Runtime = DateTime.UtcNow,
                            ReportRunOutput = new ReportRunOutput()
                        };

                        bool refreshAll;
                        // RefreshPivotTables falls back to true when the setting is missing or is
                        // not a boolean.
                        if (!Boolean.TryParse(ServiceSettings.Instance["RefreshPivotTables"], out refreshAll))
                        {
                            refreshAll = true;
                        }

                        // Data source settings for the internal target are fetched per report and
                        // passed to the task as they are returned.
                        DataSourceSettings[] dss = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal);

                        // Adding the run through the version's ReportRuns links it to that
                        // version. SaveChanges then fills newRun.Id, which the task needs to find
                        // its record.
                        reportVersionEntity.ReportRuns.Add(newRun);
                        // In the task built next, HttpsPort is read with Int32.Parse, so a missing
                        // or non-numeric setting throws. The budgeting flag is true only when the
                        // activation token parses and lists at least one budgeting license number.
                        jetEntities.SaveChanges();

                        // Prepare task.
                        tasks.Add(new RunReportTask(
                            newRun.Id,
                            user.Id,
                            user.Uuid,
                            SoapDispatchContext.Current.SessionId,
                            JetServicesSettings.Instance.PipeClientTimeout,
                            ServiceSettings.Instance["ServiceTierHost"],
                            Int32.Parse(ServiceSettings.Instance["HttpsPort"]),
                            ServiceSettings.Instance["JetHubUrl"],
                            (GetActivationToken(user)?.BudgetingLicenseNumbers.Count ?? 0) > 0,
                            refreshAll,
                            dss,
                            GetReportCulture(),
                            null));
                    }
                }
            }

            // Start tasks.
            TaskManager.StartTasks(tasks);
        }

        /// <summary>
        /// Execute a single reports using option values
        /// </summary>
        /// <param name="id">The unique Id of the report to run</param>
        /// <param name="options">Options to use for report execution</param>
        /// <param name="updateDefaultOptions">True to persist the report option values for later use</param>
        /// <param name="runWithLogging">If true Data System logging will be switched on</param>
        /// <remarks>
        /// If the option <paramref name="updateDefaultOptions"/> is set to <c>false</c>, the options given
        /// do not need to be contain all options defined on the report, although this is likely only useful in very
        /// limited situations (e.g., printing reports).
        /// </remarks>
        public void RunReport(Guid id, IEnumerable<ReportOption> options, bool updateDefaultOptions, bool runWithLogging)
        {
            using (new TraceActivity("RunReport", ClassName, "RunReport", "Report ID: {0}", id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // No authorization happens in this method. The private RunReportVersion
                    // overload checks report and data source access before anything is written.
                    Report reportEntity = jetEntities.Reports.Find(id);
                    if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                    // This method always runs the report's current version. The overload that
                    // takes a version id can run an older one.
                    ReportVersion reportVersionEntity = reportEntity.CurrentVersion();
                    RunReportVersion(jetEntities, reportEntity, reportVersionEntity, options, updateDefaultOptions, runWithLogging);
                }
            }
        }

        /// <summary>
        /// Execute a single specific report version using option values
        /// </summary>
        /// <param name="id">The unique Id of the report version to run</param>
        /// <param name="options">Options to use for report execution</param>
        /// <param name="updateDefaultOptions">True to persist the report option values for later use</param>
        /// <remarks>
        /// If the option <paramref name="updateDefaultOptions"/> is set to <c>false</c>, the options given
        /// do not need to be contain all options defined on the specified report version, although this is likely 
        /// only useful in very limited situations (e.g., printing reports).
        /// </remarks>
        public void RunReportVersion(long id, IEnumerable<ReportOption> options, bool updateDefaultOptions)
        {
            using (new TraceActivity("RunReportVersion", ClassName, "RunReportVersion", "Report version ID: {0}", id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    ReportVersion reportVersionEntity = jetEntities.ReportVersions.Find(id);
                    if (reportVersionEntity == null) throw new FaultException<ReportVersionNotFoundFault>(new ReportVersionNotFoundFault());
                    Report reportEntity = reportVersionEntity.Report;

                    // Logging is always off on this path. Only RunReport exposes the logging
                    // switch.
                    RunReportVersion(jetEntities, reportEntity, reportVersionEntity, options, updateDefaultOptions, false);
                }
            }
        }

        /// <summary>
        /// Downloads a report template file (not the report run output)
        /// </summary>
        /// <param name="versionId">The report version Id</param>
        /// <returns>FileData of the report (see <see cref="FileData"/>)</returns>
        public FileData DownloadReportTemplate(long versionId)
        {
            using (new TraceActivity("DownloadReportTemplate", ClassName, "DownloadReportTemplate", "Version ID: {0}",
                                     versionId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    ReportVersion reportVersion = jetEntities.ReportVersions.Find(versionId);
                    if (reportVersion == null) throw new FaultException<ReportVersionNotFoundFault>(new ReportVersionNotFoundFault());

                    ValidateReportAuthorization(reportVersion.Report, authorizationManager);

                    // Returns the originally uploaded Template bytes, not the converted
                    // NimbusTemplate, named after the parent report.
                    return new FileData(reportVersion.Report.Name, reportVersion.ReportVersionTemplate.Template);
                }
            }
        }

        /// <summary>
        /// Retrieves a collection of report option lookup values with current values
        /// </summary>
        /// <param name="reportVersionId">The unique Id of the report to read option values</param>
        /// <returns>A collection of current option lookup values</returns>
        public IEnumerable<string> ReadReportOptionValues(long reportVersionId)
        {
            using (new TraceActivity("ReadReportOptionValues", ClassName, "ReadReportOptionValues",
                                     "Report Version ID: {0}", reportVersionId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    ReportVersion reportVersion = jetEntities.ReportVersions.Find(reportVersionId);
                    // A missing version id is reported here with ReportNotFoundFault.
                    if (reportVersion == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    ValidateReportAuthorization(reportVersion.Report, authorizationManager);

                    // Deferred query: the user's stored values restricted to options of this
                    // version. It is evaluated again at each Count, Any and OrderBy below, so it
                    // reflects the user's collection at that moment.
                    IEnumerable<UserReportOption> userReportOptions = authorizationManager.CurrentUser.UserReportOptions.Where(
                        uro => reportVersion.Options.Any(o => o.Id == uro.OptionId));

                    //Check whether all report options have stored user values
                    if (userReportOptions.Count() == reportVersion.Options.Count())
                    {
                        // When every option has a stored value, those values are returned in
                        // option Sort order without opening the template. The test compares
                        // counts, e.g. 3 options and 3 stored values, so it assumes one stored
                        // value per option.
                        return userReportOptions.OrderBy(uro => uro.ReportOption.Sort).Select(uro => uro.Value);
                    }

                    // A version flagged ConvertRequired is converted through
                    // TaskManager.TryRunBlockingTask before its converted template is read below.
                    if (reportVersion.ConvertRequired)
                    {
                        // optionIds follows Sort order. The null-conditional yields null when the
                        // version has no Options collection.
                        Guid[] optionIds = reportVersion.Options?.OrderBy(o => o.Sort).Select(o => o.Id).ToArray();

                        var currentUser = jetEntities.FindUser(authorizationManager.CurrentUser.Id);
                        DataSourceSettings[] allDataSourceConnectionStrings = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal);
                        var report = jetEntities.Reports.First(r => r.Id == reportVersion.Report.Id);
                        // Uses the client culture LCID when the call supplies one, and otherwise
                        // the OS culture.
                        int lcid = (GetReportCulture() ?? EnvironmentUtility.CurrentOSCulture).LCID;

                        var args = new NimbusApplicationArgs(
                            lcid,
                            reportVersion.Report.DataSource?.Name ?? string.Empty,
                            report.Company,
                            allDataSourceConnectionStrings,
                            reportVersion.ReportVersionTemplate.Template,
                            reportVersion.Report.Id,
                            optionIds,
                            ".",
                            JetServicesSettings.Instance.PipeClientTimeout,
                            SoapDispatchContext.Current.SessionId,
                            currentUser.CeipOptIn ?? false,
                            currentUser.Uuid,
                            null,
                            -1,
                            false,
                            ServiceSettings.Instance["JetHubUrl"],
                            true);

                        TaskManager.TryRunBlockingTask(new ReportConversionTask(reportVersionId, args));
                    }

                    using (Stream input = new MemoryStream(reportVersion.ReportVersionTemplate.NimbusTemplate))
                    {
                        string model;
                        OpenXmlUtility.TryGetReportFromWorkbook(input, out model, nameof(ReportModel));
                        // Only volatile options without a stored user value need live evaluation.
                        // Each becomes a (sheet, row, column) cell reference, kept in
                        // reportOptions order so the calculated results line up with the walk in
                        // CombineReportOptionCollections.
                        IEnumerable<ReportOptionModel> reportOptions = ReportModel.Deserialize(model).ReportOptions;

                        //Check whether report has volatile options with cell values 
                        IEnumerable<Tuple<string, int, int>> reportOptionCells = 
                            reportOptions.Where(o =>
                                                    o.IsVolatile && !userReportOptions.Any(uro => uro.OptionId == o.Id))
                                                .Select(o => new Tuple<string, int, int>(o.ValueCell.SheetName,
                                                                                            o.ValueCell.Row,
                                                                                            o.ValueCell.Column));
                        // With no such cells the engine is never started. The result is then built
                        // from stored values and each model option's existing CurrentValue.
                        if (reportOptionCells.Any())
                        {
                            // These data source settings are decrypted before being passed to the
                            // engine.
                            IEnumerable<DataSourceSettings> allDataSources = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal)
                                .Select(d => d.Decrypt());

                            Report reportEntity = reportVersion.Report;
                            string dataSourceName = reportEntity.DataSource.Name;
                            string company = reportEntity.Company;
                            int lcid = (GetReportCulture() ?? EnvironmentUtility.CurrentOSCulture).LCID;

                            var args = new NimbusApplicationArgs(
                                lcid,
                                dataSourceName,
                                company,
                                allDataSources.ToArray(),
                                reportVersion.ReportVersionTemplate.NimbusTemplate,
                                reportVersion.Report.Id,
                                null,
                                ".",
                                JetServicesSettings.Instance.PipeClientTimeout,
                                authorizationManager.CurrentUser.CeipUserId,
                                authorizationManager.CurrentUser.CeipOptIn ?? false,
                                authorizationManager.CurrentUser.Uuid,
                                null,
                                -1,
                                false,
                                ServiceSettings.Instance["JetHubUrl"],
                                true);

                            // The engine is created for a single CalculateCells call and disposed
                            // afterwards. An error result is deserialized back into an exception
                            // and thrown.
                            using (var app = new NimbusApplication(args))
                            {
                                CalculateReportCellsWorkResult result = app.CalculateCells(reportOptionCells);
                                if (result.Error != null)
                                {
                                    throw result.Error.Deserialize();
                                }

                                return CombineReportOptionCollections(reportOptions, userReportOptions, result.CellResults);
                            }
                        }

                        return CombineReportOptionCollections(reportOptions, userReportOptions, null);
                    }
                }
            }
        }

        /// <summary>
        /// Performs the report option lookup, throws exceptions if there's no defined lookup or failed to perform job
        /// </summary>
        /// <param name="optionId">The report option unique Id.</param>
        /// <param name="options">List of options</param>
        /// <returns>The computed report option lookup results</returns>
        public ReportOptionLookupResult ReportOptionLookup(Guid optionId, IEnumerable<ReportOption> options)
        {
            using (new TraceActivity("ReportOptionLookup", ClassName, "ReportOptionLookup",
                                     "Option ID: {0}", optionId))
            {
                // Declared outside the using block so the lookup can run after this context is
                // disposed. PerformLookup opens its own context and repeats the access checks.
                ReportVersion reportVersion;
                long reportVersionId;
                Guid[] optionIds;

                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // Authorization check.
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    // Validations
                    ReportOptionEntity option = jetEntities.ReportOptionEntities.Find(optionId);
                    // An unknown option id gives ReportOptionNotFoundFault. An option without a
                    // lookup is rejected next, before report authorization.
                    if (option == null) throw new FaultException<ReportOptionNotFoundFault>(new ReportOptionNotFoundFault());
                    if (!option.HasLookup) throw new FaultException<ReportOptionLookupNotDefinedFault>(new ReportOptionLookupNotDefinedFault());
                    ValidateReportAuthorization(option.ReportVersion.Report, authorizationManager);

                    // Convert if required.
                    reportVersion = option.ReportVersion;
                    reportVersionId = reportVersion.Id;
                    // optionIds is the version's Sort order. The requested option's position in it
                    // becomes the lookup index, and the caller's values are reordered to match.
                    optionIds = reportVersion.Options.OrderBy(o => o.Sort).Select(o => o.Id).ToArray();

                    // Versions flagged ConvertRequired are converted synchronously here, so
                    // PerformLookup reads an up-to-date converted template.
                    if (reportVersion.ConvertRequired)
                    {
                        var currentUser = jetEntities.FindUser(authorizationManager.CurrentUser.Id);
                        var report = jetEntities.Reports.First(r => r.Id == reportVersion.Report.Id);
                        DataSourceSettings[] allDataSourceConnectionStrings = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal);
                        int lcid = (GetReportCulture() ?? EnvironmentUtility.CurrentOSCulture).LCID;

                        var args = new NimbusApplicationArgs(
                            lcid,
                            reportVersion.Report.DataSource?.Name ?? string.Empty,
                            report.Company,
                            allDataSourceConnectionStrings,
                            reportVersion.ReportVersionTemplate.Template,
                            reportVersion.Report.Id,
                            optionIds,
                            ".",
                            JetServicesSettings.Instance.PipeClientTimeout,
                            SoapDispatchContext.Current.SessionId,
                            currentUser.CeipOptIn ?? false,
                            authorizationManager.CurrentUser.Uuid,
                            null,
                            -1,
                            false,
                            ServiceSettings.Instance["JetHubUrl"],
                            true);

                        TaskManager.TryRunBlockingTask(new ReportConversionTask(reportVersionId, args));
                    }
                }

                // Array.IndexOf yields a zero-based position, so the second option by Sort gives
                // 1. Every option id of the version needs a matching entry in options, because
                // each FirstOrDefault result is dereferenced for its Value.
                return PerformLookup(reportVersionId, Array.IndexOf(optionIds, optionId), optionIds.Select(id => options.FirstOrDefault(o => o.Id == id).Value).ToArray());
            }
        }

        /// <summary>
        /// Adds a new scheduled task
        /// </summary>
        /// <param name="task">The scheduled task to add, see <see cref="ScheduledTask"/></param>
        /// <returns><see cref="ScheduledTask"/> containing new scheduled task with computed next run time</returns>
        public ScheduledTask AddScheduledTask(ScheduledTask task)
        {
            using (new TraceActivity("AddScheduledTask", ClassName, "AddScheduledTask", "Name: {0}", task.Name))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;
                    // Owner and report culture come from the caller's session and replace whatever
                    // the client put in the model.
                    task.Owner = user.ToModel();
                    task.ReportCulture = GetReportCultureName();

                    // Create new model.
                    ScheduledTaskEntity entity = task.ToEntity();

                    // Create busting relation.
                    foreach (Guid reportId in task.Reports.Select(r => r.Id))
                    {
                        // Report ids that do not exist are skipped without error. An existing
                        // report needs data source access and then report access, checked in that
                        // order.
                        Report reportEntity = jetEntities.Reports.Find(reportId);
                        if (reportEntity != null)
                        {
                            if (!authorizationManager.UserHasAccess(reportEntity.DataSource))
                            {
                                throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                            }

                            ValidateReportAuthorization(reportEntity, authorizationManager);

                            entity.Reports.Add(reportEntity);
                        }

                        // The task's stored option values are cleared and re-added once per report
                        // id, with the same list each time. With an empty report list this call is
                        // never made.
                        UpdateScheduledTaskReportOptions(task.ReportOptions, entity);
                    }

                    // Persist to database.
                    jetEntities.ScheduledTaskEntities.Add(entity);
                    // The first save assigns entity.Id, which is copied into the model so the
                    // scheduled job can refer to the task.
                    jetEntities.SaveChanges();

                    // Reschedule by Quartz with id.
                    task.Id = entity.Id;
                    // ScheduleEvent returns the task with NextRunTime computed, and the local
                    // model is replaced by that returned value.
                    task = ScheduledEventMaster.ScheduleEvent(task, ScheduledTaskJob.BuildJob(task));

                    // Update database entity with next run time.
                    entity.NextRunTime = task.NextRunTime;
                    // A second save stores the computed NextRunTime. If scheduling throws, the
                    // task row from the first save stays in the database.
                    jetEntities.SaveChanges();

                    return task;
                }
            }
        }

        /// <summary>
        /// Adds a new folder
        /// </summary>
        /// <param name="folder">The folder to add, see <see cref="Folder"/></param>
        /// <returns>Returns the newly created folder object, see <see cref="Folder"/></returns>
        public Folder AddFolder(Folder folder)
        {
            using (new TraceActivity("AddFolder", ClassName, "AddFolder", "Name: {0}", folder.Name))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    Identity identity = authorizationManager.ToIdentity();

                    // Security by folder permissions
                    if (!identity.HasWebPermission(PermissionType.Folders))
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    // A null parent means a top-level folder. Sibling names must be unique under
                    // ordinal case-insensitive comparison, so "Sales" conflicts with "sales" under
                    // the same parent.
                    Guid? parentFolderId = folder.ParentFolder?.Id;
                    if (jetEntities.FolderEntities.Any(f => f.ParentId == parentFolderId && f.Name.Equals(folder.Name, StringComparison.OrdinalIgnoreCase)))
                    {
                        throw new FaultException<FolderNameConflictFault>(new FolderNameConflictFault(folder.Name));
                    }

                    FolderEntity entity = folder.ToEntity();
                    jetEntities.FolderEntities.Add(entity);
                    // The folder is saved before the model is built, so the model describes a
                    // persisted entity.
                    jetEntities.SaveChanges();

                    // Covering existing and accessible reports.
                    var reportsCollection = new List<Report>();
                    // Every report is scanned, and only those the caller can access are passed to
                    // ToModel together with all folders in the context.
                    jetEntities.Reports.ForEach(report =>
                    {
                        if (authorizationManager.UserHasAccess(report))
                        {
                            reportsCollection.Add(report);
                        }
                    });

                    return entity.ToModel(jetEntities, authorizationManager, jetEntities.FolderEntities, reportsCollection, false, false);
                }
            }
        }

        /// <summary>
        /// Deletes one or more folders together with their subfolders
        /// </summary>
        /// <param name="ids">The Ids of the folders to delete</param>
        public void DeleteFolders(Guid[] ids)
        {
            using (new TraceActivity("DeleteFolders", ClassName, "DeleteFolders", "Folder IDs: {0}", ids.Join(", ")))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    Identity identity = authorizationManager.ToIdentity();

                    // Security by folder permissions
                    if (!identity.HasWebPermission(PermissionType.Folders))
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    // A missing folder id throws before SaveChanges, so no folder in the batch is
                    // deleted. Task cancellations already issued for earlier ids stay in effect.
                    foreach (Guid id in ids)
                    {
                        FolderEntity folder = jetEntities.FolderEntities.Find(id);
                        if (folder == null) throw new FaultException<FolderNotFoundFault>(new FolderNotFoundFault());

                        // Re-create any templates that are missing
                        folder.Reports.ForEach(r => r.Versions.Where(v => v.ReportVersionTemplate == null).ForEach(version =>
                        {
                            // Versions with no template get an empty template tied to their
                            // version id before cancellation and removal run.
                            version.ReportVersionTemplate = new ReportVersionTemplate {ReportVersionId = version.Id};
                        }));
                        // Cancels runs and conversions for reports in this folder and in all of
                        // its descendants.
                        CancelReportsTasks(folder, jetEntities);

                        // Descendants are marked for removal depth-first before the folder itself.
                        // Every removal is committed by the single save below.
                        RemoveChildFolderEntities(jetEntities, folder.Id);
                        jetEntities.FolderEntities.Remove(folder);
                    }

                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Updates a folder's name
        /// </summary>
        /// <param name="folder">The folder to update, see <see cref="Folder"/></param>
        public void UpdateFolder(Folder folder)
        {
            using (new TraceActivity("UpdateFolder", ClassName, "UpdateFolder", "Name: {0}", folder.Name))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    Identity identity = authorizationManager.ToIdentity();

                    // Security by folder permissions
                    if (!identity.HasWebPermission(PermissionType.Folders))
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    FolderEntity folderEntity = jetEntities.FolderEntities.Find(folder.Id);
                    if (folderEntity == null) throw new FaultException<FolderNotFoundFault>(new FolderNotFoundFault());
                    // The incoming parent id is used only for the duplicate-name check. The
                    // folder's stored parent is not changed by this method.
                    Guid? parentFolderId = folder.ParentFolder?.Id;

                    // Excluding the folder's own id lets a folder keep its name or change only its
                    // letter case.
                    if (jetEntities.FolderEntities.Any(f => f.ParentId == parentFolderId && f.Name.Equals(folder.Name, StringComparison.OrdinalIgnoreCase) && f.Id != folder.Id))
                    {
                        throw new FaultException<FolderNameConflictFault>(new FolderNameConflictFault(folder.Name));
                    }

                    // Otherwise, update the name.
                    folderEntity.Name = folder.Name;

                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Removes scheduled tasks whose Ids were given
        /// </summary>
        /// <param name="ids"></param>
        /// <remarks>
        /// <para>Currently, this method works under apparently false assumptions that scheduled task Ids are system-wide unique.
        /// <para>It should not be hard to add OwnerId (userId) to the criteria for selecting scheduled tasks.
        /// </remarks>
        public void DeleteScheduledTasks(long[] ids)
        {
            using (new TraceActivity("DeleteScheduledTasks", ClassName, "DeleteScheduledTasks", "Scheduled Task IDs: {0}", ids.Join(", ")))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    User user = authorizationManager.CurrentUser;
                    // Admin status is taken from the stored user Type, not from the identity's
                    // SecurityLevel.
                    bool isAdmin = (user.Type == (int)SecurityLevel.Admin);

                    // Unknown ids are skipped. A non-admin reaching a task owned by someone else
                    // aborts the batch before SaveChanges, though scheduler entries for earlier
                    // ids have already been deleted.
                    foreach (long id in ids)
                    {
                        ScheduledTaskEntity scheduledTask = jetEntities.ScheduledTaskEntities.Find(id);
                        if (scheduledTask != null)
                        {
                            if (!isAdmin)
                            {
                                if (scheduledTask.OwnerId != user.Id)
                                {
                                    throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                                }
                            }

                            //Remove all the relevent report history objects as well
                            foreach (ReportRun run in jetEntities.ReportRuns.Where(t => t.ScheduledTaskId != null && 
                                t.ScheduledTaskId.Value == scheduledTask.Id && t.UserId == user.Id))
                            {
                                // Only runs of this task recorded for the calling user are
                                // cancelled and removed, each together with its output row.
                                TaskManager.CancelTask(run.Id, TaskType.Run);
                                jetEntities.ReportRunOutputs.Remove(run.ReportRunOutput);
                                jetEntities.ReportRuns.Remove(run);
                            }
                        
                            jetEntities.ScheduledTaskEntities.Remove(scheduledTask);
                            // The scheduler entry is deleted by task id in the "ScheduledTaskJob"
                            // group right away, before the database save.
                            ScheduledEventMaster.DeleteScheduledEvent(id, "ScheduledTaskJob");
                        }
                    }

                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Run a scheduled task now immediately rather than at the specified interval
        /// </summary>
        /// <param name="id">The id of the scheduled task</param>
        public void RunScheduledTask(long id)
        {
            using (new TraceActivity("RunScheduledTask", ClassName, "RunScheduledTask", "Scheduled Task ID: {0}", id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    // The check has two steps: existence in the table first, then membership in
                    // the caller's own ScheduledTasks. Admins get no override, so they cannot run
                    // other users' tasks here.
                    if (jetEntities.ScheduledTaskEntities.Find(id) == null)
                    {
                        throw new FaultException<ScheduledTaskNotFoundFault>(new ScheduledTaskNotFoundFault {});
                    }

                    if (authorizationManager.CurrentUser.ScheduledTasks.FirstOrDefault(task => task.Id == id) == null)
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    // The mailer is built from the service-wide SMTP settings, not from the
                    // caller's personal ones.
                    var smtpMailer = new SmtpMailer(
                        JetServicesSettings.Instance.SmtpServer,
                        JetServicesSettings.Instance.SmtpPort, 
                        JetServicesSettings.Instance.SmtpSendTimeout, 
                        JetServicesSettings.Instance.SmtpUseSsl);

                    // Execution receives the current session id. The context opened above serves
                    // only the existence and ownership checks.
                    ScheduledTaskJob.ExecuteTask(id, smtpMailer, SoapDispatchContext.Current.SessionId);
                }
            }
        }

        /// <summary>
        /// Read a specified scheduled task
        /// </summary>
        /// <param name="id">The unique Id of the scheduled task to read</param>
        /// <returns>The scheduled task object, see <see cref="ScheduledTask"/></returns>
        public ScheduledTask ReadScheduledTask(long id)
        {
            using (new TraceActivity("ReadScheduledTask", ClassName, "ReadScheduledTask", "Scheduled Task ID: {0}",
                                     id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    User user = authorizationManager.CurrentUser;
                    bool isAdmin = (user.Type == (int)SecurityLevel.Admin);

                    ScheduledTaskEntity taskEntity = jetEntities.ScheduledTaskEntities.Find(id);

                    if (taskEntity == null)
                    {
                        throw new FaultException<ScheduledTaskNotFoundFault>(new ScheduledTaskNotFoundFault {});
                    }

                    // Non-admins may read only tasks whose OwnerId is their own id. Admins may
                    // read any task.
                    if (!isAdmin)
                    {
                        if (taskEntity.OwnerId != user.Id)
                        {
                            throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                        }
                    }

                    return taskEntity.ToModel(jetEntities, authorizationManager);
                }
            }
        }

        /// <summary>
        /// Read a list of report schedules
        /// </summary>
        /// <returns>Returns an array of scheduled tasks, see <see cref="ScheduledTask"/></returns>
        public IEnumerable<ScheduledTask> ReadScheduledTasks(bool isAdmin = false)
        {
            using (new TraceActivity("ReadScheduledTasks", ClassName, "ReadScheduledTasks"))
            {
                List<ScheduledTask> scheduledTasks = new List<ScheduledTask>();

                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    // With isAdmin, every task is listed after AuthorizeAdmin. Otherwise only the
                    // CurrentUser's ScheduledTasks collection is used.
                    if (isAdmin)
                    {
                        authorizationManager.AuthorizeAdmin();
                        jetEntities.ScheduledTaskEntities.ForEach(t =>
                        {
                            scheduledTasks.Add(t.ToModel(jetEntities, authorizationManager));
                        });
                    }
                    else
                    {
                        authorizationManager.CurrentUser.ScheduledTasks.ForEach(t =>
                        {
                            scheduledTasks.Add(t.ToModel(jetEntities, authorizationManager));
                        });
                    }
                }

                // Models are built while the context is open, and only the finished array leaves
                // the method.
                return scheduledTasks.ToArray();
            }
        }

        /// <summary>
        /// Read list of report schedules for the given report 
        /// </summary>
        /// <returns>Returns an array of scheduled tasks, see <see cref="ScheduledTask"/></returns>
        public IEnumerable<ScheduledTask> ReadScheduledTasksByReport(Guid reportId)
        {
            using (new TraceActivity("ReadScheduledTasksByReport", ClassName, "ReadScheduledTasksByReport", "Report ID: {0}", reportId))
            {
                List<ScheduledTask> scheduledTasks = new List<ScheduledTask>();

                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    Report reportEntity = jetEntities.Reports.Find(reportId);
                    if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                    // Only tasks that include this report and are owned by the caller are
                    // returned. There is no admin path.
                    reportEntity.ScheduledTasks.Where(t => t.OwnerId == user.Id).ForEach(t =>
                        {
                            scheduledTasks.Add(t.ToModel(jetEntities, authorizationManager));
                        });
                }

                return scheduledTasks.ToArray();
            }
        }

        /// <summary>
        /// Searches all available scheduled tasks
        /// </summary>
        /// <param name="search">The search keyword</param>
        /// <param name="searchAllScheduledTasks">If true avails the entire system scheduled tasks, otherwise only current user scheduled tasks</param>
        /// <returns>A collection of matched scheduled tasks</returns>
        public IEnumerable<ScheduledTask> SearchScheduledTasks(string search, bool searchAllScheduledTasks = false)
        {
            using (new TraceActivity("SearchScheduledTasks", ClassName, "SearchScheduledTasks", "Search: {0}", search))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    if (searchAllScheduledTasks)
                    {
                        authorizationManager.AuthorizeAdmin();
                    }

                    // Ownership is ignored only when searchAllScheduledTasks is set and the stored
                    // user Type is Admin.
                    bool ignoreOwnershipRestriction = searchAllScheduledTasks && authorizationManager.CurrentUser.Type == (int) SecurityLevel.Admin;
                    var scheduledTasks = new List<ScheduledTask>();
                    // A null, empty or whitespace search returns an empty list without querying.
                    if (!string.IsNullOrWhiteSpace(search))
                    {
                        foreach (SearchResult<long> result in SearchManager.Search(jetEntities.ScheduledTaskEntities, search))
                        {
                            // Search results whose Result is not a ScheduledTaskEntity are
                            // skipped.
                            var task = result.Result as ScheduledTaskEntity;
                            if (task != null)
                            {
                                if (!ignoreOwnershipRestriction && task.OwnerId != authorizationManager.CurrentUser.Id) continue;
                                scheduledTasks.Add(task.ToModel(jetEntities, authorizationManager));
                            }
                        }
                    }

                    return scheduledTasks;
                }
            }
        }

        /// <summary>
        /// Updates one or more report schedules
        /// </summary>
        /// <param name="scheduledTasks">An array of scheduled tasks</param>
        public void UpdateScheduledTasks(IEnumerable<ScheduledTask> scheduledTasks)
        {
            // The trace text enumerates scheduledTasks once, and the ForEach below enumerates it
            // again.
            using (new TraceActivity("UpdateScheduledTasks", ClassName, "UpdateScheduledTasks", "Scheduled Task IDs: {0}", scheduledTasks.Select(task => task.Id).Join(", ")))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;
                    bool isAdmin = (user.Type == (int)SecurityLevel.Admin);

                    string reportCulture = GetReportCultureName();

                    // Tasks are processed in order. A fault on any one aborts before SaveChanges,
                    // so no database change is kept, but scheduler updates already made for
                    // earlier tasks remain.
                    scheduledTasks.ForEach(scheduledTask =>
                    {
                        if (jetEntities.ScheduledTaskEntities.Find(scheduledTask.Id) == null)
                        {
                            throw new FaultException<ScheduledTaskNotFoundFault>(new ScheduledTaskNotFoundFault {});
                        }

                        ScheduledTaskEntity taskEntity;
                        // Admins can update any task. Other callers can update only tasks in their
                        // own ScheduledTasks collection; anything else ends in
                        // InadequatePrivilegesFault.
                        if (isAdmin)
                        {
                            taskEntity = jetEntities.ScheduledTaskEntities.FirstOrDefault(s => s.Id == scheduledTask.Id);
                        }
                        else
                        {
                            taskEntity = user.ScheduledTasks.FirstOrDefault(s => s.Id == scheduledTask.Id);
                        }

                        if(taskEntity == null)
                        {
                            throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                        }

                        if (string.IsNullOrWhiteSpace(scheduledTask.GetDecryptedPassword()))
                        {
                            // Password not changed. Copy encrypted password from task entity to update scheduled task.
                            scheduledTask.SetEncryptedPassword(taskEntity.Password);
                        }
                        else
                        {
                            // Task updated contains encrypted password passed from client
                            // Copy it to task entity.
                            taskEntity.Password = scheduledTask.Password;
                        }

                        taskEntity.Name = scheduledTask.Name;
                        taskEntity.RecurrenceTypeId = (int) scheduledTask.RecurrenceType;                        
                        // Recurrence is stored as JSON text, and the recurrence type as its
                        // integer enum value.
                        taskEntity.Recurrence = JsonUtility.ToJson(scheduledTask.Recurrence);
                        taskEntity.Enabled = scheduledTask.IsEnabled;
                        taskEntity.Domain = scheduledTask.Domain;
                        taskEntity.Username = scheduledTask.UserName;

                        // Updating the reports.
                        List<Guid> previousReportIds = taskEntity.Reports.Select(r => r.Id).ToList();
                        // The report set is rebuilt from the model. The previous ids were captured
                        // first, so reports already attached need no new authorization, while
                        // newly added ones must pass ValidateReportAuthorization.
                        taskEntity.Reports.Clear();
                        foreach (Services.Shared.Models.Report reportModel in scheduledTask.Reports)
                        {
                            Report reportEntity = jetEntities.Reports.Find(reportModel.Id);
                            if (reportEntity == null)
                            {
                                throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());
                            }

                            if (!previousReportIds.Contains(reportEntity.Id))
                            {
                                ValidateReportAuthorization(reportEntity, authorizationManager);
                            }

                            taskEntity.Reports.Add(reportEntity);
                        }

                        UpdateScheduledTaskReportOptions(scheduledTask.ReportOptions, taskEntity);
                        // The culture comes from the current caller's session and is applied to
                        // every task in the batch.
                        taskEntity.ReportCulture = reportCulture;
                        
                        taskEntity.EmailTo = scheduledTask.EmailTo;
                        taskEntity.EmailSubject = scheduledTask.EmailSubject;
                        taskEntity.EmailBody = scheduledTask.EmailBody;

                        // A task that was switched off gets its error status reset
                        if (scheduledTask.ErrorStatus == ScheduledTaskErrorStatus.SwitchedOff)
                        {
                            taskEntity.ErrorStatus = (int) ScheduledTaskErrorStatus.NoError;
                        }

                        // Reschedule by Quartz.
                        ScheduledEventMaster.ScheduleEvent(scheduledTask, ScheduledTaskJob.BuildJob(scheduledTask));

                        // Update entity with next run time.
                        taskEntity.NextRunTime = scheduledTask.IsEnabled
                                                 ? (DateTime?) scheduledTask.NextRunTime
                                                 : null;
                    });
                    // One save commits every task in the batch. Next run times were computed per
                    // task above.
                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Cancel report run/runs that have status of RUNNING. Updates Lastrunstatus for the running report to 'CANCELED'.
        /// </summary>
        /// <param name="ids"></param>
        public void CancelReports(Guid[] ids)
        {
            using (new TraceActivity("CancelReports", ClassName, "CancelReports", "Report ID: {0}", 
                                     ids.Join(", ")))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // Only user specific.
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    User user = authorizationManager.CurrentUser;
                    // Ids of runs that still have a live task are collected here and cancelled
                    // only after SaveChanges.
                    var runs = new List<long>();

                    foreach (Guid id in ids)
                    {
                        Report reportEntity = jetEntities.Reports.Find(id);
                        if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());
                        ValidateReportAuthorization(reportEntity, authorizationManager);
                        ValidateCurrentUserDataSourceAccess(jetEntities, reportEntity, authorizationManager);

                        // Only the caller's last run of the report's current version is
                        // considered. Earlier runs and runs of older versions are not touched.
                        ReportRun runEntity = reportEntity.CurrentVersion().LastRun(jetEntities, user);

                        // A run with a live task is left for TaskManager to cancel. A run still
                        // marked Started but with no task is marked Cancelled directly, and its
                        // output and exception info are cleared.
                        if (TaskManager.ContainsTask(runEntity.Id, TaskType.Run))
                        {
                            runs.Add(runEntity.Id);
                        }
                        else if (runEntity.Status == (int)ReportStatus.Started)
                        {
                            runEntity.Status = (int)ReportStatus.Cancelled;
                            runEntity.ReportRunOutput.Output = null;
                            runEntity.ExceptionInfo = null;
                        }
                    }

                    // Direct status changes are saved before the live tasks are cancelled.
                    jetEntities.SaveChanges();
                    runs.ForEach(id => TaskManager.CancelTask(id, TaskType.Run));
                }
            }
        }

        /// <summary>
        /// Cancels the latest run of each report in the given scheduled tasks that the caller made
        /// for that task. Each task must exist and belong to the caller; admins have no override
        /// here. Runs with a live task are cancelled through TaskManager after SaveChanges, and
        /// runs stuck in Started with no task are marked Cancelled directly.
        /// </summary>
        public void CancelScheduledTasks(long[] scheduledTaskIds)
        {
            using (new TraceActivity("CancelScheduledTasks", ClassName, "CancelScheduledTasks",
                                     "Scheduled Task IDs: {0}", scheduledTaskIds.Join(", ")))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    //only user specific
                    var runs = new List<long>();
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    foreach (long taskId in scheduledTaskIds)
                    {
                        ScheduledTaskEntity scheduledTask = jetEntities.ScheduledTaskEntities.Find(taskId);
                        if (scheduledTask == null)
                        {
                            throw new FaultException<ScheduledTaskNotFoundFault>(new ScheduledTaskNotFoundFault {});
                        }

                        ScheduledTaskEntity taskEntity = user.ScheduledTasks.FirstOrDefault(task => task.Id == taskId);
                        if (taskEntity == null)
                        {
                            throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                        }

                        foreach (ReportEntity reportEntity in taskEntity.Reports)
                        {
                            // LastRun is narrowed to this task, so a manual run of the same report
                            // is not affected. A null result means there is nothing to cancel for
                            // that report.
                            ReportRun runEntity = reportEntity.CurrentVersion().LastRun(jetEntities, user, taskEntity);

                            if (runEntity != null)
                            {
                                if (TaskManager.ContainsTask(runEntity.Id, TaskType.Run))
                                {
                                    // Running tasks are cancelled after the loop, since cancelling here
                                    // would modify the collection being iterated.
                                    runs.Add(runEntity.Id);
                                }
                                else if (runEntity.Status == (int)ReportStatus.Started)
                                {
                                    runEntity.Status = (int)ReportStatus.Cancelled;
                                    runEntity.ReportRunOutput.Output = null;
                                    runEntity.ExceptionInfo = null;
                                }
                            }
                        }
                    }
                    jetEntities.SaveChanges();
                    runs.ForEach(id => TaskManager.CancelTask(id, TaskType.Run));
                }
            }
        }

        /// <summary>
        /// Cancel report versions that have status of RUNNING. Updates Lastrunstatus for the running report to 'CANCELED'.
        /// </summary>
        /// <param name="ids"></param>
        public void CancelReportVersions(long[] ids)
        {
            using (new TraceActivity("CancelReportVersions", ClassName, "CancelReportVersions",
                                     "Report Version IDs: {0}", ids.Join(", ")))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // Only user specific.
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    User user = authorizationManager.CurrentUser;
                    var runs = new List<long>();

                    foreach (long reportVersionId in ids)
                    {
                        ReportVersion versionEntity = jetEntities.ReportVersions.Find(reportVersionId);
                        if (versionEntity == null) throw new FaultException<ReportVersionNotFoundFault>(new ReportVersionNotFoundFault());
                        ValidateReportAuthorization(versionEntity.Report, authorizationManager);
                        ValidateCurrentUserDataSourceAccess(jetEntities, versionEntity.Report, authorizationManager);

                        // The caller's last run of this specific version is the one cancelled,
                        // whether or not that version is current.
                        ReportRun runEntity = versionEntity.LastRun(jetEntities, user);

                        if (TaskManager.ContainsTask(runEntity.Id, TaskType.Run))
                        {
                            runs.Add(runEntity.Id);
                        }
                        else if (runEntity.Status == (int)ReportStatus.Started)
                        {
                            runEntity.Status = (int)ReportStatus.Cancelled;
                            runEntity.ReportRunOutput.Output = null;
                            runEntity.ExceptionInfo = null;
                        }
                    }

                    jetEntities.SaveChanges();
                    runs.ForEach(id => TaskManager.CancelTask(id, TaskType.Run));
                }
            }
        }


        /// <summary>
        /// Cancel report run that has status of RUNNING. Updates Lastrunstatus for the running report to 'CANCELED'.
        /// </summary>
        /// <param name="ids"></param>
        public void CancelReportRuns(long[] ids)
        {
            using (new TraceActivity("CancelReportRuns", ClassName, "CancelReportRuns", "Report Run IDs: {0}", ids.Join(", ")))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // Only user specific.
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    var runs = new List<long>();

                    foreach (long reportRunId in ids)
                    {
                        ReportRun runEntity = jetEntities.ReportRuns.Find(reportRunId);
                        if (runEntity == null) throw new FaultException<ReportRunNotFoundFault>(new ReportRunNotFoundFault());
                        // Run ownership is the run's UserId, with no admin override.
                        if (runEntity.UserId != authorizationManager.CurrentUser.Id)
                        {
                            throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                        }

                        // The run id also serves as the TaskManager key for TaskType.Run.
                        if (TaskManager.ContainsTask(reportRunId, TaskType.Run))
                        {
                            runs.Add(reportRunId);
                        }
                        else if (runEntity.Status == (int)ReportStatus.Started)
                        {
                            runEntity.Status = (int)ReportStatus.Cancelled;
                            runEntity.ReportRunOutput.Output = null;
                            runEntity.ExceptionInfo = null;
                        }
                    }

                    jetEntities.SaveChanges();
                    runs.ForEach(id => TaskManager.CancelTask(id, TaskType.Run));
                }
            }
        }


        /// <summary>
        /// Restores/creates a new version of a report based on a previous version
        /// </summary>
        /// <param name="versionId">The unique Id of the report version to restore</param>
        /// <remarks>
        /// The version number of the new version will be one higher than the current newest version
        /// </remarks>
        public void RestoreReportVersion(long versionId)
        {
            using (new TraceActivity("RestoreReportVersion", ClassName, "RestoreReportVersion", "Version ID: {0}",
                                     versionId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager authorizationManager = new AuthorizationManager(GetClaimsPrincipal(),
                                                                                         jetEntities);
                    User user = authorizationManager.CurrentUser;

                    ReportVersion reportVersionEntity = jetEntities.ReportVersions.Find(versionId);
                    if (reportVersionEntity == null) throw new FaultException<ReportVersionNotFoundFault>(new ReportVersionNotFoundFault());
                    Report reportEntity = reportVersionEntity.Report;

                    ValidateIsReportOwner(reportEntity, user);

                    // If version is already the latest version, do nothing.
                    ReportVersion mostRecentVersion = reportEntity.CurrentVersion();
                    // Restoring the current version returns without saving anything. Otherwise a
                    // copy is appended as the newest version: if the current version is 4, the
                    // copy becomes 5. The copy carries the old status, exception info and uploaded
                    // Template but not the converted template, and conversion is then run on it.
                    if (mostRecentVersion.Id == reportVersionEntity.Id)
                    {
                        return;
                    }

                    // Create new revision.
                    var newVersion = new ReportVersion
                    {
                        Publisher = user,
                        PublishTime = DateTime.UtcNow,
                        Version = mostRecentVersion.Version + 1,
                        Status = reportVersionEntity.Status,
                        ExceptionInfo = reportVersionEntity.ExceptionInfo,
                        ReportVersionTemplate = new ReportVersionTemplate {
                            Template = reportVersionEntity.ReportVersionTemplate.Template
                        }
                    };

                    // Append new version to report.
                    reportEntity.Versions.Add(newVersion);

                    // Convert the new version.

                    int lcid = (GetReportCulture() ?? EnvironmentUtility.CurrentOSCulture).LCID;
                    // The conversion gets the internal-target data source settings as returned,
                    // without decrypting them.
                    DataSourceSettings[] allDataSources = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal);

                    var args = new NimbusApplicationArgs(
                        lcid,
                        reportEntity.DataSource?.Name ?? string.Empty,
                        reportEntity.Company,
                        allDataSources,
                        newVersion.ReportVersionTemplate.Template,
                        reportEntity.Id,
                        null,
                        ".",
                        JetServicesSettings.Instance.PipeClientTimeout,
                        SoapDispatchContext.Current.SessionId,
                        user.CeipOptIn ?? false,
                        user.Uuid,
                        null,
                        -1,
                        false,
                        ServiceSettings.Instance["JetHubUrl"],
                        true);

                    // Saved before conversion so newVersion.Id exists when it is handed to
                    // TryRunBlockingTask.
                    jetEntities.SaveChanges();

                    TaskManager.TryRunBlockingTask(new ReportConversionTask(newVersion.Id, args));
                }
            }
        }

        /// <summary>
        /// Determines whether a supplied report name is unique on the server if the return value comes back as false,
        /// the second parameter will be set to a valid unique version of the name
        /// </summary>
        /// <param name="reportId">The new id given to a possible conflicting report.</param>
        /// <param name="parentFolderId">The folder being checked.</param>
        /// <param name="reportNameToFind">The name of the report to check</param>
        /// <returns>A report name that is unique on the server</returns>
        public ReportNameConflictResult IsUniqueReportNameForUser(Guid? reportId, Guid? parentFolderId, string reportNameToFind)
        {
            // Trim whitespaces at both ends of the name.
            reportNameToFind = reportNameToFind.Trim();

            using (new TraceActivity("IsUniqueReportNameForUser", ClassName, "IsUniqueReportNameForUser", "Report Name: {0}", reportNameToFind))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    // Candidates are the caller's owned and shared reports in the same folder
                    // whose current version is Ready or Incompatible, or that still have an
                    // Uploaded version.
                    IEnumerable<Report> potentialReportConflicts = FindUserPotentialConflictReportsInFolder(user, parentFolderId);

                    // The comparison uses the current culture and ignores case.
                    if (potentialReportConflicts.Where(r => r.Name.Equals(reportNameToFind, StringComparison.CurrentCultureIgnoreCase)).Select(r => r.Id).Any())
                    {
                        //uniquefy report name
                        string newReportName = UniquefyReportName(reportNameToFind, potentialReportConflicts.Select(r => r.Name).ToList());

                        bool isUnique = newReportName == reportNameToFind;
                        return new ReportNameConflictResult(isUnique, newReportName);
                    }

                    // When there is no conflict, the result is true with an empty suggested name.
                    return new ReportNameConflictResult(true, "");
                }
            }
        }

        /// <summary>
        /// Returns a list of all identities that can view the report.
        /// </summary>
        /// <param name="reportId">Report id.</param>
        /// <returns>List of users and groups that can view the report.</returns>
        public IEnumerable<ReportSharingIdentity> ReadReportSharingGetSharedMembership(Guid reportId)
        {
            using (new TraceActivity("ReadReportSharingGetSharedMembership", ClassName, "ReadReportSharingGetSharedMembership",
                                     "Report ID: {0}", reportId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    Report reportEntity = jetEntities.Reports.Find(reportId);
                    if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                    ValidateReportAuthorization(reportEntity, authorizationManager);

                    // Each shared group is flagged by whether it is also one of the report's data
                    // source groups. Groups are never marked as owner.
                    IEnumerable<ReportSharingIdentity> groups = reportEntity.SharedGroups.Select(
                        g => new ReportSharingIdentity(g.ToModel(), reportEntity.DataSource.Groups.Any(dsg => dsg.Id == g.Id), false));

                    // The owner is unioned into the shared users, so it is listed even when not
                    // explicitly shared, and only once when it is. The last flag marks the owner.
                    IEnumerable<ReportSharingIdentity> users = reportEntity.SharedUsers.Union(new[] {reportEntity.Owner})
                        .Select(u => u.ToIdentity()).Select(
                            u => new ReportSharingIdentity(u, reportEntity.DataSource.Users.Any(du => du.Id == u.Id),
                                               u.Id == reportEntity.Owner.Id));

                    return groups.Union(users).ToList();
                }
            }
        }

        /// <summary>
        /// Returns a list of all identities that have Jet Web Permission to log in and potentially share a report with.
        /// </summary>
        /// <param name="identityType">Type of identities to return.</param>
        /// <returns>List of getUsers, getGroups or both.</returns>
        public IEnumerable<ReportSharingIdentity> ReadReportSharingIdentities(IdentityType? identityType)
        {
            using (new TraceActivity("ReadReportSharingIdentities", ClassName, "ReadReportSharingIdentities",
                                     "Identity Type: {0}", identityType))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    var identities = new List<ReportSharingIdentity>();

                    // A null identityType returns both users and groups.
                    if (identityType == null || identityType == IdentityType.User)
                    {
                        // Group users are excluded from the user list. Both flags are false
                        // because no particular report is involved.
                        List<User> users = jetEntities.UserEntities.Where(u => !u.IsGroupUser).ToList();
                        identities.AddRange(users.Select(u => u.ToIdentity()).Select(
                            i => new ReportSharingIdentity(i, false, false)));
                    }

                    if (identityType == null || identityType == IdentityType.Group)
                    {
                        List<Group> groups = jetEntities.GroupEntities.ToList();
                        identities.AddRange(groups.Select(g => new ReportSharingIdentity(g.ToModel(), false, false)));
                    }

                    return identities;
                }
            }
        }

        /// <summary>
        /// Shares or unshares a report from some users and groups already with access.
        /// </summary>
        /// <param name="reportId">The unique identifier of the report</param>
        /// <param name="userIds">List of user Ids that the report should be shared with</param>
        /// <param name="groupIds">List of group Ids that the report should be shared with</param>
        /// <param name="isSharedGlobally">If true all the other sharing options are ignored, and the report will be visible to ALL users</param>
        public void ShareReport(Guid reportId, List<long> userIds, List<long> groupIds, bool isSharedGlobally)
        {
            using (new TraceActivity("ShareReport", ClassName, "ShareReport", "Report ID: {0}", reportId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    Report reportEntity = jetEntities.Reports.Find(reportId);
                    if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                    ValidateIsReportOwner(reportEntity, user);

                    // Global sharing clears the explicit user and group lists.
                    if (isSharedGlobally)
                    {
                        reportEntity.SharedGroups.Clear();
                        reportEntity.SharedUsers.Clear();
                    }
                    else
                    {
                        // Non-global sharing only adds. Entries not in the lists stay shared, the
                        // owner is skipped, unknown ids are ignored and already-shared entries are
                        // not added twice. RemoveReportSharing removes entries.
                        if (userIds != null)
                        {
                            foreach (long uid in userIds.Where(uid => uid != reportEntity.Owner.Id))
                            {
                                if (!reportEntity.SharedUsers.Any(su => su.Id == uid))
                                {
                                    User shareUser = jetEntities.UserEntities.Find(uid);
                                    if (shareUser != null)
                                    {
                                        reportEntity.SharedUsers.Add(shareUser);
                                    }
                                }
                            }
                        }

                        if (groupIds != null)
                        {
                            foreach (long groupId in groupIds)
                            {
                                if (!reportEntity.SharedGroups.Any(sg => sg.Id == groupId))
                                {
                                    Group shareGroup = jetEntities.GroupEntities.Find(groupId);
                                    if (shareGroup != null)
                                    {
                                        reportEntity.SharedGroups.Add(shareGroup);
                                    }
                                }
                            }
                        }
                    }

                    // The flag is written in both branches, so a non-global call also turns global
                    // sharing off.
                    reportEntity.IsSharedGlobally = isSharedGlobally;

                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Shares or unshares a report from some users and groups already with access.
        /// </summary>
        /// <param name="reportId">The unique identifier of the report.</param>
        /// <param name="userIds">List of user Ids that the report should be shared with.</param>
        /// <param name="groupIds">List of group Ids that the report should be shared with.</param>
        public void RemoveReportSharing(Guid reportId, List<long> userIds, List<long> groupIds)
        {
            using (new TraceActivity("ShareReport", ClassName, "ShareReport", "Report ID: {0}", reportId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    Report reportEntity = jetEntities.Reports.Find(reportId);
                    if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                    ValidateIsReportOwner(reportEntity, authorizationManager.CurrentUser);

                    if (userIds != null)
                    {
                        // The owner's id and ids that are not currently shared are ignored.
                        foreach (long uid in userIds.Where(uid => uid != reportEntity.Owner.Id))
                        {
                            if (reportEntity.SharedUsers.Any(su => su.Id == uid))
                            {
                                User shareUser = jetEntities.UserEntities.Find(uid);
                                if (shareUser != null)
                                {
                                    reportEntity.SharedUsers.Remove(shareUser);
                                }
                            }
                        }
                    }

                    if (groupIds != null)
                    {
                        foreach (long groupId in groupIds)
                        {
                            if (reportEntity.SharedGroups.Any(sg => sg.Id == groupId))
                            {
                                Group shareGroup = jetEntities.GroupEntities.Find(groupId);
                                if (shareGroup != null)
                                {
                                    reportEntity.SharedGroups.Remove(shareGroup);
                                }
                            }
                        }
                    }

                    // Every call turns global sharing off, even when both lists are null or empty.
                    reportEntity.IsSharedGlobally = false;

                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Gets whether the current user is an admin
        /// </summary>
        /// <returns>True if the current user is Administrator, False otherwise</returns>
        public bool IsCurrentUserAdmin()
        {
            using (new TraceActivity("IsCurrentUserAdmin", ClassName, "IsCurrentUserAdmin"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    // Admin status is judged by the stored user Type.
                    return user.Type == (int) SecurityLevel.Admin;
                }
            }
        }

        /// <summary>
        /// Returns the caller's identity. As a side effect, every call sends the user's analytics
        /// system info together with their opt-in state.
        /// </summary>
        public Identity ReadCurrentUserIdentity()
        {
            using (new TraceActivity("ReadCurrentUserIdentity", ClassName, "ReadCurrentUserIdentity"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    SendSystemInfoToAnalytics(authorizationManager.CurrentUser);

                    return authorizationManager.ToIdentity();
                }
            }
        }

        /// <summary>
        ///  Moves ownership of a report to another user.
        /// </summary>
        /// <param name="reportId">The id of the report to transfer ownership for.</param>
        /// <param name="userId">The id of the user to transfer ownership to.</param>
        /// <param name="transferRunHistory">If true users run history of the report will be transfered</param>
        public void TransferReportOwnership(Guid reportId, long userId, bool transferRunHistory)
        {
            using (new TraceActivity("TransferReportOwnership", ClassName, "TransferReportOwnership", "Report ID: {0}", reportId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    // The target user is checked before permissions. An unknown user id therefore
                    // yields UserNotFoundFault even for callers without the Reports web
                    // permission.
                    if (jetEntities.UserEntities.Find(userId) == null)
                    {
                        throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(userId));
                    }

                    Identity identity = authorizationManager.ToIdentity();
                    // Only the Reports web permission is required; the caller need not own the
                    // report.
                    bool hasPermisions = identity.HasWebPermission(PermissionType.Reports);

                    if (!hasPermisions)
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    Report reportEntity = jetEntities.Reports.Find(reportId);

                    if (reportEntity == null)
                    {
                        throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());
                    }

                    // Transferring a report to its current owner returns without changes.
                    if (reportEntity.Owner?.Id == userId)
                    {
                        return; //Already owned by user
                    }

                    User newOwner = jetEntities.UserEntities.Find(userId);

                    // Checks if destination user has the report with the same name and the same folder.
                    bool nameConflict = newOwner.OwnedReports
                                                .Where(r => r.FolderId == reportEntity.FolderId &&
                                                            r.CurrentVersion().Status != (short) ReportVersionStatus.Incompatible)
                                                .Any(r => r.Id != reportEntity.Id &&
                                                          r.Name.Equals(reportEntity.Name,
                                                                        StringComparison.CurrentCultureIgnoreCase));
                    // A conflict is another report of the new owner in the same folder with the
                    // same name, ignoring case, whose current version is not Incompatible.
                    if (nameConflict)
                    {
                        throw new FaultException<ReportNameConflictFault>(new ReportNameConflictFault(reportEntity.Name));
                    }

                    // The new owner is removed from the shared users, so they are not listed both
                    // as owner and as a shared user.
                    if (reportEntity.SharedUsers.Any(u => u.Id == newOwner.Id))
                    {
                        reportEntity.SharedUsers.Remove(newOwner);
                    }
                    reportEntity.Owner = newOwner;

                    // Run history moves for every run of every version, whoever made it.
                    if (transferRunHistory)
                    {
                        foreach (ReportVersion rv in reportEntity.Versions)
                        {
                            foreach (ReportRun run in rv.ReportRuns)
                            {
                                run.UserId = userId;
                            }
                        }
                    }

                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Reassigns a scheduled task to another user and is admin only. The run-as name and domain
        /// are replaced with the new owner's, the stored password is cleared, and the error status
        /// is reset to NoError.
        /// </summary>
        public void TransferScheduledTaskOwnership(long scheduledTaskId, long userId)
        {
            using (new TraceActivity("TransferScheduledTaskOwnership", ClassName, "TransferScheduledTaskOwnership",
                                     "Scheduled Task ID: {0}, UserID: {1}", scheduledTaskId, userId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // IsCurrentUserAdmin opens its own trace scope and context for this check.
                    if (!IsCurrentUserAdmin())
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    User newOwner = jetEntities.UserEntities.Find(userId);
                    if (newOwner == null)
                    {
                        throw new FaultException<UserNotFoundFault>(new UserNotFoundFault(userId));
                    }

                    ScheduledTaskEntity taskEntity = jetEntities.ScheduledTaskEntities.Find(scheduledTaskId);

                    if (taskEntity == null)
                    {
                        throw new FaultException<ScheduledTaskNotFoundFault>(new ScheduledTaskNotFoundFault {});
                    }

                    // A blank model only carries the new owner's name and domain into the entity
                    // fields below.
                    ScheduledTask transferredTask = new ScheduledTask(null);
                    transferredTask.UserName = newOwner.Name;
                    transferredTask.Domain = newOwner.Domain;

                    // Update the database.
                    taskEntity.Username = transferredTask.UserName;
                    taskEntity.Password = null;
                    taskEntity.Domain = transferredTask.Domain;
                    taskEntity.OwnerId = newOwner.Id;
                    taskEntity.ErrorStatus = (int) ScheduledTaskErrorStatus.NoError;

                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Given the Id of a report, this method will return the owner of said report
        /// </summary>
        /// <param name="reportId">The Id of the report to locate the owner of</param>
        /// <returns>The report owner, or <b>null</b> if the report has no owner</returns>
        public Services.Shared.Models.User ReadReportOwner(Guid reportId)
        {
            using (new TraceActivity("ReadReportOwner", ClassName, "ReadReportOwner", "Report ID: {0}", reportId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    Identity identity = authorizationManager.ToIdentity();
                    if (!identity.HasWebPermission(PermissionType.Reports))
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    Report reportEntity = jetEntities.Reports.Find(reportId);

                    if (reportEntity == null)
                    {
                        throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());
                    }

                    // A report with no owner returns null.
                    return reportEntity.Owner?.ToModel();
                }
            }
        }

        /// <summary>
        /// Checks to see whether the current user has access to a report and all data sources attached to it
        /// </summary>
        /// <param name="reportId">The Id of the report to check</param>
        /// <returns>The user access status (see <see cref="UserReportAccessStatus"/>)</returns>
        public UserReportAccessStatus ReadUserReportAccessStatus(Guid reportId)
        {
            using (new TraceActivity("ReadUserReportAccessStatus", ClassName, "ReadUserReportAccessStatus"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    Report reportEntity = jetEntities.Reports.Find(reportId);
                    if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                    // Data source access is checked first, so a caller lacking both kinds of
                    // access gets NoDataSourcePermissions.
                    if (!authorizationManager.UserHasAccess(reportEntity.DataSource))
                    {
                        return UserReportAccessStatus.NoDataSourcePermissions;
                    }

                    if (!authorizationManager.UserHasAccess(reportEntity))
                    {
                        return UserReportAccessStatus.NoReportPermissions;
                    }

                    return UserReportAccessStatus.HasAccess;
                }
            }
        }

        /// <summary>
        /// Admin-only lookup of a scheduled task's owner. It returns null when the task has no
        /// OwnerId.
        /// </summary>
        public Services.Shared.Models.User ReadScheduledTaskOwner(long taskId)
        {
            using (new TraceActivity("ReadScheduledTaskOwner", ClassName, "ReadScheduledTaskOwner",
                                     "Scheduled Task ID: {0}", taskId))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    if (!IsCurrentUserAdmin())
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    ScheduledTaskEntity task = jetEntities.ScheduledTaskEntities.Find(taskId);
                    if (task == null)
                    {
                        throw new FaultException<ScheduledTaskNotFoundFault>(new ScheduledTaskNotFoundFault {});
                    }

                    return task.OwnerId == null
                               ? null
                               : jetEntities.UserEntities.Find(task.OwnerId).ToModel();
                }
            }
        }

        /// <summary>
        /// Get email addresses of all jet users.
        /// </summary>
        /// <returns>A list of EmailAddress</returns>
        public IEnumerable<EmailAddress> ReadUserEmailAddresses()
        {
            using (new TraceActivity("ReadUserEmailAddresses", ClassName, "ReadUserEmailAddresses"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // Only AuthorizeUser guards this call; no specific permission is checked
                    // before all addresses are listed.
                    AuthorizationManager.AuthorizeUser(GetClaimsPrincipal(), jetEntities);

                    // Users are loaded into a list before the context closes. The returned
                    // projection is deferred over that in-memory list, and the display name falls
                    // back from FullName to Name.
                    List<User> allUsers = jetEntities.UserEntities.Where(u => !string.IsNullOrEmpty(u.EmailAddress)).ToList();

                    return allUsers.Select(u => new EmailAddress(u.FullName ?? u.Name, u.EmailAddress));
                }
            }
        }

        /// <summary>
        /// Reports whether service-wide SMTP is usable: the server is not blank and the port lies
        /// from 1 to ServiceConstants.MaximumPort.
        /// </summary>
        public bool IsSmtpConfigured()
        {
            using (new TraceActivity("IsSmtpConfigured", ClassName, "IsSmtpConfigured"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    AuthorizationManager.AuthorizeUser(GetClaimsPrincipal(), jetEntities);

                    return !string.IsNullOrWhiteSpace(JetServicesSettings.Instance.SmtpServer) &&
                           JetServicesSettings.Instance.SmtpPort > 0 &&
                           JetServicesSettings.Instance.SmtpPort <= ServiceConstants.MaximumPort;
                }
            }
        }

        /// <summary>
        /// Checks the caller's personal SMTP settings: a sender address is required, and a password
        /// must be stored exactly when a username is set. A username without a password gives
        /// false, and so does a stored password with no username.
        /// </summary>
        public bool IsUserEmailConfigured()
        {
            using (new TraceActivity("IsUserEmailConfigured", ClassName, "IsUserEmailConfigured"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    var userSettings = new SmtpSettings(user.SmtpFrom, user.SmtpUsername, user.SmtpPassword);

                    // A password is required exactly when the decrypted username is not blank.
                    bool requiresPassword = !string.IsNullOrWhiteSpace(userSettings.GetDecryptedSmtpUsername());

                    return !string.IsNullOrWhiteSpace(userSettings.GetDecryptedSmtpFrom()) && (userSettings.HasSmtpPassword == requiresPassword);
                }
            }
        }

        /// <summary>
        /// Saves the caller's personal SMTP sender, username and password, and for admins only the
        /// service-wide SMTP and M365 settings. A new password replaces the stored one. A changed
        /// username without a password clears the stored password. Otherwise the stored password is
        /// kept.
        /// </summary>
        public void SaveSmtpSettings(SmtpSettings smtpSettings)
        {
            using (new TraceActivity("SaveSmtpSettings", ClassName, "SaveSmtpSettings"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    user.SmtpFrom = smtpSettings.SmtpFrom;
                    if (!string.IsNullOrWhiteSpace(smtpSettings.GetDecryptedSmtpPassword()))
                    {
                        // If a new password is supplied update the entity.
                        user.SmtpPassword = smtpSettings.SmtpPassword;
                    }
                    else if (smtpSettings.SmtpUsername != user.SmtpUsername)
                    {
                        // if no password supplied and username has been changed clear password
                        user.SmtpPassword = null;
                    }
                    // else: Leave the stored password intact if no new password is supplied.

                    user.SmtpUsername = smtpSettings.SmtpUsername;

                    // Personal settings are saved before the admin check, so non-admins still
                    // persist their own fields.
                    jetEntities.SaveChanges();

                    // Only admins can save changes to the service smtp settings.
                    if (user.Type == (int) SecurityLevel.Admin)
                    {
                        JetServicesSettings.Instance.SmtpServer = smtpSettings.Server;
                        JetServicesSettings.Instance.SmtpPort = smtpSettings.Port;
                        JetServicesSettings.Instance.SmtpSendTimeout = smtpSettings.SendTimeout;
                        JetServicesSettings.Instance.SmtpUseSsl = smtpSettings.UseSsl;
                        JetServicesSettings.Instance.M365ClientID = smtpSettings.M365ClientID;
                        JetServicesSettings.Instance.M365TenantID = smtpSettings.M365TenantID;
                        JetServicesSettings.Instance.M365RedirectURI = smtpSettings.M365RedirectURI;
                        JetServicesSettings.Instance.M365SenderEmail = smtpSettings.M365SenderEmail;
                        // The stored M365 secret changes only when the client marks a secret as
                        // supplied.
                        if (smtpSettings.M365HasSecret)
                        {
                            JetServicesSettings.Instance.M365Secret = smtpSettings.M365Secret;
                        }
                        // Service settings are persisted through JetServicesSettings.Save,
                        // separately from the database save above.
                        JetServicesSettings.Instance.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Combines the caller's stored personal SMTP fields with the service-wide server and M365
        /// settings into one model. A null server is returned as an empty string.
        /// </summary>
        public SmtpSettings ReadSmtpSettings()
        {
            using (new TraceActivity("ReadSmtpSettings", ClassName, "ReadSmtpSettings"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    return new SmtpSettings(
                        user.SmtpFrom,
                        user.SmtpUsername,
                        user.SmtpPassword,
                        JetServicesSettings.Instance.M365Secret
                    ) {
                        Server = JetServicesSettings.Instance.SmtpServer ?? String.Empty,
                        Port = JetServicesSettings.Instance.SmtpPort,
                        SendTimeout = JetServicesSettings.Instance.SmtpSendTimeout,
                        UseSsl = JetServicesSettings.Instance.SmtpUseSsl,
                        M365ClientID = JetServicesSettings.Instance.M365ClientID,
                        M365TenantID = JetServicesSettings.Instance.M365TenantID,
                        M365RedirectURI = JetServicesSettings.Instance.M365RedirectURI,
                        M365SenderEmail = JetServicesSettings.Instance.M365SenderEmail,
                        M365AccountId = JetServicesSettings.Instance.M365AccountId
                    };
                }
            }
        }

        /// <summary>
        /// Admin-only test send that uses the caller's stored personal SMTP fields with the saved
        /// service server settings. Any exception while building or sending the message is logged
        /// and reported as false.
        /// </summary>
        public bool SendTestEmail(string to, string subject, string body)
        {
            using (new TraceActivity("SendTestEmail", ClassName, "SendTestEmail"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    authorizationManager.AuthorizeAdmin();

                    User user = authorizationManager.CurrentUser;
                    var currentUserSettings = new SmtpSettings(
                        user.SmtpFrom, 
                        user.SmtpUsername, 
                        user.SmtpPassword
                    ) {
                        Server = JetServicesSettings.Instance.SmtpServer ?? String.Empty,
                        Port = JetServicesSettings.Instance.SmtpPort,
                        SendTimeout = JetServicesSettings.Instance.SmtpSendTimeout,
                        UseSsl = JetServicesSettings.Instance.SmtpUseSsl
                    };

                    try
                    {
                        string userSmtpFrom = currentUserSettings.GetDecryptedSmtpFrom();
                        string userSmtpUsername = currentUserSettings.GetDecryptedSmtpUsername();
                        string userSmtpPassword = currentUserSettings.GetDecryptedSmtpPassword();

                        var smtpMailer = new SmtpMailer(currentUserSettings.Server,
                                                        currentUserSettings.Port, 
                                                        currentUserSettings.SendTimeout, 
                                                        currentUserSettings.UseSsl);

                        // Recipients are resolved from the to text by GetEmailAddresses. The
                        // sender display name comes from the user whose address equals the sender,
                        // falling back from FullName to Name to an empty string.
                        IEnumerable<EmailAddress> emailAddresses = jetEntities.GetEmailAddresses(to);
                        User userModel = jetEntities.UserEntities.Where(u => u.EmailAddress == userSmtpFrom).FirstOrDefault();
                        var emailAddressFrom = new EmailAddress(userModel?.FullName ?? userModel?.Name ?? String.Empty, userSmtpFrom);
                        
                        MessageInfo message = new MessageInfo(emailAddresses, emailAddressFrom, subject, body);

                        // Without a username the mailer sends unauthenticated. Otherwise it uses a
                        // NetworkCredential built from the decrypted username and password.
                        if (string.IsNullOrEmpty(userSmtpUsername))
                        {
                            smtpMailer.Send(message);
                        }
                        else
                        {
                            smtpMailer.Send(message, new NetworkCredential(userSmtpUsername, userSmtpPassword));
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        ServiceLogger.LogException(ex, ClassName, "SendTestSmtpEmail");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Sends a test email for system settings testing (with optional authentication)
        /// </summary>
        /// <param name="serviceSettings">The settings of the SMTP service</param>
        /// <param name="userSettings">Authentication settings for sending this email</param>
        /// <param name="to">The target of the email</param>
        /// <param name="subject">The subject line of the email</param>
        /// <param name="body">The body of the email</param>
        /// <returns><c>True</c> if the email can be sent, <c>False</c> otherwise</returns>
        public bool SendTestSmtpEmail(ServiceSmtpSettings serviceSettings, UserSmtpSettings userSettings, string to, string subject, string body)
        {
            using (new TraceActivity("SendTestSmtpEmail", ClassName, "SendTestSmtpEmail"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    authorizationManager.AuthorizeAdmin();

                    try
                    {
                        string userSmtpFrom = userSettings.GetDecryptedSmtpFrom();
                        string userSmtpUsername = userSettings.GetDecryptedSmtpUsername();
                        string userSmtpPassword = userSettings.GetDecryptedSmtpPassword();

                        // If no password is passed and the username hasn't changed,
                        // use the password from the saved settings instead
                        if (string.IsNullOrWhiteSpace(userSmtpPassword))
                        {
                            User user = authorizationManager.CurrentUser;
                            // Compares SmtpUsername as supplied and as stored, while the send
                            // below uses the decrypted username.
                            if (userSettings.SmtpUsername == user.SmtpUsername)
                            {
                                userSmtpPassword = new SmtpSettings(
                                    user.SmtpFrom,
                                    user.SmtpUsername,
                                    user.SmtpPassword
                                ).GetDecryptedSmtpPassword();
                            }
                        }

                        // The server settings come from the caller's arguments, so settings that
                        // have not been saved yet can be tried.
                        var smtpMailer = new SmtpMailer(serviceSettings.Server,
                                                        serviceSettings.Port,
                                                        serviceSettings.SendTimeout,
                                                        serviceSettings.UseSsl);

                        IEnumerable<EmailAddress> emailAddresses = jetEntities.GetEmailAddresses(to);
                        User userModel = jetEntities.UserEntities.Where(u => u.EmailAddress == userSmtpFrom).FirstOrDefault();
                        var emailAddressFrom = new EmailAddress(userModel?.FullName ?? userModel?.Name ?? String.Empty, userSmtpFrom);

                        MessageInfo message = new MessageInfo(emailAddresses, emailAddressFrom, subject, body);

                        if (string.IsNullOrEmpty(userSmtpUsername))
                        {
                            smtpMailer.Send(message);
                        }
                        else
                        {
                            smtpMailer.Send(message, new NetworkCredential(userSmtpUsername, userSmtpPassword));
                        }

                        return true;
                    }
                    catch (Exception ex)
                    {
                        ServiceLogger.LogException(ex, ClassName, "SendTestSmtpEmail");
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// Read a folder (aka a collection of reports and subfolders), as well as contents
        /// </summary>
        /// <param name="id">Unique Id of the folder to retrieve, if this value is null, the root folder will be retrieved and the return
        /// value will be a container for the report objects in this folder instance and all subfolders
        /// </param>
        /// <param name="isAdmin">Should the user be validated as admin and load root folder reports as all</param>
        /// <param name="recursive">Indicates whether the entire folder structure should be returned or just the object identified by Id</param>
        /// <returns>A list of reports and subfolders see <see cref="Folder"/></returns>
        public Folder ReadFolder(Guid? id = null, bool isAdmin = false, bool recursive = true)
        {
            using (new TraceActivity("ReadFolder", ClassName, "ReadFolder", "Folder ID: {0}", id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    // isAdmin requires CanViewAllReports and then skips the per-report access
                    // check.
                    if (isAdmin && !authorizationManager.ToIdentity().CanViewAllReports())
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    List<Report> reportsCollection = new List<Report>();
                    // The report list is built only for non-recursive reads. A recursive read
                    // passes an empty list to ToModel.
                    if (!recursive)
                    {
                        // Building reports collection for query.
                        jetEntities.Reports.ForEach(r =>
                        {
                            // Check if current user owns the report or permission is "Read-Only" and isn't admin.
                            if (isAdmin || authorizationManager.UserHasAccess(r))
                            {
                                // Only reports whose current version is Ready or Incompatible are
                                // listed.
                                if (IsCurrentVersionAvailable(r))
                                {
                                    reportsCollection.Add(r);
                                }
                            }
                        });
                    }

                    // Query available reports and subfolders.
                    FolderEntity folder;
                    bool rootFolder = !id.HasValue;
                    // With no id, a synthetic root folder with a fresh Guid is created, and
                    // top-level folders and unfiled reports are pointed at it in memory. No
                    // SaveChanges follows, so these tracked changes are dropped with the context.
                    if (rootFolder)
                    {
                        Guid folderGuid = Guid.NewGuid();
                        folder = new FolderEntity {Id = folderGuid, Name = folderGuid.ToString()};

                        foreach (FolderEntity folderEntity in jetEntities.FolderEntities.Where(
                            f => f.ParentId == null))
                        {
                            folderEntity.ParentId = folderGuid;
                        }

                        foreach (Report reportEntity in jetEntities.Reports.Where(r => r.FolderId == null))
                        {
                            reportEntity.FolderId = folderGuid;
                        }
                    }
                    else
                    {
                        folder = jetEntities.FolderEntities.Find(id.Value);
                        // An unknown folder id gives FolderNotFoundFault.
                        if (folder == null) throw new FaultException<FolderNotFoundFault>(new FolderNotFoundFault());
                    }

                    return folder.ToModel(jetEntities, authorizationManager, jetEntities.FolderEntities, reportsCollection, rootFolder, recursive);
                }
            }
        }

        public void MoveItem(MoveItemContext context)
        {
            using (new TraceActivity("MoveItem", ClassName, "MoveItem",
                                     "New Parent Folder ID: {0}, FolderIds: {1}, ReportIds: {2}",
                                     context.NewParentFolderId,
                                     context.FolderIds.Join(", "),
                                     context.ReportIds.Join(", ")))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;
                    Identity userIdentity = authorizationManager.ToIdentity();
                    
                    // The Folders web permission is needed only when folders are being moved.
                    // Report moves rely on the ownership check below.
                    if (!userIdentity.HasWebPermission(PermissionType.Folders) && context.FolderIds.Any())
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    // A null destination means the root. A non-null destination must exist.
                    if (context.NewParentFolderId != null && jetEntities.FolderEntities.Find(context.NewParentFolderId) == null)
                    {
                        throw new FaultException<FolderNotFoundFault>(new FolderNotFoundFault());
                    }

                    // Moving a folder into itself is rejected here. Deeper cycles are caught by
                    // the descendant check below.
                    if (context.NewParentFolderId != null && context.FolderIds.Contains((Guid) context.NewParentFolderId))
                    {
                        throw new FaultException<InvalidMoveOperationFault>(new InvalidMoveOperationFault());
                    }

                    //Check all the reports
                    var reports = new List<Report>();

                    // Every check runs before any change, so a fault leaves every item where it
                    // was.
                    foreach (Guid reportId in context.ReportIds)
                    {
                        Report reportEntity = jetEntities.Reports.Find(reportId);
                        if (reportEntity == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

                        if (userIdentity.SecurityLevel != SecurityLevel.Admin)
                        {
                            if (reportEntity.Owner?.Id != user.Id)
                            {
                                throw new FaultException<ReportOwnershipRequiredFault>(new ReportOwnershipRequiredFault());
                            }
                        }

                        // Check for two reports of the same name in the same folder.
                        bool nameConflict = reportEntity.Owner
                                                        .OwnedReports.Where(r => r.FolderId == context.NewParentFolderId &&
                                                                                 !(r.CurrentVersion().Status == (short) ReportVersionStatus.Incompatible))
                                                        .Any(r => r.Id != reportEntity.Id &&
                                                                  r.Name.Equals(reportEntity.Name, StringComparison.CurrentCultureIgnoreCase));
                        // A report conflicts with another report of its owner in the destination
                        // that has the same name, ignoring case, unless that report's current
                        // version is Incompatible.
                        if (nameConflict)
                        {
                            throw new FaultException<ReportNameConflictFault>(new ReportNameConflictFault(reportEntity.Name));
                        }

                        reports.Add(reportEntity);
                    }

                    // Check all the folders
                    var folders = new List<FolderEntity>();

                    foreach (Guid folderId in context.FolderIds)
                    {
                        FolderEntity folderEntity = jetEntities.FolderEntities.Find(folderId);
                        if (folderEntity == null) throw new FaultException<FolderNotFoundFault>(new FolderNotFoundFault());

                        folders.Add(folderEntity);
                    }

                    //ensure no child or other folder with that name exists
                    foreach (FolderEntity destinationFolder in jetEntities.FolderEntities.Where(f => f.ParentId == context.NewParentFolderId))
                    {
                        // A moved folder may not share a name, ignoring case, with any folder
                        // already in the destination.
                        if (folders.Any(movedFolder => destinationFolder.Name.Equals(movedFolder.Name, StringComparison.CurrentCultureIgnoreCase)))
                        {
                            throw new FaultException<FolderNameConflictFault>(new FolderNameConflictFault(destinationFolder.Name));
                        }
                    }

                    //ensure a parent folder is not moved into one of its own descendants
                    foreach (FolderEntity folderEntity in folders)
                    {
                        // Collects all descendants of each moved folder from the full folder list.
                        // If the destination is among them, the move would form a cycle.
                        if (folderEntity.GetChildFolderEntities(new List<FolderEntity>(), jetEntities.FolderEntities.ToList())
                                        .Any(child => child.Id == context.NewParentFolderId))
                        {
                            throw new FaultException<InvalidMoveOperationFault>(new InvalidMoveOperationFault());
                        }
                    }

                    //OK do the moves
                    folders.ForEach(f => f.ParentId = context.NewParentFolderId);
                    // Parent and folder ids are reassigned only after every check has passed, then
                    // committed by one save.
                    reports.ForEach(r => r.FolderId = context.NewParentFolderId);

                    jetEntities.SaveChanges();
                }
            }
        }


        /// <summary>
        /// Search folder reports and subfolders.
        /// </summary>
        /// <param name="search">The search keyword.</param>
        /// <param name="searchAllReports">Control access to reports across users</param>
        /// <returns>Virtual Root folder with reports and folders that match search keyword inside.</returns>
        public Folder SearchFolders(string search, bool searchAllReports = false)
        {
            using (new TraceActivity("SearchFolders", ClassName, "SearchFolders", "Search: {0}", search))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    // Create fake root folder object.
                    Guid searchFolderId = Guid.NewGuid();
                    // Results are wrapped in a synthetic root folder with a fresh Guid that exists
                    // only in memory.
                    var folder = new FolderEntity {Id = searchFolderId, Name = searchFolderId.ToString()};

                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    if (searchAllReports && !authorizationManager.ToIdentity().CanViewAllReports())
                    {
                        throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                    }

                    var reports = new List<Report>();
                    var subFolders = new List<FolderEntity>();

                    // A blank search returns the empty synthetic folder.
                    if (!String.IsNullOrWhiteSpace(search))
                    {
                        // Search reports first.
                        foreach (SearchResult<Guid> result in SearchManager.Search(jetEntities.Reports, search))
                        {
                            var report = result.Result as Report;
                            if (report != null)
                            {
                                // Unless searchAllReports is set, reports the caller cannot access
                                // are skipped. Reports whose current version is not Ready or
                                // Incompatible are always skipped.
                                if (!searchAllReports && !authorizationManager.UserHasAccess(report))
                                {
                                    continue;
                                }

                                if (!IsCurrentVersionAvailable(report))
                                {
                                    continue;
                                }

                                // Matches are pointed at the synthetic folder in memory only; this
                                // method never calls SaveChanges.
                                report.FolderId = searchFolderId;
                                reports.Add(report);
                            }
                        }

                        // Search subfolders then.
                        foreach (SearchResult<Guid> result in SearchManager.Search(jetEntities.FolderEntities, search))
                        {
                            var folderEntity = result.Result as FolderEntity;
                            if (folderEntity != null)
                            {
                                folderEntity.ParentId = searchFolderId;
                                subFolders.Add(folderEntity);
                            }
                        }
                    }

                    return folder.ToModel(jetEntities, authorizationManager, subFolders, reports, true, false);
                }
            }
        }

        /// <summary>
        /// Enables or disables scheduled tasks. Each task must exist and be owned by the caller
        /// unless the caller is an admin. Each is rescheduled from its updated model, and only
        /// enabled tasks store the computed next run time while disabled ones keep null. A fault on
        /// any id aborts before SaveChanges.
        /// </summary>
        public void ToggleScheduledTasksEnabled(long[] ids, bool enabling)
        {
            using (new TraceActivity("ToggleScheduledTasksEnabled", ClassName, "ToggleScheduledTasksEnabled",
                                     "Scheduled Task IDs: {0}, Enabling: {1}", ids.Join(", "), enabling))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);

                    foreach (long id in ids)
                    {
                        ScheduledTaskEntity taskEntity = jetEntities.ScheduledTaskEntities.Find(id);
                        if (taskEntity == null)
                        {
                            throw new FaultException<ScheduledTaskNotFoundFault>(new ScheduledTaskNotFoundFault {});
                        }

                        ValidateScheduledTaskOwnershipPermissions(taskEntity, authorizationManager.CurrentUser);

                        // With new values for enabled, get the next run time and set it.
                        taskEntity.Enabled = enabling;
                        // NextRunTime is cleared before the model is built, so the model passed to
                        // the scheduler does not carry the old value.
                        taskEntity.NextRunTime = null;
                        ScheduledTask scheduledTask = taskEntity.ToModel(jetEntities, authorizationManager);
                        scheduledTask = ScheduledEventMaster.ScheduleEvent(scheduledTask, ScheduledTaskJob.BuildJob(scheduledTask));

                        if (enabling)
                        {
                            taskEntity.NextRunTime = scheduledTask.NextRunTime;
                        }
                    }

                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// On a user's first call since the service process started, restarts conversions for that
        /// user's versions left Uploaded or Processing without a queued task, then records the
        /// login time. Process StartTime and DateTime.Now are both local times, so the comparison
        /// holds only while LastLoginDate stays in local time.
        /// </summary>
        public void RestartConversionTasks()
        {
            using (new TraceActivity("RestartConversionTasks", ClassName, "RestartConversionTasks"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    var startTime = Process.GetCurrentProcess().StartTime;
                    // Example: with the process started at 09:00, a last login at 08:30 restarts
                    // conversions, while a last login at 09:15 skips them. No recorded login also
                    // restarts them.
                    if (!user.LastLoginDate.HasValue || user.LastLoginDate.Value < startTime)
                    {
                        foreach (ReportVersion newVersion in from rv in user.ReportVersions
                                                             where rv.Status == (int) ReportVersionStatus.Uploaded || rv.Status == (int) ReportVersionStatus.Processing
                                                             where !TaskManager.ContainsTask(rv.Id, TaskType.Conversion)
                                                             select rv)
                        {
                            Report report =
                                jetEntities.Reports.First(r => r.Id == newVersion.Report.Id);
                            int lcid = (GetReportCulture() ?? EnvironmentUtility.CurrentOSCulture).LCID;
                            DataSourceSettings[] allDataSourceConnectionStrings = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal);

                            var args = new NimbusApplicationArgs(
                                lcid,
                                newVersion.Report.DataSource?.Name ?? string.Empty,
                                report.Company,
                                allDataSourceConnectionStrings,
                                newVersion.ReportVersionTemplate.Template,
                                newVersion.Report.Id,
                                null,
                                ".",
                                JetServicesSettings.Instance.PipeClientTimeout,
                                SoapDispatchContext.Current.SessionId,
                                user.CeipOptIn ?? false,
                                user.Uuid,
                                null,
                                -1,
                                false,
                                ServiceSettings.Instance["JetHubUrl"],
                                true);

                            // Uses StartTask rather than the blocking runner used elsewhere, so
                            // this call does not wait for the conversions.
                            TaskManager.StartTask(new ReportConversionTask(newVersion.Id, args));
                        }
                    }

                    // The login time is updated whether or not any conversion was restarted.
                    user.LastLoginDate = DateTime.Now;
                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Stores the caller's report open type as its integer enum value.
        /// </summary>
        public void SaveGeneralSettings(GeneralSettings settings)
        {
            using (new TraceActivity("SaveGeneralSettings", ClassName, "SaveGeneralSettings", "Report Open Type: {0}", settings.ReportOpenType))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    authorizationManager.CurrentUser.ReportOpenType = (int)settings.ReportOpenType;
                    jetEntities.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Reads the caller's stored report open type and casts the integer back to ReportOpenType.
        /// </summary>
        public GeneralSettings ReadGeneralSettings()
        {
            using (new TraceActivity("ReadGeneralSettings", ClassName, "ReadGeneralSettings"))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    return new GeneralSettings((ReportOpenType)authorizationManager.CurrentUser.ReportOpenType);
                }
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Merges option values into the user's stored defaults. An existing stored value is
        /// overwritten. A new value is added only when the option belongs to this version, so
        /// unknown option ids are ignored.
        /// </summary>
        private void UpdateUserDefaultReportOptions(User user, ReportVersion reportVersion, IEnumerable<ReportOption> options)
        {
            foreach (ReportOption option in options)
            {
                UserReportOption existing = user.UserReportOptions.FirstOrDefault(o => o.OptionId == option.Id);
                if (existing != null)
                {
                    existing.Value = option.Value;
                }
                else if (reportVersion.Options.Any(o => o.Id == option.Id))
                {
                    user.UserReportOptions.Add(new UserReportOption { OptionId = option.Id, Value = option.Value });
                }
            }
        }

        /// <summary>
        /// Replaces a task's stored option values with the given collection. An empty collection
        /// leaves the task with none.
        /// </summary>
        private void UpdateScheduledTaskReportOptions(Collection<ReportOption> reportOptions, ScheduledTaskEntity taskEntity)
        {
            taskEntity.ScheduledTaskReportOptions.Clear();
            foreach (ReportOption option in reportOptions)
            {
                taskEntity.ScheduledTaskReportOptions.Add(
                    new ScheduledTaskReportOption { OptionId = option.Id, Value = option.Value });
            }
        }

        /// <summary>
        /// Shared by RunReport and the public RunReportVersion. It checks report and data source
        /// access and optionally updates the caller's default options. It then saves a Started run
        /// record with empty output and starts a RunReportTask for it. The defaults and the run are
        /// saved together, and the task starts only after the save gives the run its id.
        /// </summary>
        private void RunReportVersion(JetServiceEntities entities, Report report, ReportVersion reportVersion, IEnumerable<ReportOption> options, bool updateDefaultOptions, bool runWithLogging)
        {
            // Locates the existing user and report, and also validates that the user has permission to execute the report
            var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), entities);
            User user = authorizationManager.CurrentUser;
            ValidateReportAuthorization(report, authorizationManager);
            ValidateCurrentUserDataSourceAccess(entities, report, authorizationManager);

            // Update default report option values if required
            if (updateDefaultOptions)
            {
                UpdateUserDefaultReportOptions(user, reportVersion, options);
            }

            // Create a new run history record
            var newRun = new ReportRun {
                ReportVersionId = reportVersion.Id,
                Status = (short) ReportStatus.Started,
                UserId = user.Id,
                Runtime = DateTime.UtcNow,
                Logged = runWithLogging,
                ReportRunOutput = new ReportRunOutput()
            };

            DataSourceSettings[] dss = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal);
            reportVersion.ReportRuns.Add(newRun);
            // This save commits both the new run and any default-option changes made above.
            entities.SaveChanges();

            bool refreshAll;
            // A missing or non-boolean RefreshPivotTables setting means refresh everything.
            if (!Boolean.TryParse(ServiceSettings.Instance["RefreshPivotTables"], out refreshAll))
            {
                refreshAll = true;
            }

            // Send of the whole request to a different thread
            TaskManager.StartTask(new RunReportTask(
                newRun.Id, 
                user.Id,
                user.Uuid, 
                SoapDispatchContext.Current.SessionId, 
                JetServicesSettings.Instance.PipeClientTimeout, 
                ServiceSettings.Instance["ServiceTierHost"], 
                Int32.Parse(ServiceSettings.Instance["HttpsPort"]),
                ServiceSettings.Instance["JetHubUrl"],
                (GetActivationToken(user)?.BudgetingLicenseNumbers.Count ?? 0) > 0,
                refreshAll,
                dss, 
                GetReportCulture(),
                options,
                runWithLogging,
                false));
        }

        /// <summary>
        /// Returns the client's culture from the SOAP dispatch context, or null when the LCID is 0.
        /// For example, 1033 gives en-US. Callers fall back to the OS culture on null.
        /// </summary>
        private CultureInfo GetReportCulture()
        {
            int clientCulture = SoapDispatchContext.Current.ClientCultureLcid;
            if (clientCulture == 0)
            {
                return null;
            }

            return CultureInfo.GetCultureInfo(clientCulture);
        }

        /// <summary>
        /// Culture name such as en-US, or null when no client culture is set.
        /// </summary>
        private string GetReportCultureName()
        {
            return GetReportCulture()?.Name;
        }

        /// <summary>
        /// Throws ReportOwnershipRequiredFault unless the report has an owner whose id matches the
        /// user. Admins receive no exemption here.
        /// </summary>
        private void ValidateIsReportOwner(Report reportEntity, User userEntity)
        {
            if (reportEntity.Owner == null || reportEntity.Owner.Id != userEntity.Id)
            {
                throw new FaultException<ReportOwnershipRequiredFault>(new ReportOwnershipRequiredFault());
            }
        }

        /// <summary>
        /// Admins pass. Other users must be the recorded owner, and a task with no owner fails for
        /// them.
        /// </summary>
        private void ValidateScheduledTaskOwnershipPermissions(ScheduledTaskEntity taskEntity, User userEntity)
        {
            bool isAdmin = (userEntity.Type == (int) SecurityLevel.Admin);

            if (!isAdmin)
            {
                // Checking whether current user is an owner of the scheduled task.
                if (taskEntity.OwnerId == null || taskEntity.OwnerId != userEntity.Id)
                {
                    throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
                }
            }
        }

        /// <summary>
        /// Loads the report's data source by id and throws DataSourceNotFoundFault carrying that id
        /// when it is absent. It then throws InsufficientDataSourcePermissionFault naming the
        /// source when the caller lacks access.
        /// </summary>
        private void ValidateCurrentUserDataSourceAccess(JetServiceEntities entities, Report reportEntity, AuthorizationManager authorizationManager)
        {
            var dataSource = entities.DataSources.Where(ds => ds.Id.Equals(reportEntity.DataSourceId)).FirstOrDefault();
            if (dataSource == null)
            {
                throw new FaultException<DataSourceNotFoundFault>(new DataSourceNotFoundFault(reportEntity.DataSourceId));
            }

            if (!authorizationManager.UserHasAccess(dataSource))
            {
                throw new FaultException<InsufficientDataSourcePermissionFault>(
                    new InsufficientDataSourcePermissionFault(reportEntity.DataSource.Name));
            }
        }

        /// <summary>
        /// Turns a failed UserHasAccess check on the report into InadequatePrivilegesFault.
        /// </summary>
        private void ValidateReportAuthorization(Report reportEntity, AuthorizationManager manager)
        {
            if (!manager.UserHasAccess(reportEntity))
            {
                throw new FaultException<InadequatePrivilegesFault>(new InadequatePrivilegesFault());
            }
        }

        /// <summary>
        /// Depth-first: each child's own children are removed before the child, so the deepest
        /// folders are marked first. Removals are only marked in the context and take effect on the
        /// caller's SaveChanges.
        /// </summary>
        private void RemoveChildFolderEntities(JetServiceEntities entities, Guid parentFolderId)
        {
            entities.FolderEntities.Where(f => f.ParentId == parentFolderId).ForEach(f =>
                {
                    RemoveChildFolderEntities(entities, f.Id);

                    entities.FolderEntities.Remove(f);
                });
        }

        /// <summary>
        /// A null CeipOptIn is sent as opted out.
        /// </summary>
        private void SendSystemInfoToAnalytics(User user)
        {
            ServiceAnalyticsManager.Instance.LogSystemInfo(user.CeipUserId, user.CeipOptIn ?? false);
        }

        /// <summary>
        /// Decodes the stored activation token bytes as UTF-16 text and parses them. Any failure,
        /// including null bytes, yields null.
        /// </summary>
        private ActivationToken GetActivationToken(User user)
        {
            try
            {
                return ActivationToken.Parse(Encoding.Unicode.GetString(user.ActivationToken));
            }
            catch {}

            return null;
        }

        /// <summary>
        /// Resolves a web-portal re-upload for the report being edited. If no same-name report
        /// exists in the owner's folder, the upload becomes New. The new version takes the edited
        /// report's current template, and the entity gets a fresh id and the edited description.
        /// Overwrite returns the conflicting report after an ownership check and conversion cancel,
        /// numbered one above its current version. Rename gives the new entity a unique name.
        /// Context data source and company go on the returned entity.
        /// </summary>
        private Report ProcessNameConflict(JetServiceEntities entities, Report reportEntity, ReportVersion newVersion, ReportUploadContext context, AuthorizationManager authorizationManager)
        {
            User user = reportEntity.Owner;
            // Matching trims the stored name, ignores case ordinally and takes the first hit.
            Report conflictReport = FindUserPotentialConflictReportsInFolder(user, reportEntity.FolderId).FirstOrDefault(r => r.Name.Trim().Equals(reportEntity.Name, StringComparison.OrdinalIgnoreCase));

            if (conflictReport == null)
            {
                // No conflicting report was found, so the report is added as a new one.
                context.ReportUploadType = ReportUploadType.New;
            }
            else
            {
                ValidateCurrentUserDataSourceAccess(entities, conflictReport, authorizationManager);
            }

            // Get current editing report.
            Report currentEditingReport = authorizationManager.CurrentUser.OwnedReports.FirstOrDefault(r => r.Id == reportEntity.Id);
            // The edited report must be among the caller's owned reports; otherwise
            // ReportNotFoundFault is thrown.
            if (currentEditingReport == null) throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());

            newVersion.ReportVersionTemplate = new ReportVersionTemplate {
                Template = currentEditingReport.CurrentVersion().ReportVersionTemplate.Template
            };
            // A fresh id keeps the returned entity separate from the edited report, which the
            // caller deletes afterwards.
            reportEntity.Id = Guid.NewGuid();
            reportEntity.Description = currentEditingReport.Description;
            if (context.ReportUploadType == ReportUploadType.Overwrite)
            {
                ValidateIsReportOwner(conflictReport, user);

                //if conflict report is converting, cancel task
                if (IsConverting(conflictReport, out ReportVersion reportVersion))
                {
                    if (TaskManager.ContainsTask(reportVersion.Id, TaskType.Conversion))
                    {
                        TaskManager.CancelTask(reportVersion.Id, TaskType.Conversion);
                    }
                }

                // Example: a conflicting report at version 3 gives the new version the number 4.
                newVersion.Version = conflictReport.CurrentVersion().Version + 1;
                // Update description if not empty.
                if (!string.IsNullOrEmpty(currentEditingReport.Description))
                {
                    conflictReport.Description = currentEditingReport.Description;
                }

                reportEntity = conflictReport;
            }
            else if (context.ReportUploadType == ReportUploadType.Rename)
            {
                // Get all non-deleted reports to check for name conflicts.
                List<string> userReportNames = FindUserPotentialConflictReportsInFolder(user, reportEntity.FolderId).Select(r => r.Name).ToList();

                // Rename checks against every potential-conflict name in the folder.
                // UniquefyReportName shows how the suffix grows.
                reportEntity.Name = UniquefyReportName(reportEntity.Name, userReportNames);
            }

            // Updating data source and company.
            reportEntity.DataSource = authorizationManager.GetDataSource(context.DataSourceId.Value);
            reportEntity.Company = context.Company;

            return reportEntity;
        }

        /// <summary>
        /// Chooses the upload data source. It takes the user's own default when set, else the
        /// accessible source marked IsDefault, else the first accessible source. When no accessible
        /// source exists, it raises UserHasNoDataSourcesFault.
        /// </summary>
        private DataSource GetUserDefaultDataSource(JetServiceEntities entities, AuthorizationManager authorizationManager)
        {
            DataSource dataSource = null;
            User user = authorizationManager.CurrentUser;

            if (user.DefaultDataSource != null)
            {
                dataSource = user.DefaultDataSource;
            }
            else
            {
                DataSourceSettings dataSourceSettings = null;

                var dss = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal)
                    .Select(d => d.Decrypt()).ToList();

                if (dss != null)
                {
                    dataSourceSettings = dss.FirstOrDefault(d => d.IsDefault);
                }

                if (dataSourceSettings == null)
                {
                    dataSourceSettings = dss.FirstOrDefault();
                }

                if (dataSourceSettings == null)
                {
                    throw new FaultException<UserHasNoDataSourcesFault>(new UserHasNoDataSourcesFault());
                }

                dataSource = authorizationManager.GetDataSource(dataSourceSettings.Id.Value);
            }

            return dataSource;
        }

        /// <summary>
        /// Returns reports owned by or shared with the user in the given folder, where null means
        /// root, that can clash by name: the current version is Ready or Incompatible, or some
        /// version is still Uploaded. The result is deferred, so each enumeration runs the filter
        /// again.
        /// </summary>
        private IEnumerable<Report> FindUserPotentialConflictReportsInFolder(User user, Guid? parentFolderId)
        {
            return user.OwnedReports.Union(user.SharedReports)
                       .Where(r => r.FolderId == parentFolderId && IsPotentialNameConflict(r));
        }

        /// <summary>
        /// Finds a potential conflict in the folder with the same trimmed, case-insensitive name
        /// that still has an Uploaded version, and returns that version. Otherwise it returns false
        /// and null.
        /// </summary>
        private bool TryFindExistingUploadingNameConflict(User user, Guid? parentFolderId, string reportName, out ReportVersion reportVersion)
        {
            reportVersion = null;
            foreach (Report report in FindUserPotentialConflictReportsInFolder(user, parentFolderId).Where(r => r.Name.Trim().Equals(reportName.Trim(), StringComparison.OrdinalIgnoreCase)))
            {
                if (IsConverting(report, out reportVersion))
                {
                    return true;
                }
            }
            
            return false;
        }

        /// <summary>
        /// True when the user owns a report in the folder with the same trimmed, case-insensitive
        /// name whose current version is marked NameConflict.
        /// </summary>
        private bool HasExistingUploadNameConflict(User user, Guid? parentFolderId, string reportName)
        {
            return user.OwnedReports.Where(r => r.FolderId == parentFolderId).Any(r => r.CurrentVersion().Status == (int)ReportVersionStatus.NameConflict
                    && r.Name.Trim().Equals(reportName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// True when any potential conflict in the folder has the same trimmed name, ignoring case
        /// ordinally.
        /// </summary>
        private bool HasExistingReportNameConflict(User user, Guid? parentFolderId, string reportName)
        {
            return FindUserPotentialConflictReportsInFolder(user, parentFolderId).Any(
                    r => r.Name.Trim().Equals(reportName.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Validates an uploaded file name. No base name, or an extension other than .xlsx in any
        /// case, clears the template, sets AbortedValidation and records the serialized exception.
        /// "Budget.XLSX" passes, ".xlsx" fails for the missing name, and "Budget.xls" fails as
        /// unsupported. The lower-cased extension, cut to 50 characters, is always stored.
        /// </summary>
        private void ValidateUploadedFileNameAndExtension(ReportVersion reportVersionEntity, string name)
        {
            string justName = Path.GetFileNameWithoutExtension(name);
            if (string.IsNullOrWhiteSpace(justName))
                justName = String.Empty;

            string extension = Path.GetExtension(name);
            if (string.IsNullOrWhiteSpace(extension))
                extension = String.Empty;

            extension = extension.ToLower();

            if (justName.Equals(String.Empty))
            {
                // There was no name submitted with the report
                reportVersionEntity.ReportVersionTemplate.Template = null; // Don't waste space on storing the template
                reportVersionEntity.Status = (short)ReportVersionStatus.AbortedValidation;
                reportVersionEntity.ExceptionInfo = new MissingFileNameException().Serialize().ToString();
            }
            else if (extension != ".xlsx")
            {
                // Currently we only allow strict Excel 2007 compatibility
                reportVersionEntity.ReportVersionTemplate.Template = null; // Don't waste space on storing the template
                reportVersionEntity.Status = (short)ReportVersionStatus.AbortedValidation;
                reportVersionEntity.ExceptionInfo = new UnsupportedReportUploadFileTypeException(extension).Serialize().ToString();
            }

            reportVersionEntity.FileExtension = new string(extension.ToLower().Take(50).ToArray());
        }


        /// <summary>
        /// Appends " (1)" until no existing name matches after trimming and ignoring case. For
        /// example, "Sales" with "Sales" and "Sales (1)" already taken becomes "Sales (1) (1)". A
        /// name with no match is returned unchanged.
        /// </summary>
        private string UniquefyReportName(string reportName, List<string> usersReportNames)
        {
            if (!usersReportNames.Any(name => name.Trim().Equals(reportName.Trim(), StringComparison.OrdinalIgnoreCase)))
                return reportName;

            bool isUnique = false;
            while (!isUnique)
            {
                reportName += " (1)";
                isUnique = !usersReportNames.Any(name => name.Trim().Equals(reportName.Trim(), StringComparison.OrdinalIgnoreCase));
            }
            return reportName;
        }

        /// <summary>
        /// Add-in upload. It requires at least one accessible data source and fills in a default
        /// data source and company when none is given. It then appends a new Uploaded version to a
        /// new, renamed or overwritten report. An existing edited report whose name clashes is
        /// forced to Overwrite unless Rename was requested. After one save, conversion of the new
        /// version starts in the background.
        /// </summary>
        private void UploadReportAddIn(ReportUploadContext context)
        {
            using (new TraceActivity("UploadReport", ClassName, "UploadReport", "Report ID: {0}", context.Id))
            {
                // No transaction can be set up here because we will create sub-transactions when calling the "conversion" service.
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;
                    var reportEntity = jetEntities.Reports.Find(context.Id);

                    // Check if user has access to data sources.
                    if (!authorizationManager.AnyDataSources(null))
                    {
                        throw new FaultException<UserHasNoDataSourcesFault>(new UserHasNoDataSourcesFault());
                    }

                    // Also, check if there is a need to
                    //   I) set default datasource
                    //   II) force name conflict.

                    if (context.DataSourceId == null)
                    {
                        DataSource dataSource = GetUserDefaultDataSource(jetEntities, authorizationManager);
                        // The company comes from the chosen data source's DefaultCompany.
                        context.DataSourceId = dataSource.Id;
                        var defaultDataSource = DataSourceInfo.Create(dataSource.ToModel(user, null));
                        context.Company = (string) defaultDataSource.DefaultCompany;
                    }

                    ReportVersion newVersion;
                    Report newlyCreatedReport;
                    List<Report> existingReports;
                    Report existingReport;

                    // The trimmed name is used for every comparison and is the name stored.
                    context.Name = context.Name.Trim();

                    newVersion = new ReportVersion {
                        Publisher = user,
                        PublishTime = DateTime.UtcNow,
                        Status = (short)ReportVersionStatus.Uploaded,
                        ExceptionInfo = null,
                        ReportVersionTemplate = new ReportVersionTemplate {
                            Template = context.Template 
                        },
                        Version = 1,
                        FileExtension = ".xlsx"
                    };

                    newlyCreatedReport = new Report {
                        Id = Guid.NewGuid(),
                        Name = context.Name,
                        Description = context.Description,
                        Owner = user,
                        FolderId = context.ParentFolderId
                    }; 

                    // Candidates are reports in the same folder that have no versions at all or
                    // that are potential name conflicts.
                    existingReports = user.OwnedReports.Union(user.SharedReports).Where(r => r.FolderId == context.ParentFolderId && (r.Versions.Count == 0 || IsPotentialNameConflict(r))).ToList();
                    existingReport = existingReports.FirstOrDefault(r => r.Name.Trim().Equals(context.Name.Trim(), StringComparison.OrdinalIgnoreCase));

                    // A context.Id found in the database plus a same-name report means the upload
                    // updates a report, so Overwrite is forced unless Rename was requested.
                    if (reportEntity != null && context.ReportUploadType != ReportUploadType.Rename && existingReport != null)
                    {
                        // Overwrite existing reports when updating them, unless rename is requested
                        context.ReportUploadType = ReportUploadType.Overwrite;
                    }

                    if (context.ReportUploadType == ReportUploadType.New)
                    {
                        reportEntity = newlyCreatedReport;
                        reportEntity.DataSource = authorizationManager.GetDataSource(context.DataSourceId.Value);
                        reportEntity.Company = context.Company;
                        jetEntities.Reports.Add(reportEntity);
                    }
                    else if (context.ReportUploadType == ReportUploadType.Overwrite)
                    {
                        if (existingReport == null)
                        {
                            throw new FaultException<ReportNotFoundFault>(new ReportNotFoundFault());
                        }

                        ValidateIsReportOwner(existingReport, user);

                        reportEntity = existingReport;

                        //if existing report is converting, cancel task and set version number to +1
                        ReportVersion existingConflictingReportVersion;
                        // Any conversion still running for a same-name Uploaded version is
                        // cancelled before the new version is added.
                        if (TryFindExistingUploadingNameConflict(user, context.ParentFolderId, context.Name, out existingConflictingReportVersion) && 
                            TaskManager.ContainsTask(existingConflictingReportVersion.Id, TaskType.Conversion))
                        {
                            TaskManager.CancelTask(existingConflictingReportVersion.Id, TaskType.Conversion);
                        }

                        // The new version number is one above the highest existing one, and
                        // DefaultIfEmpty makes a report with no versions start at 1. For example,
                        // versions 1, 2 and 3 give 4.
                        newVersion.Version = reportEntity.Versions.Select(v => v.Version).DefaultIfEmpty().Max() + 1;

                        // Update data source and company.
                        reportEntity.DataSource = authorizationManager.GetDataSource(context.DataSourceId.Value);
                        reportEntity.Company = context.Company;

                        // Access is checked against the data source just assigned from the
                        // context.
                        ValidateCurrentUserDataSourceAccess(jetEntities, reportEntity, authorizationManager);

                        reportEntity.Name = context.Name;
                    }
                    else if (context.ReportUploadType == ReportUploadType.Rename)
                    {
                        reportEntity = newlyCreatedReport;
                        reportEntity.Name = UniquefyReportName(reportEntity.Name, existingReports.Select(r => r.Name).ToList());
                        reportEntity.DataSource = authorizationManager.GetDataSource(context.DataSourceId.Value);
                        reportEntity.Company = context.Company;
                        jetEntities.Reports.Add(reportEntity);
                    }

                    // Update report description
                    reportEntity.Description = context.Description;

                    // Append new version to existing or newly created report.
                    reportEntity.Versions.Add(newVersion);

                    // The uploader becomes the owner in every branch.
                    reportEntity.Owner = user;

                    // Saved before conversion, because newVersion.Id and newVersion.Report are
                    // read for the conversion arguments below.
                    jetEntities.SaveChanges();

                    // Start conversion.
                    int lcid = (GetReportCulture() ?? EnvironmentUtility.CurrentOSCulture).LCID;
                    DataSourceSettings[] allDataSourceConnectionStrings = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal);

                    var args = new NimbusApplicationArgs(
                        lcid,
                        newVersion.Report.DataSource?.Name ?? string.Empty,
                        reportEntity.Company,
                        allDataSourceConnectionStrings,
                        newVersion.ReportVersionTemplate.Template,
                        newVersion.Report.Id,
                        null,
                        ".",
                        JetServicesSettings.Instance.PipeClientTimeout,
                        SoapDispatchContext.Current.SessionId,
                        user.CeipOptIn ?? false,
                        user.Uuid,
                        null,
                        -1,
                        false,
                        ServiceSettings.Instance["JetHubUrl"],
                        true);

                    TaskManager.StartTask(new ReportConversionTask(newVersion.Id, args));
                }
            }

        }

        /// <summary>
        /// Web-portal upload. It creates a report with the context id and a version 1 holding the
        /// uploaded bytes, validates the file name, and branches on upload type. New marks a
        /// same-name clash as NameConflict, so that version is not converted. Rename and Overwrite
        /// go through ProcessNameConflict and then delete the edited report. Only versions still
        /// Uploaded afterwards are converted.
        /// </summary>
        private void UploadReportWebPortal(ReportUploadContext context)
        {
            using (new TraceActivity("UploadReport", ClassName, "UploadReport", "Report ID: {0}", context.Id))
            {
                using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
                {
                    var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                    User user = authorizationManager.CurrentUser;

                    var reportEntity = new Report {
                        Id = context.Id,
                        Name = string.Empty,
                        Description = context.Description,
                        Owner = user,
                        FolderId = context.ParentFolderId
                    };

                    var reportVersionEntity = new ReportVersion {
                        Publisher = user,
                        PublishTime = DateTime.UtcNow,
                        Status = (int)ReportVersionStatus.Uploaded,
                        ExceptionInfo = null,
                        ReportVersionTemplate = new ReportVersionTemplate {
                            Template = context.Template 
                        },
                        Version = 1
                    };

                    string justName = Path.GetFileNameWithoutExtension(context.Name);
                    
                    //connection to the server is still established until uploading is finished
                    //stop uploading attempt if name conflict is found
                    if (context.ReportUploadType == ReportUploadType.New && 
                        HasExistingUploadNameConflict(user, context.ParentFolderId, justName))
                    {
                        // A New upload whose name matches an owned report already marked
                        // NameConflict returns without saving anything.
                        return;
                    }

                    // This may set AbortedValidation, which keeps the version from being converted
                    // at the end.
                    ValidateUploadedFileNameAndExtension(reportVersionEntity, context.Name);
                    reportEntity.Name = justName.Trim();

                    // Choices: AddNew, Rename or Overwrite

                    // Assumes:
                    // - Only one report version is allowed to be converted for a user
                    // - Report name is not case-sensitive
                    // - 2 reports cannot be uploaded at the same time
                    // - Report belong to this parent folder
                    if (context.ReportUploadType == ReportUploadType.New)
                    {
                        // Mark the new version as a name conflict so that it is not converted
                        if (reportVersionEntity.Status != (int)ReportVersionStatus.Incompatible && HasExistingReportNameConflict(user, context.ParentFolderId, reportEntity.Name))
                        {
                            reportVersionEntity.Status = (int)ReportVersionStatus.NameConflict;
                        }

                        reportEntity.DataSource = authorizationManager.GetDataSource(context.DataSourceId.Value);
                        reportEntity.Company = context.Company;
                    }
                    else
                    {
                        // The following DeleteReports call runs in its own context and commits
                        // before this method's save, removing the edited report by context.Id. The
                        // returned entity has a new id or is the conflicting report, so the
                        // deletion does not touch it.
                        reportEntity = ProcessNameConflict(jetEntities, reportEntity, reportVersionEntity, context, authorizationManager);

                        // Remove obsolete data.
                        DeleteReports(new[] { context.Id });
                    }

                    // Append new version to report.
                    reportEntity.Versions.Add(reportVersionEntity);

                    // Append new report only if a new one is needed.
                    // In case of overwrite, the existent row will be updated.
                    if (context.ReportUploadType != ReportUploadType.Overwrite)
                    {
                        // Overwrite returns a report already in the database, so only New and
                        // Rename add a row.
                        jetEntities.Reports.Add(reportEntity);
                    }

                    jetEntities.SaveChanges();

                    // Convert if required.
                    if (reportVersionEntity.Status == (int) ReportVersionStatus.Uploaded)
                    {
                        // Conversion runs only for Uploaded versions. NameConflict and
                        // AbortedValidation versions are saved but not converted.
                        int lcid = (GetReportCulture() ?? EnvironmentUtility.CurrentOSCulture).LCID;
                        DataSourceSettings[] allDataSourceConnectionStrings = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal);

                        var args = new NimbusApplicationArgs(
                            lcid,
                            reportVersionEntity.Report.DataSource?.Name ?? string.Empty,
                            reportEntity.Company,
                            allDataSourceConnectionStrings,
                            reportVersionEntity.ReportVersionTemplate.Template,
                            reportVersionEntity.Report.Id,
                            null,
                            ".",
                            JetServicesSettings.Instance.PipeClientTimeout,
                            SoapDispatchContext.Current.SessionId,
                            user.CeipOptIn ?? false,
                            user.Uuid,
                            null,
                            -1,
                            false,
                            ServiceSettings.Instance["JetHubUrl"],
                            true);

                        TaskManager.StartTask(new ReportConversionTask(reportVersionEntity.Id, args));
                    }

             
                }
            }
        }

        /// <summary>
        /// Runs an option lookup in the engine against the converted template, in its own context,
        /// after re-checking report and data source access. Known lookup exceptions become typed
        /// faults: not defined, failed with the cell comment, or invalid formula with the original
        /// formula. Any other exception is rethrown.
        /// </summary>
        private ReportOptionLookupResult PerformLookup(long reportVersionId, int optionIndex, string[] options)
        {
            using (var jetEntities = new JetServiceEntities(ServiceSettings.Instance.GetEntityConnectionString()))
            {
                // Check data source access
                var authorizationManager = new AuthorizationManager(GetClaimsPrincipal(), jetEntities);
                User user = authorizationManager.CurrentUser;
                ReportVersion reportVersion = jetEntities.ReportVersions.Find(reportVersionId);
                Report reportEntity = reportVersion.Report;
                ValidateReportAuthorization(reportEntity, authorizationManager);
                ValidateCurrentUserDataSourceAccess(jetEntities, reportEntity, authorizationManager);

                IEnumerable<DataSourceSettings> dataSourceSettings = authorizationManager.GetDataSourceSettings(AuthorizationManager.DataSourceTarget.Internal)
                    .Select(d => d.Decrypt());
                IEnumerable<DataSourceInfo> dsi = dataSourceSettings.Select(d => DataSourceInfo.Create(d)).ToArray();

                // The engine's connection argument is the report's data source name.
                string connection = reportEntity.DataSource.Name;
                string company = reportEntity.Company;
                int lcid = (GetReportCulture() ?? EnvironmentUtility.CurrentOSCulture).LCID;

                var args = new NimbusApplicationArgs(
                    lcid,
                    connection,
                    company,
                    dataSourceSettings.ToArray(),
                    reportVersion.ReportVersionTemplate.NimbusTemplate,
                    reportEntity.Id,
                    null,
                    ".",
                    JetServicesSettings.Instance.PipeClientTimeout,
                    user.CeipUserId,
                    user.CeipOptIn ?? false,
                    user.Uuid,
                    null,
                    -1,
                    false,
                    ServiceSettings.Instance["JetHubUrl"],
                    true);

                using (var app = new NimbusApplication(args))
                {
                    ReportOptionLookupWorkResult result = app.PerformReportOptionLookup(optionIndex, options);
                    if (result.Error != null)
                    {
                        Exception exception = result.Error.Deserialize();
                        if (exception is ReportOptionLookupNotDefinedException) throw new FaultException<ReportOptionLookupNotDefinedFault>(new ReportOptionLookupNotDefinedFault());
                        if (exception is ReportOptionLookupFailedException exLookupFailed) throw new FaultException<ReportOptionLookupFault>(new ReportOptionLookupFault(exLookupFailed.CellComment ?? String.Empty));
                        if (exception is ReportOptionLookupInvalidFormulaException formula) throw new FaultException<ReportOptionLookupInvalidFormulaFault>(new ReportOptionLookupInvalidFormulaFault(formula.OriginalFormula));
                        throw exception;
                    }

                    return result.LookupResult;
                }
            }
        }

        /// <summary>
        /// Ready and Incompatible current versions count as available. Every other status keeps the
        /// report out of listings and searches.
        /// </summary>
        private bool IsCurrentVersionAvailable(Report report)
        {
            short currentVersionStatus = report.CurrentVersion().Status;
            return currentVersionStatus == (short)ReportVersionStatus.Ready || currentVersionStatus == (short)ReportVersionStatus.Incompatible;
        }

        /// <summary>
        /// Fills each option's CurrentValue in model order. A stored user value wins; otherwise a
        /// volatile option takes the next calculated result. The index advances only when a result
        /// is used, matching the order the cells were requested in. For example, options A
        /// (stored), B and C (both volatile) with results [x, y] give B=x and C=y. Values are
        /// returned through ExtractString.
        /// </summary>
        private IEnumerable<string> CombineReportOptionCollections(
            IEnumerable<ReportOptionModel> reportOptions, 
            IEnumerable<UserReportOption> userReportOptions,
            IEnumerable<string> volatileResults)
        {
            int index = 0;
            foreach (ReportOptionModel option in reportOptions)
            {
                UserReportOption userOption = userReportOptions.FirstOrDefault(o => o.OptionId == option.Id);
                if (userOption != null)
                {
                    option.CurrentValue = userOption.Value;
                }
                else if (option.IsVolatile && 
                    volatileResults != null && 
                    volatileResults.Count() > index)
                {
                    option.CurrentValue = volatileResults.ElementAt(index++);
                }
            }

            return reportOptions.Select(o => o.CurrentValue.ExtractString());
        }

        /// <summary>
        /// True when any version is still Uploaded, and returns the first such version. A null
        /// report or null Versions yields false.
        /// </summary>
        private bool IsConverting(Report report, out ReportVersion reportVersion)
        {
            reportVersion = report?.Versions?.FirstOrDefault(v => v.Status == (short) ReportVersionStatus.Uploaded);
            return reportVersion != null;
        }

        /// <summary>
        /// A report can clash by name when its current version is available or it still has a
        /// version being converted.
        /// </summary>
        private bool IsPotentialNameConflict(Report report)
        {
            return IsCurrentVersionAvailable(report) || IsConverting(report, out ReportVersion reportVersion);
        }

        /// <summary>
        /// Cancels the task of every Started run and the conversion of every version of a report.
        /// Each run's output is read so it is loaded before the report is removed. The conversion
        /// cancel is requested for each version without checking ContainsTask.
        /// </summary>
        private void CancelReportTasks(Report reportEntity)
        {
            foreach (ReportVersion version in reportEntity.Versions)
            {
                foreach (ReportRun reportRunEntity in version.ReportRuns)
                {
                    // This forces EntityFramework to fetch the run output that could be orphaned as a result of report deletion.
                    // Fetching forces constraint breakage
                    ReportRunOutput reportRunOutput = reportRunEntity.ReportRunOutput;

                    if (reportRunEntity.Status == (int)ReportStatus.Started)
                    {
                        TaskManager.CancelTask(reportRunEntity.Id, TaskType.Run);
                    }
                }

                TaskManager.CancelTask(version.Id, TaskType.Conversion);
            }
        }

        /// <summary>
        /// Gathers the folder and all of its descendants, gives any version missing a template an
        /// empty one, and cancels tasks for every report in those folders.
        /// </summary>
        private void CancelReportsTasks(FolderEntity folderEntity, JetServiceEntities jetServiceEntities)
        {
            var childFolders = new List<FolderEntity>();
            folderEntity.GetChildFolderEntities(childFolders, jetServiceEntities.FolderEntities.ToList());
            childFolders.Add(folderEntity);
            

            // Re-create the template if it has been deleted on a ReportVersion
            // This is a workaround - it does not fix the underlying problem, but addresses a symptom

            childFolders.ForEach( i=>
                i.Reports.ForEach(d =>
                {
                    d.Versions.Where(v => v.ReportVersionTemplate == null).ForEach(version =>
                    {
                        version.ReportVersionTemplate = new ReportVersionTemplate {ReportVersionId = version.Id};
                    });
                    CancelReportTasks(d);
                })
            );
        }
        #endregion
    }
}
