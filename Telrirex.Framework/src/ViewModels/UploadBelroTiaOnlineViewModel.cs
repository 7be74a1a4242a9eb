/*
 * Uploads a workbook as a report to the angles service. Publish reads the workbook's bytes through
 * a graph client for paths starting with httpsPrefix, or from disk for any other path. It then
 * looks up the connection id of the data source named by DataSourceName and sends the bytes with
 * the report name, description and company from the base view model. A failed upload shows the
 * service's message when there is one, and any exception goes to the shared error handler. The
 * method returns true only on a success status.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Data.Shared;
using Telrirex.Services.Client.AnglesService;
using Telrirex.Services.Shared;
using GartaDex.Resources;
using static TalbeTia.ErrorHandler;

namespace Telrirex.Framework.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal  class UploadBelroTiaOnlineViewModel : PublishViewModel
    {
        public string WindowCaption { get; }

        /// <summary>
        /// Passes null for the base's two remaining arguments; the caption inserts a fixed service
        /// name into the resource text.
        /// </summary>
        public UploadBelroTiaOnlineViewModel(string workbookPath) : base(workbookPath, null, null)
        {
            WindowCaption = string.Format(StringResources.UploadBelroTiaOnlineCaption, "Reports Center");
        }

        public override bool Publish()
        {
            // The service client is disposed when Publish leaves, whichever branch returns.
            using (var anglesServiceClient = new AnglesServiceClient())
            {
                // Paths starting with httpsPrefix (from UploadBelroTiaViewModel) are fetched
                // through the graph client. Every other path is read from disk.
                if (WorkbookPath.StartsWith(httpsPrefix))
                {
                    try
                    {
                        // An authentication failure and a failed fetch both show the same
                        // not-authorized message and return false before anything is uploaded.
                        var graphClient = new GetGraphClient();
                        if (!graphClient.AuthenticateGraphClient())
                        {
                            JetMessageBoxNoHeader.Show(string.Format(StringResources.Office365AuthenticationNotAuthorized, Environment.NewLine), ExcelContext.Instance.Handle, JetDialogIcon.Information);
                            return false;
                        }
                        if (!graphClient.GetStream(WorkbookPath))
                        {
                            JetMessageBoxNoHeader.Show(string.Format(StringResources.Office365AuthenticationNotAuthorized, Environment.NewLine), ExcelContext.Instance.Handle, JetDialogIcon.Information);
                            return false;
                        }

                        // Sizes the buffer to the downloaded stream's length and reads into it;
                        // the cast means the length is handled as an int.
                        byte[] fileBytes = new byte[graphClient.newStream.Length];
                        graphClient.newStream.Read(fileBytes, 0, (int)graphClient.newStream.Length);
                        // If the data source is not an IAnglesConnection, connectionId is null and
                        // is passed to the upload as it is.
                        var connection = JetDataSourceSettings.DataSources[DataSourceName] as IAnglesConnection;
                        var connectionId = connection?.ConnectionId;
                        var upload = anglesServiceClient.UploadReport(fileBytes, WorkbookPath, connectionId, ReportName, ReportDescription, Company);
                        // On a failed status, the message from HandleUploadReportResponse is shown
                        // only when it is non-empty; the status alone still decides the return
                        // value.
                        if (!upload.IsSuccessStatusCode)
                        {
                            var uploadMessage = anglesServiceClient.HandleUploadReportResponse(upload);
                            if (!string.IsNullOrEmpty(uploadMessage))
                            {
                                JetMessageBoxNoHeader.Show(uploadMessage, ExcelContext.Instance.Handle, JetDialogIcon.Information);
                            }
                        }
                        // The downloaded stream and the graph client are released once the upload
                        // call has returned.
                        graphClient.newStream.Close();
                        graphClient.Dispose();
                        return upload.IsSuccessStatusCode;
                    }
                    catch (Exception e)
                    {
                        // Any exception from the fetch or the upload ends here: ShowNextError is
                        // set before Handle receives it, and Publish reports failure.
                        ShowNextError = true; Handle(e);
                        return false;
                    }
                }
                try
                {
                    // FileShare.ReadWrite lets the file be opened even while another handle has it
                    // open for reading or writing.
                    using (var fileStream = new FileStream(WorkbookPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        var fileBytes = new byte[fileStream.Length];
                        fileStream.Read(fileBytes, 0, (int)fileStream.Length);
                        // Same lookup, upload and message handling as the graph branch; the file
                        // stream is closed by the using block.
                        var connection = JetDataSourceSettings.DataSources[DataSourceName] as IAnglesConnection;
                        var connectionId = connection?.ConnectionId;
                        var upload = anglesServiceClient.UploadReport(fileBytes, WorkbookPath, connectionId, ReportName, ReportDescription, Company);
                        if (!upload.IsSuccessStatusCode)
                        {
                            var uploadMessage = anglesServiceClient.HandleUploadReportResponse(upload);
                            if (!string.IsNullOrEmpty(uploadMessage))
                            {
                                JetMessageBoxNoHeader.Show(uploadMessage, ExcelContext.Instance.Handle, JetDialogIcon.Information);
                            }
                        }

                        return upload.IsSuccessStatusCode;
                    }
                }
                catch (Exception e)
                {
                    ShowNextError = true; Handle(e);
                    return false;
                }
            }
        }
    }
}
