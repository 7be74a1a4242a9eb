using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Telrirex.Configuration.Console.Resources;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared.Models;
using GartaDex;

namespace Telrirex.Configuration.Console.ViewModels
{
    /// <summary>
    /// Provides a view model of data source settings filtered by scope.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DataSourceSettingsScopeViewModel : ViewModelBase
    {
        /// <summary>
        /// Gets the settings.
        /// </summary>
        public ObservableCollection<SettingScopeViewModel> Settings
        {
            // Binding code sees the same instance as PrivateSettings, so ReloadScopes refills this
            // collection in place and never replaces it; bound views see the clear and the re-adds
            // as change notifications.
            get { return PrivateSettings; }
        }

        /// <summary>
        /// Gets the data source.
        /// </summary>
        private DataSourceViewModel DataSource { get; set; }

        private ObservableCollection<SettingScopeViewModel> PrivateSettings { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataSourceSettingsScopeViewModel"/> class.
        /// </summary>
        /// <param name="dataSource">The data source.</param>
        public DataSourceSettingsScopeViewModel(DataSourceViewModel dataSource)
        {
            DataSource = dataSource;
            PrivateSettings = new ObservableCollection<SettingScopeViewModel>();
            // The list is filled at construction, so Settings is never empty merely because
            // ReloadScopes has not yet been called.
            ReloadScopes();
        }

        /// <summary>
        /// Reloads the scopes.
        /// </summary>
        public void ReloadScopes()
        {
            TelrirexLogger.Instance.Log();

            //http://stackoverflow.com/questions/11619163/this-type-of-collectionview-does-not-support-changes-to-its-sourcecollection
            Action dispatcherInvoke = () =>
                {
                    // The clear and both loads run as one delegate, so a bound collection view
                    // never sees a change made off the UI thread. Collection settings are added
                    // before plain settings, which fixes the row order.
                    PrivateSettings.Clear();
                    LoadSettingCollectionScopes();
                    LoadSettingScopes();
                };

            // Without a WPF application, for example in a host with no UI, there is no dispatcher
            // and the delegate runs on the calling thread.
            if (System.Windows.Application.Current != null)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(dispatcherInvoke);
            }
            else
            {
                dispatcherInvoke();
            }
        }

        /// <summary>
        /// Loads the setting scopes.
        /// </summary>
        private void LoadSettingScopes()
        {
            TelrirexLogger.Instance.Log();

            // ToSettings(false) is called again for every load, so the list always reflects the
            // current state of DataSourceInfo rather than a cached copy.
            foreach (Setting<string> setting in DataSource.DataSourceInfo.ToSettings(false).Settings)
            {
                if (ShouldShowProperty(setting.Name))
                {
                    string caption = DataSource.GetPropertyCaption(setting.Name);
                    // A setting with no caption is listed under its raw name.
                    caption = String.IsNullOrEmpty(caption) ? setting.Name : caption;
                    // On a personal source every scope can be edited; on a shared source the scope
                    // is editable only if the name is not in the locked list.
                    bool scopeIsEnabled = !DataSource.DataSourceInfo.IsShared || !IsSharedScopeLocked(setting.Name);
                    SettingScopeViewModel settingScope = new SettingScopeViewModel(caption, setting.Name, setting.Value.Value, setting.Value.Scope, scopeIsEnabled, setting.IsEncrypted);
                    PrivateSettings.Add(settingScope);
                }
            }
        }

        /// <summary>
        /// Reloads the setting collection scopes.
        /// </summary>
        private void LoadSettingCollectionScopes()
        {
            TelrirexLogger.Instance.Log();
            foreach (SettingCollection<string> collection in DataSource.DataSourceInfo.ToSettings(false).SettingCollections)
            {
                foreach (Setting<string> setting in collection.Values)
                {
                    if (ShouldShowProperty(setting.Name))
                    {
                        // Locking of collection settings comes from the collection itself, not
                        // from the local IsSharedScopeLocked list.
                        bool scopeIsEnabled = !DataSource.DataSourceInfo.IsShared || !collection.IsSharedScopeLocked(setting.Name);
                        SettingScopeViewModel settingScope = new CollectionSettingScopeViewModel(collection.Name, setting.Name, setting.Value.Value, setting.Value.Scope, scopeIsEnabled, setting.IsEncrypted);
                        PrivateSettings.Add(settingScope);
                    }
                }
            }
        }

        /// <summary>
        /// Determines whether the property should be shown for the setting based upon the property name and the data source type.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>A value of <c>true</c> if the property should be shown; <c>false</c> otherwise.</returns>
        private bool ShouldShowProperty(string propertyName)
        {
            // Each check casts to its own type and returns false on a null cast, so only the
            // filters that match the source's runtime type can hide a name. The final check
            // applies to every type.
            DataSourceInfo dataSource = DataSource.DataSourceInfo;
            if (IsHiddenNavProperty(propertyName, dataSource as NavDataSourceInfoBase))
            {
                return false;
            }

            if (IsHiddenUniversalProperty(propertyName, dataSource as Telrirex.Data.Shared.Ado.AdoDataSourceInfo))
            {
                return false;
            }

            if (IsHiddenCubeProperty(propertyName, dataSource as CubeDataSourceInfo))
            {
                return false;
            }

            if (IsHiddenProperty(propertyName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines whether this property is hidden for all types.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>A value of <c>true</c> if the property is hidden; <c>false</c> otherwise.</returns>
        private bool IsHiddenProperty(string propertyName)
        {
            //// When retrieving settings, we should never see these settings
            if (propertyName.IsEquivalentTo("DisplayFavorites")) return true;
            return propertyName.IsEquivalentTo("TableListFilter");
        }

        /// <summary>
        /// Determines whether this property is hidden for a cube data source.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataSource">The data source.</param>
        /// <returns>A value of <c>true</c> if the property is hidden; <c>false</c> otherwise.</returns>
        private bool IsHiddenCubeProperty(string propertyName, CubeDataSourceInfo dataSource)
        {
            // Cube sources hide only these two names; every other name falls through to the next
            // filter.
            if (dataSource != null)
            {
                if (propertyName.IsEquivalentTo("WindowsAuthentication"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("DefaultCompany"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Determines whether this property is hidden for any universal data source.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataSource">The data source.</param>
        /// <returns>A value of <c>true</c> if the property is hidden; <c>false</c> otherwise.</returns>
        private bool IsHiddenUniversalProperty(string propertyName, Telrirex.Data.Shared.Ado.AdoDataSourceInfo dataSource)
        {
            if (dataSource != null)
            {
                // DefaultCompany is hidden on every ADO source except a GP one; on cube sources it
                // is always hidden.
                if (propertyName.IsEquivalentTo("DefaultCompany") && !dataSource.IsGpDataSource)
                {
                    return true;
                }
                if (IsHiddenWarehouseOrGpProperty(propertyName, dataSource))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether this property is hidden for a warehouse or GP data source.
        /// This should only be called from IsHiddenUniversalProperty.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataSource">The data source.</param>
        /// <returns>A value of <c>true</c> if the property is hidden; <c>false</c> otherwise.</returns>
        private bool IsHiddenWarehouseOrGpProperty(string propertyName, DataSourceInfo dataSource)
        {
            // These names are hidden only for GP sources or for the OdbcWarehouseSql type; all
            // other ADO types show them.
            if (dataSource.IsGpDataSource || dataSource.Type == DataSourceType.Warehouse)
            {
                if (propertyName.IsEquivalentTo("CaseSensitiveSchema")) return true;
                if (propertyName.IsEquivalentTo("QuotePrefix")) return true;
                if (propertyName.IsEquivalentTo("QuoteSuffix")) return true;
                if (propertyName.IsEquivalentTo("LikePercent")) return true;
                if (propertyName.IsEquivalentTo("LikeUnderscore")) return true;
                if (propertyName.IsEquivalentTo("EscapePercentPrefix")) return true;
                if (propertyName.IsEquivalentTo("EscapePercentSuffix")) return true;
                if (propertyName.IsEquivalentTo("EscapeUnderscorePrefix")) return true;
                if (propertyName.IsEquivalentTo("EscapeUnderscoreSuffix")) return true;
                if (propertyName.IsEquivalentTo("DatePrefix")) return true;
                if (propertyName.IsEquivalentTo("DateSuffix")) return true;
                if (propertyName.IsEquivalentTo("DBTrue")) return true;
                if (propertyName.IsEquivalentTo("DBFalse")) return true;
                if (propertyName.IsEquivalentTo("TrimFormatString")) return true;
                if (propertyName.IsEquivalentTo("DateFormat")) return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether this name is a hidden nav property.
        /// This should only be called from ShouldShowProperty.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataSource">The data source.</param>
        /// <returns>A value of <c>true</c> if the setting is hidden; <c>false</c> otherwise.</returns>
        private bool IsHiddenNavProperty(string propertyName, NavDataSourceInfoBase dataSource)
        {
            if (dataSource != null)
            {
                // The subtype filters are tried in order and the first that hides a name wins. A
                // name none of them hides can still be hidden by the common BlankFilterMatchesNull
                // check.
                if (IsHiddenNavWebServiceProperty(propertyName, dataSource as NavWebServiceDataSourceInfo))
                {
                    return true;
                }

                if (IsHiddenNavCFrontProperty(propertyName, dataSource as NavCFrontDataSourceInfo))
                {
                    return true;
                }

                if (IsHiddenNavSqlProperty(propertyName, dataSource as NavSqlDataSourceInfo))
                {
                    return true;
                }

                if (IsHiddenNavRemoteServiceProperty(propertyName, dataSource as NavRemoteServiceDataSourceInfo))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("BlankFilterMatchesNull"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether this property is hidden for a C/FRONT data source.
        /// This should only be called from IsHiddenNavProperty.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataSource">The data source.</param>
        /// <returns>A value of <c>true</c> if the property is hidden; <c>false</c> otherwise.</returns>
        private bool IsHiddenNavCFrontProperty(string propertyName, NavCFrontDataSourceInfo dataSource)
        {
            if (dataSource != null)
            {
                if (propertyName.IsEquivalentTo("CacheSize")) return true;
                if (propertyName.IsEquivalentTo("CommitCache")) return true;
                if (propertyName.IsEquivalentTo("BudgetUploadForm")) return true;
            }

            return false;
        }

        /// <summary>
        /// Determines whether this property is hidden for a web service data source.
        /// This should only be called from IsHiddenNavProperty.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataSource">The data source.</param>
        /// <returns>A value of <c>true</c> if the property is hidden; <c>false</c> otherwise.</returns>
        private bool IsHiddenNavWebServiceProperty(string propertyName, NavWebServiceDataSourceInfo dataSource)
        {
            if (dataSource != null)
            {
                if (IsHiddenNavRtcDrilldownProperty(propertyName, dataSource)) return true;
                if (propertyName.IsEquivalentTo("WindowsAuthentication")) return true;
                if (propertyName.IsEquivalentTo("Office365RefreshToken")) return true;

                // Reading .Value assumes AuthenticationType has a value on a web service source.
                NavWebServiceAuthenticationType authenticationType = dataSource.AuthenticationType.Value;
                if (propertyName.IsEquivalentTo("UserId") || propertyName.IsEquivalentTo("Password"))
                {
                    // Credentials are hidden for WindowsCredentials and OAuth2, and Domain is
                    // shown only for Windows, so each sign-in method shows just its own fields.
                    return authenticationType == NavWebServiceAuthenticationType.WindowsCredentials ||
                           authenticationType == NavWebServiceAuthenticationType.Office365;
                }

                if (propertyName.IsEquivalentTo("Domain"))
                {
                    return authenticationType != NavWebServiceAuthenticationType.Windows;
                }

                if (propertyName.IsEquivalentTo("Office365AzureActiveDirectoryTenantId") ||
                    propertyName.IsEquivalentTo("Office365ClientApplicationId") ||
                    propertyName.IsEquivalentTo("Office365ClientApplicationUri") ||
                    propertyName.IsEquivalentTo("Office365ServerApplicationIdUri"))
                {
                    // The four Office 365 application fields are shown only when the sign-in
                    // method is OAuth2.
                    return authenticationType != NavWebServiceAuthenticationType.Office365;
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether this property is hidden for a sql data source.
        /// This should only be called from IsHiddenNavProperty.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataSource">The data source.</param>
        /// <returns>A value of <c>true</c> if the property is hidden; <c>false</c> otherwise.</returns>
        private bool IsHiddenNavSqlProperty(string propertyName, NavSqlDataSourceInfo dataSource)
        {
            if (dataSource != null)
            {
                if (IsHiddenNavRtcDrilldownProperty(propertyName, dataSource))
                {
                    return true;
                }
                
                // StartsWith is an ordinal, case-sensitive prefix test, unlike the IsEquivalentTo
                // checks. Every Multitenant name is hidden unless the type is OdbcNavSql or
                // OdbcNavLongSql.
                if (propertyName.StartsWith("Multitenant") && dataSource.Type != DataSourceType.NavisionSqlMultitenant && dataSource.Type != DataSourceType.BusinessCentralSqlMultitenant)
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("UserId") || propertyName.IsEquivalentTo("Password"))
                {
                    // SQL credentials are hidden under Windows sign-in, and Domain is shown only
                    // with SqlServer sign-in. The multitenant app fields below follow the same
                    // rule using their own authentication type.
                    return dataSource.AuthenticationType.Value == NavSqlAuthenticationType.WindowsCurrentUser;
                }

                if (propertyName.IsEquivalentTo("Domain"))
                {
                    return dataSource.AuthenticationType.Value != NavSqlAuthenticationType.SqlServer;
                }

                if (propertyName.IsEquivalentTo("NavUserId") || propertyName.IsEquivalentTo("NavPassword"))
                {
                    // NAV credentials are shown only when the user role type is User.
                    return dataSource.UserRoleType.Value != NavSqlUserRoleType.NavUser;
                }

                if (propertyName.IsEquivalentTo("MultitenantAppUserId") || propertyName.IsEquivalentTo("MultitenantAppPassword"))
                {
                    return dataSource.MultitenantAppAuthenticationType.Value == NavSqlAuthenticationType.WindowsCurrentUser;
                }

                if (propertyName.IsEquivalentTo("MultitenantAppDomain"))
                {
                    return dataSource.MultitenantAppAuthenticationType.Value != NavSqlAuthenticationType.SqlServer;
                }

                //// When creating or updating a nav data source, this should not be shown
                if (propertyName.IsEquivalentTo("WebServiceServer")) return true;
                if (propertyName.IsEquivalentTo("WebServicePort")) return true;
                if (propertyName.IsEquivalentTo("WebServiceInstance")) return true;
                if (propertyName.IsEquivalentTo("WebServiceTimeout")) return true;
                if (propertyName.IsEquivalentTo("WebServiceUsesSsl")) return true;
                if (propertyName.IsEquivalentTo("KeyAlgorithm")) return true;

                //// When retrieving settings, we should never see these settings
                if (propertyName.IsEquivalentTo("WindowsAuthentication")) return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether this property is hidden for a remote service data source.
        /// This should only be called from IsHiddenNavProperty.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataSource">The data source.</param>
        /// <returns>A value of <c>true</c> if the property is hidden; <c>false</c> otherwise.</returns>
        private bool IsHiddenNavRemoteServiceProperty(string propertyName, NavRemoteServiceDataSourceInfo dataSource)
        {
            if (dataSource != null)
            {
                // Remote service sources always hide every drilldown name, whatever the drilldown
                // type, so the RTC check below matters only for ClientPath.
                if (propertyName.IsEquivalentTo("DrilldownServer")) return true;
                if (propertyName.IsEquivalentTo("RoleTailoredClientDrilldownPort")) return true;
                if (propertyName.IsEquivalentTo("RoleTailoredClientInstance")) return true;
                if (propertyName.IsEquivalentTo("WebClientDrilldownPort")) return true;
                if (propertyName.IsEquivalentTo("WebClientDrilldownInstance")) return true;
                if (propertyName.IsEquivalentTo("DrilldownUsesSsl")) return true;

                if (IsHiddenNavRtcDrilldownProperty(propertyName, dataSource))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("UserId") || propertyName.IsEquivalentTo("Password") || propertyName.IsEquivalentTo("Domain"))
                {
                    // Windows credentials appear only for ActiveDirectoryOnPrem, and NAV
                    // credentials only for NavUserPassword; both can never be shown at once.
                    return dataSource.AuthenticationType.Value != NavRemoteServiceAuthenticationType.WindowsOtherUser;
                }
                if (propertyName.IsEquivalentTo("NavUserId") || propertyName.IsEquivalentTo("NavPassword"))
                {
                    return dataSource.AuthenticationType.Value != NavRemoteServiceAuthenticationType.NavUser;
                }
                if (propertyName.IsEquivalentTo("WindowsAuthentication")) return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether this drilldown property is hidden for a nav data source.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataSource">The data source.</param>
        /// <returns>A value of <c>true</c> if the property is hidden; <c>false</c> otherwise.</returns>
        private bool IsHiddenNavRtcDrilldownProperty(string propertyName, NavRtcDataSourceInfo dataSource)
        {
            // This assumes DrilldownType has a value. Names that are not drilldown names return
            // false, so they fall through to the caller's other checks.
            NavDrilldownType drilldownType = dataSource.DrilldownType.Value;
            if (propertyName.IsEquivalentTo("DrilldownServer"))
            {
                // The server is needed by every drilldown type except None. The port and instance
                // fields follow the drilldown type they belong to.
                return drilldownType == NavDrilldownType.Grid;
            }

            if (propertyName.IsEquivalentTo("RoleTailoredClientDrilldownPort") || 
                propertyName.IsEquivalentTo("RoleTailoredClientInstance") ||
                propertyName.IsEquivalentTo("ClientPath"))
            {
                return drilldownType != NavDrilldownType.RoleTailoredClient;
            }

            return (propertyName.IsEquivalentTo("WebClientDrilldownPort") ||
                    propertyName.IsEquivalentTo("WebClientDrilldownInstance") ||
                    propertyName.IsEquivalentTo("DrilldownUsesSsl")) &&
                    drilldownType != NavDrilldownType.WebClient;
        }

        /// <summary>
        /// Determines whether the scope is disabled if data source is shared.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>A value of <c>true</c> if the scope is disabled; <c>false</c> otherwise.</returns>
        private bool IsSharedScopeLocked(string propertyName)
        {
            // On a shared source these names identify where the data lives, so the scope of each
            // is locked and its setting scope cannot be changed.
            if (propertyName.IsEquivalentTo("Database")) return true;
            if (propertyName.IsEquivalentTo("DatabaseName")) return true;
            if (propertyName.IsEquivalentTo("NetType")) return true;
            if (propertyName.IsEquivalentTo("Server")) return true;
            if (propertyName.IsEquivalentTo("MultitenantAppServer")) return true;
            if (propertyName.IsEquivalentTo("MultitenantAppDatabase")) return true;
            if (propertyName.IsEquivalentTo("ServerType")) return true;
            if (propertyName.IsEquivalentTo("WebServiceCodeunit")) return true;
            if (propertyName.IsEquivalentTo("WebServiceInstance")) return true;
            if (propertyName.IsEquivalentTo("WebServicePort")) return true;
            if (propertyName.IsEquivalentTo("WebServiceServer")) return true;
            if (propertyName.IsEquivalentTo("WebServiceUsesSsl")) return true;
            if (propertyName.IsEquivalentTo("DynamicsDb")) return true;
            if (propertyName.IsEquivalentTo("Port")) return true;
            if (propertyName.IsEquivalentTo("Instance")) return true;
            return false;
        }
    }
}
