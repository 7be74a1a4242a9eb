/*
 * Serves the report detail pages and the AJAX endpoints of the reports area. Each action opens a
 * report service client through TryGetReportServiceClient (or the data source variant), disposes
 * it with a using block, and turns the service result into a view, a JSON payload, a bare 200
 * status or a file. When no client can be obtained, the action falls back to an ActionError
 * result, a 404, an empty or default JSON value, or a view with a null model, depending on the
 * action. Run output is fetched through GetReportRunWorkbookData, which feeds both the direct
 * download and the two cloud-upload actions. Those uploads keep access tokens in SessionWrapper
 * between requests and store refresh tokens through ConfigurationUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Mvc;
using PririNor.Web.Areas.Reports.Helpers;
using PririNor.Web.Areas.Reports.Models;
using PririNor.Web.Controllers;
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using Kendo.Mvc.Extensions;
using Kendo.Mvc.UI;

namespace PririNor.Web.Areas.Reports.Controllers
{
    /// <summary>
    /// Authorize is the standard MVC filter that rejects unauthenticated requests; the other two
    /// attributes are also applied to every action of this class.
    /// </summary>
    [AjaxAuthorize]
    [Authorize]
    [SessionExpired]
    [Obfuscation(Exclude = true)]
    public class ReportController : NimbusControllerBase
    {
        /// <summary>
        /// Matches the class name without its Controller suffix, which is the name MVC routing uses
        /// for this controller.
        /// </summary>
        public const string Name = "Report";
        /// <summary>
        /// Tab names passed into ReportDetailsPageViewModel so the details page knows which tab is
        /// active; each one matches the action that renders that tab.
        /// </summary>
        public const string InformationView = "Information";
        public const string SharingView = "Sharing";
        public const string RunHistoryView = "RunHistory";
        public const string VersionsView = "Versions";
        public const string ScheduleView = "Schedule";

        /// <summary>
        /// Appended to the scrubbed report name when run output is uploaded, because the uploaded
        /// bytes are a workbook.
        /// </summary>
        const string ExcelFileExtension = ".xlsx";

        /// <summary>
        /// Answers with a 301 permanent redirect, so clients may cache the move to Index with
        /// appName set to ReportsApp.
        /// </summary>
        public ActionResult Reports() 
        {
            return RedirectToActionPermanent("Index", new { appName = "ReportsApp" });
        }

        /// <summary>
        /// Full-page form of the Information tab: it passes isPartial false so that the Details
        /// view is rendered around the model instead of the bare partial.
        /// </summary>
        public ActionResult Details(Guid id)
        {

            return Information(id, false);
        }

        /// <summary>
        /// This is the only tab that reads the general settings to get the default open type; the
        /// other tabs pass AsPreviousClient instead.
        /// </summary>
        public ActionResult Information(Guid id, bool isPartial = true)
        {

            ReportDetailsPageViewModel viewModel = null;
            ReportServiceClient serviceClient;

            // If no client is obtained, viewModel stays null and the view is still rendered with a
            // null model.
            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    // The detail reads all pass false as the second argument, while
                    // AreReportsRunning passes the session user's admin flag in that position.
                    var report = serviceClient.ReadReport(id, false);
                    var generalSettings = serviceClient.ReadGeneralSettings();

                    var defaultOpenType = generalSettings.ReportOpenType;

                    viewModel =
                        new ReportDetailsPageViewModel(
                            new ReportViewModel(report),
                            InformationView,
                            defaultOpenType
                        );
                }

            }

            // The default of true renders only _Information; Details passes false to get the full
            // Details view around the same model.
            if (isPartial)
            {
                return PartialView("_Information", viewModel);
            }
            else
            {
                return View("Details", viewModel);
            }
           
        }

        /// <summary>
        /// Builds the same model as Information, fixed to AsPreviousClient and the Sharing tab; the
        /// sharing rows themselves are loaded by ReportSharingGrid.
        /// </summary>
        public ActionResult Sharing(Guid id)
        {
            ReportDetailsPageViewModel viewModel = null;
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    viewModel =
                        new ReportDetailsPageViewModel(
                            new ReportViewModel(serviceClient.ReadReport(id, false)),
                            SharingView,
                            ReportOpenType.AsPreviousClient
                        );
                }

            }

            return PartialView("_Sharing", viewModel);
        }

        /// <summary>
        /// Renders only the tab with its report model; the run rows come from ReportRunHistoryGrid.
        /// </summary>
        public ActionResult RunHistory(Guid id)
        {
            ReportDetailsPageViewModel viewModel = null;
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    viewModel =
                        new ReportDetailsPageViewModel(
                            new ReportViewModel(serviceClient.ReadReport(id, false)),
                            RunHistoryView,
                            ReportOpenType.AsPreviousClient
                        );
                   
                }
            }

            return PartialView("_RunHistory", viewModel);
        }

        /// <summary>
        /// Renders only the tab with its report model; the version rows come from
        /// ReportVersionsGrid.
        /// </summary>
        public ActionResult Versions(Guid id)
        {
            ReportDetailsPageViewModel viewModel = null;
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    viewModel =
                        new ReportDetailsPageViewModel(
                            new ReportViewModel(serviceClient.ReadReport(id, false)),
                            VersionsView,
                            ReportOpenType.AsPreviousClient
                        );
                }
            }

            return PartialView("_Versions", viewModel);
        }

        public ActionResult Schedule(Guid id)
        {
            ReportDetailsPageViewModel viewModel = null;
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    viewModel =
                        new ReportDetailsPageViewModel(
                            new ReportViewModel(serviceClient.ReadReport(id, false)),
                            ScheduleView,
                            ReportOpenType.AsPreviousClient
                        );

                    // The scheduler sub-model carries only the report id. It is set inside the
                    // using block, so a missing client leaves both the model and the scheduler
                    // page null.
                    viewModel.SchedulerPage =
                        new SchedulerPageViewModel
                        {
                            ReportId = id
                        };
                }
            }

            return PartialView("_Schedule", viewModel);
        }
        

        /// <summary>
        /// Read-modify-write: the whole report is read, only name and description are replaced, and
        /// the full object is written back, so every other field keeps the value just read.
        /// </summary>
        [HttpPost]
        public ActionResult Update(Guid id, string name, string description)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    var report = serviceClient.ReadReport(id, false);
                    report.Name = name;
                    report.Description = description;
                    serviceClient.UpdateReport(report);

                    // The response has no body, so callers can only check the status code.
                    return new HttpStatusCodeResult(HttpStatusCode.OK);

                }
            }

            // Reached only when no service client could be obtained.
            return ActionError(StringResources.ErrorProcessingRequestMessage);

        }

        /// <summary>
        /// Same read-modify-write as Update, but it replaces the data source id and the company
        /// name.
        /// </summary>
        [HttpPost]
        public ActionResult UpdateDataSource(Guid id, long dataSourceId, string companyName)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    var report = serviceClient.ReadReport(id, false);
                    report.DataSourceId = dataSourceId;
                    report.Company = companyName;
                    serviceClient.UpdateReport(report);

                    return new HttpStatusCodeResult(HttpStatusCode.OK);

                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);

        }

        /// <summary>
        /// Hands the whole id array to the service in one call, without any run options.
        /// </summary>
        [HttpPost]
        public ActionResult RunReports(Guid[] ids)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    serviceClient.RunReports(ids);

                    return new HttpStatusCodeResult(HttpStatusCode.OK);

                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);

        }

        /// <summary>
        /// Posted option view models are converted to service options. A null list becomes an empty
        /// array, so the service never receives null. updateDefaultOptions and runWithLogging are
        /// passed on unchanged.
        /// </summary>
        [HttpPost]
        public ActionResult RunReport(Guid id, IEnumerable<RunOptionViewModel> options, bool updateDefaultOptions = false, bool runWithLogging = false)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    serviceClient.RunReport(id, options?.Select(o => o.ToReportOption()) ?? new ReportOption[0], updateDefaultOptions, runWithLogging);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Runs a specific version by versionId, with the same null-to-empty handling of options as
        /// RunReport. There is no HttpPost attribute, so it also answers GET.
        /// </summary>
        public ActionResult RunReportVersion(Guid reportId, long versionId, IEnumerable<RunOptionViewModel> options, bool updateDefaultOptions = false)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    serviceClient.RunReportVersion(versionId, options?.Select(o => o.ToReportOption()) ?? new ReportOption[0], updateDefaultOptions);

                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);

        }

        /// <summary>
        /// Returns 404 when runData is null because no client was obtained, or when the run has no
        /// output bytes; the ?. operator covers the first case.
        /// </summary>
        public ActionResult DownloadReportRun(long id)
        {
            var runData = GetReportRunWorkbookData(id);
			if (runData?.Bytes != null)
            {
                return GetWorkbookContentResult(runData.Name, runData.Bytes);
            }

            return HttpNotFound();
        }

        /// <summary>
        /// Falls through to 404 both when no client is obtained and when the template has no bytes.
        /// </summary>
        public ActionResult DownloadReportTemplate(long id)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    var downloadData = serviceClient.DownloadReportTemplate(id);
                    if (downloadData.Bytes != null)
                    {
                        return GetWorkbookContentResult(downloadData.Name, downloadData.Bytes);
                    }
                }
            }

            return HttpNotFound();
        }

        /// <summary>
        /// Asks the service for the lookup values of optionId, given the other option values
        /// currently posted.
        /// </summary>
        [HttpPost]
        public ActionResult ReportOptionLookup(Guid optionId, IEnumerable<RunOptionViewModel> options)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    return Json(serviceClient.ReportOptionLookup(optionId, options.Select(o => o.ToReportOption())));
                }
            }

            // Without a client, the result has the option's title as its only header and an empty
            // two-dimensional value array. First requires optionId to be among the posted options.
            return Json(new ReportOptionLookupResult(new[] { options.First(o => o.Id == optionId).Title }, new object[,] { }));
        }
        
        /// <summary>
        /// Uploads a run's workbook and returns a link to it. It tries the cached session token
        /// first, then the request's authorization code with the stored refresh token, and
        /// redirects to Index when neither connects.
        /// </summary>
        public async Task<ActionResult> OpenOneDrive(long id, string code)
        {
            var workbookData = GetReportRunWorkbookData(id);
            // Characters such as slash, colon, question mark and period become underscores before
            // .xlsx is added; for example "Q1/Q2 v1.2" becomes "Q1_Q2 v1_2.xlsx", and the space is
            // kept.
            var fileName = ScrubReportName(workbookData.Name) + ExcelFileExtension;

            var client = new OneDriveClient();

            var accessToken = SessionWrapper.OneDriveAccessToken;

            var accessTokenExpiration = SessionWrapper.OneDriveTokenExpiration;

            // The cached token is tried only if it is present and not yet expired by local server
            // time; otherwise result starts false and the code path below runs.
            var result = !string.IsNullOrEmpty(accessToken) && accessTokenExpiration > DateTime.Now;

            if (result)
            {
                // A cached token can still fail to connect, and then result turns false so the
                // fallback below is tried.
                result = await client.Connect(accessToken, accessTokenExpiration);
            }            

            if (!result)
            {
                var refreshToken = ConfigurationUtility.OneDriveRefreshToken;

                // Fallback that uses the authorization code from the request together with the
                // refresh token kept in configuration.
                result = await client.Connect(code, refreshToken);
            }            

            if (result)
            {
                //Update NimbusSettings OneDriveRefreshToken if there is an update
                if (!String.IsNullOrEmpty(client.RefreshToken))
                {
                    // The stored refresh token is overwritten only when the client reports a
                    // non-empty one, so a blank value never erases it.
                    ConfigurationUtility.OneDriveRefreshToken = client.RefreshToken;
                }

                // Caching the access token and its expiry in session lets later opens by this user
                // connect at the first step until it expires.
                SessionWrapper.OneDriveAccessToken = client.AccessToken;
                SessionWrapper.OneDriveTokenExpiration = client.TokenExpiration;

                var link = await client.Upload(fileName, workbookData.Bytes);
                if (String.IsNullOrEmpty(link))
                {
                    // An empty link from the upload counts as failure and is thrown as an
                    // exception instead of being returned.
                    throw new BelroTiaException(StringResources.FailedToOpenReportMessage);
                }

                // The JSON body is just the link string.
                return Json(link);
            }

            // Reached only when every connect attempt failed.
            return RedirectToAction("Index", new { appName = "ReportsApp" });

        }

        /// <summary>
        /// The order differs from OpenOneDrive: a supplied code is tried first, then the cached
        /// session token, then the stored refresh token alone.
        /// </summary>
        public async Task<ActionResult> OpenOneDriveForBusiness(long id, string code)
        {
            var workbookData = GetReportRunWorkbookData(id);
            var fileName = ScrubReportName(workbookData.Name) + ExcelFileExtension;
            var accessToken = SessionWrapper.OneDriveForBusinessAccessToken;
            var tokenExpiration = SessionWrapper.OneDriveForBusinessTokenExpiration;
			var client = new OneDriveForBusinessClient();
            // An empty or null code skips straight to the session token check.
            var result = !String.IsNullOrEmpty(code);

            if (result)
            {
                result = await client.ConnectWithCode(code);
            }
            
            if (!result)
            {
                result = !String.IsNullOrEmpty(accessToken) && tokenExpiration > DateTime.Now;

                if (result)
                {
                    // This connect call is synchronous, unlike the code and refresh-token
                    // attempts, which are awaited.
                    result = client.ConnectWithAccessToken(accessToken, tokenExpiration);
                }
            }

            if (!result)
            {
                var refreshToken = ConfigurationUtility.OneDriveForBusinessRefreshToken;
                // Last attempt; only the stored refresh token is passed, with no code.
                result = await client.ConnectWithRefreshToken(refreshToken);
            }

            if (result)
            {
                //Update NimbusSettings OneDriveForBusinessRefreshToken if there is an update
                if (!String.IsNullOrEmpty(client.RefreshToken))
                {
                    // As with the personal client, the stored refresh token changes only when a
                    // non-empty one comes back.
                    ConfigurationUtility.OneDriveForBusinessRefreshToken = client.RefreshToken;
                }

                SessionWrapper.OneDriveForBusinessAccessToken = client.AccessToken;
                // On this client the expiry comes from AccessTokenExpiration, while the personal
                // client exposes TokenExpiration.
                SessionWrapper.OneDriveForBusinessTokenExpiration = client.AccessTokenExpiration;

                var link = await client.Upload(fileName, workbookData.Bytes);

                if (String.IsNullOrEmpty(link))
                {
                   throw new BelroTiaException(StringResources.FailedToOpenReportMessage);
                }

                return Json(link);
            }

            return RedirectToAction("Index", new { appName = "ReportsApp" });

        }

        /// <summary>
        /// Deletes a single run through the service by reportRunId and answers 200 with no body.
        /// </summary>
        [HttpPost]
        public ActionResult DeleteReportRun(Guid reportId, long reportRunId)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    serviceClient.DeleteReportRun(reportRunId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);

        }

        /// <summary>
        /// Restores through the service by version id and answers 200 with no body.
        /// </summary>
        [HttpPost]
        public ActionResult RestoreReportVersion(Guid reportId, long versionId)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    serviceClient.RestoreReportVersion(versionId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        #region CMS Items

        /// <summary>
        /// Reports are sorted by name. AllowGet is needed because MVC refuses JSON results for GET
        /// requests without it. Without a client, an empty list is returned instead of an error.
        /// </summary>
        public ActionResult GetReportsJson()
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    var reports = serviceClient
                        .ReadReports()
                        .OrderBy(r => r.Name);

                    return Json(reports, JsonRequestBehavior.AllowGet);
                }
            }

            return Json(Enumerable.Empty<Report>(), JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Only the data source names are returned, as a string array. Unlike GetReportsJson, a
        /// missing client gives an error result.
        /// </summary>
        public ActionResult GetDataSourcesJson()
        {
            DataSourceServiceClient serviceClient;

            if (TryGetDataSourceServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    var dataSources =
                        serviceClient
                            .ReadDataSources()
                            .Select(ds => ds.Name)
                            .ToArray();

                    return Json(dataSources, JsonRequestBehavior.AllowGet);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// ToList materializes the option values while the client is still open.
        /// </summary>
        public ActionResult GetUpdatedReportOptionsJson(long reportVersionId)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    var updatedOptions = serviceClient.ReadReportOptionValues(reportVersionId).ToList();

                    return Json(updatedOptions, JsonRequestBehavior.AllowGet);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// folderId may be null. A missing client answers false, so the name is then treated as not
        /// unique.
        /// </summary>
        public ActionResult IsUniqueReportName(Guid? folderId, Guid reportId, string reportNameToFind)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    var uniqueName = serviceClient.IsUniqueReportNameForUser(reportId, folderId, reportNameToFind);
                    return Json(uniqueName, JsonRequestBehavior.AllowGet);
                }
            }

            return Json(false, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Makes one transfer call per id, in array order, passing the same owner and
        /// transferRunHistory flag to each; an exception stops the loop at that id.
        /// </summary>
        [HttpPost]
        public ActionResult ChangeOwner(Guid[] ids, long ownerId, bool transferRunHistory)
        {
            ReportServiceClient client;

            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    ids.ForEach(id =>
                    {
                        client.TransferReportOwnership(id, ownerId, transferRunHistory);
                    });

                    return new HttpStatusCodeResult(HttpStatusCode.OK);

                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult GetEligibleReportOwners(Guid? reportId)
        {
            ReportServiceClient serviceClient;
            IEnumerable<ReportSharingIdentity> identities;
            User currentOwner;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    // null == all eligible owners
                    // Guid = all eligible owners excluding the current owner

                    long ownerId = 0;
                    // ownerId stays 0 when no report id is given or the report has no owner, so
                    // the filter below then only drops an identity whose id is 0.
                    if (reportId != null)
                    {
                        currentOwner = serviceClient.ReadReportOwner(reportId.Value);
                        if (currentOwner != null)
                        {
                            ownerId = currentOwner.Id;
                        }
                    }

                    // Only user identities are requested, so groups are never offered as owners.
                    identities = serviceClient.ReadReportSharingIdentities(IdentityType.User);

                    return Json(
                        identities
                            .Where(i => i.Identity.Id != ownerId)
                            .Select(i => new ReportSharingIdentityViewModel(i)),
                        JsonRequestBehavior.AllowGet
                    );
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// For each candidate identity, works out whether it has access to all, some or none of the
        /// posted reports.
        /// </summary>
        [HttpPost]
        public ActionResult GetReportSharingMembership(ReportShare[] reports)
        {
            ReportServiceClient serviceClient;
            IEnumerable<ReportSharingIdentity> identities;
            List<ReportSharingIdentityViewModel> viewModel;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    #region Building Report Sharing Dictionary

                    // The current user is excluded only as a user; a group with the same id is
                    // kept, because the filter also checks the type.
                    Identity userIdentity = serviceClient.ReadCurrentUserIdentity();

                    // All Global Permissions + All Group Permissions + Selected Users Permissions
                    identities = serviceClient.ReadReportSharingIdentities(null)
                        .Where(i => i.Identity.Id != userIdentity.Id || i.Identity.Type == IdentityType.Group);

                    // Maps each report id to the identities it is shared with. Add throws if the
                    // posted array contains the same report id twice.
                    Dictionary<Guid, IEnumerable<ReportSharingIdentity>> reportSharingDictionary = new Dictionary<Guid, IEnumerable<ReportSharingIdentity>>();
                    IEnumerable<ReportSharingIdentity> reportSharingPermission;

                    foreach (ReportShare report in reports)
                    {
                        reportSharingPermission = null;

                        // A globally shared report counts as shared with every candidate identity,
                        // so it never drops an identity below All.
                        if (report.IsSharedGlobally)
                            reportSharingPermission = identities;
                        else
                            reportSharingPermission = serviceClient.ReadReportSharingGetSharedMembership(report.Id);

                        reportSharingDictionary.Add(report.Id, reportSharingPermission);
                    }
                    #endregion


                    viewModel = identities
                        .Select(i => new ReportSharingIdentityViewModel(i))
                        .ToList();

                    viewModel.ForEach(vm =>
                    {
                        // With three reports, an identity found in all three entries becomes All,
                        // one found in one or two becomes Some, and one found in none stays None.
                        // With an empty reports array, All over the empty dictionary is true, so
                        // every identity becomes All.
                        vm.SharedStatus = SharedCollectionStatus.None;

                        // Check if it is completely shared across all the Reports
                        if (reportSharingDictionary.All(entry => entry.Value.Any(i => i.Identity.Id == vm.Id && i.Identity.Type == vm.Type)))
                        {
                            vm.SharedStatus = SharedCollectionStatus.All;
                        }
                        else if (reportSharingDictionary.Any(entry => entry.Value.Any(i => i.Identity.Id == vm.Id && i.Identity.Type == vm.Type)))
                        {
                            // Else must be partially shared
                            vm.SharedStatus = SharedCollectionStatus.Some;
                        }

                    });



                    return Json(viewModel);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);

        }

        /// <summary>
        /// The same user and group id lists are applied to every report, together with each
        /// report's own IsSharedGlobally flag.
        /// </summary>
        [HttpPost]
        public ActionResult ShareReports(ReportShare[] reports, ReportSharingIdentityViewModel[] identities)
        {
            ReportServiceClient client;

            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    var userIds = new List<long>();
                    var groupIds = new List<long>();

                    if (identities != null)
                    {
                        foreach (var sharingInfo in identities)
                        {
                            // Entries without an id are skipped, and so are types other than User
                            // and Group.
                            if (sharingInfo.Id != null)
                            {
                                if (sharingInfo.Type == IdentityType.User)
                                {
                                    userIds.Add(sharingInfo.Id.Value);
                                }
                                else if (sharingInfo.Type == IdentityType.Group)
                                {
                                    groupIds.Add(sharingInfo.Id.Value);
                                }
                            }
                        }
                    }

                    reports.ForEach(report => { client.ShareReport(report.Id, userIds, groupIds, report.IsSharedGlobally); });

                    return new HttpStatusCodeResult(HttpStatusCode.OK);

                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// The user and group lists are rebuilt inside the loop for each report id, so every report
        /// gets identical lists; a null identities array sends empty lists.
        /// </summary>
        [HttpPost]
        public ActionResult RemoveReportSharing(Guid[] reportIds, ReportSharingIdentityViewModel[] identities)
        {
            ReportServiceClient client;

            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    reportIds.ForEach(id =>
                    {
                        List<long> userIds = new List<long>();
                        List<long> groupIds = new List<long>();

                        if (identities != null)
                        {
                            foreach (var item in identities)
                            {
                                if (item.Id != null)
                                {
                                    if (item.Type == IdentityType.User)
                                    {
                                        userIds.Add(item.Id.Value);
                                    }
                                    else if (item.Type == IdentityType.Group)
                                    {
                                        groupIds.Add(item.Id.Value);
                                    }
                                }
                            }
                        }

                        client.RemoveReportSharing(id, userIds, groupIds);

                    });

                    return new HttpStatusCodeResult(HttpStatusCode.OK);

                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        #endregion

        #region JSON Requests

        /// <summary>
        /// isRunning is true if any report's current version has a last run with status Started. A
        /// report that was never run has null LastRunInfo and counts as not running.
        /// </summary>
        [HttpPost]
        public ActionResult AreReportsRunning(Guid[] ids, bool returnData = false)
        {


            bool isRunningfound = false;
            List<ReportViewModel> resultReports = new List<ReportViewModel>();

            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    foreach (Guid id in ids)
                    {
                        // Passes the session user's admin flag as the second argument, unlike the
                        // detail reads, which pass false.
                        var report = serviceClient.ReadReport(id, SessionWrapper.CurrentUser.IsAdmin);
                        isRunningfound |= report.CurrentVersion.LastRunInfo != null && report.CurrentVersion.LastRunInfo.Status == ReportStatus.Started;
                        resultReports.Add(new ReportViewModel(report));
                    }
                    // reports is null unless returnData was requested, which keeps the response
                    // small when only the flag is needed.
                    return Json(new
                    {
                        isRunning = isRunningfound,
                        reports = returnData ? resultReports : null
                    });

                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Wraps each version in a view model, in the order the service returns them.
        /// </summary>
        [HttpPost]
        public ActionResult ReportVersions(Guid reportId)
        {
            var results = new List<ReportVersionViewModel>();
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    serviceClient.ReadReportVersions(reportId).ForEach(v => results.Add(new ReportVersionViewModel(v)));
                    return Json(results);

                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Deletes one version by id and answers 200 with no body.
        /// </summary>
        [HttpPost]
        public ActionResult DeleteReportVersion(long reportVersionId)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    serviceClient.DeleteReportVersion(reportVersionId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }


        /// <summary>
        /// Owner rows are left out, so the grid lists only the identities the report is shared
        /// with. ToDataSourceResult applies the grid's paging, sorting and filtering from the
        /// request, and a missing client yields an empty result.
        /// </summary>
        [HttpPost]
        public ActionResult ReportSharingGrid([DataSourceRequest]DataSourceRequest request, Guid id)
        {
            var viewModel = Enumerable.Empty<ReportSharingIdentityViewModel>();
            ReportServiceClient serviceClient;
            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    viewModel =
                        serviceClient.ReadReportSharingGetSharedMembership(id)
                            .Where(i => i.IsOwner == false)
                            .Select(i => new ReportSharingIdentityViewModel(i));
                }
            }


            return Json(viewModel.ToDataSourceResult(request));
        }


        /// <summary>
        /// Lists the report's runs as view models, paged and sorted by ToDataSourceResult; a
        /// missing client yields an empty grid.
        /// </summary>
        [HttpPost]
        public ActionResult ReportRunHistoryGrid([DataSourceRequest] DataSourceRequest request, Guid id)
        {
            var viewModel = Enumerable.Empty<ReportRunViewModel>();
            ReportServiceClient serviceClient;
            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    viewModel =
                        serviceClient
                            .ReadReportRuns(id)
                            .Select(r => new ReportRunViewModel(r));
                }
            }

            return Json(viewModel.ToDataSourceResult(request));
        }


        /// <summary>
        /// Lists the report's versions for the grid in the same way, with an empty result when no
        /// client is obtained.
        /// </summary>
        [HttpPost]
        public ActionResult ReportVersionsGrid([DataSourceRequest]DataSourceRequest request, Guid id)
        {
            var viewModel = Enumerable.Empty<ReportVersionViewModel>();
            ReportServiceClient serviceClient;
            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    viewModel =
                        serviceClient
                            .ReadReportVersions(id)
                            .Select(rv => new ReportVersionViewModel(rv));
                }
            }

            return Json(viewModel.ToDataSourceResult(request));
        }

        #endregion

        /// <summary>
        /// Returns the run output as name plus bytes, or null when no client is obtained, so
        /// callers must handle null.
        /// </summary>
        private FileData GetReportRunWorkbookData(long reportRunInfoId)
        {
            ReportServiceClient serviceClient;

            if (TryGetReportServiceClient(out serviceClient))
            {
                using (serviceClient)
                {
                    return serviceClient.DownloadReportRunOutput(reportRunInfoId);
                }
            }

            return null;
        }

        private string ScrubReportName(string reportName)
        {
            // The class matches backslash, slash, colon, asterisk, question mark, double quote,
            // angle brackets, pipe, tilde, hash, percent, ampersand, braces and period. Each match
            // becomes one underscore, so the only period in the final file name is the one before
            // xlsx.
            var invalidCharacters = new System.Text.RegularExpressions.Regex(@"[\\/:\*\?""<>\|~#%&\{\}\.]");
            return invalidCharacters.Replace(reportName, "_");
        }
    }
}
