/*
 * Shows a registration web page in an embedded WebView2 and reacts to where that page navigates.
 * When the window loads, LoadWindow creates the browser environment and then navigates to the
 * address that BuildRegistrationUrl builds from the user's UI language and region.
 * Browser_Navigating checks each navigation as it starts. A telemetry address carries an e-mail,
 * which is encrypted and written to the current user's registry. The success and cancel addresses
 * close the window with a true or false DialogResult. Browser_Navigated sets LoadFailed and closes
 * the window when the loaded page's title marks an error page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows;
using TalbeTia;
using TalbeTia.UI;
using Jet.Encryption;
using GartaDex;
using Microsoft.Web.WebView2.Core;

namespace Telrirex.Licensing.Views
{
    [global::System.Reflection.Obfuscation(Exclude = true)]
    partial class ExpressRegistrationWindow
	{
        /// <summary>
        /// Set only when an error page loads, so after the window closes the caller can tell a
        /// failed load from a cancel.
        /// </summary>
        public bool LoadFailed { get; private set; }
        const string RegistrationUrlEnglish = "https://www.selviza.com/promos/in-app-registration/?country={0}";
        const string RegistrationUrlNonEnglish = "https://www.selviza.com/{0}/promos/in-app-registration/?country={1}";
        const string SubmissionSuccessUrl = "https://www.belrotia.com/promos/in-app-registration/success/";
        const string CancelUrl = "https://www.belrotia.com/promos/in-app-registration/?cancel=1";
        const string ErrorUrl = "res://ieframe.dll";
        const string TelemetryUrlWithEmail = "https://www.belrotia.com/promos/in-app-registration/in-app-track-analytics/?email";
        /// <summary>
        /// Languages that have their own localized page; any other language falls back to the
        /// English template.
        /// </summary>
        static readonly HashSet<string> SupportedLanguages = new HashSet<string>(new[] { "da", "de", "fr", "nl", "pl", "es" }, StringComparer.CurrentCultureIgnoreCase);
        public ExpressRegistrationWindow()
		{
			InitializeComponent();
		}

        string BuildRegistrationUrl()
        {
            var enUrl = JetSettings.Instance.ExpressRegistrationEnglishUrl;
            if (string.IsNullOrEmpty(enUrl)) enUrl = RegistrationUrlEnglish;

            var nonEnUrl = JetSettings.Instance.ExpressRegistrationNonEnglishUrl;
            if (string.IsNullOrEmpty(nonEnUrl)) nonEnUrl = RegistrationUrlNonEnglish;

            var country = RegionInfo.CurrentRegion.TwoLetterISORegionName;
            var culture = ThreadUtility.GetThreadUICulture(JetSettings.Instance.UICulture);

            var language = culture.TwoLetterISOLanguageName;
            // A culture matching pt gets the segment pt-pt in place of the two-letter language
            // code.
            if (culture.ToString().IsEquivalentTo("pt")) return string.Format(nonEnUrl, "pt-pt", country);
            // Example: a German UI in region AT fills the non-English template with de and AT;
            // Japanese is not listed, so the English template gets only AT.
            return !SupportedLanguages.Contains(language)
                ? string.Format(enUrl, country)
                : string.Format(nonEnUrl, language, country);
        }

        private async void LoadWindow(object sender, RoutedEventArgs e)
        {
            var webViewEnvironment = await CoreWebView2Environment.CreateAsync(
                null,
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "BelroTia", "AddInWebView2Cache"),
                new CoreWebView2EnvironmentOptions("--disable-features=RendererCodeIntegrity"));
            // CoreWebView2 stays null until this completes, so the settings and the navigation
            // below must come after it.
            await this.Browser.EnsureCoreWebView2Async(webViewEnvironment);
            this.Browser.CoreWebView2.Settings.AreDefaultScriptDialogsEnabled = false;
            this.Browser.ZoomFactor = 0.90;
            this.Browser.CoreWebView2.Navigate(this.BuildRegistrationUrl());
        }
		
        private void Browser_Navigating(object sender, CoreWebView2NavigationStartingEventArgs e)
        {
            if (e.Uri.Contains(TelemetryUrlWithEmail))
            {
                // Only the encrypted form of the address is stored, using the key index from the
                // trial registry settings.
                var cipher = ParseEmailAddress(e.Uri).Encrypt(JetTrialVersionRegistryKey.Instance.Index);
                using (var subKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(JetTrialVersionRegistryKey.Instance.SoftwareKey)?.CreateSubKey(JetBasicsTrialInfo.Instance.JetBasicsKey))
                {
                    // If either CreateSubKey call returns null, subKey is null and nothing is
                    // stored.
                    if (subKey == null) return;
                    subKey.SetValue(JetBasicsTrialInfo.Instance.JetBasicsKeyName, cipher);
                }
            }
            else if (e.Uri.IsEquivalentTo(SubmissionSuccessUrl))
            {
                this.DialogResult = true;
                this.Close();
            }
            else if (e.Uri.IsEquivalentTo(CancelUrl))
            {
                this.DialogResult = false;
                this.Close();
            }
        }

        private string ParseEmailAddress(string data)
        {
            return data.Split("?")[1].Split("=")[1];
        }

        private void Browser_Navigated(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            // Detects an error page by the prefix of its document title, not by its URL.
            if(this.Browser.CoreWebView2.DocumentTitle!= null && this.Browser.CoreWebView2.DocumentTitle.StartsWith(ErrorUrl))
            {
                this.LoadFailed = true;
                this.Close();
            }
        }
    }
}
