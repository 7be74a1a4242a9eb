/*
 * Accepts uploaded workbook files and answers polling for upload progress. UploadReport takes the
 * first posted file and keeps its bytes only for .xlsx, then sends them to the report service as a
 * new upload with a fresh id, target folder, data source and company. UploadReportNameConflict
 * resubmits an existing report with no bytes and the caller's chosen upload type, copying the data
 * source and company from the stored report. AreReportsUploading returns report view models with a
 * flag the client can poll, and UploadBudgetFormAssignmentFile sends .xlsx or .xlsm files to the
 * budget service.
 */
#region

using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Web;
using System.Web.Mvc;
using Telrirex.Analytics;
using PririNor.Web.Areas.Reports.Models;
using PririNor.Web.Controllers;
using PririNor.Web.Helpers;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;
using GartaDex.Resources;

#endregion

namespace PririNor.Web.Areas.ReportsApp.Controllers
{
    /// <summary>
    /// A read-only session lets concurrent requests from one session run without waiting on the
    /// session lock, but session values cannot be written from these actions.
    /// </summary>
    [SessionState(System.Web.SessionState.SessionStateBehavior.ReadOnly)]
    public class UploadController : NimbusControllerBase
    {
        public ActionResult UploadReport(Guid? parentFolderId, long dataSourceId, String company)
        {
            // Without a posted file, the action fails before any service client is created.
            if (Request.Files == null || Request.Files.Count < 1)
                return ActionError(StringResources.ErrorProcessingRequestMessage);

            // Only the first posted file is used; any further files are ignored.
            HttpPostedFileBase file = Request.Files[0];

            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                        byte[] fileContents = new byte[0];
                        // The extension check is case-insensitive, so "Book.XLSX" matches. Other
                        // files, such as .xls or .csv, are still sent, but with an empty byte
                        // array.
                        if (Path.GetExtension(file.FileName).ToLower() == ".xlsx")
                        {
                            // The stream is read until ContentLength bytes have been taken or it ends.
                            fileContents = new BinaryReader(file.InputStream).ReadBytes(file.ContentLength);
                        }

                        // Each upload gets a new report id and is marked as a new upload.
                        var reportUploadContext = new ReportUploadContext(ReportUploadSource.Report,
                            Guid.NewGuid(), parentFolderId, file.FileName, String.Empty, fileContents,
                            ReportUploadType.New, dataSourceId, company);

                        reportServiceClient.UploadReport(reportUploadContext);

                        return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        public ActionResult UploadReportNameConflict(Guid reportId, string reportName, ReportUploadType reportUploadType, Guid? parentFolderId)
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                        // The stored report supplies the data source and company, so the caller
                        // only picks the name, type and folder.
                        var report = reportServiceClient.ReadReport(reportId);
                        byte[] fileContents = new byte[0];

                        var reportUploadContext = new ReportUploadContext(ReportUploadSource.Report,
                            reportId, parentFolderId, reportName, string.Empty, fileContents,
                            reportUploadType, report.DataSourceId, report.Company);

                        reportServiceClient.UploadReport(reportUploadContext);

                        return new HttpStatusCodeResult(HttpStatusCode.OK);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        [HttpPost]
        public ActionResult AreReportsUploading()
        {
            ReportServiceClient reportServiceClient;
            if (TryGetReportServiceClient(out reportServiceClient))
            {
                using (reportServiceClient)
                {
                    // The filter admits versions in Ready, Uploaded and Processing status.
                    var readReportsFilter = new ReadReportsFilter();
                    readReportsFilter.AllowedVersionStatuses.Add(ReportVersionStatus.Ready);
                    readReportsFilter.AllowedVersionStatuses.Add(ReportVersionStatus.Ready);
                    readReportsFilter.AllowedVersionStatuses.Add(ReportVersionStatus.Uploaded);
                    readReportsFilter.AllowedVersionStatuses.Add(ReportVersionStatus.Processing);

                    //return the report and its status
                    //-since the client is not getting any updates regarding what report has uploaded or not
                    var allReports = (reportServiceClient.ReadReports(false, readReportsFilter)).ToArray();
                    var returnValsReport = allReports.Select(r => new ReportViewModel(r)).ToList();

                    // The flag is true while any current version is Uploaded or Processing; Ready
                    // reports appear in the list but do not set it.
                    var uploading = returnValsReport.Any(r =>
                        r.CurrentVersion.StatusCode == (int)ReportVersionStatus.Uploaded ||
                        r.CurrentVersion.StatusCode == (int)ReportVersionStatus.Processing);

                    return Json(new { UploadingFiles = uploading, Reports = returnValsReport }, JsonRequestBehavior.AllowGet);
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }

        public ActionResult UploadBudgetFormAssignmentFile(long assignmentId)
        {
            // The same array is used for the check and the error text, which lists the types as
            // ".xlsx, .xlsm".
            var allowedFileTypes = new string[] { ".xlsx", ".xlsm" };

            if (Request.Files == null || Request.Files.Count < 1)
                return ActionError(StringResources.ErrorProcessingRequestMessage);

            HttpPostedFileBase file = Request.Files[0];

            BudgetServiceClient budgetServiceClient;
            if (TryGetBudgetServiceClient(out budgetServiceClient))
            {
                using (budgetServiceClient)
                {
                    byte[] fileContents = new byte[0];
                    // The extension is lower-cased, so "Plan.XLSM" is accepted.
                    var fileFormat = Path.GetExtension(file.FileName).ToLower();
                    var allowedUpload = allowedFileTypes.Contains(fileFormat);
                    if (allowedUpload)
                    {
                        fileContents = new BinaryReader(file.InputStream).ReadBytes(file.ContentLength);
                        var budgetFormAssignmentFileModel = new BudgetFormAssignmentFileModel(0, file.FileName, assignmentId, fileContents);

                        budgetServiceClient.UploadBudgetFormAssignmentFile(budgetFormAssignmentFileModel);

                        return new HttpStatusCodeResult(HttpStatusCode.OK);
                    }
                    else
                    {
                        // The message is built from the file name and the allowed extensions
                        // joined with commas.
                        return ActionError(string.Format(StringResources.FileUploadInvalidFileExtensionMessage, file.FileName, String.Join(", ", allowedFileTypes)));
                    }
                }
            }

            return ActionError(StringResources.ErrorProcessingRequestMessage);
        }
    }
}
