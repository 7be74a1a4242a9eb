/*
 * Drives the update dialog through view-model states: begin, an optional compatibility warning,
 * downloading, and then completed, cancelled or skipped. The installer path is fixed at
 * construction inside the user's Downloads folder, with a numbered suffix if the name is taken.
 * With internet access, WebClient fetches the file asynchronously from an edition-specific URL and
 * reports progress and completion through events. Without it, under centralized settings, the file
 * is streamed from the settings service on a worker thread. Cancelling sets a flag, stops
 * whichever download is running and deletes the file at the target path if it exists.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Services.Client.Clients;
using Telrirex.Settings.ViewModels;
using GartaDex;

namespace Telrirex.Settings.Views
{
    public partial class UpdateAvailableWindow : JetWindow
    {
        private UpdateAvailableWindowViewModel ViewModel => DataContext as UpdateAvailableWindowViewModel;
        /// <summary>
        /// Set by DownloadFromWeb and kept after its using block ends. Cancel uses it to tell which
        /// download path ran, and the completion handler compares its sender against it.
        /// </summary>
        private WebClient WebClient { get; set; }
        /// <summary>
        /// Exists only while DownloadFromPrinoRio runs; its registration moves the view model to
        /// the cancelled state when cancellation is requested.
        /// </summary>
        private CancellationTokenSource CancellationToken { get; set; }

        /// <summary>
        /// Both download paths and the completion handler check this flag, so a cancel suppresses
        /// the file write and the completed state.
        /// </summary>
        private bool IsCancelled { get; set; }
        public bool IsUpdateSkipped { get; private set; }
        /// <summary>
        /// Saved by DownloadFromWeb and restored by WebClient_DownloadFileCompleted once the
        /// asynchronous download ends.
        /// </summary>
        private SecurityProtocolType PreviousSecurityProtocol { get; set; }

        private InstallerFileInfo FileInfo { get; }

        /// <summary>
        /// Three edition types count as Professional. These flags choose the download URL, the
        /// release-notes link and the installer file name.
        /// </summary>
        public static bool SkuIsProfessional => ProductManager.Instance.EditionType == EditionType.Professional 
                || ProductManager.Instance.EditionType == EditionType.Standalone 
                || ProductManager.Instance.EditionType == EditionType.Professional2023;
        public static bool SkuIsExpress => ProductManager.Instance.EditionType == EditionType.Express;
        public static bool SkuIsFinancials => ProductManager.Instance.EditionType == EditionType.TelrirexFinancials;

        public UpdateAvailableWindow()
        {
            InitializeComponent();
            DataContext = new UpdateAvailableWindowViewModel();

            // The string form of the new version becomes part of the zip file name.
            FileInfo = new InstallerFileInfo(UpdateAvailableManager.Instance.NewVersion.ToString());
        }

        /// <summary>
        /// Runs on a worker thread. The whole service stream is buffered in memory and written to
        /// disk only if no cancel has arrived. Cancellation takes effect only at the IsCancelled
        /// checks; the copy itself is not interrupted.
        /// </summary>
        private void DownloadFromPrinoRio()
        {
            using (FileStreamServiceClient client = JetSettingsServiceClientProvider.Instance.GetFileStreamServiceClient())
            using (CancellationToken = new CancellationTokenSource())
            using (CancellationToken.Token.Register(() => Dispatcher.Invoke(() => ViewModel.SetCancelledState())))
            using (MemoryStream memoryStream = new MemoryStream())
            {
                if (!IsCancelled)
                {
                    client.DownloadJetInstaller().CopyTo(memoryStream);

                    if (!IsCancelled)
                    {
                        File.WriteAllBytes(FileInfo.FullPath, memoryStream.ToArray());
                    }
                }

                if (!IsCancelled)
                {
                    // State changes go through the Dispatcher because this method runs off the UI
                    // thread.
                    Dispatcher.Invoke(() => ViewModel.SetCompletedState());
                }
            }
        }

        private void DownloadFromWeb()
        {
            // TLS 1.2 and 1.3 are added to the process-wide setting. DownloadFileAsync returns
            // before the download ends, so the previous value is restored when it completes, or
            // in finally if the download did not start.
            SecurityProtocolType securityProtocol = ServicePointManager.SecurityProtocol;
            PreviousSecurityProtocol = securityProtocol;
            bool downloadStarted = false;

            try
            {
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls13 | SecurityProtocolType.Tls12;
                using (WebClient = new WebClient())
                {
                    Uri url = null;

                    if (SkuIsProfessional)
                    {
                        url = new Uri(UpdateAvailableManager.Instance.ProfessionalDownloadUrl);
                    }
                    else if (SkuIsFinancials)
                    {
                        url = new Uri(UpdateAvailableManager.Instance.FinancialsDownloadUrl);
                    }
                    else if (SkuIsExpress)
                    {
                        url = new Uri(UpdateAvailableManager.Instance.ExpressDownloadUrl);
                    }
                    else
                    {
                        // Any other edition throws before the handlers are attached; finally then
                        // restores the protocol and the click handler shows the error.
                        throw new InvalidOperationException("Product edition isn't a known type.");
                    }

                    WebClient.DownloadProgressChanged += WebClient_DownloadProgressChanged;
                    WebClient.DownloadFileCompleted += WebClient_DownloadFileCompleted;
                    WebClient.DownloadFileAsync(url, FileInfo.FullPath);
                    downloadStarted = true;
                }
            }
            finally
            {
                if (!downloadStarted)
                {
                    ServicePointManager.SecurityProtocol = securityProtocol;
                }
            }
        }

        private async void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With a compatibility warning, the first click from the begin state only shows
                // the warning; a later click, outside the begin state, starts the download.
                if (ViewModel.ShowDataSourceCompatibilityWarning && ViewModel.IsBeginState)
                {
                    ViewModel.SetCompatibilityWarningState();
                    return;
                }

                // Reset so that a new attempt after a cancel is not treated as cancelled.
                IsCancelled = false;
                ViewModel.SetDownloadingState();

                // With neither internet access nor centralized settings, no download is started.
                if (EnvironmentUtility.HasInternetAccess)
                {
                    DownloadFromWeb();
                }
                else if (JetSettings.Instance.UseCentralizedSettings)
                {
                    ProgressBar.IsIndeterminate = true;
                    // Runs off the UI thread, which is why DownloadFromPrinoRio marshals
                    // state changes through the Dispatcher.
                    await Task.Run(new Action(DownloadFromPrinoRio));
                }
            }
            catch (Exception ex)
            {
                // Exceptions from either path end up here, including those from the awaited
                // worker, and the state change and error display run on the UI thread.
                Dispatcher.Invoke(() =>
                {
                    ViewModel.SetCancelledState();
                    ErrorHandler.ShowNextError = true;
                    ErrorHandler.Handle(ex);
                });
            }
        }

        private void SkipUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            // Public, so code holding the window can read the choice after the window closes.
            IsUpdateSkipped = true;
            ViewModel.SetSkippedState();
        }

        private async void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before stopping the download, so the worker's checks and the completion handler
            // see the cancel.
            IsCancelled = true;

            ViewModel.SetCancelledState();

            // Only the web path sets WebClient, so a null value means the service download is the
            // one to cancel, if any is running.
            if (WebClient != null)
            {
                WebClient.CancelAsync();
            }
            else
            {
                CancellationToken?.Cancel();
            }

            if (File.Exists(FileInfo.FullPath))
            {
                // The delay is done to make sure the hanging reference to the file is released before the application tries to access the same file
                await Task.Delay(1000);
                File.Delete(FileInfo.FullPath);
            }
        }

        private void OpenFileLocationButton_Click(object sender, RoutedEventArgs e)
        {
            if (File.Exists(FileInfo.FullPath))
            {
                // The /select switch opens Explorer with the downloaded file highlighted.
                Process.Start("explorer.exe", "/select, " + FileInfo.FullPath);
            }

            Close();
        }

        private void ReleaseNotesButton_Click(object sender, RoutedEventArgs e)
        {
            // The two-letter code of the configured UI culture goes into the link's translation
            // fragment. For a French culture the fragment ends with (fr).
            var languageCode = ThreadUtility.GetThreadUICulture(JetSettings.Instance.UICulture).TwoLetterISOLanguageName.ToLower();
            string hyperlinkUrl;

            if (SkuIsProfessional)
            {
                hyperlinkUrl = $"https://go.vendor.example/pro-releasenotes#googtrans({languageCode})";
            }
            else if (SkuIsExpress)
            {
                hyperlinkUrl = $"https://go.vendor.example/express-releasenotes#googtrans({languageCode})";
            }
            else if (SkuIsFinancials)
            {
                hyperlinkUrl = $"https://go.vendor.example/fin-releasenotes#googtrans({languageCode})";
            }
            else
            {
                throw new InvalidOperationException("Product edition isn't a known type.");
            }

            Uri releaseNotesUrl = new Uri(hyperlinkUrl);
            Process.Start(releaseNotesUrl.AbsoluteUri);
        }

        /// <summary>
        /// Updates the bar and the text only when the whole percentage changes. For 5,242,880 of
        /// 10,485,760 bytes the text reads "5.00 MBs / 10.00 MBs".
        /// </summary>
        private void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                if (ProgressBar.Value != e.ProgressPercentage)
                {
                    ProgressBar.Value = e.ProgressPercentage;
                    ViewModel.AsyncProgressText = $"{(e.BytesReceived / 1024d / 1024d).ToString("0.00")} MBs / {(e.TotalBytesToReceive / 1024d / 1024d).ToString("0.00")} MBs";
                }
            });
        }

        private void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Only the window's own WebClient restores the protocol setting saved by
            // DownloadFromWeb.
            if (sender == WebClient)
            {
                ServicePointManager.SecurityProtocol = PreviousSecurityProtocol;
            }

            // Nothing is shown for a cancel, whether it was flagged locally or reported by
            // WebClient. An error moves the view to the cancelled state and is shown.
            if (!IsCancelled && !e.Cancelled)
            {
                if (e.Error != null)
                {
                    Dispatcher.Invoke(() => ViewModel.SetCancelledState());
                    ErrorHandler.ShowNextError = true;
                    ErrorHandler.Handle(e.Error);
                }
                else
                {
                    Dispatcher.Invoke(() => ViewModel.SetCompletedState());
                }
            }
        }

        private void JetWindow_Closed(object sender, EventArgs e)
        {
            // Closing during a download runs the cancel path, which stops the transfer and deletes
            // the file.
            if (ViewModel.IsDownloadingState)
            {
                CancelButton_Click(this, null);
            }

            Close();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void PreviousButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.SetBeginState();
        }

        private void MoreInformationHyperlink_Click(object sender, RoutedEventArgs e)
        {
            Uri autoUpdateNotifUrl = new Uri("https://go.vendor.example/autoupdatenotif");
            Process.Start(autoUpdateNotifUrl.AbsoluteUri);
        }

        private class InstallerFileInfo
        {
            private const string Exe = ".exe";
            private const string Zip = ".zip";

            public string FullPath { get; private set; }
            private string Extension { get; set; }
            private string FileName { get; set; }

            public InstallerFileInfo(string newVersion)
            {
                // With centralized settings and no internet access, the zip with the build number
                // is always used, whatever the edition.
                if (JetSettings.Instance.UseCentralizedSettings && !EnvironmentUtility.HasInternetAccess)
                {
                    Extension = Zip;
                    FileName = $"BelroTia Setup Build {newVersion}";
                }
                else if (SkuIsProfessional)
                {
                    Extension = Zip;
                    FileName = $"BelroTia Setup Build {newVersion}";
                }
                else if (SkuIsExpress)
                {
                    Extension = Exe;
                    FileName = $"Jet Basics Setup";
                }
                else if (SkuIsFinancials)
                {
                    Extension = Exe;
                    FileName = $"BelroTia Financials Setup";
                }
                else
                {
                    throw new InvalidOperationException("Product edition isn't a known type.");
                }

                // Resolves the Downloads known folder; the full path is built from that folder,
                // the chosen name and the extension.
                WinApi.SHGetKnownFolderPath(WinApi.KnownFolders.Downloads, 0, IntPtr.Zero, out string downloadsFolderPath);

                // The predicate reports whether a file with that name and extension already
                // exists, so an earlier download is not overwritten. If "Jet Basics Setup.exe"
                // exists, "Jet Basics Setup (2).exe" is tried next.
                string validFileName = GetValidFileName(FileName, new Predicate<string>((string newFileName) => File.Exists($@"{downloadsFolderPath}\{newFileName}{Extension}")));
                FullPath = $@"{downloadsFolderPath}\{validFileName}{Extension}";
            }

            /// <summary>
            /// Checks the base name first, then suffixes (2) through (999) in order, and returns
            /// the first free name. Suffixes are always built from FileName, so they never stack.
            /// If all of them are taken, the (1000) name is returned without a check.
            /// </summary>
            private string GetValidFileName(string value, Predicate<string> shouldRenameFile)
            {
                for (int i = 2; i <= 1000; ++i)
                {
                    if (!string.IsNullOrEmpty(value) && !shouldRenameFile(value))
                    {
                        return value;
                    }

                    string renameSuffix = $" ({i})";
                    value = $"{FileName}{renameSuffix}";
                }

                return value;
            }
        }
    }
}
