/*
 * Base view model for Nav data sources, binding the settings held on a NavDataSourceInfoBase to
 * editable properties. Scalar properties read and write straight through to the info object and
 * raise PropertyChanged only when the value changes. Enum and language properties instead keep a
 * cached wrapper created on first read. Password is exchanged as a SecureString but stored as
 * plain text, and a null stored value is normalized to empty. NavCFrontDataSourceViewModel calls
 * UpdateScopes with a defaults object from its own scope reset, and chains GetPropertyCaption so
 * that names not handled at either level reach DataSourceViewModel.
 */
namespace Telrirex.Configuration.Console.ViewModels.Nav
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Security;
    using TalbeTia.UI.ViewModels;
    using Data.Shared;
    using Data.Shared.Nav;
    using GartaDex;
    using Services.Shared.Models;
    using Resources = GartaDex.Resources;

    [Obfuscation(Exclude = true)]
    internal abstract class NavDataSourceViewModel : DataSourceViewModel, IPasswordViewModel
    {
        /// <summary>
        /// Cached wrappers, each created on the first read of its property from the stored value
        /// and replaced by that property's setter.
        /// </summary>
        private EnumViewModel<NavSchemaObjectDropFormat> myDropFormat;
        private EnumViewModel<NavKeyAlgorithm> myKeyAlgorithm;
        private EnumViewModel<NavDrilldownType> myDrilldownType;
        /// <summary>
        /// Cached language view model. Language's setter acts only once this has been filled by a
        /// read.
        /// </summary>
        private NavLanguageViewModel myLanguage;
        /// <summary>
        /// Holds a deferred Select query, not a list. Each enumeration therefore creates new
        /// NavLanguageViewModel objects from the array, so instances from two enumerations are
        /// distinct objects.
        /// </summary>
        private IEnumerable<NavLanguageViewModel> myLanguages;
        /// <summary>
        /// Expansion flags for form sections. This is view state only and is not saved to the info
        /// object.
        /// </summary>
        private bool myIsAuthenticationSectionExpanded;
        private bool myIsDisplaySectionExpanded;
        private bool myIsWebServiceSectionExpanded;

        public NavDataSourceViewModel(NavDataSourceInfoBase dataSource, IEnumerable<UserViewModel> users)
            : base(dataSource, users)
        {
        }

        public NavLanguageViewModel Language
        {
            get
            {
                if (myLanguage == null)
                {
                    // Looks up the language for the stored LCID through NavLanguages.GetLanguage
                    // and wraps the result.
                    myLanguage = new NavLanguageViewModel(NavLanguages.GetLanguage(NavDataSource.LCID));
                }
                return myLanguage;
            }
            set
            {
                // Nothing happens while myLanguage is still null, so a set that comes before any
                // read of Language leaves the stored LCID unchanged. Equals, rather than reference
                // identity, decides whether the value counts as a change.
                if (myLanguage != null && myLanguage.Equals(value) == false)
                {
                    myLanguage = value;
                    // Only the LCID is persisted; the language view model itself lives in the
                    // cache.
                    NavDataSource.LCID.Value = myLanguage.LCID;
                    OnPropertyChanged(nameof(Language));
                }
            }
        }

        public IEnumerable<NavLanguageViewModel> Languages
        {
            get
            {
                if (myLanguages == null)
                {
                    myLanguages = NavLanguages.ToArray().Select(language => new NavLanguageViewModel(language));
                }
                return myLanguages;
            }
        }

        public EnumViewModel<NavSchemaObjectDropFormat> DropFormat
        {
            get
            {
                if (myDropFormat == null)
                {
                    myDropFormat = new EnumViewModel<NavSchemaObjectDropFormat>(NavDataSource.DropFormat.Value);
                }
                return myDropFormat;
            }
            set
            {
                if (myDropFormat != value)
                {
                    myDropFormat = value;
                    // Stores the underlying enum value, so the wrapper serves only as the display
                    // object.
                    NavDataSource.DropFormat.Value = value.Value;
                    OnPropertyChanged(nameof(DropFormat));
                }
            }
        }

        public string WebServiceServer
        {
            get => NavDataSource.WebServiceServer.Value;
            set
            {
                // The web service settings follow one pattern: the info object is the only store,
                // and a notification fires only when the new value differs from the stored one.
                if (NavDataSource.WebServiceServer.Value != value)
                {
                    NavDataSource.WebServiceServer.Value = value;
                    OnPropertyChanged(nameof(WebServiceServer));
                }
            }
        }

        public int WebServicePort
        {
            get => NavDataSource.WebServicePort.Value;
            set
            {
                if (NavDataSource.WebServicePort.Value != value)
                {
                    NavDataSource.WebServicePort.Value = value;
                    OnPropertyChanged(nameof(WebServicePort));
                }
            }
        }

        public string WebServiceInstance
        {
            get => NavDataSource.WebServiceInstance.Value;
            set
            {
                if (NavDataSource.WebServiceInstance.Value != value)
                {
                    NavDataSource.WebServiceInstance.Value = value;
                    OnPropertyChanged(nameof(WebServiceInstance));
                }
            }
        }

        public int WebServiceTimeout
        {
            get => NavDataSource.WebServiceTimeout.Value;
            set
            {
                if (NavDataSource.WebServiceTimeout.Value != value)
                {
                    NavDataSource.WebServiceTimeout.Value = value;
                    OnPropertyChanged(nameof(WebServiceTimeout));
                }
            }
        }

        public bool WebServiceUsesSsl
        {
            get => NavDataSource.WebServiceUsesSsl.Value;
            set
            {
                if (NavDataSource.WebServiceUsesSsl.Value != value)
                {
                    NavDataSource.WebServiceUsesSsl.Value = value;
                    OnPropertyChanged(nameof(WebServiceUsesSsl));
                }
            }
        }

        public EnumViewModel<NavKeyAlgorithm> KeyAlgorithm
        {
            get
            {
                if (myKeyAlgorithm == null)
                {
                    myKeyAlgorithm = new EnumViewModel<NavKeyAlgorithm>(NavDataSource.KeyAlgorithm.Value);
                }
                return myKeyAlgorithm;
            }
            set
            {
                if (myKeyAlgorithm != value)
                {
                    myKeyAlgorithm = value;
                    NavDataSource.KeyAlgorithm.Value = value.Value;
                    OnPropertyChanged(nameof(KeyAlgorithm));
                }
            }
        }

        public virtual EnumViewModel<NavDrilldownType> DrilldownType
        {
            get
            {
                if (myDrilldownType == null)
                {
                    // Passes the data source's IsBusinessCentralDataSource flag to the wrapper
                    // together with the stored drilldown type.
                    myDrilldownType = new EnumViewModel<NavDrilldownType>(NavDataSource.DrilldownType.Value, DataSourceInfo.IsBusinessCentralDataSource);
                }
                return myDrilldownType;
            }
            set
            {
                if (myDrilldownType != value)
                {
                    myDrilldownType = value;
                    NavDataSource.DrilldownType.Value = value.Value;
                    OnPropertyChanged(nameof(DrilldownType));
                }
            }
        }

        public virtual string ClientDirectory
        {
            // Exposed as ClientDirectory but stored in ClientPath. GetPropertyCaption therefore
            // matches the ClientPath name, not ClientDirectory.
            get => NavDataSource.ClientPath.Value;
            set
            {
                if (NavDataSource.ClientPath.Value != value)
                {
                    NavDataSource.ClientPath.Value = value;
                    OnPropertyChanged(nameof(ClientDirectory));
                }
            }
        }

        public string DefaultCompany
        {
            get => NavDataSource.DefaultCompany.Value;
            set
            {
                if (NavDataSource.DefaultCompany.Value != value)
                {
                    NavDataSource.DefaultCompany.Value = value;
                    OnPropertyChanged(nameof(DefaultCompany));
                }
            }
        }

        public bool WindowsAuthentication
        {
            // NavCFrontDataSourceViewModel reads this to choose which credential scopes to reset,
            // and passes it to the database list query.
            get => NavDataSource.WindowsAuthentication.Value;
            set
            {
                if (NavDataSource.WindowsAuthentication.Value != value)
                {
                    NavDataSource.WindowsAuthentication.Value = value;
                    OnPropertyChanged(nameof(WindowsAuthentication));
                }
            }
        }

        public virtual string UserId
        {
            get => NavDataSource.UserId.Value;
            set
            {
                if (NavDataSource.UserId.Value != value)
                {
                    NavDataSource.UserId.Value = value;
                    OnPropertyChanged(nameof(UserId));
                }
            }
        }

        public SecureString Password
        {
            get
            {
                JetLogger.Instance.Log();
                {
                    // A null stored password is replaced with an empty string in the stored
                    // setting itself, so merely reading Password can modify the info object.
                    if (NavDataSource.Password.Value == null)
                    {
                        NavDataSource.Password.Value = string.Empty;
                    }
                    // Each read returns a new SecureString built from the stored text.
                    return NavDataSource.Password.Value.ConvertToSecureString();
                }
            }
            set
            {
                // The comparison is done on plain text. The incoming SecureString is converted
                // twice, once to compare and once to store.
                if (NavDataSource.Password.Value != value.ConvertToUnsecureString())
                {
                    JetLogger.Instance.Log();
                    NavDataSource.Password.Value = value.ConvertToUnsecureString();
                    OnPropertyChanged(nameof(Password));
                }
            }
        }

        public bool IsAuthenticationSectionExpanded
        {
            get => myIsAuthenticationSectionExpanded;
            set
            {
                if (myIsAuthenticationSectionExpanded != value)
                {
                    myIsAuthenticationSectionExpanded = value;
                    OnPropertyChanged(nameof(IsAuthenticationSectionExpanded));
                }
            }
        }

        public bool IsDisplaySectionExpanded
        {
            get => myIsDisplaySectionExpanded;
            set
            {
                if (myIsDisplaySectionExpanded != value)
                {
                    myIsDisplaySectionExpanded = value;
                    OnPropertyChanged(nameof(IsDisplaySectionExpanded));
                }
            }
        }

        public bool IsWebServiceSectionExpanded
        {
            get => myIsWebServiceSectionExpanded;
            set
            {
                if (myIsWebServiceSectionExpanded != value)
                {
                    myIsWebServiceSectionExpanded = value;
                    OnPropertyChanged(nameof(IsWebServiceSectionExpanded));
                }
            }
        }

        /// <summary>
        /// Typed view of the base DataSourceInfo. The as-cast yields null for any other info type,
        /// and every Nav property in this class dereferences it.
        /// </summary>
        private NavDataSourceInfoBase NavDataSource => DataSourceInfo as NavDataSourceInfoBase;

        /// <summary>
        /// Copies only scopes, never values, from defaultSettings for the settings shared by all
        /// Nav sources. The display and filter settings live on DataSourceInfo, and the rest live
        /// on the Nav info. The method is protected and not an override, so a derived view model
        /// must call it from its own scope reset with an info object built with the defaults it
        /// wants restored.
        /// </summary>
        protected void UpdateScopes(NavDataSourceInfoBase defaultSettings)
        {
            JetLogger.Instance.Log();
            DataSourceInfo.BlankFilterMatchesNull.Scope = defaultSettings.BlankFilterMatchesNull.Scope;
            NavDataSource.ClientPath.Scope = defaultSettings.ClientPath.Scope;
            NavDataSource.DefaultCompany.Scope = defaultSettings.DefaultCompany.Scope;
            DataSourceInfo.DisplayEmptyTables.Scope = defaultSettings.DisplayEmptyTables.Scope;
            DataSourceInfo.DisplayFavorites.Scope = defaultSettings.DisplayFavorites.Scope;
            DataSourceInfo.DisplayRecordCount.Scope = defaultSettings.DisplayRecordCount.Scope;
            NavDataSource.DrilldownType.Scope = defaultSettings.DrilldownType.Scope;
            NavDataSource.DropFormat.Scope = defaultSettings.DropFormat.Scope;
            NavDataSource.KeyAlgorithm.Scope = defaultSettings.KeyAlgorithm.Scope;
            NavDataSource.LCID.Scope = defaultSettings.LCID.Scope;
            NavDataSource.WebServiceInstance.Scope = defaultSettings.WebServiceInstance.Scope;
            NavDataSource.WebServicePort.Scope = defaultSettings.WebServicePort.Scope;
            NavDataSource.WebServiceServer.Scope = defaultSettings.WebServiceServer.Scope;
            NavDataSource.WebServiceTimeout.Scope = defaultSettings.WebServiceTimeout.Scope;
            NavDataSource.WebServiceUsesSsl.Scope = defaultSettings.WebServiceUsesSsl.Scope;
        }

        public override string GetPropertyCaption(string propertyName)
        {
            // Matches the name LCID, the stored setting, rather than the Language property that
            // exposes it.
            if (propertyName.IsEquivalentTo(nameof(NavCFrontDataSourceInfo.LCID)))
            {
                return Resources.StringResources.LanguagePropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(DropFormat)))
            {
                return Resources.StringResources.DropFormatPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(WindowsAuthentication)))
            {
                return Resources.StringResources.WindowsAuthenticationPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(WebServiceServer)))
            {
                return Resources.StringResources.WebServiceServerPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(WebServicePort)))
            {
                return Resources.StringResources.WebServicePortPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(WebServiceTimeout)))
            {
                return Resources.StringResources.WebServiceTimeoutPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(KeyAlgorithm)))
            {
                return Resources.StringResources.KeySearchAlgorithmPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(DrilldownType)))
            {
                return Resources.StringResources.DrilldownTypePropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(NavDataSourceInfoBase.ClientPath)))
            {
                return Resources.StringResources.NavClientDirectoryPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(WebServiceInstance)))
            {
                return Resources.StringResources.WebServiceInstancePropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(WebServiceUsesSsl)))
            {
                return Resources.StringResources.WebServiceUsesSslPropertyCaption;
            }

            // UserId and Password captions are defined here, so the CFront view model reaches them
            // through its base call.
            if (propertyName.IsEquivalentTo(nameof(UserId)))
            {
                return Resources.StringResources.UserIdPropertyCaption;
            }

            if (propertyName.IsEquivalentTo(nameof(Password)))
            {
                return Resources.StringResources.PasswordPropertyCaption;
            }

            // Names not matched above fall through to DataSourceViewModel.
            return base.GetPropertyCaption(propertyName);
        }
    }
}
