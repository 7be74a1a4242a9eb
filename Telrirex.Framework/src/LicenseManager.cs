using TalbeTia;
using Telrirex.Data.Shared;
using Telrirex.Functions;
using Telrirex.Licensing;
using Telrirex.Licensing.Shared;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Telemetry;
using System;
using System.Linq;

namespace Telrirex.Framework
{
	/// <summary>
	/// An object used to manage the licensing for Jet.
	/// </summary>
	internal class LicenseManager
	{
		
		#region Private Fields
		
		/// <summary>
		/// The LicenseManager's Instance object for the Singleton Pattern
		/// </summary>
		private static LicenseManager myInstance;

		/// <summary>
		/// The value to determine whether Jet Professional is installed.
		/// </summary>
		private bool? myIsJetProfessionalInstalled;

		/// <summary>
		/// Determines if the data connectors have been synchronized.
		/// </summary>
		private bool myDataConnectorsSynchronized;

		#endregion Private Fields

		#region Public Properties
		
		/// <summary>
		/// Static property that gets the current instance for the Licensing Manager
		/// </summary>
		public static LicenseManager Instance
		{
			get
			{
				// Created lazily on first access with no locking, so the first caller from any
				// thread builds the single instance.
				return myInstance ?? (myInstance = new LicenseManager());
			}
		}
		
		/// <summary>
		/// Determines if the current user is allowed to design with the Jet add-in
		/// </summary>
		public bool AllowDesign
		{
			get;
			private set;
		}

		/// <summary>
		/// Determines if the current user is allowed to login with Jet.
		/// </summary>
		public bool AllowLogin
		{
			get;
			private set;
		}
		
		/// <summary>
		/// Determines if the current user is allowed to view a Jet report with the Jet report player
		/// </summary>
		public bool AllowView
		{
			get;
			private set;
		}

		/// <summary>
		/// Determines if the Jet Financials license of the current user is invalid.
		/// </summary>
		public bool InvalidJetFinancialsLicense
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the currently unlicensed message as specified in token.
		/// </summary>
		public string UnlicensedMessage
		{
			get
			{
				// Without a token there is no token-specific message, so the generic
				// activation-required text is shown with the current edition name filled in.
				return ActivationToken != null ?
					ActivationToken.GetUnlicensedMessage() :
					string.Format(StringResources.ActivationRequiredMessage, ProductManager.Instance.Edition);
			}
		}

		/// <summary>
		/// Gets the value that indicates whether Jet Professional add-in is installed.
		/// </summary>
		public bool IsJetProfessionalInstalled
		{
			get
			{
				// The second test is always false once the first is false, so in effect the
				// registry is read only when no value has been cached yet;
				// ResetIsJetProfessionalInstalled clears the cache to force another read.
				if (!myIsJetProfessionalInstalled.HasValue || (myIsJetProfessionalInstalled != null && !myIsJetProfessionalInstalled.HasValue))
				{
					// True only when the registry setting could be read and reported true; a
					// failed read caches false until ResetIsJetProfessionalInstalled is called.
					myIsJetProfessionalInstalled = EnvironmentUtility.TryGetRegistryTelrirexProfessionalSetting(out bool isAdmin) && isAdmin;
				}

				return myIsJetProfessionalInstalled.Value;
			}
		}
		#endregion Public Properties

		#region Private Properties

		/// <summary>
		/// Gets or sets the ActivationToken
		/// </summary>
		private ActivationToken ActivationToken
		{
			get;
			set;
		}

		/// <summary>
		/// Determines if the license is initialized.
		/// </summary>
		private bool Initialized
		{
			get;
			set;
		}

		#endregion Private Properties
		
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the LicenseManager
		/// </summary>
		private LicenseManager()
		{
			this.myDataConnectorsSynchronized = false;
		}

		#endregion Constructors

		/// <summary>
		/// Determines if a connection can be made to the PrinoRio.
		/// </summary>
		/// <param name="errorMessage">Returns an error message.</param>
		/// <returns>True if it succeeds.</returns>
		private bool TryConnectToPrinoRio(out string errorMessage)
		{
			// Starts empty so callers always receive a non-null message on success.
			errorMessage = string.Empty;
			JetLogger.Instance.Log();

			try
			{
				// The test call is made only to see whether it throws; any exception becomes a
				// false result plus its message instead of propagating.
				using (var systemServiceClient = JetSettingsServiceClientProvider.Instance.GetSystemServiceClient())
				{
					systemServiceClient.TestServiceConnection(true);
				}

				return true;
			}
			catch (Exception ex)
			{
				JetLogger.Instance.Log(ex);
				errorMessage = ex.GetErrorMessage();
				return false;
			}
		}

		#region Public methods

		/// <summary>
		/// Resets the values after retrieving activation token from registry settings.
		/// </summary>
		/// <param name="isPlatform">Set to true to reset designer to current user.</param>
		/// <param name="isInit">Setting that is true if initialized.</param>
		public void Reset(bool isPlatform = false, bool isInit = false)
		{
			JetLogger.Instance.Log(() => "User Name: " + Environment.UserDomainName + "\\" + Environment.UserName);
			// Set first so GetCurrentUserType and IsJetProfessionalExpiring stop throwing even if
			// a later step fails.
			this.Initialized = true;
			// Both permissions are cleared before any branch, so each path below must grant them
			// explicitly; a path that grants nothing leaves the user unable to design or view.
			this.AllowDesign = false;
			this.AllowView = false;

			if (isPlatform)
			{
				this.ActivationToken = ActivationToken.GeneratePlatformToken(isInit);

				// Connector synchronization runs at most once per instance, and only when
				// centralized settings are on, a valid token is cached and the service tier
				// answers.
				if (JetSettings.Instance.UseCentralizedSettings &&
					!this.myDataConnectorsSynchronized &&
					ActivationToken.UserHasValidTokenCached() &&
					this.TryConnectToPrinoRio(out string errorMessage))
				{
					using (var dataSourceServiceClient = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
					{
						try
						{
							dataSourceServiceClient.SynchronizeConnectors(this.ActivationToken.Connectors);
							// Set only after SynchronizeConnectors returns, so a failed call is
							// retried on the next Reset.
							this.myDataConnectorsSynchronized = true;
							JetLogger.Instance.Log(() => "The company name is: " + this.ActivationToken.CompanyName + " and customer name is: " + this.ActivationToken.CustomerName + ".");
							JetLogger.Instance.Log(() => "The domain name is: " + this.ActivationToken.DomainName + " and email address is: " + this.ActivationToken.EmailAddress + ".");
							JetLogger.Instance.Log(() => $@"The expiration date is: {this.ActivationToken.ExpirationDate} and username is: {this.ActivationToken.UserName}.");
							JetLogger.Instance.Log(() => $@"The status of current user is: {this.ActivationToken.UserStatus} and token expiration date is: {this.ActivationToken.TokenExpirationDate}.");
							JetLogger.Instance.Log(() => $@"The license type is: {this.ActivationToken.LicenseType} and IsPlatform is: {this.ActivationToken.IsPlatform}.");

							foreach (string connector in this.ActivationToken.Connectors)
							{
								JetLogger.Instance.Log(() => "The Connectors is: " + connector + ".");
							}
						}
						catch
						{
							//This will allow for Jet to work in the event that Web Server Service is not running.
						}
					}
				}

				UpdateProductEdition(this.ActivationToken);
				// Design needs a Valid status and not viewer simulation; view is denied only for
				// Invalid, so a ReadOnly or null token still allows viewing.
				this.AllowDesign = this.ActivationToken?.UserStatus == UserLicenseStatus.Designer &&
					JetSettings.Instance.SimulationMode != SimulationMode.Viewer;
				this.AllowView = this.ActivationToken?.UserStatus != UserLicenseStatus.Unlicensed;
			}
			else
			{
				this.ActivationToken = ActivationTokenManager.Instance.GetActivationToken();
				UpdateProductEdition(this.ActivationToken);

				// Express edition skips token checks entirely and decides permissions from
				// registration, internet access and a Professional install.
				if (!ProductManager.Instance.IsExpress)
				{
					// With no token on the non-Express path, AllowDesign and AllowView stay false
					// from the reset above.
					if (this.ActivationToken != null)
					{
						JetLogger.Instance.Log(() => "Validating current token...");

						// An already Invalid token keeps its own UnlicensedReason; only a usable
						// token can be downgraded for an out-of-range version.
						if (this.ActivationToken.UserStatus != UserLicenseStatus.Unlicensed)
						{
							if (!this.VersionIsAllowed())
							{
								// The cached token is changed in place, so later calls see Invalid
								// with VersionOutOfRange.
								this.ActivationToken.UserStatus = UserLicenseStatus.Unlicensed;
								this.ActivationToken.UnlicensedReason = UnlicensedReason.UnsupportedVersion;
							}
						}

						this.AllowDesign = (this.ActivationToken.UserStatus == UserLicenseStatus.Designer &&
							JetSettings.Instance.SimulationMode != SimulationMode.Viewer);
						this.AllowView = this.ActivationToken.UserStatus != UserLicenseStatus.Unlicensed;
						bool jetCspIsExpired = false;

						// A missing Financial entry leaves jetCspIsExpired false.
						if (this.ActivationToken.JetCspLicensedFeatures.TryGetValue((int)Features.Financials, out var feature))
						{
							jetCspIsExpired = feature.UnlicensedReason == (int)UnlicensedReason.JetCspSubscriptionExpired;
						}

						// Invalid when a financial trial expired or the CSP financial subscription
						// expired.
						this.InvalidJetFinancialsLicense = ((this.ActivationToken.LicenseType == LicenseType.TrialFinancial) &&
							(this.ActivationToken.UnlicensedReason == UnlicensedReason.ExpiredTrial)) || jetCspIsExpired;
						JetLogger.Instance.Log(() => "The company name from disc is: " + this.ActivationToken.CompanyName + " and customer name from disc is: " + this.ActivationToken.CustomerName + ".");
						JetLogger.Instance.Log(() => "The domain name from disc is: " + this.ActivationToken.DomainName + " and email address from disc is: " + this.ActivationToken.EmailAddress + ".");
						JetLogger.Instance.Log(() => $@"The expiration date from disc is: {this.ActivationToken.ExpirationDate} and username from disc is: {this.ActivationToken.UserName}.");
						JetLogger.Instance.Log(() => $@"The status of current user is: {this.ActivationToken.UserStatus} and token expiration date from disc is: {this.ActivationToken.TokenExpirationDate}.");
						JetLogger.Instance.Log(() => $@"The license type from disc is: {this.ActivationToken.LicenseType} and IsPlatform is: {this.ActivationToken.IsPlatform}.");

						foreach (string connector in this.ActivationToken.Connectors)
						{
							JetLogger.Instance.Log(() => "The Connectors from disc is: " + connector + ".");
						}
					}
				}
				else
				{
					ProductManager.Instance.UpdateTrialType();
					// Express counts as invalid only when it is unregistered, the machine is
					// online and Professional is absent; offline machines keep access.
					bool isInvalidExpress = !JetSettings.Instance.HasRegisteredExpress && EnvironmentUtility.HasInternetAccess && !this.IsJetProfessionalInstalled;
					// Viewer simulation blocks design even for a valid Express install.
					this.AllowDesign = !isInvalidExpress && JetSettings.Instance.SimulationMode != SimulationMode.Viewer;
					this.AllowView = !isInvalidExpress;
				}
			}
		}
		
		/// <summary>
		/// Determines which kind of user is currently active based on the active data source.
		/// </summary>
		/// <param name="dataSourceInfo">The selected data source</param>
		/// <returns>UserType value determining the kind of user</returns>
		/// <exception cref="InvalidOperationException">
		/// If this method is called without calling Reset.
		/// </exception>
		/// <exception cref="ExpiredJetLicenseException">
		/// If this method is called and Jet has expired.
		/// </exception>
		public UserTypes GetCurrentUserType(DataSourceInfo dataSourceInfo)
		{
			// dataSourceInfo must not be null; it is read before any other check.
			JetLogger.Instance.Log(() => "Data Source Name: " + dataSourceInfo.Name);

			if (!this.Initialized)
			{
				throw new InvalidOperationException("GetCurrentUserType was called without calling Reset.  Reset must be called before GetCurrentUserType.");
			}

			// Order matters: Express with neither permission is rejected before the data-source
			// rules, which would otherwise grant Designer.
			if (ProductManager.Instance.IsExpress && !this.AllowDesign && !this.AllowView)
			{
				return UserTypes.Invalid;
			}

			// Express and simulated Express allow only NAV, GP and SAP sources and never consult
			// the token.
			if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress)
			{
				if (!dataSourceInfo.IsNavDataSource && !dataSourceInfo.IsGpDataSource && dataSourceInfo.Type != DataSourceType.Sap)
				{
					return UserTypes.Invalid;
				}

				if (JetSettings.Instance.SimulationMode == SimulationMode.Viewer)
				{
					return UserTypes.Viewer;
				}

				return UserTypes.Designer;
			}

			// Jet Financials allows only the AnaplanBudget source.
			if (ProductManager.Instance.IsTelrirexFinancials && dataSourceInfo.Type != DataSourceType.AnaplanBudget)
			{
				return UserTypes.Invalid;
			}

			if (ProductManager.Instance.IsSimulatedFinancials &&
				!dataSourceInfo.IsNavDataSource &&
				!dataSourceInfo.IsBusinessCentralDataSource &&
				dataSourceInfo.Type != DataSourceType.Sap)
			{
				return UserTypes.Invalid;
			}

			// Checked after the edition rules because those paths do not need a token.
			if (this.ActivationToken == null)
			{
				return UserTypes.Invalid;
			}

			// Only an expired license throws; other Invalid reasons fall through and yield
			// UserTypes.Invalid from GetUserType.
			if (this.ActivationToken.UserStatus == UserLicenseStatus.Unlicensed &&
				this.ActivationToken.UnlicensedReason == UnlicensedReason.Expired)
			{
				throw new ExpiredJetLicenseException(StringResources.ExpiredJetLicenseMessage);
			}

			return this.GetUserType(dataSourceInfo);
		}

		/// <summary>
		/// Determines if Jet Professional is expiring.
		/// </summary>
		/// <returns>True if the License is expiring.</returns>
		public bool IsJetProfessionalExpiring()
		{
			// Convenience overload that discards the activation code and day count.
			return this.IsJetProfessionalExpiring(out string activationCode, out int daysToExpiration);
		}

		/// <summary>
		/// Determines if Jet Professional is expiring.
		/// </summary>
		/// <param name="activationCode">Returns the Activation Code</param>
		/// <param name="daysToExpiration">Returns the number of days until the Jet Professional License expires.</param>
		/// <returns>True if the License is expiring.</returns>
		public bool IsJetProfessionalExpiring(out string activationCode, out int daysToExpiration)
		{
			daysToExpiration = 0;
			activationCode = string.Empty;

			if (!this.Initialized)
			{
				throw new InvalidOperationException("Expiring was called without calling Reset.  Reset must be called before Expiring.");
			}

			if (this.ActivationToken == null)
			{
				return false;
			}

			// Financial trials are never reported as expiring through this method;
			// IsJetFinancialsSubscriptionExpiring covers them.
			if (this.ActivationToken.LicenseType == LicenseType.TrialFinancial)
			{
				return false;
			}

			if (this.ActivationToken.ExpirationDate != null)
			{
				// Whole days between expiry and today, local time; expiry tomorrow gives 1, today
				// gives 0.
				daysToExpiration = this.ActivationToken.ExpirationDate.Value.Subtract(DateTime.Today).Days;
				activationCode = this.ActivationToken.Code.ToString();
			}

			// Expiring means 1 to 30 days left; 0 days (expires today) is not counted here, unlike
			// the Financials check. Negative values are clamped to 0 after the test.
			bool isExpiring = daysToExpiration > 0 && daysToExpiration <= 30;

			if (daysToExpiration < 0)
			{
				daysToExpiration = 0;
			}

			return isExpiring;
		}

		/// <summary>
		/// Gets a value indicating whether the Jet Financials subscription is expring and the number of days to expiration.
		/// </summary>
		/// <param name="daysToExpiration">The value to indicate the number of days to expiration.</param>
		/// <returns>True if the Jet Financials subscription is expiring; otherwise false.</returns>
		public bool IsJetFinancialsSubscriptionExpiring(out int daysToExpiration)
		{
			daysToExpiration = 0;

			if (this.ActivationToken == null)
			{
				return false;
			}

			if (this.ActivationToken.LicenseType != LicenseType.TrialFinancial)
			{
				return false;
			}

			if (!this.ActivationToken.JetCspLicensedFeatures.ContainsKey((int)Features.Financials))
			{
				return false;
			}

			var feature = this.ActivationToken.JetCspLicensedFeatures[(int)Features.Financials];

			if (feature == null)
			{
				return false;
			}

			// An already expired subscription is reported as not expiring; it is handled as an
			// invalid license elsewhere.
			if (feature?.UnlicensedReason == (int)UnlicensedReason.JetCspSubscriptionExpired)
			{
				return false;
			}

			if (feature.ExpirationDate == null)
			{
				return false;
			}

			if (feature != null)
			{
				var expirationDate = feature.ExpirationDate.Value;
				// Uses the UTC date, unlike IsJetProfessionalExpiring which uses the local date,
				// so results can differ by a day near midnight.
				daysToExpiration = expirationDate.Subtract(DateTime.UtcNow.Date).Days;
			}

			// Here 0 days counts as expiring, so the window is 0 to 30 inclusive.
			bool isExpiring = daysToExpiration >= 0 && daysToExpiration <= 30;

			if (daysToExpiration < 0)
			{
				daysToExpiration = 0;
			}

			return isExpiring;
		}

		/// <summary>
		/// Gets the current instance of the Token.
		/// </summary>
		/// <returns>Returns a copy of the token.</returns>
		public ActivationToken GetTokenCopy()
		{
			// Returns null when no token is loaded; callers get a clone and cannot change the
			// cached token.
			return this.ActivationToken?.Clone();
		}

		/// <summary>
		/// Used to determine if features are expired.
		/// </summary>
		/// <param name="features">The features that need to be checked for expiration.</param>
		/// <returns>True if the features (besides Jet Formulas at this time) are expired.</returns>
		public bool AreJetFinancialsFeaturesExpired(Features features)
		{
			//We can return here since simulated financials is not driv3en by a token.
			if (ProductManager.Instance.IsSimulatedFinancials)
			{
				return false;
			}

			// Walks each set bit of the flags; e.g. a value of 5 checks keys 1 and 4 and stops
			// once both bits are subtracted.
			int featuresValue = (int)features;
			int i = 0;
			var expiredFeaturesList = new System.Collections.Generic.List<FeatureInfo>();

			if (this.ActivationToken != null)
			{
				while (featuresValue != 0)
				{
					int bitShiftedValue = 1 << i++;

					if ((bitShiftedValue & (int)features) != 0)
					{
						if (this.ActivationToken.JetCspLicensedFeatures.TryGetValue(bitShiftedValue, out var featureInfo))
						{
							// Any requested feature present in the token without ExpiredLicense
							// makes the whole result false at once.
							if (featureInfo.UnlicensedReason != (int)UnlicensedReason.Expired)
							{
								return false;
							}
							else
							{
								expiredFeaturesList.Add(featureInfo);
							}
						}

						// Bits with no token entry are skipped rather than counted as expired, so
						// true needs at least one expired entry and no unexpired ones.
						featuresValue -= bitShiftedValue;
					}
				}
			}

			if (expiredFeaturesList.Count > 0)
			{
				// Always true when reached, since only expired entries are added to the list.
				return expiredFeaturesList.All(f => f.UnlicensedReason == (int)UnlicensedReason.Expired);
			}

			return false;
		}

		/// <summary>
		/// Updates the Product edition when given the activation token.
		/// </summary>
		/// <param name="token">The Activation Token for the license.</param>
		public void UpdateProductEdition(ActivationToken token)
		{
			// Platform mode always runs as Server edition, whatever the token says.
			if (JetSettings.Instance.Platform)
			{
				ProductManager.Instance.Initialize(EditionType.Server);
				return;
			}

			// Editions other than Express and Financials leave ProductManager unchanged.
			switch (ActivationTokenManager.Instance.Product?.Edition)
			{
				case EditionType.Express:

					// Express licensing is upgraded only when the token has no unlicensed reason;
					// designer simulation picks Professional, any other mode Server.
					if (token != null && token.UnlicensedReason == UnlicensedReason.NotApplicable)
					{
						if (JetSettings.Instance.SimulationMode == SimulationMode.Designer)
						{
							ProductManager.Instance.Initialize(EditionType.Professional);
						}
						else
						{
							ProductManager.Instance.Initialize(EditionType.Server);
						}
					}
					else
					{
						ProductManager.Instance.Initialize(EditionType.Express);
					}

					break;
				case EditionType.TelrirexFinancials:
					var features = Features.None;

					if (token != null && token.UnlicensedReason == UnlicensedReason.NotApplicable)
					{
						// The enabled feature set is the OR of all licensed feature keys; e.g.
						// keys 1 and 4 give flags value 5. An invalid or missing token gives
						// Features.None.
						features = (Features)token.JetCspLicensedFeatures.Keys.Aggregate(0, (a, b) => a | b);
					}

					ProductManager.Instance.Initialize(EditionType.TelrirexFinancials, features);
					break;
			}
		}

		/// <summary>
		/// Resets the IsJetProfessionalInstalled property so that it can be recalculated.
		/// </summary>
		public void ResetIsJetProfessionalInstalled()
		{
			this.myIsJetProfessionalInstalled = null;
		}
		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Determines whether Jet works with current Jet version.
		/// </summary>
		/// <returns>True if the version is allowed.</returns>
		private bool VersionIsAllowed()
		{
			JetLogger.Instance.Log();

			//Financials does not care about version at this time. Will need to modify if Financials wants to do this in the future.
			if (this.ActivationToken.LicenseType == LicenseType.TrialFinancial)
			{
				return true;
			}

			// A token with no or unparsable last supported version is treated as disallowing every
			// version.
			if (this.ActivationToken.LastSupportedVersion == null ||
				!Version.TryParse(this.ActivationToken.LastSupportedVersion, out var allowedVersion))
			{
				return false;
			}

			var jetVersion = new Version(EnvironmentUtility.Build);
			jetVersion = new Version(jetVersion.Major, jetVersion.Minor);

			//Checks and see if the jet version is more recent than most recent jet version
			if (!string.IsNullOrEmpty(this.ActivationToken.MostRecentJetVersion))
			{
				// Expects at least "major.minor"; a shorter or non-numeric value throws from the
				// index or int.Parse.
				string[] stringVersionSplit = this.ActivationToken.MostRecentJetVersion.Split('.');
				int mostRecentMajorVersion = int.Parse(stringVersionSplit[0]);
				int mostRecentMinorVersion = int.Parse(stringVersionSplit[1]);

				// A build newer than the most recent published version is always allowed, even
				// past LastSupportedVersion.
				if (jetVersion.Major > mostRecentMajorVersion)
				{
					JetLogger.Instance.Log(() => $@"The jet major version is: {jetVersion.Major}.");
					JetLogger.Instance.Log(() => $@"The most recent major version is: {mostRecentMajorVersion}.");

					return true;
				}
				else if (jetVersion.Major == mostRecentMajorVersion && jetVersion.Minor > mostRecentMinorVersion)
				{
					JetLogger.Instance.Log(() => $@"The jet major version is {jetVersion.Major} and the jet minor version is: {jetVersion.Minor}.");
					JetLogger.Instance.Log(() => $@"The most recent major version is {mostRecentMajorVersion} and the most recent minor version is: {mostRecentMinorVersion}.");

					return true;
				}
			}

			// Compares two-part versions; e.g. 26.1 against an allowed 26.1 passes, against 26.0
			// fails.
			if (jetVersion > allowedVersion)
			{
				JetLogger.Instance.Log(() => $@"The allowed version is {allowedVersion} and the current Jet version is {jetVersion}.");
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gets Activation Token user type.
		/// </summary>
		/// <param name="userType">The current user type.</param>
		/// <returns>The current Activation Token user type.</returns>
		private UserTypes GetActivationTokenUserType(UserTypes userType)
		{
			// Any status not listed leaves the passed-in value unchanged.
			switch (this.ActivationToken.UserStatus)
			{
				case UserLicenseStatus.Designer:
					userType = UserTypes.Designer;
					break;
				case UserLicenseStatus.Viewer:
					userType = UserTypes.Viewer;
					break;
				case UserLicenseStatus.Unlicensed:
					userType = UserTypes.Invalid;
					break;
			}

			return userType;
		}

		/// <summary>
		/// Gets the type for the current user.
		/// </summary>
		/// <param name="dataSourceInfo">Current data source info.</param>
		/// <returns>The current user type.</returns>
		private UserTypes GetUserType(DataSourceInfo dataSourceInfo)
		{
			UserTypes userType = UserTypes.Invalid;
			// Requires the token to be non-null; GetCurrentUserType checks this before calling.
			bool hasBusinessCentralLicense = this.ActivationToken.BusinessCentralLicenseNumbers.Any();
			bool isFinancials = ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials;
			bool isBusinessCentralDataSource = dataSourceInfo.Type == DataSourceType.BusinessCentral ||
				dataSourceInfo.Type == DataSourceType.BusinessCentralSandbox ||
				dataSourceInfo.Type == DataSourceType.BusinessCentralSaas;

			// AnaplanBudget needs either a Financials edition or a Business Central license.
			if (dataSourceInfo.Type == DataSourceType.AnaplanBudget && !isFinancials && !hasBusinessCentralLicense)
			{
				return UserTypes.Invalid;
			}

			if (isBusinessCentralDataSource && !hasBusinessCentralLicense)
			{
				return UserTypes.Invalid;
			}

			// NAV sources need a NAV license unless the token is a financial trial or Financials
			// is simulated; in those cases the other source checks below run instead.
			if (dataSourceInfo.IsNavDataSource &&
				this.ActivationToken.LicenseType != LicenseType.TrialFinancial &&
				!ProductManager.Instance.IsSimulatedFinancials)
			{
				if (this.ActivationToken.NavLicenseNumbers.Count == 0)
				{
					return UserTypes.Invalid;
				}
			}
			else
			{
				if (dataSourceInfo.IsGpDataSource && this.ActivationToken.GpLicenseNumbers.Count == 0)
				{
					return UserTypes.Invalid;
				}

				// ODBC is allowed with either a Universal or an Enterprise license.
				if (dataSourceInfo.Type == DataSourceType.Odbc &&
					this.ActivationToken.UniversalLicenseNumbers.Count == 0 &&
					this.ActivationToken.EnterpriseLicenseNumbers.Count == 0)
				{
					return UserTypes.Invalid;
				}

				// OLE DB and text files need an Enterprise license.
				if (dataSourceInfo.Type == DataSourceType.OleDb || dataSourceInfo.Type == DataSourceType.TextFile)
				{
					if (this.ActivationToken.EnterpriseLicenseNumbers.Count == 0)
					{
						return UserTypes.Invalid;
					}
				}
			}

			userType = this.GetActivationTokenUserType(userType);

			// Viewer simulation downgrades Designer to Viewer but never raises Invalid.
			if (userType != UserTypes.Invalid && JetSettings.Instance.SimulationMode == SimulationMode.Viewer)
			{
				userType = UserTypes.Viewer;
			}

			JetLogger.Instance.Log(() => $@"User Type: {userType}");
			return userType;
		}
		#endregion Private methods
	}
}
