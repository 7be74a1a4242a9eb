/*
 * Serves the report browser's HTTP actions: folder listing and search, grid data, folder and
 * report edits, running, cancelling and deleting reports, ownership transfer, and file downloads.
 * Most actions get a report or data source service client through a Try helper of the base
 * controller. They dispose it with a using block, forward the request values to one service call,
 * and turn the reply into JSON, a bare 200 status or a file. When no client is available, most
 * actions return an ActionError with a resource message. The three download actions return 404
 * instead, and ReportsGrid returns an empty grid. The session flag set by ToggleShowAllReports is
 * passed to folder reads, and session licence flags limit which data source types are offered for
 * upload.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Web.Mvc;
using Telrirex.Analytics;
using PririNor.Web.Areas.Reports.Models;
using PririNor.Web.Areas.ReportsApp.Helpers;
using PririNor.Web.Areas.ReportsApp.Models;
using PririNor.Web.Controllers;
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Web;
using GartaDex;
using GartaDex.Resources;

#endregion

namespace PririNor.Web.Areas.ReportsApp.Controllers
{
    [ObfuscationAttribute(Exclude = true)]
    [AjaxAuthorize]
    [Authorize]
    [SessionExpired]
    public class ReportController : NimbusControllerBase
    {
        #region Index

        /// <summary>
        /// Returns the view named after the action, with no model.
        /// </summary>
        public ActionResult Index()
        {
            return View();
        }

        #endregion

        #region Reports

        [HttpPost]
        public ActionResult Delete(Guid[] ids)
        {
            ReportServiceClient reportServiceClient;
            // The Try helper returns false when no client can be created; the out variable is then
            // left unused and the error path below runs.
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                // The using block disposes the client once the call returns or throws, which also
                // covers the return inside it; each action in this controller that obtains a
                // client follows this shape.
                using (reportServiceClient)
                {
                    reportServiceClient.DeleteReports(ids);

                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            // Reached only when no client was obtained; a failing service call throws instead of
            // arriving here.
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult DeleteReportVersion(long reportVersionId)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    reportServiceClient.DeleteReportVersion(reportVersionId);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        public ActionResult ReadFolder(Guid? id)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    // A null id is passed on unchanged, and the second argument is the session
                    // flag that ToggleShowAllReports sets.
                    var folder = reportServiceClient.ReadFolder(id, SessionWrapper.IsShowAllReports);

                    // AllowGet is required because this action has no HttpPost attribute, and
                    // MVC's Json refuses GET requests by default.
                    return Json(new FolderViewModel(folder), JsonRequestBehavior.AllowGet);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult SearchFolders(String search)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    var folder = reportServiceClient.SearchFolders(search, SessionWrapper.IsShowAllReports);

                    // No AllowGet is needed here because the action only accepts POST.
                    return Json(new FolderViewModel(folder));
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        public ActionResult GetUploadDataSources()
        {
            DataSourceServiceClient dataSourceServiceClient;
            if (TryGetDataSourceServiceClient(out dataSourceServiceClient))
            {
                using (dataSourceServiceClient)
                {
                    // BelroTia sources are never offered as upload targets, whatever the
                    // licences are.
                    IEnumerable<DataSourceSettings> allDataSources = dataSourceServiceClient.ReadDataSources()
                        .Where(d => d.Type != DataSourceType.BelroTia);

                    // Each unlicensed product family removes its own types from the sequence, and
                    // the Where calls stack. For example, with Nav licensed but GP not, GP2010 and
                    // GP2017 entries are dropped while Nav5 entries stay.
                    if (!SessionWrapper.IsNavLicensed)
                    {
                        allDataSources = allDataSources.Where(d => d.Type != DataSourceType.Nav5 && d.Type != DataSourceType.Nav7 && d.Type != DataSourceType.Nav9 && d.Type != DataSourceType.Nav18);
                    }

                    if (!SessionWrapper.IsGpLicensed)
                    {
                        allDataSources = allDataSources.Where(d => d.Type != DataSourceType.GP2010 && d.Type != DataSourceType.GP2017);
                    }

                    if (!SessionWrapper.IsBusinessCentralLicensed)
                    {
                        allDataSources = allDataSources.Where(d => d.Type != DataSourceType.BusinessCentralOnline100 && d.Type != DataSourceType.BusinessCentralOnline110 && d.Type != DataSourceType.BusinessCentralOnline120 && d.Type != DataSourceType.BusinessCentralOnline130);
                    }

                    // This Json call uses the default behaviour, which rejects GET requests, so
                    // callers must use POST.
                    return Json(allDataSources);
                }
            }
            // Unlike most actions here, the missing-client case reports a data-source-specific
            // message.
            return ActionError(StringResources.DataSourcesCouldNotBeRetrievedMessage);
        }

        public ActionResult GetDataSourceCompanies(long dataSourceId)
        {
            DataSourceServiceClient dataSourceServiceClient;
            if (TryGetDataSourceServiceClient(out dataSourceServiceClient))
            {
                using (dataSourceServiceClient)
                {
                    // The service returns the company names paired with a second string, and the
                    // pair is serialised as it is.
                    Tuple<IEnumerable<String>, string> companies = dataSourceServiceClient.ReadCompanies(dataSourceId);

                    return companies != null ? Json(companies) : null;
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ReportsGrid(DataRequest request, Guid? id, String search = "")
        {
            // The list starts empty so that, without a client, the grid helper still gets a valid,
            // empty input rather than an error.
            List<IReportsItemViewModel> reportsItemViewModel = new List<IReportsItemViewModel>();
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    // A null, empty or whitespace-only search reads the folder given by id. Any
                    // other text searches instead and ignores id, so "  " lists the folder while
                    // "Q1" searches.
                    var itemData = string.IsNullOrWhiteSpace(search) ? new FolderViewModel(reportServiceClient.ReadFolder(id, SessionWrapper.IsShowAllReports)) : new FolderViewModel(reportServiceClient.SearchFolders(search, SessionWrapper.IsShowAllReports));

                    // Child folders are added before reports, so the combined list handed to the
                    // grid helper has folders first.
                    reportsItemViewModel.AddRange(itemData.ChildFolders.Cast<IReportsItemViewModel>());
                    reportsItemViewModel.AddRange(itemData.Reports.Cast<IReportsItemViewModel>());
                }
            }

            // ReportGridHelper applies the grid request to the combined list, and its result is
            // what gets serialised.
            return Json(ReportGridHelper.ReportsGridResult(reportsItemViewModel, request));
        }

        [HttpPost]
        public ActionResult AddFolder(Guid? parentFolderId, String newFolderName)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    Folder parentFolder = null;

                    // Without a parent id the new folder is created with a null parent.
                    if (parentFolderId.HasValue)
                    {
                        // The parent is identified only by its id, which also fills the name
                        // argument as text.
                        parentFolder = new Folder(parentFolderId.Value, parentFolderId.Value.ToString());
                    }

                    // The folder's id is generated here, not by the service, and the name is
                    // trimmed, so "  Sales  " is stored as "Sales".
                    var newFolder = new Folder(Guid.NewGuid(), newFolderName.Trim(), parentFolder);
                    var folder = reportServiceClient.AddFolder(newFolder);

                    // The reply is the folder the service returned, not the object built above.
                    return Json(new FolderViewModel(folder));
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Run Report
        /// </summary>
        [HttpPost]
        public ActionResult RunReport(Guid id, IEnumerable<RunOptionViewModel> options, bool updateDefaultOptions = false, bool runWithLogging = false)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    // A null options list becomes an empty array, so the service always receives a
                    // sequence. Each view model is converted with ToReportOption as the service
                    // enumerates it.
                    reportServiceClient.RunReport(id, (options?.Select(o => o.ToReportOption()) ?? new ReportOption[0]), updateDefaultOptions, runWithLogging);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult RunReports(Guid[] ids)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    reportServiceClient.RunReports(ids);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult MoveItems(MoveItemContext moveItemContext)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    reportServiceClient.MoveItem(moveItemContext);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult DeleteFolders(Guid[] ids)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    reportServiceClient.DeleteFolders(ids);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ToggleShowAllReports(Boolean isShow)
        {
            // The flag lives in the session, and later ReadFolder, SearchFolders and ReportsGrid
            // calls in the same session pass it to the service; no client is needed, so there is
            // no error path.
            SessionWrapper.IsShowAllReports = isShow;
            return new HttpStatusCodeResult(HttpStatusCode.OK);
        }

        [HttpPost]
        public ActionResult UpdateReportName(Guid id, String name)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    // Read-modify-write: the full report is fetched so that all fields except Name
                    // go back to UpdateReport as they were read.
                    var report = reportServiceClient.ReadReport(id);
                    report.Name = name;

                    reportServiceClient.UpdateReport(report);

                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult UpdateFolderName(Guid id, String name)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    // The second argument is false here regardless of the session flag, unlike the
                    // folder reads above.
                    var folder = reportServiceClient.ReadFolder(id, false, true);
                    folder.Name = name;

                    reportServiceClient.UpdateFolder(folder);

                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Downloads the report exception log
        /// </summary>
        /// <param name="id">The report run info identifier</param>
        /// <param name="reportName">the name of the report</param>
        /// <returns>the result of the download action</returns>
        public ActionResult DownloadReportRunExceptionLog(long id, String reportName)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    // The run's stored exception is rebuilt into an Exception object before its
                    // type is tested.
                    Exception deserializedException = (reportServiceClient.ReadReportRun(id)).Exception.Deserialize();
                    // Only a fatal report error produces a file; any other exception type, like a
                    // missing client, falls through to 404.
                    if (deserializedException is ReportFatalErrorException)
                    {
                        ReportFatalErrorException reportFatalErrorException = (ReportFatalErrorException)deserializedException;

                        // In the format string, {1} appears twice, giving three parts separated by
                        // newlines: the executing assembly's name, the inner exception text, then
                        // the captured console reads.
                        string logOutput = String.Format("{0}{1}{2}{1}{3}",
                            Assembly.GetExecutingAssembly().GetName(),
                            Environment.NewLine,
                            reportFatalErrorException.InnerException.ToString(),
                            reportFatalErrorException.ConsoleReads
                            );

                        return GetReportExceptionLogResult(reportName, logOutput);
                    }
                }
            }

            return HttpNotFound();
        }

        public ActionResult DownloadReportRun(long id)
        {
            // The helper returns null when no client is available, and the null-conditional check
            // turns that, like a result without bytes, into 404.
            var fileData = GetReportRunWorkbookData(id);

            if (fileData?.Bytes != null)
            {
                return GetWorkbookContentResult(fileData.Name, fileData.Bytes);
            }

            return HttpNotFound();
        }

        public ActionResult DownloadReportTemplate(long id)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    var fileData = reportServiceClient.DownloadReportTemplate(id);
                    // Only a result with bytes becomes a workbook download; otherwise the action
                    // ends in 404.
                    if (fileData.Bytes != null)
                    {
                        return GetWorkbookContentResult(fileData.Name, fileData.Bytes);
                    }
                }
            }

            return HttpNotFound();
        }

        public ActionResult GetReportCultureInfo(long reportVersionId)
        {
            ReportServiceClient client;
            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    var cultureId = client.ReadReportVersionCulture(reportVersionId);
                    // A version id of 0 returns false instead of a culture description.
                    if (reportVersionId == 0L)
                    {
                        return Json(false, JsonRequestBehavior.AllowGet);
                    }

                    var culture = new CultureInfo(cultureId);
                    var region = new RegionInfo(cultureId);
                    // The fixed sample shows how the report's culture renders money and numbers.
                    // For example, en-US gives "$1,234.56" for "C" and "1,234.56" for "n", while
                    // de-DE gives "1.234,56 €" and "1.234,56".
                    var value = 1234.56;
                    var currencyFormat = value.ToString("C", culture);
                    var numberFormat = value.ToString("n", culture);
                    // Today's date is written with the culture's short date pattern, for example
                    // "M/d/yyyy" for en-US.
                    var dateFormat = DateTime.Today.ToString(culture.DateTimeFormat.ShortDatePattern, culture);

                    var reportCultureViewModel = new ReportCultureViewModel
                    {
                        CultureName     = culture.DisplayName,
                        DateFormat      = dateFormat,
                        CurrencyFormat  = currencyFormat,
                        NumberFormat    = numberFormat
                    };

                    return Json(reportCultureViewModel, JsonRequestBehavior.AllowGet);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Saves the report open type
        /// </summary>
        [HttpPost]
        public ActionResult SaveReportOpenType(ReportOpenType reportOpenType)
        {
            ReportServiceClient client;
            if (TryGetReportServiceClient(out client))
            {
                // This client is disposed here, like the actions that wrap it in a using
                // block.
                using (client)
                {
                    client.SaveGeneralSettings(new GeneralSettings(reportOpenType));
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Gets the report open type
        /// </summary>
        [HttpPost]
        public ActionResult GetReportOpenType()
        {
            ReportServiceClient client;
            if (TryGetReportServiceClient(out client))
            {
                // The client is disposed here as well.
                using (client)
                {
                    // Only the open type is taken from the general settings and serialised.
                    return Json(client.ReadGeneralSettings().ReportOpenType);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Cancel reports
        /// </summary>
        /// <param name="ids">The report identifiers</param>
        [HttpPost]
        public ActionResult CancelReports(Guid[] ids)
        {
            ReportServiceClient client;
            if (TryGetReportServiceClient(out client))
            {
                // The client is disposed here as well.
                using (client)
                {
                    client.CancelReports(ids);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        /// <summary>
        /// Cancels the report version
        /// </summary>
        /// <param name="reportId">The report identifier</param>
        /// <param name="versionId">The version identifier</param>
        public ActionResult CancelReportVersion(Guid reportId, long versionId)
        {
            ReportServiceClient client;
            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    // The single version id is wrapped in an array to fit the service method,
                    // which takes many.
                    client.CancelReportVersions(new[] { versionId });
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult ChangeOwner(Guid[] ids, long ownerId, bool transferRunHistory)
        {
            ReportServiceClient client;
            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    // One ownership transfer call is made per id, all on the same client. If one
                    // call throws, transfers already made stay done and the remaining ids are not
                    // attempted.
                    ids.ForEach(id => client.TransferReportOwnership(id, ownerId, transferRunHistory));
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult GetEligibleReportOwners(long currentOwnerId)
        {
            DataSourceServiceClient dataSourceServiceClient;

            if (TryGetDataSourceServiceClient(out dataSourceServiceClient))
            {
                using (dataSourceServiceClient)
                {
                    // Only group identities are eligible, and the current owner is left out. The
                    // display name falls back to Name when FullName is null, so a group with
                    // FullName null and Name "Finance" is shown as "Finance".
                    var identities = dataSourceServiceClient.ReadIdentities()
                        .Where(i => i.Type == IdentityType.Group && i.Id != currentOwnerId)
                        .Select(u => new
                        {
                            Id = u.Id,
                            Name = u.FullName ?? u.Name
                        });

                    return Json(identities);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        private FileContentResult GetReportExceptionLogResult(string fileName, string logOutput)
        {
            // A missing user agent becomes an empty string, and lower-casing makes the browser
            // check case-insensitive.
            string agent = (Request.UserAgent ?? string.Empty).ToLower();
            if (agent.Contains("trident") || agent.Contains("edge"))
            {
                //Escape the filename for IE and Edge users
                fileName = Uri.EscapeDataString(fileName);
            }

            // Inline false makes the header an attachment, so browsers download the log as a .txt
            // file instead of showing it.
            var contentDisposition = new System.Net.Mime.ContentDisposition()
            {
                FileName = fileName + ".txt",
                Inline = false,
            };

            // Content-Length is taken from the UTF-8 byte count, not the character count, because
            // a character such as "é" takes two bytes.
            byte[] fileBytes = Encoding.UTF8.GetBytes(logOutput);

            // The headers are added by hand because the File overload used below is given no
            // download name.
            Response.AppendHeader("Content-Disposition", contentDisposition.ToString());
            Response.AppendHeader("Content-Length", fileBytes.Length.ToString());

            return File(fileBytes, "text/plain");
        }

        /// <summary>
        /// Gets the report run instance workbook data
        /// </summary>
        /// <param name="reportRunInfoId">The reportRunInfo identifier</param>
        private FileData GetReportRunWorkbookData(long reportRunInfoId)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    // The service result is returned from inside the using block, so the client is
                    // disposed after the data has been fetched.
                    return reportServiceClient.DownloadReportRunOutput(reportRunInfoId);
                }
            }

            // A null result here means no client was available; DownloadReportRun turns it into
            // 404.
            return null;
        }

        #endregion
    }
}
