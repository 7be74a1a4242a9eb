/*
 * Serves the MVC endpoints for scheduled report tasks: the list page and grid, the schedule,
 * reports and email tabs of a task, and the bulk actions (enable, delete, run, cancel, change
 * owner, re-authenticate). Nearly every action gets a report service client through
 * TryGetReportServiceClient and disposes it with a using block; actions that return data fall back
 * to ActionError when no client is available, while some views render with a default model
 * instead. The task's pending report and option lists live in session: SetScheduledTaskDetails or
 * Reports resets them, AddReport, RemoveReports and UpdateReportOption edit them, and SaveSchedule
 * (when creating from reports) or SaveReports writes them into the task. Run and save calls turn a
 * credentials fault from the service into a JSON error status carrying the task id.
 */
using Telrirex.Analytics;
using PririNor.Web.Areas.Reports.Helpers;
using PririNor.Web.Areas.Reports.Models;
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using BelviDor.Accounts.Client;
using BelviDor.Accounts.Shared;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;
using GartaDex;
using GartaDex.Resources;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Web.Mvc;
using Newtonsoft.Json;


namespace PririNor.Web.Areas.Reports.Controllers
{
    [Web.Helpers.AjaxAuthorize, Authorize, SessionExpired]
    public class ScheduledTaskController : Web.Controllers.NimbusControllerBase
    {
        /// <summary>
        /// Tab names passed to ScheduledTaskDetailsPageViewModel; Schedule and Reports use these,
        /// while EmailDistribution passes its own literal tab name.
        /// </summary>
        public const string ScheduleView = "Schedule";
        public const string ReportsView = "Reports";
        public const string EmailDistributionView = "EmailDistribution";

        /// <summary>
        /// When no client is available, both configuration flags keep the defaults of
        /// SchedulerPageViewModel and the page still renders.
        /// </summary>
        public ActionResult ScheduledTasks()
        {
            var model = new SchedulerPageViewModel();
            ReportServiceClient reportService;
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    // Both checks use the same client, so only one connection is opened for the
                    // page.
                    model.IsEmailConfigured = reportService.IsUserEmailConfigured();
                    model.IsSmtpConfigured = reportService.IsSmtpConfigured();
                }
            }
            return View(model);
        }

        /// <summary>
        /// Reuses Schedule with isPartial false, so the same model is shown as the full Details
        /// view instead of the _Schedule partial.
        /// </summary>
        public ActionResult Details(long id)
        {
            return Schedule(id, false);
        }

        /// <summary>
        /// An id of 0 stands for a task not yet saved and gets an empty model without calling the
        /// service. For any other id, the model stays null when no client is available, and that
        /// null model is still wrapped and rendered.
        /// </summary>
        public ActionResult Schedule(long id, bool isPartial = true)
        {
            var model = default(ScheduledTaskViewModel);
            if (id == 0)
            {
                model = new ScheduledTaskViewModel();
            }
            else
            {
                ReportServiceClient reportService; 
                if (TryGetReportServiceClient(out reportService))
                {
                    using (reportService)
                    {
                        var scheduledTask = reportService.ReadScheduledTask(id);
                        model = new ScheduledTaskViewModel(scheduledTask);
                    }
                }
            }
            var viewModel = new ScheduledTaskDetailsPageViewModel(model, ScheduleView);

            if (isPartial)
            {
                return PartialView("_Schedule", viewModel);
            }
            return View("Details", viewModel);                
        }

        [HttpPost]
        public ActionResult SearchScheduledTasks(string search, bool isAdmin)
        {
            ReportServiceClient reportService; 
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    // Each service task is mapped to a view model for the JSON response; isAdmin
                    // is passed straight through to the service search.
                    var scheduledTasks = reportService.SearchScheduledTasks(search, isAdmin).Select(t => new ScheduledTaskViewModel(t));

                    return Json(scheduledTasks);
                }
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        /// <summary>
        /// Loads the stored task and resets both session lists from it. Later AddReport,
        /// RemoveReports and UpdateReportOption calls therefore start from the saved state, and
        /// SaveReports writes that state back.
        /// </summary>
        public ActionResult Reports(long id)
        {
            var model = default(ScheduledTaskViewModel);
            ReportServiceClient reportService;
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    var scheduledTask = reportService.ReadScheduledTask(id);
                    model = new ScheduledTaskViewModel(scheduledTask);

                    // Reset the session for our pending report list.
                    SessionWrapper.PendingScheduledTaskReports = model.Reports.ToList();
                    // ToList gives the session new list instances, so adding and removing in
                    // session does not touch the task's own collections, although the option
                    // objects themselves are shared.
                    SessionWrapper.PendingScheduledTaskReportOptions = scheduledTask.ReportOptions.ToList();
                }
            }
            var viewModel = new ScheduledTaskDetailsPageViewModel(model, ReportsView);
            
            return PartialView("_Reports", viewModel);
        }

        public ActionResult EmailDistribution(long id)
        {
            // If no client is available, the partial is rendered with a null view model.
            var viewModel = default(ScheduledTaskDetailsPageViewModel);
            ReportServiceClient reportService;
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    var model = new ScheduledTaskViewModel(reportService.ReadScheduledTask(id));
                    // The address list is the user's known addresses united with the task's
                    // current recipients. Recipients are wrapped as EmailAddress with an empty
                    // name, and Union drops items that its default equality treats as equal.
                    viewModel = new ScheduledTaskDetailsPageViewModel(model, "Email");
                    viewModel.UserEmailAddresses = reportService.ReadUserEmailAddresses()
                        .Union(model.EmailTo.Select(e => new EmailAddress(string.Empty, e)));

                    viewModel.IsEmailConfigured = reportService.IsUserEmailConfigured();
                    viewModel.IsSmtpConfigured = reportService.IsSmtpConfigured();
                }
            }
            return PartialView("_Email", viewModel);
        }

        [HttpPost]
        public ActionResult ToggleEnabled(long[] ids, bool enabling)
        {
            ReportServiceClient reportService; 

            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    // The whole id array goes to the service in one call, with enabling choosing
                    // the direction.
                    reportService.ToggleScheduledTasksEnabled(ids, enabling);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }   
        }

        [HttpPost]
        public ActionResult AreScheduledTasksRunning(long[] ids)
        {
            ReportServiceClient reportService; 

            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    // Ids of zero or below are skipped because they cannot name a stored task. For
                    // example, [0, 5, 7] reads task 5 and then task 7, and returns true at the
                    // first one whose status is Started.
                    var validIds = ids.Where(id => id > 0);

                    foreach (var id in validIds)
                    {
                        var scheduledTask = reportService.ReadScheduledTask(id);
                        var scheduledTaskViewModel = new ScheduledTaskViewModel(scheduledTask);

                        // The status is read through the view model, and the loop returns early,
                        // so later tasks are not read once one is found running.
                        if (scheduledTaskViewModel.TaskStatus.StatusCode == (int)ReportStatus.Started)
                        {
                            return Json(new { IsRunning = true });
                        }            
                    }                    
                }
            }
            // Also reached when no client is available, so a service failure reads to the caller
            // as "not running".
            return Json(new { IsRunning = false });
        }

        [HttpPost]
        public ActionResult Delete(long[] ids)
        {
            ReportServiceClient reportService; 
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    // One call deletes all the given ids; success gives a bare 200 with no body.
                    reportService.DeleteScheduledTasks(ids);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }                
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        [HttpPost]
        public void SetScheduledTaskDetails(long id, Guid[] reportIds, bool returnToReportDetails)
        {
            // isReports is true only for a non-null, non-empty array, and creation also needs id
            // 0. Example: id 0 with two report ids creates from reports; id 12 with reports only
            // picks the reports-list back caption.
            var isReports = (reportIds != null) && (reportIds.Length != 0);
            var isCreateTask = (id == 0) && isReports;

            // The referring page's path and query become the back-button target of the scheduler.
            SessionWrapper.SchedulerBackButtonUrlAction = Request.UrlReferrer.PathAndQuery;
            // The branches set precedence for the back caption: returning to report details wins
            // over the reports list, and the task list is the fallback.
            if (returnToReportDetails)
            {
                SessionWrapper.SchedulerBackButtonDisplayText = StringResources.ReportDetailsCaption;
            }
            else if (isReports)
            {
                SessionWrapper.SchedulerBackButtonDisplayText = StringResources.ReportsListCaption;
            }
            else
            {
                SessionWrapper.SchedulerBackButtonDisplayText = StringResources.ScheduledTaskListCaption;
            }

            SessionWrapper.CreateTaskFromReports = isCreateTask;
            // Both pending lists are reset on every call, even when no task is being created, so
            // no state from an earlier task carries over.
            SessionWrapper.PendingScheduledTaskReports = new List<ReportViewModel>();
            SessionWrapper.PendingScheduledTaskReportOptions = new List<ReportOption>();

            if (isCreateTask)
            {
                // AddReport is called with task id 0, so each report is read without task context
                // and its options are appended. The JSON it returns is discarded, and repeated
                // report ids are skipped by AddReport's own check.
                reportIds.ForEach(reportId => 
                    { 
                        AddReport(reportId, 0);
                        return;
                    });
            }
        }

        [HttpPost]
        public ActionResult Recurrence(int recurrenceTypeId)
        {
            // Maps the posted id to the editor model for that recurrence type; Daily uses the base
            // type itself. An id that matches no case leaves recurrence null, and null is passed
            // to EditorFor.
            RecurrenceBaseViewModel recurrence = null;
            switch ((RecurrenceType)recurrenceTypeId)
            {
                case RecurrenceType.Minutely:
                    recurrence = new MinutelyRecurrenceViewModel();
                    break;
                case RecurrenceType.Hourly:
                    recurrence = new HourlyRecurrenceViewModel();
                    break;
                case RecurrenceType.Daily:
                    recurrence = new RecurrenceBaseViewModel();
                    break;
                case RecurrenceType.Weekly:
                    recurrence = new WeeklyRecurrenceViewModel();
                    break;
                case RecurrenceType.Monthly:
                    recurrence = new MonthlyRecurrenceViewModel();
                    break;
            }

            return this.EditorFor(recurrence);
        }

        /// <summary>
        /// Relies on both session lists already existing, as set by SetScheduledTaskDetails or
        /// Reports. A report already in the list gives a bare 200 with nothing added; otherwise the
        /// report and every option of its current version are appended, and both full lists are
        /// returned.
        /// </summary>
        public ActionResult AddReport(Guid reportId, long scheduledTaskId)
        {
            var reports = SessionWrapper.PendingScheduledTaskReports;
            var options = SessionWrapper.PendingScheduledTaskReportOptions;
            if (reports.All(r => r.Id != reportId))
            {
                ReportServiceClient reportService;
                if (TryGetReportServiceClient(out reportService))
                {
                    using (reportService)
                    {
                        Report report;
                        // Task id 0 means a new task, so the plain report is read; otherwise the
                        // report is read in the context of that task.
                        if (scheduledTaskId == 0)
                        {
                            report = reportService.ReadReport(reportId, false);
                        }
                        else
                        {
                            report = reportService.ReadReportForScheduledTask(reportId, scheduledTaskId);
                        }

                        reports.Add(new ReportViewModel(report));
                        // All options of the current version are appended to the session list
                        // without checking for ids already present.
                        report.CurrentVersion.Options.ForEach(o =>
                        {
                            options.Add(o);

                            return;
                        });
                        
                        return Json(new { Reports = reports, Options = options });
                    }
                }
                else
                {
                    return ActionError(StringResources.ErrorProcessingRequestMessage);
                }
            }
            else
            {
                return new HttpStatusCodeResult(HttpStatusCode.OK);
            }
        }

        /// <summary>
        /// Ids not in the pending list are ignored. For each removed report, options are dropped
        /// when their id matches one in that report's current version options, so options of other
        /// reports stay.
        /// </summary>
        [HttpPost]
        public ActionResult RemoveReports(Guid[] reportIds)
        {
            var reports = SessionWrapper.PendingScheduledTaskReports;
            var options = SessionWrapper.PendingScheduledTaskReportOptions;
            foreach (var id in reportIds)
            {
                var report = reports.FirstOrDefault(r => r.Id == id);
                if (report != null)
                {
                    reports.Remove(report);
                    options.RemoveAll(ro =>
                        report.CurrentVersion.Options.Any(o => o.Id == ro.Id));
                }
            }

            return Json(new { Reports = reports, Options = options });
        }

        [HttpPost]
        public ActionResult UpdateReportOption(Guid id, string value)
        {
            // An unknown option id is ignored and still answered with 200. The new value lives
            // only on the session object until SaveReports or SaveSchedule writes it into the
            // task.
            var option = SessionWrapper.PendingScheduledTaskReportOptions.FirstOrDefault(o => o.Id == id);
            if (option != null)
            {
                option.Value = value;
            }
            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }

        /// <summary>
        /// Tasks are run one by one in the given order. A credentials fault stops the loop and
        /// returns that task's id, and tasks run before it stay started. Any other exception is
        /// rethrown with its stack kept.
        /// </summary>
        public ActionResult RunScheduledTasks(long[] ids)
        {
            ReportServiceClient reportService; 
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    foreach (var id in ids)
                    {
                        try
                        {
                            reportService.RunScheduledTask(id);
                        }
                        catch (BelroTiaException jex)
                        {
                            if (jex.InnerException is FaultException<ScheduledTaskCredentialsInvalidFault>)
                            {
                                return Json(new {Id = id, ErrorStatus = ScheduledTaskErrorStatus.InvalidCredentials});
                            }
                            throw;
                        }
                        
                    }

                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        [HttpPost]
        public ActionResult GetEligibleOwners(long? id)
        {
            ReportServiceClient reportService; 
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    // Stays 0 for a null or non-positive id, or when no owner is returned. The
                    // filter below then removes only identities whose id is 0.
                    var ownerId = 0L;
                    if (id.HasValue && (id > 0))
                    {
                        var owner = reportService.ReadScheduledTaskOwner(id.Value);
                        if (owner != null)
                        {
                            ownerId = owner.Id;
                        }
                    }
                    var owners = reportService.ReadReportSharingIdentities(IdentityType.User);

                    // The current owner is left out, so the list offers only users the task can be
                    // transferred to.
                    return Json(owners.Where(i => i.Identity.Id != ownerId)
                        .Select(i => new ReportSharingIdentityViewModel(i)));
                }
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        [HttpPost]
        public ActionResult ChangeOwner(long[] ids, long ownerId)
        {
            ReportServiceClient client; 
            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    // Makes one service call per id. An exception stops the loop, and transfers
                    // made before it remain.
                    ids.ForEach(id =>
                        {
                            client.TransferScheduledTaskOwnership(id, ownerId);
                            return;
                        });
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }                
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        public ActionResult CancelScheduledTasks(long[] scheduledTaskIds)
        {
            ReportServiceClient client; 
            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    // All ids are cancelled in a single service call.
                    client.CancelScheduledTasks(scheduledTaskIds);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }                
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult SaveSchedule(ScheduledTaskViewModel scheduledTask, [ModelBinder(typeof(RecurrenceModelBinder))]RecurrenceBaseViewModel recurrence)
        {
            ReportServiceClient reportService;
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    // New tasks start empty; existing ones are read first so that fields this form
                    // does not post keep their stored values.
                    var updatedTask = scheduledTask.Id == 0
                        ? new ScheduledTask()
                        : reportService.ReadScheduledTask(scheduledTask.Id);
                    updatedTask.Name = scheduledTask.Name;
                    updatedTask.IsEnabled = scheduledTask.IsEnabled;
                    updatedTask.RecurrenceType = (RecurrenceType) scheduledTask.RecurrenceTypeId;
                    // The posted recurrence is converted using the client's timezone offset kept
                    // in session.
                    updatedTask.Recurrence =
                        recurrence.ToModel(SessionWrapper.ClientTimezoneOffset);
                    updatedTask.TimeZone = scheduledTask.TimeZone;
                    // Pending reports and options are merged in only while the create-from-reports
                    // flag is set. Each report is re-read from the service, and ids already on the
                    // task are skipped.
                    if (SessionWrapper.CreateTaskFromReports)
                    {
                        var reports = SessionWrapper.PendingScheduledTaskReports;
                        var options = SessionWrapper.PendingScheduledTaskReportOptions;
                        if ((reports != null) && (options != null))
                        {
                            foreach (var report in reports)
                            {
                                var r = reportService.ReadReport(report.Id, false);
                                if (updatedTask.Reports.All(x => x.Id != r.Id))
                                {
                                    updatedTask.Reports.Add(r);
                                }
                            }

                            foreach (var option in options)
                            {
                                if (updatedTask.ReportOptions.All(o => o.Id != option.Id))
                                {
                                    updatedTask.ReportOptions.Add(option);
                                }
                            }
                        }
                    }

                    // Domain and UserName are set only when creating; an update keeps the stored
                    // values.
                    if (scheduledTask.Id == 0)
                    {
                        updatedTask.Domain = scheduledTask.Domain;
                        updatedTask.UserName = scheduledTask.UserName;
                        var newScheduledTask = reportService.AddScheduledTask(updatedTask);
                        // The flag is cleared after the add, so a later save of this task does not
                        // attach the pending lists again.
                        SessionWrapper.CreateTaskFromReports = false;
                        // The new id is returned so the client can go on to the task's other tabs.
                        return Json(new { ScheduledTaskId = newScheduledTask.Id, ErrorStatus = ScheduledTaskErrorStatus.NoError }); 
                    }
                    // Existing tasks are saved through the batch update, passed as a one-element
                    // array.
                    reportService.UpdateScheduledTasks(new[] { updatedTask });
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }                
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        [HttpPost]
        public ActionResult SaveReports(long scheduledTaskId)
        {
            // Replaces the task's reports and options entirely with the session lists. Each report
            // is re-read from the service before it is attached, and duplicate ids are skipped.
            var reports = SessionWrapper.PendingScheduledTaskReports;
            var options = SessionWrapper.PendingScheduledTaskReportOptions;
            ReportServiceClient reportService; 
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    var updatedTask = reportService.ReadScheduledTask(scheduledTaskId);
                    // Clearing first means a report removed in session also disappears from the
                    // saved task.
                    updatedTask.Reports.Clear();
                    updatedTask.ReportOptions.Clear();
                    foreach (var report in reports)
                    {
                        var r = reportService.ReadReport(report.Id, false);
                        if (updatedTask.Reports.All(x => x.Id != r.Id))
                        {
                            updatedTask.Reports.Add(r);
                        }
                    }

                    foreach (var option in options)
                    {
                        if (updatedTask.ReportOptions.All(o => o.Id != option.Id))
                        {
                            updatedTask.ReportOptions.Add(option);
                        }
                    }
                    // A credentials fault from the service becomes a JSON error status carrying
                    // the task id; every other exception is rethrown.
                    try
                    {
                        reportService.UpdateScheduledTasks(new[] { updatedTask });
                    }
                    catch (BelroTiaException jex)
                    {
                        if (jex.InnerException is FaultException<ScheduledTaskCredentialsInvalidFault>)
                        {
                            return Json(new { Id = updatedTask.Id, ErrorStatus = ScheduledTaskErrorStatus.InvalidCredentials });
                        }
                        throw;
                    }                
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                } 
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        [HttpPost]
        public ActionResult SaveEmailDistribution(ScheduledTaskViewModel scheduledTask)
        {
            ReportServiceClient reportService; 
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    var updatedTask = reportService.ReadScheduledTask(scheduledTask.Id);
                    // Recipients are stored as one comma-joined string, for example ["a@x", "b@x"]
                    // becomes "a@x,b@x"; a null list stays null.
                    updatedTask.EmailTo = scheduledTask.EmailTo != null ? string.Join(",", scheduledTask.EmailTo) : null;
                    updatedTask.EmailSubject = scheduledTask.EmailSubject;
                    updatedTask.EmailBody = scheduledTask.EmailBody;

                    try
                    {
                        reportService.UpdateScheduledTasks(new[] { updatedTask });
                    }
                    catch (BelroTiaException jex)
                    {
                        if (jex.InnerException is FaultException<ScheduledTaskCredentialsInvalidFault>)
                        {
                            return Json(new { Id = updatedTask.Id, ErrorStatus = ScheduledTaskErrorStatus.InvalidCredentials });
                        }
                        throw;
                    }                
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        [HttpPost]
        public ActionResult ToggleIsShowAllTasks(bool isShow)
        {
            // The flag is kept in session and read by ScheduledTasksGrid for both listing and
            // search.
            SessionWrapper.IsShowAllTasks = isShow;
            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult ReAuthenticateTasks(string password)
        {
            ReportServiceClient reportService; 
            if (TryGetReportServiceClient(out reportService))
            {
                using (reportService)
                {
                    // Reads the tasks with false passed as the show-all flag, sets the given
                    // password on each one, and saves them all in a single update.
                    var tasks = reportService.ReadScheduledTasks(false);
                    tasks.ForEach(t => t.Password = password);
                    reportService.UpdateScheduledTasks(tasks);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        [HttpPost]
        public ActionResult ScheduledTasksGrid([DataSourceRequest] DataSourceRequest request, Guid? id)
        {
            ReportServiceClient client;
            if (TryGetReportServiceClient(out client))
            {
                using(client)
                {
                    // The source is chosen in order: a non-empty report id lists that report's
                    // tasks, then a non-blank grid search term, and otherwise all tasks as allowed
                    // by the session show-all flag.
                    var scheduledTasks = Enumerable.Empty<ScheduledTask>();
                    if (id.HasValue && (id.Value != Guid.Empty))
                    {
                        scheduledTasks = client.ReadScheduledTasksByReport(id.Value);
                    }
                    else
                    {
                        var searchText = GetSearchTerm(request);
                        if (!string.IsNullOrWhiteSpace(searchText))
                        {
                            scheduledTasks = client.SearchScheduledTasks(searchText, SessionWrapper.IsShowAllTasks);                            
                        }
                        else
                        {
                            scheduledTasks = client.ReadScheduledTasks(SessionWrapper.IsShowAllTasks);
                        }
                    }                    

                    var viewModels = scheduledTasks.Select(t =>
                        {
                            var viewModel = new ScheduledTaskViewModel(t);
                            // The condition comes down to "not an admin, or an admin who owns the
                            // task". For those tasks, a report the user cannot fully access
                            // replaces the displayed status with "requiring attention".
                            if (!SessionWrapper.CurrentUser.IsAdmin || (SessionWrapper.CurrentUser.IsAdmin && t.Owner.Id == SessionWrapper.CurrentUser.Id))
                            {
                                // Makes one service call per report, and Any stops at the first
                                // report without access.
                                if (t.Reports.Any(r => client.ReadUserReportAccessStatus(r.Id) != UserReportAccessStatus.HasAccess))
                                {
                                    viewModel.TaskStatus.StatusCode = (int)ReportStatus.ScheduledTasksRequiringAttention;
                                    viewModel.TaskStatus.StatusDescription =
                                        ReportStatus.ScheduledTasksRequiringAttention.ToCaptionString();
                                }   
                            }
                            return viewModel;
                        });

                    // The Select is deferred, and ToDataSourceResult enumerates it here, inside
                    // the using block, so the access-status calls run before the client is
                    // disposed. Paging and sorting use the request built by CreateMockRequest.
                    return Json(viewModels.ToDataSourceResult(CreateMockRequest(request, true)), JsonRequestBehavior.AllowGet);
                }
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        [HttpPost]
        public ActionResult ScheduledTaskReportsGrid([DataSourceRequest] DataSourceRequest request, long id)
        {
            // When no pending list is in session, the list is built from the stored task.
            // Otherwise each pending entry is refreshed: authorized reports are re-read in the
            // context of the task, and every entry gets a fresh access status.
            var reports = SessionWrapper.PendingScheduledTaskReports;
            ReportServiceClient client;
            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    if (reports == null)
                    {
                        reports = new List<ReportViewModel>();
                        foreach (var report in client.ReadScheduledTask(id).Reports)
                        {
                            var viewModel = new ReportViewModel(report)
                            {
                                UserReportAccessStatus = client.ReadUserReportAccessStatus(report.Id)
                            };
                            reports.Add(viewModel);
                        }
                    }
                    else
                    {
                        var viewModels = new List<ReportViewModel>();
                        foreach (var report in reports)
                        {
                            var viewModel = report;
                            if (report.IsCurrentUserAuthorized)
                            {
                                viewModel = new ReportViewModel(client.ReadReportForScheduledTask(report.Id, id));
                            }

                            viewModel.UserReportAccessStatus = client.ReadUserReportAccessStatus(report.Id);
                            viewModels.Add(viewModel);
                        }

                        // Only the local variable is replaced; the session list keeps its earlier
                        // entries.
                        reports = viewModels;
                    }
                }
                
            }

            // The grid request's own paging and sorting are applied to whichever list was built.
            return Json(reports.ToDataSourceResult(request), JsonRequestBehavior.AllowGet);
        }
    }
}
