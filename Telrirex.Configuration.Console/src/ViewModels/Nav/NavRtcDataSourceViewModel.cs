/*
 * Presents a NavRtcDataSourceInfo for editing, adding drilldown and domain handling on top of
 * NavDataSourceViewModel. Most drilldown properties pass straight through to the Value of a
 * setting on the underlying info object, and each setter raises a change notification only when
 * the value differs. The domain is kept in the view model; it is derived from the stored user ID
 * at construction, after the legacy domain setting is upgraded, and again whenever UserId changes.
 * UpdateScopes lets a derived type copy setting scopes from its defaults, and GetPropertyCaption
 * maps property names to resource captions before falling back to the base class.
 */
using System.Reflection;
using System.Collections.Generic;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Configuration.Console.ViewModels.Nav
{
    /// <summary>
    /// Abstract, and UpdateScopes is protected, so only derived types can align scopes.
    /// IDomainViewModel is met through the Domain property.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal abstract class NavRtcDataSourceViewModel : NavDataSourceViewModel, IDomainViewModel
    {
        /// <summary>
        /// Backs IsDrilldownSectionExpanded; this is UI state only and is never written to the data
        /// source.
        /// </summary>
        private bool myIsDrilldownSectionExpanded;
        /// <summary>
        /// Stays null until DrilldownTypes is first read, then the same list is reused.
        /// </summary>
        private List<EnumViewModel<NavDrilldownType>> myDrilldownTypes;
        /// <summary>
        /// Held only in the view model; no code here writes it back to the data source's Domain
        /// setting.
        /// </summary>
        private string myDomain;

        /// <summary>
        /// Gets or sets the selected state of the drilldown section of the NavRTC view.
        /// </summary>
        public bool IsDrilldownSectionExpanded
        {
            get { return myIsDrilldownSectionExpanded; }
            set
            {
                // The equality guard stops repeated sets of the same value from raising a change
                // notification.
                if (myIsDrilldownSectionExpanded != value)
                {
                    myIsDrilldownSectionExpanded = value;
                    OnPropertyChanged(nameof(IsDrilldownSectionExpanded));
                }
            }
        }

        public IEnumerable<EnumViewModel<NavDrilldownType>> DrilldownTypes 
        {
            get
            {
                // Lazy build: the checks below run once, on the first read.
                if (myDrilldownTypes == null)
                {
                    myDrilldownTypes = new List<EnumViewModel<NavDrilldownType>>();
                    // The resulting order is WebClient, RoleTailoredClient, Grid, or just
                    // WebClient then Grid when the type is Q.
                    myDrilldownTypes.Add(new EnumViewModel<NavDrilldownType>(NavDrilldownType.WebClient));
                    // The list is built once; a change to the data source type later is not
                    // reflected.
                    if (DataSourceInfo.Type != DataSourceType.Q)
                    {
                        // Role Tailored clients can not be launched via Qlikview.
                        myDrilldownTypes.Add(new EnumViewModel<NavDrilldownType>(NavDrilldownType.RoleTailoredClient));
                    }
                    // The list order is Browser, RoleTailored (left out for type Q), then
                    // WebService.
                    myDrilldownTypes.Add(new EnumViewModel<NavDrilldownType>(NavDrilldownType.Grid));
                }

                // Returns the same list instance on every read, so it never refreshes by itself.
                return myDrilldownTypes;
            }
        }

        public string DrilldownServer
        {
            // Nothing is cached here; each read goes to the setting on the info object.
            get { return NavRtcDataSource.DrilldownServer.Value; }
            set
            {
                // Every drilldown wrapper below repeats this pattern: compare with the stored
                // Value, write, then notify under this property's name.
                if (NavRtcDataSource.DrilldownServer.Value != value)
                {
                    NavRtcDataSource.DrilldownServer.Value = value;
                    OnPropertyChanged(nameof(DrilldownServer));
                }
            }
        }

        public int RoleTailoredClientDrilldownPort
        {
            get { return NavRtcDataSource.RoleTailoredClientDrilldownPort.Value; }
            set
            {
                if (NavRtcDataSource.RoleTailoredClientDrilldownPort.Value != value)
                {
                    NavRtcDataSource.RoleTailoredClientDrilldownPort.Value = value;
                    OnPropertyChanged(nameof(RoleTailoredClientDrilldownPort));
                }
            }
        }

        /// <summary>
        /// The WebClient port is a separate setting from RoleTailoredClientDrilldownPort, so each
        /// drilldown type keeps its own port when DrilldownType is switched.
        /// </summary>
        public int WebClientDrilldownPort
        {
            get { return NavRtcDataSource.WebClientDrilldownPort.Value; }
            set
            {
                if (NavRtcDataSource.WebClientDrilldownPort.Value != value)
                {
                    NavRtcDataSource.WebClientDrilldownPort.Value = value;
                    OnPropertyChanged(nameof(WebClientDrilldownPort));
                }
            }
        }

        public string WebClientDrilldownInstance
        {
            get { return NavRtcDataSource.WebClientDrilldownInstance.Value; }
            set
            {
                if (NavRtcDataSource.WebClientDrilldownInstance.Value != value)
                {
                    NavRtcDataSource.WebClientDrilldownInstance.Value = value;
                    OnPropertyChanged(nameof(WebClientDrilldownInstance));
                }
            }
        }

        public string WebClientDrilldownRegionFormat
        {
            get { return NavRtcDataSource.WebClientDrilldownRegionFormat.Value; }
            set
            {
                if (NavRtcDataSource.WebClientDrilldownRegionFormat.Value != value)
                {
                    NavRtcDataSource.WebClientDrilldownRegionFormat.Value = value;
                    OnPropertyChanged(nameof(WebClientDrilldownRegionFormat));
                }
            }
        }

        /// <summary>
        /// A single SSL flag is shared by all drilldown types.
        /// </summary>
        public bool DrilldownUsesSsl
        {
            get { return NavRtcDataSource.DrilldownUsesSsl.Value; }
            set
            {
                if (NavRtcDataSource.DrilldownUsesSsl.Value != value)
                {
                    NavRtcDataSource.DrilldownUsesSsl.Value = value;
                    OnPropertyChanged(nameof(DrilldownUsesSsl));
                }
            }
        }

        /// <summary>
        /// Kept apart from WebClientDrilldownInstance, so each client type has its own instance
        /// name.
        /// </summary>
        public string RoleTailoredClientInstance
        {
            get { return NavRtcDataSource.RoleTailoredClientInstance.Value; }
            set
            {
                if (NavRtcDataSource.RoleTailoredClientInstance.Value != value)
                {
                    NavRtcDataSource.RoleTailoredClientInstance.Value = value;
                    OnPropertyChanged(nameof(RoleTailoredClientInstance));
                }
            }
        }

        /// <summary>
        /// Storage stays in the base class; this override only adds a notification under
        /// DrilldownType. The DrilldownServer caption also depends on this value.
        /// </summary>
        public override EnumViewModel<NavDrilldownType> DrilldownType
        {
            get
            {
                return base.DrilldownType;
            }
            set
            {
                if (base.DrilldownType != value)
                {
                    base.DrilldownType = value;
                    OnPropertyChanged(nameof(DrilldownType));
                }
            }
        }

        /// <summary>Gets or sets the domain. (read/write) </summary>
        public string Domain
        {
            get { return myDomain; }
            set
            {
                // Only a real change updates the field and notifies.
                if (myDomain != value)
                {
                    myDomain = value;
                    OnPropertyChanged(nameof(Domain));
                }
            }
        }

        public override string UserId
        {
            get { return base.UserId; }
            set
            {
                if (base.UserId != value)
                {
                    base.UserId = value;
                    // The domain is derived again from the new user ID, but only when the ID
                    // actually changes.
                    this.SetDomain(UserId);
                }
            }
        }

        /// <summary>
        /// Virtual so that derived data sources can relabel the password field.
        /// </summary>
        public virtual string PasswordPropertyCaption { get { return StringResources.PasswordPropertyCaption; } }

        /// <summary>
        /// Fixed at true in this class.
        /// </summary>
        public virtual bool SslOptional
        {
            // Derived data sources can override this to make SSL required.
            get { return true; }
        }

        /// <summary>
        /// The as cast yields null when DataSourceInfo is not a NavRtcDataSourceInfo, and every
        /// drilldown wrapper dereferences it, so those properties depend on the info object being
        /// of that type.
        /// </summary>
        private NavRtcDataSourceInfo NavRtcDataSource
        {
            get { return DataSourceInfo as NavRtcDataSourceInfo; }
        }

        /// <summary>Copy constructor.</summary>
        public NavRtcDataSourceViewModel(NavRtcDataSourceInfo dataSource, IEnumerable<UserViewModel> users) : base(dataSource, users)
        {
            // The authentication section starts expanded for every instance.
            IsAuthenticationSectionExpanded = true;
            // The legacy domain setting is upgraded before the domain is derived, so SetDomain
            // reads the upgraded user ID.
            this.UpgradeLegacyDomainSetting(dataSource.Domain, dataSource.UserId);
            // The stored value is read directly instead of through the UserId property, because
            // going through the property would change its scope.
            this.SetDomain(dataSource.UserId.Value); // Using the property causes a scope change
        }

        /// <summary>
        /// Only the scopes of the drilldown settings are copied here; the caller provides the
        /// default settings for its concrete data source type.
        /// </summary>
        protected void UpdateScopes(NavRtcDataSourceInfo defaultSettings)
        {
            TelrirexLogger.Instance.Log();
            // Only Scope is copied; each setting's Value stays as it was. Both this view model's
            // info and defaultSettings are dereferenced on every line, so neither may be null.
            NavRtcDataSource.DrilldownServer.Scope = defaultSettings.DrilldownServer.Scope;
            NavRtcDataSource.RoleTailoredClientDrilldownPort.Scope = defaultSettings.RoleTailoredClientDrilldownPort.Scope;
            NavRtcDataSource.WebClientDrilldownPort.Scope = defaultSettings.WebClientDrilldownPort.Scope;
            NavRtcDataSource.WebClientDrilldownInstance.Scope = defaultSettings.WebClientDrilldownInstance.Scope;
            NavRtcDataSource.WebClientDrilldownRegionFormat.Scope = defaultSettings.WebClientDrilldownRegionFormat.Scope;
            NavRtcDataSource.DrilldownUsesSsl.Scope = defaultSettings.DrilldownUsesSsl.Scope;
            NavRtcDataSource.RoleTailoredClientInstance.Scope = defaultSettings.RoleTailoredClientInstance.Scope;
        }

        /// <summary>
        /// Checks run in order and the first match returns. Each name matches at most one branch,
        /// so the order only matters for readability. Names not listed, such as UserId, fall
        /// through to the base class.
        /// </summary>
        public override string GetPropertyCaption(string propertyName)
        {
            // Drilldown section
            if (propertyName.IsEquivalentTo(nameof(DrilldownServer)))
            {
                // DrilldownServer has its own caption when the Role Tailored client is the
                // drilldown type, and shares the generic one otherwise.
                if (DrilldownType.Value == NavDrilldownType.RoleTailoredClient)
                {
                    return StringResources.RTCDrilldownServerPropertyCaption;
                }
                else
                {
                    return StringResources.DrilldownServerPropertyCaption;
                }
            }
            if (propertyName.IsEquivalentTo(nameof(RoleTailoredClientDrilldownPort)))
            {
                return StringResources.RTCDrilldownPortPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(RoleTailoredClientInstance)))
            {
                return StringResources.RTCInstancePropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(WebClientDrilldownPort)))
            {
                return StringResources.WebClientDrilldownPortPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(WebClientDrilldownInstance)))
            {
                return StringResources.WebClientDrilldownInstancePropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(DrilldownUsesSsl)))
            {
                return StringResources.DrilldownUsesSslPropertyCaption;
            }
            // ClientPath and AuthenticationType are named through other info types, but only the
            // name string is compared. Any property the view asks about under that name gets this
            // caption.
            if (propertyName.IsEquivalentTo(nameof(NavDataSourceInfoBase.ClientPath)))
            {
                return StringResources.RTCDrilldownClientFolderPropertyCaption;
            }

            // Authentication section
            if (propertyName.IsEquivalentTo(nameof(Domain)))
            {
                return StringResources.DomainPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(NavWebServiceDataSourceInfo.AuthenticationType)))
            {
                return StringResources.AuthenticationTypePropertyCaption;
            }
            // Grouped with the authentication names even though it is a drilldown setting; its
            // position does not change the result.
            if (propertyName.IsEquivalentTo(nameof(WebClientDrilldownRegionFormat)))
            {
                return StringResources.WebClientDrilldownRegionFormatPropertyCaption;
            }

            // Every caption not mapped above comes from the base class.
            return base.GetPropertyCaption(propertyName);
        }


    }
}
