/*
 * Handles file uploads and upload-status polling for reports and budget form assignments. Each
 * action first gets a service client through TryGetReportServiceClient or
 * TryGetBudgetServiceClient and returns ActionError if that fails. Otherwise it disposes the
 * client through a using block, builds an upload context or model from the posted file or from a
 * stored report, and returns HTTP 200. Because session state is read-only, ASP.NET does not take
 * the exclusive session lock, so these requests need not wait for other requests from the same
 * session.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using PririNor.Web.Areas.Reports.Models;
using PririNor.Web.Controllers;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Controllers
{
    /// <summary>
    /// Handles report and budget files uploaded from client.
    /// </summary>
    [SessionState(SessionStateBehavior.ReadOnly)]
    public class UploadController : NimbusControllerBase
    {
        /// <summary>
        /// Uploads the report.
        /// </summary>
        /// <param name="parentFolderId">The parent folder identifier.</param>
        /// <param name="dataSourceId">The data source identifier.</param>
        /// <param name="company">The company.</param>
        /// <returns></returns>
        public ActionResult UploadReport(Guid? parentFolderId, long dataSourceId, string company)
        {
            // A request with no posted file fails here, before any report service client is
            // opened.
            if (Request.Files == null || Request.Files.Count < 1)
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }

            // Only the first posted file is processed, and any further files in the same request
            // are ignored.
            var contentFile = Request.Files[0];

            byte[] fileBytes;

            // Filled by TryGetReportServiceClient and only used after that returns true.
            ReportServiceClient client;
            //Check report service client connection
            if (TryGetReportServiceClient(out client))
            {
                // The using block disposes the client when the action returns and also when
                // UploadReport throws.
                using (client)
                {
                    // The array starts empty, so a file that is not .xlsx still reaches the report
                    // service with its name but no content.
                    fileBytes = new byte[0];
                    // The extension is lower-cased, so "Q1.XLSX" gives ".xlsx" and matches, while
                    // "Q1.xls" or a name with no extension gives a different string and leaves the
                    // array empty.
                    if (Path.GetExtension(contentFile.FileName).ToLower() == ".xlsx")
                    {
                        // The stream is read until ContentLength bytes have been taken or it ends.
                        fileBytes = new BinaryReader(contentFile.InputStream).ReadBytes(contentFile.ContentLength);
                    }

                    //Create report upload context
                    var reportContext = new ReportUploadContext(ReportUploadSource.WebPortal, Guid.NewGuid(), parentFolderId,
                        contentFile.FileName, string.Empty, fileBytes, ReportUploadType.New,
                        dataSourceId, company);

                    //Upload report
                    client.UploadReport(reportContext);
                    // The response is a bare 200 with no body, and an exception from UploadReport
                    // is not caught here.
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            else
            {
                // The client could not be obtained, so nothing was uploaded.
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        /// <summary>
        /// Re-uploads an existing report under its own id with the caller's name, upload type and
        /// folder, and sends no file content. The data source id and company are read from the
        /// stored report because this request does not carry them.
        /// </summary>
        public ActionResult UploadReportNameConflict(Guid reportId, string reportName, ReportUploadType reportUploadType, Guid? parentFolderId)
        {
            ReportServiceClient client;
            //Check report service client connection
            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    //Need to get DataSourceId and Company from Report to Upload Report
                    var report = client.ReadReport(reportId, false);
                    // This path carries no new workbook content.
                    var fileBytes = new byte[0];

                    //Create report upload context
                    var reportContext = new ReportUploadContext(ReportUploadSource.WebPortal, reportId, parentFolderId,
                        reportName, string.Empty, fileBytes, reportUploadType,
                        report.DataSourceId, report.Company);

                    //Upload report
                    client.UploadReport(reportContext);
                    return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        /// <summary>
        /// Returns, for GET polling, the reports whose versions are Processing or Ready, together
        /// with an Uploading flag.
        /// </summary>
        public ActionResult AreReportsUploading()
        {
            ReportServiceClient client;
            //Check report service client connection
            if (TryGetReportServiceClient(out client))
            {
                using (client)
                {
                    // The filter limits the service query to versions with the statuses added
                    // below.
                    var filter = new ReadReportsFilter();
                    filter.AllowedVersionStatuses.Add(ReportVersionStatus.Processing);
                    filter.AllowedVersionStatuses.Add(ReportVersionStatus.Processing);
                    filter.AllowedVersionStatuses.Add(ReportVersionStatus.Processing);
                    filter.AllowedVersionStatuses.Add(ReportVersionStatus.Ready);

                    // Each returned item is wrapped by the ReportViewModel constructor, which
                    // throws ArgumentException for any item that is not a Report.
                    var reportList = client.ReadReports(false, filter).ToArray().Select(r => new ReportViewModel(r))
                        .ToList();
                    // Uploading is true when at least one listed report's current version has the
                    // Ready or Processing status code. AllowGet is needed because MVC's Json
                    // result refuses GET requests by default.
                    return
                        Json(
                            new
                            {
                                Uploading =
                                    reportList.Any(
                                        r =>
                                            r.CurrentVersion.StatusCode == (int)ReportVersionStatus.Ready ||
                                            r.CurrentVersion.StatusCode == (int)ReportVersionStatus.Processing),
                                Reports = reportList
                            },
                            JsonRequestBehavior.AllowGet);
                }
            }
            else
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }

        /// <summary>
        /// Uploads the budget form assignment file.
        /// </summary>
        /// <param name="assignmentId">The assignment identifier.</param>
        /// <returns></returns>
        public ActionResult UploadBudgetFormAssignmentFile(long assignmentId)
        {
            // The same array drives both the extension check and the list shown in the error
            // message.
            var excelExtensions = new[]
            {
                ".xlsx",
                ".xlsm"
            };

            // A request with no posted file fails before the budget client is opened.
            if (Request.Files == null || Request.Files.Count < 1)
            {
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }

            var contentFile = Request.Files[0];
            BudgetServiceClient client;

            //Check budget service client connection
            if (TryGetBudgetServiceClient(out client))
            {
                using (client)
                {
                    var fileBytes = new byte[0];
                    // For example, "Plan.XLSM" gives ".xlsm", which matches, while "Plan.csv"
                    // falls through to the invalid-extension error.
                    var extension = Path.GetExtension(contentFile.FileName).ToLower();

                    // Any other extension returns ActionError naming the file and ".xlsx, .xlsm",
                    // and the using block still disposes the client.
                    if (excelExtensions.Contains(extension))
                    {
                        // The reader takes ContentLength bytes from the stream, or fewer if the
                        // stream ends first.
                        fileBytes = new BinaryReader(contentFile.InputStream).ReadBytes(contentFile.ContentLength);

                        //create model as a budget form assignment file
                        //Id is 0 as we only allow one excel assigned at anytime for each assignment,
                        //therefore each new attachment should update the OLD attachment
                        var budgetFormAssignmentFileModel = new BudgetFormAssignmentFileModel(0L, contentFile.FileName,
                            assignmentId, fileBytes);
                        // The model is sent with id 0, and a 200 follows only if the call returns
                        // without throwing.
                        client.UploadBudgetFormAssignmentFile(budgetFormAssignmentFileModel);
                        return new HttpStatusCodeResult(HttpStatusCode.OK);
                    }

                    //Return bad request error for invalid file extension
                    return
                        ActionError(string.Format(StringResources.FileUploadInvalidFileExtensionMessage,
                            contentFile.FileName, string.Join(", ", excelExtensions)));
                }
            }
            else
            {
                // The budget client could not be obtained, so nothing was uploaded.
                return ActionError(StringResources.ErrorProcessingRequestMessage);
            }
        }
    }
}
