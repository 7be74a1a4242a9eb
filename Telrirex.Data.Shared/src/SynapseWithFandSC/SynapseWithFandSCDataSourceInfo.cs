/*
 * Holds the settings for a data source that pairs an ADO connection with Dynamics 365 and
 * Microsoft 365 sign-in values, and defines the shapes of several OData JSON responses. Each
 * setting is a SettingValue stored in a DataMember field behind a property whose setter raises a
 * change notification when the value differs. The class fits into its AdoDataSourceInfo base by
 * overriding cloning, equality, hashing, default values and default scopes. Most of these
 * overrides name the settings one by one, so a new setting needs an entry in each of them. The
 * response classes at the end only carry properties and have no behaviour.
 */
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Attributes;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;

namespace Telrirex.Data.Shared.SynapseWithFandSC
{
    /// <summary>
    /// Data source settings for the SynapseWithFandSC type, adding authentication and
    /// service-address values to the ADO settings inherited from the base class.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class SynapseWithFandSCDataSourceInfo : AdoDataSourceInfo
    {
        /// <summary>
        /// Backing fields are marked DataMember so data contract serialization stores them
        /// directly; the scope, serialization and encryption attributes sit on the matching public
        /// properties.
        /// </summary>
        [DataMember]
        private SettingValue<string> myOffice365ClientApplicationId;
        [DataMember]
        private SettingValue<string> myAccessToken;
        [DataMember]
        private SettingValue<string> myUserId;
        [DataMember]
        private SettingValue<string> myDynamics365FandSCUrl;
        [DataMember]
        private SettingValue<string> myDynamics365FandSCClientID;
        [DataMember]
        private SettingValue<NavWebServiceAuthenticationType> myAuthenticationType;
        [DataMember]
        private SettingValue<string> myOffice365AzureActiveDirectoryTenantId;
        [DataMember]
        private SettingValue<string> myDynamics365AuthenticationTenant;
        [DataMember]
        private SettingValue<string> myOffice365ServerApplicationIdUri;
        [DataMember]
        private SettingValue<string> myMicrosoft365UserAccountId;
        [DataMember]
        private SettingValue<string> myPassword;

        [DefaultScope(SettingScope.Shared, SettingScope.Shared), Serialize]
        public SettingValue<string> Office365ClientApplicationId
        {
            get => myOffice365ClientApplicationId;
            // The notification is raised before the field is written, so anything it triggers
            // synchronously still reads the old value; the field is then assigned whether or not
            // the value changed.
            set
            {
                if (myOffice365ClientApplicationId != value)
                    OnPropertyChanged(nameof(Office365ClientApplicationId));

                myOffice365ClientApplicationId = value;
            }
        }

        /// <summary>
        /// UserId, Password, AccessToken and Microsoft365UserAccountId carry the Encrypt attribute,
        /// while the tenant, application, URL and client ID settings do not.
        /// </summary>
        [DefaultScope(SettingScope.Shared), Serialize, Encrypt]
        public virtual SettingValue<string> UserId
        {
            get => myUserId;
            set
            {
                if (myUserId != value)
                    OnPropertyChanged(nameof(UserId));

                myUserId = value;
            }
        }

        /// <summary>
        /// Virtual like UserId, so a derived info can replace how the password is stored or
        /// exposed.
        /// </summary>
        [DefaultScope(SettingScope.Shared), Serialize, Encrypt]
        public virtual SettingValue<string> Password
        {
            get => myPassword;
            set
            {
                if (myPassword != value)
                    OnPropertyChanged(nameof(Password));

                myPassword = value;
            }
        }

        [DefaultScope(SettingScope.Shared), Serialize, Encrypt]
        public SettingValue<string> AccessToken
        {
            get => myAccessToken;
            set
            {
                if (myAccessToken != value)
                    OnPropertyChanged(nameof(AccessToken));

                myAccessToken = value;
            }
        }

        [DefaultScope(SettingScope.Shared, SettingScope.Shared), Serialize]
        public SettingValue<string> Dynamics365FandSCUrl
        {
            get => myDynamics365FandSCUrl;
            set
            {
                if (myDynamics365FandSCUrl != value)
                    OnPropertyChanged(nameof(Dynamics365FandSCUrl));

                myDynamics365FandSCUrl = value;
            }
        }

        [DefaultScope(SettingScope.Shared, SettingScope.Shared), Serialize]
        public SettingValue<string> Dynamics365FandSCClientID
        {
            get => myDynamics365FandSCClientID;
            set
            {
                if (myDynamics365FandSCClientID != value)
                    OnPropertyChanged(nameof(Dynamics365FandSCClientID));

                myDynamics365FandSCClientID = value;
            }
        }

        [DefaultScope(SettingScope.Shared, SettingScope.Shared), Serialize]
        public SettingValue<string> Office365AzureActiveDirectoryTenantId
        {
            get => myOffice365AzureActiveDirectoryTenantId;
            set
            {
                if (myOffice365AzureActiveDirectoryTenantId != value)
                    OnPropertyChanged(nameof(Office365AzureActiveDirectoryTenantId));

                myOffice365AzureActiveDirectoryTenantId = value;
            }
        }

        [DefaultScope(SettingScope.Shared, SettingScope.Shared), Serialize]
        public SettingValue<string> Dynamics365AuthenticationTenant
        {
            get => myDynamics365AuthenticationTenant;
            set
            {
                if (myDynamics365AuthenticationTenant != value)
                    OnPropertyChanged(nameof(Dynamics365AuthenticationTenant));

                myDynamics365AuthenticationTenant = value;
            }
        }

        [DefaultScope(SettingScope.Shared, SettingScope.Shared), Serialize]
        public SettingValue<string> Office365ServerApplicationIdUri
        {
            get => myOffice365ServerApplicationIdUri;
            set
            {
                if (myOffice365ServerApplicationIdUri != value)
                    OnPropertyChanged(nameof(Office365ServerApplicationIdUri));

                myOffice365ServerApplicationIdUri = value;
            }
        }

        [DefaultScope(SettingScope.Shared), Serialize, Encrypt]
        public SettingValue<string> Microsoft365UserAccountId
        {
            get => myMicrosoft365UserAccountId;
            set
            {
                if (myMicrosoft365UserAccountId != value)
                    OnPropertyChanged(nameof(Microsoft365UserAccountId));

                myMicrosoft365UserAccountId = value;
            }
        }

        public bool ProviderSupportsRecordCount
        {
            get
            {
                // Only the ODBC and Oracle providers report false; every other provider, including
                // any added later to DataProviders, falls to the default and reports true.
                switch (Provider)
                {
                    // There is an issue in the ADO driver that returns more connectios than chosen in the connection string.
                    // This creates prolems for RecordCount, as a separted connection is used for metadata.
                    // Since the RecordCount for ODBC is only and estimate and we also provide the option to run a Count(*) statement
                    // it is okay to disable RecordCount for these data sources
                    case DataProviders.Odbc:
                    case DataProviders.Oracle:
                        return false;

                    default:
                        return true;
                }
            }
        }

        /// <summary>
        /// Read from the connection string builder on each call, so changing the connection string
        /// can change ProviderSupportsRecordCount.
        /// </summary>
        public DataProviders Provider => ConnectionStringBuilder.ProviderType;

        [DefaultScope(SettingScope.Shared, SettingScope.Shared), Serialize]
        public SettingValue<NavWebServiceAuthenticationType> AuthenticationType
        {
            get => myAuthenticationType;
            set
            {
                // Unlike the other setters, the assignment sits inside the check, so assigning an
                // equal value neither notifies nor replaces the stored SettingValue.
                if (myAuthenticationType != value)
                {
                    OnPropertyChanged(nameof(AuthenticationType));
                    myAuthenticationType = value;
                }
            }
        }

        /// <summary>
        /// The type parameter defaults to SynapseWithFandSC; passing any other DataSourceType
        /// throws an ArgumentException after the base constructor has already run.
        /// </summary>
        public SynapseWithFandSCDataSourceInfo(string name, bool isShared = false, DataSourceType type = DataSourceType.SynapseWithFandSC) : base(name, type, isShared)
        {
            if (type != DataSourceType.SynapseWithFandSC)
                throw new ArgumentException("Invalid data source type for a SynapseWithFandSCDataSourceInfo.");
        }

        /// <summary>
        /// Builds the info from stored DataSourceSettings; all of the work is done by the base
        /// constructor.
        /// </summary>
        public SynapseWithFandSCDataSourceInfo(DataSourceSettings settings) : base(settings)
        {

        }

        /// <summary>
        /// Each setting is cloned so the copy and the source never share SettingValue instances.
        /// AccessToken is cloned too, so a copy compares equal to its source.
        /// </summary>
        protected SynapseWithFandSCDataSourceInfo(string name, SynapseWithFandSCDataSourceInfo copyFrom) : base(name, copyFrom)
        {
            // Values go through the public setters, so the new instance raises a change
            // notification for each setting that differs from what it held after the base
            // constructor ran.
            Office365AzureActiveDirectoryTenantId = copyFrom.Office365AzureActiveDirectoryTenantId.Clone();
            Office365ClientApplicationId = copyFrom.Office365ClientApplicationId.Clone();
            Dynamics365AuthenticationTenant = copyFrom.Dynamics365AuthenticationTenant.Clone();
            Dynamics365FandSCUrl = copyFrom.Dynamics365FandSCUrl.Clone();
            Dynamics365FandSCClientID = copyFrom.Dynamics365FandSCClientID.Clone();
            Office365ServerApplicationIdUri = copyFrom.Office365ServerApplicationIdUri.Clone();
            Microsoft365UserAccountId = copyFrom.Microsoft365UserAccountId.Clone();
            AuthenticationType = copyFrom.AuthenticationType.Clone();
            UserId = copyFrom.UserId.Clone();
            Password = copyFrom.Password.Clone();
            AccessToken = copyFrom.AccessToken.Clone();
        }

        /// <summary>
        /// Creates a copy under a new name through the protected copy constructor, so the clone has
        /// its own SettingValue instances.
        /// </summary>
        public override DataSourceInfo Clone(string name)
        {
            return new SynapseWithFandSCDataSourceInfo(name, this);
        }

        public override bool Equals(object obj)
        {
            // Requires the exact same runtime type, so an instance of a derived class never equals
            // an instance of this class, even with identical settings.
            if (obj is null || GetType() != obj.GetType())
                return false;

            SynapseWithFandSCDataSourceInfo info = (SynapseWithFandSCDataSourceInfo)obj;
            // Base settings are compared first; the method then returns false at the first setting
            // that differs, using the != operator of SettingValue.
            if (!base.Equals(info))
                return false;

            if (Office365ClientApplicationId != info.Office365ClientApplicationId)
                return false;

            if (UserId != info.UserId)
                return false;

            if (Password != info.Password)
                return false;

            if (AccessToken != info.AccessToken)
                return false;

            if (Dynamics365FandSCUrl != info.Dynamics365FandSCUrl)
                return false;

            if (Dynamics365FandSCClientID != info.Dynamics365FandSCClientID)
                return false;

            if (Office365AzureActiveDirectoryTenantId != info.Office365AzureActiveDirectoryTenantId)
                return false;

            if (Dynamics365AuthenticationTenant != info.Dynamics365AuthenticationTenant)
                return false;

            if (Office365ServerApplicationIdUri != info.Office365ServerApplicationIdUri)
                return false;

            if (Microsoft365UserAccountId != info.Microsoft365UserAccountId)
                return false;

            if (AuthenticationType != info.AuthenticationType)
                return false;

            return true;
        }

        public override int GetHashCode()
        {
            // XORs the base hash with the hash of every setting that Equals compares, so both
            // methods stay in step; the leading 0 changes nothing. XOR ignores order, and two
            // settings whose hashes match cancel each other out.
            return 0
                ^ base.GetHashCode()
                ^ Office365ClientApplicationId.GetHashCode()
                ^ UserId.GetHashCode()
                ^ Password.GetHashCode()
                ^ AccessToken.GetHashCode()
                ^ Dynamics365FandSCUrl.GetHashCode()
                ^ Dynamics365FandSCClientID.GetHashCode()
                ^ Office365AzureActiveDirectoryTenantId.GetHashCode()
                ^ Dynamics365AuthenticationTenant.GetHashCode()
                ^ Office365ServerApplicationIdUri.GetHashCode()
                ^ Microsoft365UserAccountId.GetHashCode()
                ^ AuthenticationType.GetHashCode();
        }

        protected override void LoadDefaultValues()
        {
            // The base defaults are loaded first, then each string setting here is reset to an
            // empty string, converted implicitly to a SettingValue<string>.
            base.LoadDefaultValues();

            Office365ClientApplicationId = string.Empty;
            UserId = string.Empty;
            Password = string.Empty;
            AccessToken = string.Empty;
            Dynamics365FandSCUrl = string.Empty;
            Dynamics365FandSCClientID = string.Empty;
            Office365AzureActiveDirectoryTenantId = string.Empty;
            Dynamics365AuthenticationTenant = string.Empty;
            Office365ServerApplicationIdUri = string.Empty;
            Microsoft365UserAccountId = string.Empty;

            // AuthenticationType gets a default only when Type is SynapseWithFandSC; for any other
            // type it keeps whatever value it already had.
            if (Type == DataSourceType.SynapseWithFandSC)
                AuthenticationType = NavWebServiceAuthenticationType.Dynamics365;
        }

        protected override void LoadDefaultScopes()
        {
            base.LoadDefaultScopes();

            // Scopes are set only for the SynapseWithFandSC type, and only for the nine settings
            // listed; Password and AuthenticationType keep whatever scope they already had.
            if (Type == DataSourceType.SynapseWithFandSC)
            {
                Office365ClientApplicationId.Scope = SettingScope.Shared;
                UserId.Scope = SettingScope.Shared;
                AccessToken.Scope = SettingScope.Shared;
                Dynamics365FandSCUrl.Scope = SettingScope.Shared;
                Dynamics365FandSCClientID.Scope = SettingScope.Shared;
                Office365AzureActiveDirectoryTenantId.Scope = SettingScope.Shared;
                Dynamics365AuthenticationTenant.Scope = SettingScope.Shared;
                Office365ServerApplicationIdUri.Scope = SettingScope.Shared;
                Microsoft365UserAccountId.Scope = SettingScope.Shared;
            }
        }

        /// <summary>
        /// Text held in binary columns from this source is decoded as UTF-8.
        /// </summary>
        public override Encoding BinaryTextEncoding => Encoding.UTF8;
    }
    /// <summary>
    /// One entry in an OData list of data entities, giving its public entity and collection names,
    /// a label ID and flags for data service, data management and read-only use.
    /// </summary>
    internal class DataEntitie
    {
        public string Name { get; set; }
        public string PublicEntityName { get; set; }
        public string PublicCollectionName { get; set; }
        public string LabelId { get; set; }
        public bool DataServiceEnabled { get; set; }
        public bool DataManagementEnabled { get; set; }
        public string EntityCategory { get; set; }
        public bool IsReadOnly { get; set; }
    }
    internal class DataEntitieResponse
    {
        [Newtonsoft.Json.JsonProperty("@odata.context")]
        public string ODataContext { get; set; }
        public List<DataEntitie> Value { get; set; }
    }
    /// <summary>
    /// Single label lookup result, where Value holds the label text in the given Language for the
    /// label Id.
    /// </summary>
    internal class LabelResponse
    {
        [Newtonsoft.Json.JsonProperty("@odata.context")]
        public string ODataContext { get; set; }
        public string Id { get; set; }
        public string Language { get; set; }
        public string Value { get; set; }
    }
    /// <summary>
    /// Metadata for one public entity, with its entity set name, label ID, read-only and
    /// configuration flags, and its fields listed in Properties.
    /// </summary>
    internal class PublicEntitiesResponse
    {
        [Newtonsoft.Json.JsonProperty("@odata.context")]
        public string ODataContext { get; set; }
        public string Name { get; set; }
        public string EntitySetName { get; set; }
        public string LabelId { get; set; }
        public bool IsReadOnly { get; set; }
        public bool ConfigurationEnabled { get; set; }
        public List<PublicEntitieField> Properties { get; set; }
    }
    /// <summary>
    /// One field of a public entity, giving its type names, label ID, and whether it is a key,
    /// mandatory, or editable on update and on create.
    /// </summary>
    internal class PublicEntitieField
    {
        public string Name { get; set; }
        public string TypeName { get; set; }
        public string DataType { get; set; }
        public string LabelId { get; set; }
        public bool IsKey { get; set; }
        public bool IsMandatory { get; set; }
        public bool ConfigurationEnabled { get; set; }
        public bool AllowEdit { get; set; }
        public bool AllowEditOnCreate { get; set; }
    }
}
