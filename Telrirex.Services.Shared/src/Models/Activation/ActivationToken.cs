using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Jet.Encryption;
using GartaDex;
using Telrirex.PlatformIntegration;
using Telrirex.Services.Shared;
using ServiceStack;
using ServiceStack.Text;

namespace Telrirex.Services.Shared.Models.Activation
{
	/// <summary>
	/// Describes a current user's activation, for both Subscrptions and Jet CSPs.
	/// </summary>
	[SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "The StringCollection types are used by the serializer and do not benefit from implementing the Dispose pattern.")]
	[SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Servicetier", Justification = "The Code member represents a unique API verification code used by services.")]
	[SuppressMessage("Microsoft.Performance", "CA1822:MarkMethodsAsStatic", Justification = "The token will not be a singleton class.  Host sites will most likely need several instances loaded.")]
	[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "The member is used for data contract serialization")]
	[SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int", Justification = "The types represent license type identifiers.")]
	[Obfuscation(Exclude = true)] // DataContracts must contain all properties for which their OriginalNames are defined.
	[DataContract(Name = "ActivationToken", Namespace = "https://BelroTia/PrinoRio/Schemas/2015/3")]
	internal class ActivationToken
	{
		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="ActivationToken" /> class.
		/// </summary>
		public ActivationToken(Guid code)
			: this(code, null, null, null, null) {}

		/// <summary>
		/// Initializes a new instance of the <see cref="ActivationToken" /> class.
		/// </summary>
		public ActivationToken(Guid code, String macAddress, String machineName, String domainName, String userName)
		{
			// A new token starts unlicensed and expires 24 hours from now in UTC. Callers must
			// fill in licence data before the token means anything.
			Code = code;
			UserStatus = UserLicenseStatus.Unlicensed;
			UnlicensedReason = UnlicensedReason.NotApplicable;
			TokenExpirationDate = DateTime.UtcNow.AddHours(24);
			MACAddress = macAddress;
			MachineName = machineName;
			DomainName = domainName;
			UserName = userName;
			MajorVersion = CurrentMajorVersion;
			MinorVersion = CurrentMinorVersion;
		}
        #endregion

        #region Platform Token operations
        /// <summary>
        /// Builds a token from the cached cloud platform sign-in. It returns null when no valid
        /// sign-in is cached. With isInit set, an unlicensed user gets a token back instead of an
        /// exception.
        /// </summary>
        public static ActivationToken GeneratePlatformToken(bool isInit = false)
        {
            // The token is created before the try block so the catch block can read the status
            // already copied into it.
            var token = new ActivationToken(Guid.Empty);
            try
            {
                token.IsPlatform = true;
                token.Code = Guid.Empty;
                // Checked before any other platform call. Without a cached sign-in the later calls
                // are never made.
                if (!PlatformIntegrationService.Instance.UserHasValidTokenCached()) { return null; }
                // The platform status is cast straight to UserLicenseStatus, so the two enums must
                // keep the same numeric values.
                token.UserStatus = (UserLicenseStatus)PlatformIntegrationService.Instance.CurrentUserLicenseStatus();
                var list = PlatformIntegrationService.Instance.ListMappedConnectors();
                token.UnlicensedReason = UnlicensedReason.NotApplicable;
                token.TokenExpirationDate = DateTime.UtcNow.AddHours(24);
                token.MajorVersion = CurrentMajorVersion;
                token.MinorVersion = CurrentMinorVersion;

                // Each connector list is wrapped in a new StringCollection, so the token does not
                // share the platform's list objects.
                token.BusinessCentralLicenseNumbers = new StringCollection(list.BCConnectors);
                token.GpLicenseNumbers = new StringCollection(list.GPConnectors);
                token.NavLicenseNumbers = new StringCollection(list.NAVConnectors);
                token.UniversalLicenseNumbers = new StringCollection(list.UniversalConnectors);
                token.SynapseWithFandScLicenseNumbers = new StringCollection(list.FSCMConnectors);

                // Records the version of the assembly running this code, not a version supplied by
                // the platform.
                token.LastSupportedVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();

                token.CompanyName = list.Org;
                token.PlatformOrgId = list.OrgId;

                // Identity comes from the current Windows session, so IsValidForCurrentUser passes
                // for this same session.
                token.DomainName = Environment.UserDomainName;
                token.MachineName = Environment.MachineName;
                token.UserName = Environment.UserName;

            token.EmailAddress = list.UserEmail;

                // An unlicensed user is an error only outside initialisation. The throw is handled
                // by the catch block below, which also signs the user out.
                if (token.UserStatus == UserLicenseStatus.Unlicensed && !isInit) { throw new PlatformUnlicensedUserException(string.Format(GartaDex.Resources.StringResources.PlatformUserUnlicensedCaption, token.EmailAddress, token.CompanyName), null); }
                return token;
            }
            catch
            {
                // If the status is unlicensed, the platform session is ended without waiting and
                // no token is handed back.
                if (token == null || token.UserStatus == UserLicenseStatus.Unlicensed)
                {
                    Task.Run(async () => await PlatformIntegrationService.Instance.Logout());
                    token = null;
                }
                // During initialisation the failure is swallowed. The caller gets null, or the
                // partly filled token if the user was licensed.
                if (isInit)
                {
                    return token;
                }
                // A bare throw keeps the original stack trace.
                throw;
            }
        }
        // The getters that ServiceStack emits can't read the [DataMember] constants below:
        // members are read through plain reflection.
        static ActivationToken()
        {
            JsConfig.InitStatics();
            ReflectionOptimizer.Instance = RuntimeReflectionOptimizer.Provider;
        }

        public static bool UserHasValidTokenCached()
		{
            return PlatformIntegrationService.Instance.UserHasValidTokenCached();
		}
        #endregion

        #region Properties
		[DataMember]
		public const Int32 CurrentMajorVersion = 1;

		[DataMember]
		public const Int32 CurrentMinorVersion = 1;

        /// <summary>
        /// Gets the activation code.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1716:IdentifiersShouldNotMatchKeywords", MessageId = "Servicetier", Justification = "The Code member represents a unique API verification code used by services.")]
        [DataMember]
        public Guid Code { get; private set; }

        /// <summary>
        /// Gets the SynapseWithFandScLicenseNumbers.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "The member is used for data contract serialization")]
        [DataMember]
        public StringCollection SynapseWithFandScLicenseNumbers
        {
            // The lazy getters never return null. Equals, GetHashCode, Connectors and Clone all
            // depend on this.
            get { return mySynapseWithFandScLicenseNumbers ?? (mySynapseWithFandScLicenseNumbers = new StringCollection()); }
            private set { mySynapseWithFandScLicenseNumbers = value; }
        }

        /// <summary>
        /// Gets the activation license key.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "The member is used for data contract serialization")]
        [DataMember]
        public StringCollection NavLicenseNumbers
		{
			get { return myNavLicenseNumbers ?? (myNavLicenseNumbers = new StringCollection()); }
			private set { myNavLicenseNumbers = value; }
		}

        /// <summary>
        /// Gets the UniversalLicenseNumbers.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "The member is used for data contract serialization")]
        [DataMember]
        public StringCollection UniversalLicenseNumbers
        {
            get { return myUniversalLicenseNumbers ?? (myUniversalLicenseNumbers = new StringCollection()); }
            private set { myUniversalLicenseNumbers = value; }
        }

        /// <summary>
        /// Gets the activation license key.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "The member is used for data contract serialization")]
        [DataMember]
		public StringCollection GpLicenseNumbers
		{
			get { return myGpLicenseNumbers ?? (myGpLicenseNumbers = new StringCollection()); }
			private set { myGpLicenseNumbers = value; }
		}

		/// <summary>
		/// Gets the enterprise license keys.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "The member is used for data contract serialization")]
		[DataMember]
		public StringCollection EnterpriseLicenseNumbers
		{
			get { return myEnterpriseLicenseNumbers ?? (myEnterpriseLicenseNumbers = new StringCollection()); }
			private set { myEnterpriseLicenseNumbers = value; }
		}

		/// <summary>
		/// Gets the activation mobile license key.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "The member is used for data contract serialization")]
		[DataMember]
		public StringCollection MobileLicenseNumbers
		{
			get { return myMobileLicenseNumbers ?? (myMobileLicenseNumbers = new StringCollection()); }
			private set { myMobileLicenseNumbers = value; }
		}

		/// <summary>
		/// Gets the activation Business Central license key.
		/// </summary>
		[SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays", Justification = "The member is used for data contract serialization")]
		[DataMember]
		public StringCollection BusinessCentralLicenseNumbers
		{
			get { return myBusinessCentralLicenseNumbers ?? (myBusinessCentralLicenseNumbers = new StringCollection()); }
			private set { myBusinessCentralLicenseNumbers = value; }
		}

		/// <summary>
		/// Gets the activation budgeting license keys (read by the web app, PririNor.Web); empty unless the
		/// activation grants budgeting.
		/// </summary>
		[DataMember]
		public StringCollection BudgetingLicenseNumbers
		{
			get { return myBudgetingLicenseNumbers ?? (myBudgetingLicenseNumbers = new StringCollection()); }
			private set { myBudgetingLicenseNumbers = value; }
		}

		/// <summary>
		/// Gets the license status.
		/// </summary>
		[DataMember]
		public UserLicenseStatus UserStatus { get; set; }

		/// <summary>
		/// Gets the unlicensed reason.
		/// </summary>
		[DataMember]
		public UnlicensedReason UnlicensedReason
		{ get; set; }

		/// <summary>
		/// Gets the operation expiration date, if this token contains a trial operation license.
		/// </summary>
		[DataMember]
		public DateTime? ExpirationDate { get; set; }

		/// <summary>
		/// Gets the last supported version of the ServiceTier, if this token contains a trial operation license.
		/// </summary>
		[DataMember]
		public String LastSupportedVersion { get; set; }

		/// <summary>
		/// Gets the token expiration date.  This token should be contacted inside of 24 hours of this date, or the activation is no longer valid.
		/// </summary>
		[DataMember]
		public DateTime TokenExpirationDate { get; set; }

		/// <summary>
		/// Gets the most recent MAC address of a machine using Jet.
		/// </summary>
		[DataMember]
		public String MACAddress { get; set; }

		/// <summary>
		/// Gets the most recent domain name of a machine using Jet.
		/// </summary>
		[DataMember]
		public String DomainName { get; set; }

		/// <summary>
		/// Gets the most recent machine name of a machine using Jet.
		/// </summary>
		[DataMember]
		public String MachineName { get; set; }

		/// <summary>
		/// Gets the user name to which this activation applies.
		/// </summary>
		[DataMember]
		public String UserName { get; set; }

		/// <summary>
		/// Gets the name of the company to which this activation applies.
		/// </summary>
		[DataMember]
		public String CompanyName { get; set; }

		/// <summary>
		/// Gets the name of the customer to whom this activation applies.
		/// </summary>
		[DataMember]
		public String CustomerName { get; set; }

		[DataMember]
		public Int32 MajorVersion { get; set; }

		[DataMember]
		public Int32 MinorVersion { get; set; }

		[DataMember]
		public String MostRecentJetVersion { get; set; }

        /// <summary>
        /// Gets or sets license type
        /// </summary>
        [DataMember]
        public LicenseType LicenseType { get; set; }

        /// <summary>
        /// Gets the licensed features.
        /// </summary>
        [DataMember]
        public LicenseFeatureDictionary JetCspLicensedFeatures
        {
            get { return myLicensedFeatures ?? (myLicensedFeatures = new LicenseFeatureDictionary()); }
            private set { myLicensedFeatures = value; }
        }

        [DataMember]
        public String EmailAddress { get; set; }

        [DataMember]
        public Boolean IsPlatform { get; set; }

        /// <summary>
        /// Builds a new list on every call, so changing it does not change the token. Duplicates
        /// across licence types are kept. The order is fixed: Synapse, Universal, GP, Enterprise,
        /// Mobile, Business Central, NAV.
        /// </summary>
        public List<String> Connectors
        {
            get
            {
                List<string> connectors = new List<string>();
                SynapseWithFandScLicenseNumbers.ForEach(u => connectors.Add(u));
                UniversalLicenseNumbers.ForEach(u => connectors.Add(u));
                GpLicenseNumbers.ForEach(u => connectors.Add(u));
                EnterpriseLicenseNumbers.ForEach(u => connectors.Add(u));
                MobileLicenseNumbers.ForEach(u => connectors.Add(u));
                BusinessCentralLicenseNumbers.ForEach(u => connectors.Add(u));
                NavLicenseNumbers.ForEach(u => connectors.Add(u));

                return connectors;
            }
        }

		[DataMember]
		public String PlatformOrgId { get; set; }

        private StringCollection myNavLicenseNumbers;
		private StringCollection myUniversalLicenseNumbers;
		private StringCollection myGpLicenseNumbers;
		private StringCollection myEnterpriseLicenseNumbers;
		private StringCollection myMobileLicenseNumbers;
		private StringCollection myBusinessCentralLicenseNumbers;
		private StringCollection myBudgetingLicenseNumbers;
		private StringCollection mySynapseWithFandScLicenseNumbers;
		private LicenseFeatureDictionary myLicensedFeatures;
		#endregion

		#region Obfuscation/Encryption
		/// <summary>
		/// Provides a secret for data obfuscation and encryption.
		/// </summary>
		private const UInt64 DataSecret = 5715464031584041084uL;

		/// <summary>
		/// Serializes this instance to a <see cref="String" /> and then encrypts the result.
		/// </summary>
		public byte[] ToBytes()
		{
			// Output is JSON, then encrypted, then encoded as UTF-16. Load must decode with
			// Encoding.Unicode to reverse this.
			var token = JsonSerializer.SerializeToString(this);

			// Encrypt what we have
            token = token.Encrypt(DataSecret);

			return Encoding.Unicode.GetBytes(token);
		}
		/// <summary>
		/// One static lock shared by all instances. It keeps token file reads, moves and writes in
		/// this process from overlapping.
		/// </summary>
		private static readonly Object myTokenLock = new Object();
		/// <summary>
		/// Decrypts and deserializes the specified token.
		/// </summary>
		public static ActivationToken Parse(String token)
		{
			try
			{
				// Expects the encrypted string that ToString produces, or the decoded bytes from
				// ToBytes.
				return JsonSerializer.DeserializeFromString<ActivationToken>(token.Decrypt(DataSecret));
			}
			catch (FormatException e)
			{
				// Only format, crypto and serialization failures become
				// ActivationTokenParseException. Any other exception passes through unchanged.
				throw new ActivationTokenParseException(e);
			}
			catch (CryptographicException e)
			{
				throw new ActivationTokenParseException(e);
			}
			catch (SerializationException e)
			{
				throw new ActivationTokenParseException(e);
			}
		}
		#endregion

		#region ISerializable
		/// <summary>
		/// Determines whether the specified Object is equal to the current Object.
		/// </summary>
		public override bool Equals(Object obj)
		{
			// The first field that differs decides the result. TokenExpirationDate, IsPlatform and
			// PlatformOrgId are not compared. ExpirationDate is compared with a precision of 3.
			// Machine and user identity fields use IsEquivalentTo; the other strings must match
			// exactly.
			Boolean result = true;
			if (obj == null || GetType() != obj.GetType())
			{
				result = false;
			}
			else
			{
				ActivationToken other = (ActivationToken)obj;

				if (Code != other.Code)
				{
					result = false;
				}
				else if (!NavLicenseNumbers.Equals(other.NavLicenseNumbers))
				{
					result = false;
				}
				else if (!UniversalLicenseNumbers.Equals(other.UniversalLicenseNumbers))
				{
					result = false;
				}
				else if (!GpLicenseNumbers.Equals(other.GpLicenseNumbers))
				{
					result = false;
				}
				else if (!EnterpriseLicenseNumbers.Equals(other.EnterpriseLicenseNumbers))
				{
					result = false;
				}
				else if (!MobileLicenseNumbers.Equals(other.MobileLicenseNumbers))
				{
					result = false;
				}
				else if (!BusinessCentralLicenseNumbers.Equals(other.BusinessCentralLicenseNumbers))
				{
					result = false;
				}
                else if (!SynapseWithFandScLicenseNumbers.Equals(other.SynapseWithFandScLicenseNumbers))
                {
                    result = false;
                }
				else if (UserStatus != other.UserStatus)
				{
					result = false;
				}
				else if (UnlicensedReason != other.UnlicensedReason)
				{
					result = false;
				}
				else if (ExpirationDate.HasValue && !other.ExpirationDate.HasValue)
				{
					result = false;
				}
				else if (!ExpirationDate.HasValue && other.ExpirationDate.HasValue)
				{
					result = false;
				}
				else if (ExpirationDate.HasValue && !ExpirationDate.CompareWithPrecision(other.ExpirationDate, 3))
				{
					result = false;
				}
				else if (LastSupportedVersion == null && other.LastSupportedVersion != null)
				{
					result = false;
				}
				else if (LastSupportedVersion != null && !LastSupportedVersion.Equals(other.LastSupportedVersion))
				{
					result = false;
				}
				else if (!MACAddress.IsEquivalentTo(other.MACAddress))
				{
					result = false;
				}
				else if (!DomainName.IsEquivalentTo(other.DomainName))
				{
					result = false;
				}
				else if (!MachineName.IsEquivalentTo(other.MachineName))
				{
					result = false;
				}
				else if (!UserName.IsEquivalentTo(other.UserName))
				{
					result = false;
				}
				else if (CompanyName != other.CompanyName)
				{
					result = false;
				}
				else if (CustomerName != other.CustomerName)
				{
					result = false;
				}
				else if (MajorVersion != other.MajorVersion)
				{
					result = false;
				}
				else if (MinorVersion != other.MinorVersion)
				{
					result = false;
				}
				else if (MostRecentJetVersion == null && other.MostRecentJetVersion != null)
				{
					result = false;
				}
				else if (MostRecentJetVersion != null && MostRecentJetVersion != other.MostRecentJetVersion)
				{
					result = false;
				}
				else if (LicenseType != other.LicenseType)
				{
					result = false;
				}
				else if (!JetCspLicensedFeatures.Equals(other.JetCspLicensedFeatures))
				{
					result = false;
				}
				else if (EmailAddress != other.EmailAddress)
				{
					result = false;
				}
			}

			return result;
		}

		/// <summary>
		/// Serves as a hash function for a particular type.
		/// </summary>
		public override int GetHashCode()
		{
			// Combines the field hashes with XOR. The lazy collection getters mean no collection
			// term is ever null.
			return 0
		^	Code.GetHashCode()
		^	NavLicenseNumbers.GetHashCode()
		^	UniversalLicenseNumbers.GetHashCode()
		^	GpLicenseNumbers.GetHashCode()
		^	EnterpriseLicenseNumbers.GetHashCode()
		^	MobileLicenseNumbers.GetHashCode()
		^	BusinessCentralLicenseNumbers.GetHashCode()
		^	SynapseWithFandScLicenseNumbers.GetHashCode()
		^	UserStatus.GetHashCode()
		^	UnlicensedReason.GetHashCode()
		^	MajorVersion.GetHashCode()
		^	MinorVersion.GetHashCode()
		^ (CompanyName == null ? 0 : CompanyName.GetHashCode())
		^ (CustomerName == null ? 0 : CustomerName.GetHashCode())
		^ (LastSupportedVersion == null ? 0 : LastSupportedVersion.GetHashCode())
		^ (ExpirationDate == null ? 0 : ExpirationDate.GetHashCode())
		^ (MACAddress == null ? 0 : MACAddress.GetHashCode())
		^ (DomainName == null ? 0 : DomainName.GetHashCode())
		^ (MachineName == null ? 0 : MachineName.GetHashCode())
		^ (UserName == null ? 0 : UserName.GetHashCode())
		^ (MostRecentJetVersion == null ? 0 : MostRecentJetVersion.GetHashCode())
		^	LicenseType.GetHashCode()
		^	JetCspLicensedFeatures.GetHashCode()
		^ (EmailAddress == null ? 0 : EmailAddress.GetHashCode());
		}

		/// <summary>
		/// Returns the result of serializing this instance to a string and encrypting it.
		/// </summary>
		public override String ToString()
		{
			// Encrypt what we have
            return JsonSerializer.SerializeToString(this).Encrypt(DataSecret);
		}
		#endregion

		#region Save/Load
		/// <summary>
		/// Returns null when the file does not exist. A null or empty path throws instead.
		/// </summary>
		public static ActivationToken Load(String tokenPath)
		{
			if (String.IsNullOrEmpty(tokenPath)) { throw new ArgumentNullException("tokenPath"); }

			ActivationToken token = null;
			if (File.Exists(tokenPath))
			{
				lock (myTokenLock)
				{
					using (FileStream stream = new FileStream(tokenPath, FileMode.Open, FileAccess.Read))
					{
						BinaryFormatter decoder = new BinaryFormatter();
						// The binder refuses every type lookup, so only the plain byte array that
						// Save wrote can be read back.
						decoder.Binder = new ByteArrayOnlyBinder();
						try
						{
							var encryptedBytes = (Byte[])decoder.Deserialize(stream);
							// Decoded as UTF-16 to match ToBytes before it is decrypted and
							// parsed.
							token = Parse(Encoding.Unicode.GetString(encryptedBytes));
						}
						catch (SerializationException e)
						{
							// Only binary-format failures are turned into ArgumentException. Parse
							// failures arrive as ActivationTokenParseException.
							throw new ArgumentException("The token at " + tokenPath + " could not be loaded.", e);
						}
					}
				}
			}

			return token;
		}

		/// <summary>
		/// Saves the <see cref="ActivationToken" />.
		/// </summary>
		/// <param name="tokenPath">The token path.</param>
		public void Save(String tokenPath = null)
		{
            // Order of steps: move the current file to .bak, write the new file, then reload it.
            // On failure the .bak file is restored; on success it is deleted.
            bool backupTokenExists = false;
            var backupTokenPath = string.Empty;

            if (string.IsNullOrEmpty(tokenPath)) 
            { 
                // Without a path, the token goes to Activation.token under the application data
                // folder.
                tokenPath = EnvironmentUtility.ApplicationDataPath;
                tokenPath = Path.Combine(tokenPath, "Activation.token");
            }

			var directory = Path.GetDirectoryName(tokenPath);
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			// Move any existing token to a temp path
			lock (myTokenLock)
			{
				if (File.Exists(tokenPath))
				{
					// If the move fails with IOException, no backup is recorded, and the old file
					// is simply overwritten below.
					try
					{
						backupTokenPath = tokenPath + ".bak";
						// File.Move throws if the target exists, so any old backup is deleted
						// first.
						File.Delete(backupTokenPath);
						File.Move(tokenPath, backupTokenPath);
						backupTokenExists = true;
					}
					catch (IOException) { }
				}

				BinaryFormatter encoder = new BinaryFormatter();
				// FileMode.Create truncates any file that is already there.
				using (FileStream stream = new FileStream(tokenPath, FileMode.Create))
				{
					encoder.Serialize(stream, ToBytes());
					stream.Flush();
				}
            }

            // Runs outside the lock, because ValidateToken and Load take the lock themselves.
            ValidateToken(tokenPath, backupTokenExists, backupTokenPath);
		}
		#endregion

		/// <summary>
		/// Determines if this <see cref="ActivationToken"/> is valid for the current user.
		/// </summary>
		public Boolean IsValidForCurrentUser()
		{
			// Domain and user name must both match the current session. The machine name is not
			// checked.
			return this.DomainName.IsEquivalentTo(Environment.UserDomainName) && this.UserName.IsEquivalentTo(Environment.UserName);
		}

		/// <summary>
		/// Creates a copy of this token.
		/// </summary>
		/// <returns>Returns a copy of this token.</returns>
		public ActivationToken Clone(Guid newCode = default(Guid))
		{
			// Guid.Empty means "keep the current code", so a clone can never be given an empty
			// code on purpose.
			if (newCode == default(Guid))
			{
				newCode = Code;
			}

			// The licence collections are cloned, so changes to the copy do not reach this token.
			return new ActivationToken(newCode, MACAddress, MachineName, DomainName, UserName)
			{
				NavLicenseNumbers = NavLicenseNumbers.Clone(),
				UniversalLicenseNumbers = UniversalLicenseNumbers.Clone(),
				GpLicenseNumbers = GpLicenseNumbers.Clone(),
				EnterpriseLicenseNumbers = EnterpriseLicenseNumbers.Clone(),
				MobileLicenseNumbers = MobileLicenseNumbers.Clone(),
                BusinessCentralLicenseNumbers = BusinessCentralLicenseNumbers.Clone(),
                SynapseWithFandScLicenseNumbers = SynapseWithFandScLicenseNumbers.Clone(),
				UserStatus = UserStatus,
				UnlicensedReason = UnlicensedReason,
				ExpirationDate = ExpirationDate,
				LastSupportedVersion = LastSupportedVersion,
				TokenExpirationDate = TokenExpirationDate,
				CompanyName = CompanyName,
				CustomerName = CustomerName,
				MajorVersion = MajorVersion,
				MinorVersion = MinorVersion,
				MostRecentJetVersion = MostRecentJetVersion,
                LicenseType = LicenseType,
                IsPlatform = IsPlatform,
				PlatformOrgId = PlatformOrgId,
				EmailAddress = EmailAddress
			};
		}

		/// <summary>
		/// This method loads the token again, and checks the connection with the caller.
		/// If the loading fails then the token is deleted.
		/// </summary>
		/// <param name="tokenPath">The token path.</param>
		private void ValidateToken(String tokenPath, Boolean backupTokenExists, String existingTokenPath)
		{
			// The reload only checks that the file decrypts and parses. The loaded token is thrown
			// away.
			bool tokenLoadFailed = false;

			try
			{
				// Re-load the token that was just saved before returning
				Load(tokenPath);
			}
			catch (Exception e)
			{
				tokenLoadFailed = true;

				lock (myTokenLock)
				{
					// A file that cannot be read back is deleted so it cannot be loaded later.
					File.Delete(tokenPath);
				}

				// With no backup there is nothing to fall back to, so the save fails. With a
				// backup, the finally block restores it and no exception is raised.
				if (!backupTokenExists)
				{
					throw new ActivationFailedException(e);
				}
			}
			finally
			{
				lock (myTokenLock)
				{
					if (backupTokenExists)
					{
						if (tokenLoadFailed)
						{
							// Puts the previous token back in place of the file that failed.
							File.Move(existingTokenPath, tokenPath);
						}
						else
						{
							// The new token loaded correctly, so the old copy is removed.
							File.Delete(existingTokenPath);
						}
					}
				}
			}
		}

		/// <summary>
		/// Refuses every type lookup, so that only the stored byte array can be read back.
		/// </summary>
		private sealed class ByteArrayOnlyBinder : SerializationBinder
		{
			/// <summary>
			/// Rejecting every type means a BinaryFormatter stream can yield only the primitive
			/// byte array.
			/// </summary>
			public override Type BindToType(String assemblyName, String typeName)
			{
				throw new SerializationException("Unexpected type in activation token: " + typeName);
			}
		}
	}

	/// <summary>
	/// Wraps any failure to decrypt or deserialize a token, with a fixed default message.
	/// </summary>
	[Serializable]
	internal class ActivationTokenParseException : Exception
	{
		private const string DefaultMessage = "An error occurred parsing the activation token.";

		public ActivationTokenParseException()
			: this(DefaultMessage) { }

		public ActivationTokenParseException(Exception inner)
			: this(DefaultMessage, inner) { }

		public ActivationTokenParseException(string message)
			: base(message) { }

		public ActivationTokenParseException(string message, Exception inner)
			: base(message, inner) { }

		protected ActivationTokenParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
	}
}
