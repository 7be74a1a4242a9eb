/*
 * Decides whether an update notice should appear on the ribbon by comparing the running build with
 * a newer build from one of two sources: the download server's final response URI, or the service
 * tier when there is no internet access and centralized settings are on. Init creates the single
 * Instance, whose constructor resolves the download URLs and runs a first check. PerformCheck
 * hides the item, reloads the skipped version from settings and picks a source. Each source sets
 * NewVersion and IsRibbonItemVisible, then calls the supplied callback if visibility changed.
 * ShowWindow lets the user skip the shown version, which is saved and then rechecked.
 */
using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Interop;
using TalbeTia;
using Telrirex.Settings.Views;
using GartaDex;
using TelrirexServiceClient = Telrirex.Services.Client;

namespace Telrirex.Settings
{
    class UpdateAvailableManager
    {
        #region Properties

        /// <summary>
        /// Set only by Init, so it is null until Init has run, and each Init call replaces it.
        /// </summary>
        public static UpdateAvailableManager Instance { get; private set; }

        public bool IsRibbonItemVisible { get; private set; }

        /// <summary>
        /// True when the running build is equal to or newer than NewVersion; e.g. user 2.1 against
        /// new 2.0 is current, user 2.0 against new 2.1 is not.
        /// </summary>
        public bool IsCurrent => UserVersion.Equals(NewVersion) || UserVersion > NewVersion;
        public Version NewVersion { get; private set; }

        public Version UserVersion { get; }

        /// <summary>
        /// Callback run whenever IsRibbonItemVisible ends a check with a value different from the
        /// one it had at the start.
        /// </summary>
        private Action UpdateAddin { get; }

        private Version SkippedVersion { get; set; }

        /// <summary>
        /// Build parsed from the first successful web request; once set, later web checks reuse it
        /// and send no further request.
        /// </summary>
        private Version CachedWebVersion { get; set; }

        public string ProfessionalDownloadUrl { get; private set; }
        public string ExpressDownloadUrl { get; private set; }
        public string FinancialsDownloadUrl { get; private set; } 
        #endregion

        #region Constructors

        private UpdateAvailableManager(Action updateAddin)
        {
            UserVersion = Version.Parse(EnvironmentUtility.Build);
            // NewVersion starts equal to UserVersion, so IsCurrent stays true until a check finds
            // a newer build.
            NewVersion = Version.Parse(EnvironmentUtility.Build);
            CachedWebVersion = null;

            UpdateAddin = updateAddin;
            var alternateUrls = new AlternateManager();
            // Each product URL falls back to a built-in default when the alternate setting gives
            // no non-blank value for that product.
            ProfessionalDownloadUrl = string.IsNullOrWhiteSpace(alternateUrls.TelrirexProfessionalUrl) ? "https://downloads.example/product-a/setup" : alternateUrls.TelrirexProfessionalUrl;
            ExpressDownloadUrl = string.IsNullOrWhiteSpace(alternateUrls.TelrirexExpressUrl) ? "https://downloads.example/product-b/setup" : alternateUrls.TelrirexExpressUrl;
            FinancialsDownloadUrl = string.IsNullOrWhiteSpace(alternateUrls.TelrirexFinancialsUrl) ? "https://downloads.example/product-c/setup" : alternateUrls.TelrirexFinancialsUrl;

            // The first check runs inside the constructor, so the callback may be invoked before
            // Init has assigned Instance.
            PerformCheck();
        }

        #endregion

        #region Public Methods

        public static void Init(Action updateAddin)
        {
            Instance = new UpdateAvailableManager(updateAddin);
        }

        public void PerformCheck(bool isManuallyChecking = false)
        {
            var wasDisplayShowing = IsRibbonItemVisible;
            // Visibility is cleared first and only a source can set it again, so a check that
            // finds nothing leaves the item hidden.
            IsRibbonItemVisible = false;

            // An empty or unparsable setting leaves skippedVersion null, so no version counts as
            // skipped.
            Version.TryParse(TelrirexSettings.Instance.LastUpdateSkipped, out var skippedVersion);

            SkippedVersion = skippedVersion;

            //NOTE: Ignore the check if there is no auto updates setting to help limit the time it takes to check.
            // Do check manually even if the user has it disabled.
            if (!isManuallyChecking && ShouldSkip())
            {
                // The item was just hidden, so the callback runs only if it had been showing
                // before.
                if (wasDisplayShowing)
                {
                    UpdateAddin();
                }
                return;
            }

            // With neither internet access nor centralized settings, no source is tried and the
            // item stays hidden without a callback.
            if (EnvironmentUtility.HasInternetAccess)
            {
                CheckForUpdateFromWeb(wasDisplayShowing, isManuallyChecking);
            }
            else if (TelrirexSettings.Instance.UseCentralizedSettings)
            {
                CheckForUpdateInPrinoRio(wasDisplayShowing, isManuallyChecking);
            }
        }

        public void ShowWindow(IntPtr windowOwner)
        {
            var updateAvailableView = new UpdateAvailableWindow();
            
            var interop = new WindowInteropHelper(updateAvailableView) {Owner = windowOwner};
            
            updateAvailableView.ShowDialog();

            // Storing NewVersion as the skipped version makes the recheck's ShouldSkip true,
            // because NewVersion now equals SkippedVersion, which hides the item.
            if (updateAvailableView.IsUpdateSkipped)
            {
                TelrirexSettings.Instance.LastUpdateSkipped = Instance.NewVersion.ToString();
                TelrirexSettings.Instance.Save(false);

                PerformCheck();
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Method called when connected to Telrirex Services
        /// </summary>
        private void CheckForUpdateInPrinoRio(bool wasPreviouslyVisible, bool isManuallyChecking)
        {
            NewVersion = TelrirexServiceClient.ServiceTierInfo.Instance.Build;

            // Manual checks only refresh NewVersion and leave the item hidden, as does a build
            // equal to the skipped one.
            if (NewVersion != SkippedVersion && !isManuallyChecking)
            {
                // Shown only if the service reports a custom installer and its build is newer than
                // the running one.
                IsRibbonItemVisible = TelrirexServiceClient.ServiceTierInfo.Instance.IsCustomInstallerAvailable && !IsCurrent;
            }

            if (wasPreviouslyVisible != IsRibbonItemVisible)
            {
                UpdateAddin();
            }
        }

        private async Task CheckForUpdateFromWeb(bool wasPreviouslyVisible, bool isManuallyChecking)
        {
            Version versionToDownload = null;

            if (CachedWebVersion == null)
            {
                // The global protocol flags are saved here and restored in finally, whether the
                // request succeeds or throws.
                var currentFlags = ServicePointManager.SecurityProtocol;

                try
                {
                    //NOTE: Ensure that the TLS 1.2 and TLS 1.3 flags are enabled for the build check.
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;

                    WebRequest webRequest = WebRequest.Create(ProfessionalDownloadUrl);
                    
                    // A manual check blocks, so the result is settled before PerformCheck returns.
                    // An automatic check awaits instead, and PerformCheck does not wait for it.
                    WebResponse response = isManuallyChecking ? webRequest.GetResponse() : await webRequest.GetResponseAsync();
                    
                    // HACK:  If the response comes back with a 200 status, and we end up on a
                    //        webpage instead of a build archive, its a failure.
                    if (response.ResponseUri != null)
                    {
                        // The final response URI reflects any redirect, and its last path segment
                        // is the file name; e.g. Build3.4.5.zip gives the capture 3.4.5 and
                        // Version 3.4.5.
                        var responseUriFile = response.ResponseUri.LocalPath.Split("/").Last();
                        var match = GartaDex.Regex.Match(responseUriFile, "Build(.*).zip");

                        if (match.Success && match.Groups.Count > 1 && match.Groups[1].Value != null)
                        {
                            Version.TryParse(match.Groups[1].Value.Trim(), out versionToDownload);
                        }

                        // A missing or unparsable build leaves the cache null, so the next check
                        // sends another request.
                        CachedWebVersion = versionToDownload;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only logged: the cache stays null and the visibility reset by
                    // PerformCheck stands.
                    TelrirexLogger.Instance.Log(ex);
                }
                finally
                {
                    ServicePointManager.SecurityProtocol = currentFlags;
                }
            }

            if (CachedWebVersion != null)
            {
                NewVersion = CachedWebVersion;

                // A skipped version or any manual check leaves the item hidden.
                if (NewVersion != SkippedVersion && !isManuallyChecking)
                {
                    IsRibbonItemVisible = !IsCurrent;
                }
            }


            if (wasPreviouslyVisible != IsRibbonItemVisible)
            {
                UpdateAddin();
            }
        }

        private bool ShouldSkip()
        {
            // NewVersion still holds the previous check's result, so once the version just found
            // is skipped, automatic checks return early without querying any source.
            return !TelrirexSettings.Instance.IsSoftwareUpdateEnabled || NewVersion == SkippedVersion;
        } 
        #endregion


         /// <summary>
         /// Parses the alternate URL setting as product,url pairs separated by |. An entry that
         /// does not split into exactly two parts is ignored, and a later entry for the same
         /// product overwrites an earlier one.
         /// </summary>
         class AlternateManager
        {
            public string TelrirexProfessionalUrl { get; private set; }

            public string TelrirexExpressUrl { get; private set; }

            public string TelrirexFinancialsUrl { get; private set; }

            public AlternateManager()
            {
                var alternateDownloadUrl = TelrirexSettings.Instance.AlternateAutomaticDownloadUrls;
                if (string.IsNullOrWhiteSpace(alternateDownloadUrl))
                    return;
                var alternateEntries = alternateDownloadUrl.Split("|");
                if (alternateEntries == null || alternateEntries.Length == 0)
                    return;
                foreach (var entry in alternateEntries)
                {
                    var splitEntry = entry.Split(",");
                    if (splitEntry == null || splitEntry.Length != 2)
                        continue;
                    var product = splitEntry[0];
                    // Only the keys professional, express and jrf are recognized; entries with any
                    // other key are skipped.
                    if (product.IsEquivalentTo("professional"))
                    {
                        TelrirexProfessionalUrl = splitEntry[1];
                    }
                    else if (product.IsEquivalentTo("express"))
                    {
                        TelrirexExpressUrl = splitEntry[1];
                    }
                    else if (product.IsEquivalentTo("jrf"))
                    {
                        TelrirexFinancialsUrl = splitEntry[1];
                    }
                }
            }
        }
    }
}
