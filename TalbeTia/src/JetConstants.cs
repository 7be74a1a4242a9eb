namespace TalbeTia {
	using System;
	using System.Reflection;
	using Telrirex.Analytics;
	using TalbeTia.Properties;

	/// <summary>
	/// Contains constants for Jet.
	/// </summary>
	[Obfuscation(Exclude = true)]
	public class JetConstants {
		#region Private Member Variables

		/// <summary>
		/// Cache for Build. Null or empty means it has not been read yet.
		/// </summary>
		private static string myBuild;
		/// <summary>
		/// default(DateTime) marks ReleaseDate as not yet computed.
		/// </summary>
		private static DateTime myReleaseDate;

		#endregion

		#region Public URL Constants

		/// <summary>
		/// URL for the company website.
		/// </summary>
		public const string BelroTiaUrl = "www.vendor.example";

		/// <summary>
		/// URL for Jet for Dynamics 365 resources page
		/// </summary>
		public const string ExpressNavResourcesPageUrl = "http://go.vendor.example/expressnav";

		/// <summary>
		/// URL for Jet Express for Dynamics GP resources page
		/// </summary>
		public const string ExpressGpResourcesPageUrl = "http://go.vendor.example/expressgp";

		/// <summary>
		/// URL for the activation privacy policy page.
		/// </summary>
		public const string ActivationPrivacyPolicyUrl = "http://go.vendor.example/privacypolicy";

		/// <summary>
		/// URL for Jet for Excel activation help page.
		/// </summary>
		public const string ActivationHelpUrl = "http://go.vendor.example/activation";

		/// <summary>
		/// URL for the export to Word help page.
		/// </summary>
		public const string ExportToWordHelpUrl = "https://go.vendor.example/exporttowordhelp";

		/// <summary>
		/// URL for Jet for Excel feedback page.
		/// </summary>		
		public const string FeedbackUrl = "http://go.vendor.example/ideas";

		/// <summary>
		/// URL for Jet for Excel Help Center.
		/// </summary>
		public const string HelpCenterUrl = "https://go.vendor.example/helpcenter";

		/// <summary>
		/// URL for license agreement page for Jet Financials.
		/// </summary>
		public const string JetFinancialsEulaPageUrl = "http://go.vendor.example/dynamics365eula";

		/// <summary>
		/// URL for license agreement page for Jet.
		/// </summary>
		public const string JetEulaPageUrl = "https://go.vendor.example/eula";

		/// <summary>
		/// URL for link to buy the full version of Jet Financials.
		/// </summary>
		public const string BuyJetFinancialsLink = "http://go.vendor.example/j365f-buy";

		/// <summary>
		/// URL for OneDrive Folder Sync all users and groups to Jet Cloud.
		/// </summary>
		public const string OneDriveFolderSyncLink = "https://go.vendor.example/onedrivesyncall";
		#endregion Public URL Constants

		#region install urls
		/// <summary>
		/// URL for the BelroTia desktop application latest version download.
		/// </summary>
		public const string DownloadLatestBelroTiaVersionLink = "https://go.vendor.example/desktopinstall";

		/// <summary>
		/// URL for the Jet Basics desktop application latest version download.
		/// </summary>
		public const string DownloadLatestJetBasicsVersionLink = "https://go.vendor.example/basicsinstall";

		/// <summary>
		/// URL for the Jet Financials desktop application latest version download.
		/// </summary>
		public const string DownloadLatestJetFinancialsVersionLink = "http://go.vendor.example/j365f-setup-download";

		#region release notes urls
		/// <summary>
		/// URL format String for the release notes webpage.
		/// </summary>
		public const string ExpressReleaseNotesStringFormatLink = "https://go.vendor.example/express-releasenotes#googtrans({0})";

		/// <summary>
		/// URL format String for the release notes webpage.
		/// </summary>
		public const string ProfessionalReleaseNotesStringFormatLink = "http://go.vendor.example/pro-releasenotes#googtrans({0})";

		/// <summary>
		/// URL format String for the release notes webpage.
		/// </summary>
		public const string FinancialsReleaseNotesStringFormatLink = "https://go.vendor.example/fin-releasenotes#googtrans({0})";

		#endregion release notes urls

		/// <summary>
		/// URL to learn more about the version check features. Associated with AutoUpdateNotification and DataSourceCompatiblityWarning pop-ups. 
		/// </summary>
		public const string UpdateAvailableDataSourceCompatibiltyWarningLink = "https://go.vendor.example/autoupdatenotif";

		/// <summary>
		/// URL to learn more about the report wizard.
		/// </summary>
		public const string ReportWizardKbUrl = "https://go.vendor.example/reportwizard";

		#endregion install urls

		#region addinListener constants

		/// <summary>
		/// Both ends of a pipe must use exactly the same name. Changing one here cuts the link to
		/// any process still using the old name.
		/// </summary>
		public const string TrayConnectionPipeName = "BELROTIA_TRAY_CONNECTION_PIPE";
		public const string TrayStatusPipeName = "BELROTIA_TRAY_STATUS_PIPE";

		#endregion

		public const string FilterLimitReachedLearnMoreLink = "https://go.vendor.example/filterlimit";
		public const string UnlockMoreFeaturesLink = "https://go.vendor.example/basicsunlockfeatures";
		public const string UnlockSchedulerLink = "https://go.vendor.example/basicsunlockscheduler";
		public const string UnlockBrowserLink = "https://go.vendor.example/basicsunlockbrowser";
		public const string UnlockReportWizardLink = "https://go.vendor.example/basicsunlockreportwizard";

		#region Build Properties
		/// <summary>
		/// Build of add-in
		/// </summary>
		public static string Build {
			get {
				if (string.IsNullOrEmpty(myBuild)) {
					// Four-part major.minor.build.revision string, read once and then served from
					// the cache. Two threads reading it first at the same time just compute the
					// same value twice.
					myBuild = Assembly.GetExecutingAssembly().GetName().Version.ToString();
				}

				return myBuild;
			}
		}

		/// <summary>
		/// Gets the date the current build was released.
		/// </summary>
		public static DateTime ReleaseDate {
			get {
				if (myReleaseDate == default(DateTime)) {
					// The build number encodes the date of the release
					Version version = Assembly.GetExecutingAssembly().GetName().Version;
					// The build part is read as (year - 2000) * 1000 + day of year. For build
					// 19045: day = 45, and year = (19045 - 45) / 1000 + 2000 = 2019.
					int day = version.Build % 1000;
					int year = (version.Build - day) / 1000 + 2000;

					myReleaseDate = new DateTime(year, 1, 1);
					// The day of year is 1-based, hence the minus one: day 45 is January 1 plus 44
					// days. A day part of 0 lands on the last day of the previous year. A value
					// past the year's length rolls into the next year.
					myReleaseDate = myReleaseDate.AddDays(day - 1);
				}

				return myReleaseDate;
			}
		}
		#endregion

		/// <summary>
		/// The version of Jet
		/// </summary>
		public static string Version = "2019";
	}
}
