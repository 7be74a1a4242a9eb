/*
 * Holds the settings of a web-service data source as SettingValue properties, each carrying a
 * value and a scope, and derives the data source type, defaults and scopes from them. Each setter
 * raises a change notification when the new setting differs from the stored one. Choosing
 * Dynamics365 authentication, either through the setter or when loading from DataSourceSettings,
 * moves Type to BusinessCentralWebServicesCloud, and Type then drives which defaults and scopes
 * apply. LoadDefaultValues applies defaults in layers keyed on Type, LoadDefaultScopes narrows
 * many settings to user scope for the cloud type, and UpgradePageSize rewrites an old stored page
 * size. Copies are built by cloning the settings through the copy constructor, and Equals and
 * GetHashCode cover the same set of settings.
 */
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Attributes;
using System;
using System.Globalization;
using System.Runtime.Serialization;
using System.Reflection;
using System.Text;

namespace Telrirex.Data.Shared.Nav
{

    /// <summary>
    /// Web-service data source that builds on the RTC data source, adding codeunit, paging,
    /// message-size and Microsoft 365 authentication settings. Fields marked DataMember are the
    /// state the data-contract serializer persists, and each is exposed through a property of the
    /// same name without the my prefix.
    /// </summary>
    [DataContract]
    [Obfuscation(Exclude = true)]
    class NavWebServiceDataSourceInfo : NavRtcDataSourceInfo, IAuthenticationTypeInfo<NavWebServiceAuthenticationType>, IAuthenticationInfo, IAnglesConnection
    {
        public const string CompatibleCodeunitVersion = "12.6";
        public const int CompatibleCodeunitRevision = 0;
        public const string OldBusinessCentralFinancialCodeunitVersion = "18.0";
        public const string CompatibleBusinessCentralCodeunitVersion = "19.0";
        public const int CompatibleBusinessCentralCodeunitRevision = 0;
        public const string BusinessCentralCodeUnit = "JetDataSource";
        /// <summary>
        /// Default codeunit name, and also the fallback the WebServiceCodeunit setter stores when
        /// it is given a null or empty setting.
        /// </summary>
        private const string CodeUnitName = "Jet_Data_Source";
        /// <summary>
        /// Returned as MaxFilterLength, and also used by LoadDefaultValues as the default
        /// MaxMessageSize, so both start at 1024.
        /// </summary>
        private const int MaxNavFilterLength = 1024;
        private const string BusinessCentralUri = "businesscentral.dynamics.com";
        private const string BusinessCentralApiUri = "api.businesscentral.dynamics.com";
        /// <summary>
        /// The data-contract serializer does not run field initializers when it rebuilds an object,
        /// so this default only reaches instances created through a constructor.
        /// </summary>
        [DataMember]
        private SettingValue<string> myWebServiceCodeunit = CodeUnitName;

        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<string> WebServiceCodeunit
        {
            get
            {
                return myWebServiceCodeunit;
            }
            set
            {
                // A null setting becomes the default name with user scope. A setting whose string
                // is empty also becomes the default name, but it keeps its own scope, so a cleared
                // shared setting stays shared.
                var newValue = string.IsNullOrEmpty(value) ?
                    new SettingValue<string> { Value = CodeUnitName, Scope = value == null ? SettingScope.User : value.Scope } :
                    value;
                // The comparison is made against the replacement value, so clearing a setting that
                // already holds the default name raises no notification.
                if (myWebServiceCodeunit != newValue)
                {
                    OnPropertyChanged("WebServiceCodeunit");
                }
                myWebServiceCodeunit = newValue;
            }
        }

        [DataMember]
        private SettingValue<double> myPageSizeV2;

        /// <summary>
        /// The Upgrade attribute names UpgradePageSize below by string, so renaming that method
        /// without also changing this argument breaks the link between them.
        /// </summary>
        [Serialize, DefaultScope(SettingScope.User), Upgrade("PageSize", typeof(double), false, "UpgradePageSize")]
        public SettingValue<double> PageSizeV2
        {
            get
            {
                return myPageSizeV2;
            }
            set
            {
                // The notification is raised before the field is assigned, which is the same order
                // used by most of the setters here.
                if (myPageSizeV2 != value)
                {
                    OnPropertyChanged("PageSizeV2");
                }
                myPageSizeV2 = value;
            }
        }

        [DataMember]
        private SettingValue<int> myMaxRequestDuration;
        [Serialize, DefaultScope(SettingScope.Shared)]
        public SettingValue<int> MaxMessageSize
        {
            get
            {
                return myMaxMessageSize;
            }
            set
            {
                if (myMaxMessageSize != value)
                {
                    OnPropertyChanged("MaxMessageSize");
                }
                myMaxMessageSize = value;
            }
        }

        [DataMember]
        private SettingValue<int> myMaxMessageSize;
        [Serialize, DefaultScope(SettingScope.Shared)]
        public SettingValue<int> MaxRequestDuration
        {
            get
            {
                return myMaxRequestDuration;
            }
            set
            {
                if (myMaxRequestDuration != value)
                {
                    OnPropertyChanged("MaxRequestDuration");
                }
                myMaxRequestDuration = value;
            }
        }


        [DataMember]
        private SettingValue<NavWebServiceAuthenticationType> myAuthenticationType;
        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<NavWebServiceAuthenticationType> AuthenticationType
        {
            get
            {
                return myAuthenticationType;
            }
            set
            {
                // Unlike the other setters, this one stores the value only when it differs, so
                // assigning an equal setting leaves the existing instance in place.
                if (myAuthenticationType != value)
                {
                    // Switching to Dynamics365 forces the cloud type. Switching away from it does
                    // not restore the previous type, so Type stays BusinessCentralWebServicesCloud
                    // until something else changes it.
                    if (value.Value == NavWebServiceAuthenticationType.Dynamics365)
                    {
                        Type = DataSourceType.BusinessCentralWebServicesCloud;
                    }
                    OnPropertyChanged("AuthenticationType");
                    myAuthenticationType = value;
                }
            }
        }

        [DataMember]
        private SettingValue<string> myOffice365AzureActiveDirectoryTenantId;
        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<string> Office365AzureActiveDirectoryTenantId
        {
            get
            {
                return myOffice365AzureActiveDirectoryTenantId;
            }
            set
            {
                if (myOffice365AzureActiveDirectoryTenantId != value)
                {
                    OnPropertyChanged("Office365AzureActiveDirectoryTenantId");
                }
                myOffice365AzureActiveDirectoryTenantId = value;
            }
        }

        [DataMember]
        private SettingValue<string> myDynamics365AuthenticationTenant;
        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<string> Dynamics365AuthenticationTenant
        {
            get
            {
                return myDynamics365AuthenticationTenant;
            }
            set
            {
                if (myDynamics365AuthenticationTenant != value)
                {
                    OnPropertyChanged("Dynamics365AuthenticationTenant");
                }
                myDynamics365AuthenticationTenant = value;
            }
        }

        [DataMember]
        private SettingValue<string> myOffice365ClientApplicationId;
        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<string> Office365ClientApplicationId
        {
            get
            {
                return myOffice365ClientApplicationId;
            }
            set
            {
                if (myOffice365ClientApplicationId != value)
                {
                    OnPropertyChanged("Office365ClientApplicationId");
                }
                myOffice365ClientApplicationId = value;
            }
        }

        [DataMember]
        private SettingValue<string> myOffice365ClientApplicationUri;
        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<string> Office365ClientApplicationUri
        {
            get
            {
                return myOffice365ClientApplicationUri;
            }
            set
            {
                if (myOffice365ClientApplicationUri != value)
                {
                    OnPropertyChanged("Office365ClientApplicationUri");
                }
                myOffice365ClientApplicationUri = value;
            }
        }

        [DataMember]
        private SettingValue<string> myOffice365ServerApplicationIdUri;
        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<string> Office365ServerApplicationIdUri
        {
            get
            {
                return myOffice365ServerApplicationIdUri;
            }
            set
            {
                if (myOffice365ServerApplicationIdUri != value)
                {
                    OnPropertyChanged("Office365ServerApplicationIdUri");
                }
                myOffice365ServerApplicationIdUri = value;
            }
        }

        [DataMember]
        private SettingValue<string> myMicrosoft365UserAccountId;
        [Serialize, DefaultScope(SettingScope.User), Encrypt]
        public SettingValue<string> Microsoft365UserAccountId
        {
            get
            {
                return myMicrosoft365UserAccountId;
            }
            set
            {
                if (myMicrosoft365UserAccountId != value)
                {
                    OnPropertyChanged("Microsoft365UserAccountId");
                    // The flag is raised only on a real change and nothing in this class lowers it
                    // again. LoadDefaultValues and the copy constructor assign this property too,
                    // so they can raise it as well.
                    Microsoft365UserAccountIdChanged = true;
                }
                myMicrosoft365UserAccountId = value;
            }
        }

        [DataMember]
        private SettingValue<string> myMicrosoft365AzureActiveDirectorySecret;
        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared), Encrypt]
        public SettingValue<string> Microsoft365AzureActiveDirectorySecret
        {
            get
            {
                return myMicrosoft365AzureActiveDirectorySecret;
            }
            set
            {
                if (myMicrosoft365AzureActiveDirectorySecret != value)
                {
                    OnPropertyChanged("Microsoft365AzureActiveDirectorySecret");
                }
                myMicrosoft365AzureActiveDirectorySecret = value;
            }
        }

        [DataMember]
        private SettingValue<string> myTenantId;
        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<string> TenantId
        {
            get
            {
                // For the cloud type the stored tenant is hidden and an empty setting is returned.
                // Because the copy constructor and Equals read through this getter, a copy of a
                // cloud source gets an empty TenantId, and two cloud sources never differ on it.
                return this.Type == DataSourceType.BusinessCentralWebServicesCloud ? (SettingValue<string>)string.Empty : this.myTenantId;
            }
            set
            {
                if (myTenantId != null)
                {
                    OnPropertyChanged("TenantId");
                }
                myTenantId = value;
            }
        }

        [DataMember]
        private SettingValue<string> myAICollectionId;
        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<string> AICollectionId
        {
            get
            {
                return myAICollectionId;
            }
            set
            {
                if (myAICollectionId != null)
                {
                    OnPropertyChanged("AICollectionId");
                }
                myAICollectionId = value;
            }
        }

        [DataMember]
        private SettingValue<string> myAICollectionLastConfigured;
        [Serialize, DefaultScope(SettingScope.User, SettingScope.Shared)]
        public SettingValue<string> AICollectionLastConfigured
        {
            get
            {
                return myAICollectionLastConfigured;
            }
            set
            {
                if (myAICollectionLastConfigured != null)
                {
                    OnPropertyChanged("AICollectionLastConfigured");
                }
                myAICollectionLastConfigured = value;
            }
        }

        public override bool ShouldImpersonate
        {
            get
            {
                // Impersonation applies only when both conditions hold; a source using Dynamics365
                // authentication in the service tier does not impersonate.
                return IsRunningInServiceTier && AuthenticationType.Value == NavWebServiceAuthenticationType.Windows;
            }
        }

        /// <summary>
        /// Not a DataMember, so this flag is not persisted by the data-contract serializer, and the
        /// copy constructor does not carry it over.
        /// </summary>
        public bool Microsoft365UserAccountIdChanged { get; set; }

        /// <summary>
        /// Plain runtime value with no DataMember attribute; it is not copied, compared or hashed
        /// by this class.
        /// </summary>
        public string ConnectionId { get; set; }

        public NavWebServiceDataSourceInfo()
        {
        }

        /// <summary>
        /// Only the three web-service types are accepted, and any other type throws
        /// ArgumentException. The base constructor runs before this check, so the base constructor
        /// has already run for the rejected type.
        /// </summary>
        public NavWebServiceDataSourceInfo(string name, bool isShared = false, DataSourceType type = DataSourceType.NavisionWebService)
            : base(name, type, isShared)
        {
            switch (type)
            {
                case DataSourceType.NavisionWebService:
                case DataSourceType.BusinessCentralWebServicesCloud:
                case DataSourceType.BusinessCentralWebServicesOnPrem:
                    break;
                default:
                    throw new ArgumentException("Invalid data source type for a NavWebServiceDataSourceInfo.");
            }
        }

        /// <summary>
        /// Each setting is cloned and assigned through its public setter, so setter rules apply to
        /// the copy as well. For example, a Dynamics365 authentication setting switches the copy's
        /// Type to the cloud type, and a null codeunit setting becomes the default name.
        /// </summary>
        public NavWebServiceDataSourceInfo(string name, NavWebServiceDataSourceInfo copyFrom)
            : base(name, copyFrom)
        {
            // Clone is called on every source setting, so a null setting on copyFrom throws
            // NullReferenceException here. AICollectionLastConfigured is copied, even though
            // Equals and GetHashCode leave it out.
            WebServiceCodeunit = copyFrom.WebServiceCodeunit.Clone();
            PageSizeV2 = copyFrom.PageSizeV2.Clone();
            MaxMessageSize = copyFrom.MaxMessageSize.Clone();
            MaxRequestDuration = copyFrom.MaxRequestDuration.Clone();
            AuthenticationType = copyFrom.AuthenticationType.Clone();
            Office365AzureActiveDirectoryTenantId = copyFrom.Office365AzureActiveDirectoryTenantId.Clone();
            Office365ClientApplicationId = copyFrom.Office365ClientApplicationId.Clone();
            Dynamics365AuthenticationTenant = copyFrom.Dynamics365AuthenticationTenant.Clone();
            Office365ClientApplicationUri = copyFrom.Office365ClientApplicationUri.Clone();
            Office365ServerApplicationIdUri = copyFrom.Office365ServerApplicationIdUri.Clone();
            Microsoft365UserAccountId = copyFrom.Microsoft365UserAccountId.Clone();
            Microsoft365AzureActiveDirectorySecret = copyFrom.Microsoft365AzureActiveDirectorySecret.Clone();
            TenantId = copyFrom.TenantId.Clone();
            UseSoapEnabled = copyFrom.UseSoapEnabled.Clone();
            UseOdataEnabled = copyFrom.UseOdataEnabled.Clone();
            AICollectionId = copyFrom.AICollectionId.Clone();
            AICollectionLastConfigured = copyFrom.AICollectionLastConfigured.Clone();
        }

        /// <summary>
        /// The base constructor loads the stored settings, and only afterwards is the type
        /// corrected, so a stored Dynamics365 authentication always yields the cloud type whatever
        /// type was saved.
        /// </summary>
        public NavWebServiceDataSourceInfo(DataSourceSettings settings) : base(settings)
        {
            if (AuthenticationType == NavWebServiceAuthenticationType.Dynamics365)
            {
                Type = DataSourceType.BusinessCentralWebServicesCloud;
            }
        }

        public override int MaxFilterLength
        {
            get { return MaxNavFilterLength; }
        }

        /// <summary>
        /// Cloning goes through the copy constructor, so the result has the new name and cloned
        /// copies of the settings.
        /// </summary>
        public override DataSourceInfo Clone(string name)
        {
            return new NavWebServiceDataSourceInfo(name, this);
        }

        public override bool Equals(object obj)
        {
            // Types must match exactly, so an instance of a derived class never equals an instance
            // of this class, even when every setting matches.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var other = (NavWebServiceDataSourceInfo)obj;
            if (!base.Equals(other))
            {
                return false;
            }

            // AICollectionLastConfigured is not compared, so two sources that differ only in when
            // their AI collection was last configured count as equal.
            return this.WebServiceCodeunit == other.WebServiceCodeunit &&
                this.MaxMessageSize == other.MaxMessageSize &&
                this.MaxRequestDuration == other.MaxRequestDuration &&
                this.PageSizeV2 == other.PageSizeV2 &&
                this.AuthenticationType == other.AuthenticationType &&
                this.Office365AzureActiveDirectoryTenantId == other.Office365AzureActiveDirectoryTenantId &&
                this.Office365ClientApplicationId == other.Office365ClientApplicationId &&
                this.Dynamics365AuthenticationTenant == other.Dynamics365AuthenticationTenant &&
                this.Office365ClientApplicationUri == other.Office365ClientApplicationUri &&
                this.Office365ServerApplicationIdUri == other.Office365ServerApplicationIdUri &&
                this.Microsoft365UserAccountId == other.Microsoft365UserAccountId &&
                this.Microsoft365AzureActiveDirectorySecret == other.Microsoft365AzureActiveDirectorySecret &&
                this.TenantId == other.TenantId &&
                this.UseSoapEnabled == other.UseSoapEnabled &&
                this.UseOdataEnabled == other.UseOdataEnabled &&
                this.AICollectionId == other.AICollectionId;
        }

        public override int GetHashCode()
        {
            // The hash combines the same settings that Equals compares, with
            // AICollectionLastConfigured again excluded, so equal objects produce equal hashes.
            // Every setting must be non-null here, or GetHashCode throws.
            return base.GetHashCode()
                ^ WebServiceCodeunit.GetHashCode()
                ^ PageSizeV2.GetHashCode()
                ^ MaxMessageSize.GetHashCode()
                ^ MaxRequestDuration.GetHashCode()
                ^ AuthenticationType.GetHashCode()
                ^ Office365AzureActiveDirectoryTenantId.GetHashCode()
                ^ Office365ClientApplicationId.GetHashCode()
                ^ Dynamics365AuthenticationTenant.GetHashCode()
                ^ Office365ClientApplicationUri.GetHashCode()
                ^ Office365ServerApplicationIdUri.GetHashCode()
                ^ Microsoft365UserAccountId.GetHashCode()
                ^ Microsoft365AzureActiveDirectorySecret.GetHashCode()
                ^ TenantId.GetHashCode()
                ^ UseSoapEnabled.GetHashCode()
                ^ UseOdataEnabled.GetHashCode()
                ^ AICollectionId.GetHashCode();
        }

        /// <summary>
        /// Defaults are applied in layers. Generic web-service values come first, then the
        /// cloud-only values, then the values shared by the cloud and on-prem types. For example, a
        /// NavisionWebService source ends with page size 1000, SOAP enabled and OData disabled,
        /// while an on-prem source ends with page size 10, SOAP disabled and OData enabled.
        /// </summary>
        protected override void LoadDefaultValues()
        {
            // The base defaults run first, so every value assigned below overrides whatever the
            // base class set for the same setting.
            base.LoadDefaultValues();

            WebServiceCodeunit = CodeUnitName;
            PageSizeV2 = 1000;
            MaxMessageSize = MaxNavFilterLength;
            MaxRequestDuration = 0;
            WebServiceInstance = "DynamicsNAV70";
            AuthenticationType = NavWebServiceAuthenticationType.Windows;
            SqlAuthenticationMethodType = Microsoft.Data.SqlClient.SqlAuthenticationMethod.NotSpecified;
            Office365AzureActiveDirectoryTenantId = string.Empty;
            Office365ClientApplicationId = string.Empty;
            Dynamics365AuthenticationTenant = string.Empty;
            Office365ClientApplicationUri = string.Empty;
            Office365ServerApplicationIdUri = string.Empty;
            Microsoft365UserAccountId = string.Empty;
            Microsoft365AzureActiveDirectorySecret = string.Empty;
            Microsoft365UserAccountId = string.Empty;
            TenantId = string.Empty;

            UseSoapEnabled = true;
            UseOdataEnabled = false;

            // This step must come after the generic defaults, because it overwrites several of
            // them, such as the codeunit name, the page size and MaxRequestDuration, which becomes
            // 540 instead of 0.
            if (Type == DataSourceType.BusinessCentralWebServicesCloud)
            {
                LoadBusinessCentralCloudDefaultValues();
            }

            // This applies to the cloud type as well, so for cloud sources it repeats values that
            // LoadBusinessCentralCloudDefaultValues has already set.
            if (Type == DataSourceType.BusinessCentralWebServicesCloud || Type == DataSourceType.BusinessCentralWebServicesOnPrem)
            {
                UseSoapEnabled = false;
                UseOdataEnabled = true;
                PageSizeV2 = 10;
            }

            AICollectionId = string.Empty;
            AICollectionLastConfigured = string.Empty;
        }

        protected override void LoadDefaultScopes()
        {
            base.LoadDefaultScopes();

            // For the cloud type, server, port, instance, tenant, account, drill-down and protocol
            // settings become user-scoped, so each user keeps their own values. Other types keep
            // the scopes set by the base class and the attributes.
            if (Type == DataSourceType.BusinessCentralWebServicesCloud)
            {
                WebServiceServer.Scope = SettingScope.User;
                TenantId.Scope = SettingScope.User;
                WebServicePort.Scope = SettingScope.User;
                WebServiceInstance.Scope = SettingScope.User;
                Microsoft365UserAccountId.Scope = SettingScope.User;
                DrilldownType.Scope = SettingScope.User;
                DrilldownServer.Scope = SettingScope.User;
                WebClientDrilldownPort.Scope = SettingScope.User;
                WebClientDrilldownInstance.Scope = SettingScope.User;
                WebClientDrilldownRegionFormat.Scope = SettingScope.User;
                UseSoapEnabled.Scope = SettingScope.User;
                UseOdataEnabled.Scope = SettingScope.User;
                AICollectionId.Scope = SettingScope.User;
                AICollectionLastConfigured.Scope = SettingScope.User;
            }
        }

        public override Encoding BinaryTextEncoding
        {
            get { return Encoding.UTF8; }
        }

        /// <summary>
        /// Maps the old boolean grid-drilldown setting to the newer enum: true becomes Grid and
        /// false becomes RoleTailoredClient. A previous value that is not a boxed bool throws
        /// InvalidCastException.
        /// </summary>
        protected override object ConvertUseGridDrilldownToDrilldownType(object previousValue)
        {
            return (bool)previousValue ? NavDrilldownType.Grid : NavDrilldownType.RoleTailoredClient;
        }

        /// <summary>
        /// Only the generic NavisionWebService type is converted here, choosing the cloud type for
        /// Dynamics365 authentication and the on-prem type for any other method. All other types
        /// are left to the base implementation.
        /// </summary>
        public override void SetBusinessCentralType()
        {
            if (this.Type == DataSourceType.NavisionWebService)
            {
                this.Type = this.AuthenticationType.Value == NavWebServiceAuthenticationType.Dynamics365 ? DataSourceType.BusinessCentralWebServicesCloud : DataSourceType.BusinessCentralWebServicesOnPrem;
            }
            else
            {
                base.SetBusinessCentralType();
            }
        }

        /// <summary>
        /// Assigning Dynamics365 authentication here also runs that setter's rule, which sets Type
        /// to the cloud type; it is already the cloud type whenever this method is called.
        /// </summary>
        private void LoadBusinessCentralCloudDefaultValues()
        {
            AuthenticationType = NavWebServiceAuthenticationType.Dynamics365;
            WebServiceUsesSsl = true;
            WebServiceServer = BusinessCentralApiUri;
            WebServicePort = 443;
            DrilldownType = NavDrilldownType.WebClient;
            DrilldownUsesSsl = true;
            DrilldownServer = BusinessCentralUri;
            WebClientDrilldownPort = 443;
            // The drill-down region format follows the culture of the thread that loads the
            // defaults, so different machines or users can store different values.
            WebClientDrilldownRegionFormat = CultureInfo.CurrentCulture.Name;
            WebServiceCodeunit = BusinessCentralCodeUnit;
            PageSizeV2 = 10;
            MaxRequestDuration = 540;
            UseSoapEnabled = false;
            UseOdataEnabled = true;
            AICollectionId = string.Empty;
        }

        /// <summary>
        /// Called during upgrade of the old PageSize setting, which the Upgrade attribute on
        /// PageSizeV2 names; it depends on Type already being known when it runs.
        /// </summary>
        private object UpgradePageSize(object previousValue)
        {
            // The previous value must be a boxed double; any other type throws
            // InvalidCastException.
            var previousDoubleValue = (double)previousValue;
            // A stored page size of 1000 on a cloud source becomes the cloud default of 10; every
            // other value and every other source type passes through unchanged.
            if (this.Type == DataSourceType.BusinessCentralWebServicesCloud && previousDoubleValue == 1000)
            {
                return 10.0;
            }

            return previousDoubleValue;
        }
    }
}
