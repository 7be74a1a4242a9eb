/*
 * Builds and applies the per-setting scope choices for a data source being edited. LoadScopes
 * turns the source's settings, both plain settings and entries inside setting collections, into
 * view models; it drops names that the type-specific hide rules reject and computes a lock flag
 * for each row. UpdateScopes writes the chosen scopes back onto the same data source object
 * through reflection, matching rows to public properties by name, so row names must stay in step
 * with those properties. GetSettingScopeItems supplies the dropdown choices. No state is kept
 * between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.Nav;
using PririNor.Web.Areas.DataSources.Models;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.DataSources.Helpers
{
    internal static class DataSourceSettingsScopesHelper
    {
        /// <summary>
        /// Collection entries are added before plain settings, so a caller that shows the list in
        /// order sees collection rows first. Each loader calls info.ToSettings(false) on its own,
        /// so the settings are built twice per load.
        /// </summary>
        public static IEnumerable<SettingScopeViewModel> LoadScopes(DataSourceViewModel viewModel, DataSourceInfo info)
        {
            var scopes = new List<SettingScopeViewModel>();
            scopes.AddRange(LoadSettingCollectionScopes(info));
            scopes.AddRange(LoadSettingScopes(viewModel, info));

            return scopes;
        }

        /// <summary>
        /// Rows are matched to properties by name only; the Value carried by each row is not
        /// written back, only its Scope.
        /// </summary>
        public static void UpdateScopes(IEnumerable<SettingScopeViewModel> scopes, DataSourceInfo info)
        {
            var type = info.GetType();
            foreach (var scopeViewModel in scopes)
            {
                if (scopeViewModel.IsSettingCollection)
                {
                    // GetRuntimeProperty searches the runtime type of info, so properties declared
                    // on subclasses are found. If no public property has this name it returns null
                    // and GetValue throws; a property of another type makes the cast throw.
                    var collection = (SettingCollection<string>)type.GetRuntimeProperty(scopeViewModel.CollectionName).GetValue(info, null);
                    // A row whose key is not in the collection is skipped without error rather
                    // than added.
                    if (collection.Values.Contains(scopeViewModel.PropertyName))
                    {
                        collection.Values[scopeViewModel.PropertyName].Value.Scope = scopeViewModel.Scope;
                    }
                }
                else
                {
                    // Each such property holds a setting object that exposes Scope. The scope is
                    // set on that object, looked up by the property's declared type, not on info
                    // itself; an unknown name returns null here and the next call throws.
                    var propertyInfo = type.GetRuntimeProperty(scopeViewModel.PropertyName);
                    propertyInfo.PropertyType.GetRuntimeProperty("Scope").SetValue(
                        propertyInfo.GetValue(info, null),
                        scopeViewModel.Scope,
                        null);
                }
            }
        }

        /// <summary>
        /// Format "D" writes each enum value as its underlying integer, so the dropdown keys are
        /// numbers rather than names, and a posted key has to be parsed back from that numeric
        /// form. The captions and tooltips come from the string resources.
        /// </summary>
        public static IEnumerable<DropdownItemViewModel> GetSettingScopeItems()
        {
            return new List<DropdownItemViewModel>()
           {
               new DropdownItemViewModel(
                   SettingScope.Shared.ToString("D"),
                   StringResources.SettingScope_Shared,
                   StringResources.SettingScope_SharedTooltipMessage,
                   false),

                new DropdownItemViewModel(
                   SettingScope.User.ToString("D"),
                   StringResources.SettingScope_User,
                   StringResources.SettingScope_UserTooltipMessage,
                   false),

                new DropdownItemViewModel(
                   SettingScope.MachineUser.ToString("D"),
                   StringResources.MachineUserCaption,
                   StringResources.MachineUserTooltipMessage,
                   false)
           };
        }

        /// <summary>
        /// Builds one row per plain setting that passes ShouldShowProperty, keeping the order in
        /// which ToSettings lists them.
        /// </summary>
        private static List<SettingScopeViewModel> LoadSettingScopes(DataSourceViewModel viewModel, DataSourceInfo info)
        {
            var scopes = new List<SettingScopeViewModel>();

            foreach (var setting in info.ToSettings(false).Settings)
            {
                if (!ShouldShowProperty(setting.Name, info))
                {
                    continue;
                }

                var propertyCaption = viewModel.GetPropertyCaption(setting.Name, info);
                // A missing or empty caption falls back to the raw setting name, so a setting with
                // no caption still shows a label.
                propertyCaption = string.IsNullOrEmpty(propertyCaption) ? setting.Name : propertyCaption;

                // True unless the source is shared and the name is in the IsSharedScopeLocked
                // list. Trace: a non-shared source gives true for any name; a shared source gives
                // false for "Server" and true for "UserId".
                var scopeLocked = !info.IsShared || !IsSharedScopeLocked(setting.Name);

                // Null goes in the position where the collection loader passes the collection
                // name.
                var viewmodel = new SettingScopeViewModel(propertyCaption, setting.Name, setting.Value.Value, setting.Value.Scope, scopeLocked, setting.IsEncrypted, null);
                scopes.Add(viewmodel);
            }

            return scopes;
        }

        /// <summary>
        /// Rows from collections use the setting name as their caption, since no caption lookup is
        /// done. The lock test asks the collection itself instead of this class's name list.
        /// </summary>
        private static List<SettingScopeViewModel> LoadSettingCollectionScopes(DataSourceInfo info)
        {
            var scopes = new List<SettingScopeViewModel>();

            foreach (var collection in info.ToSettings(false).SettingCollections)
            {
                foreach (var setting in collection.Values)
                {
                    if (!ShouldShowProperty(setting.Name, info))
                    {
                        continue;
                    }

                    var scopeLocked = !info.IsShared || !collection.IsSharedScopeLocked(setting.Name);

                    var viewmodel = new SettingScopeViewModel(setting.Name, setting.Name, setting.Value.Value, setting.Value.Scope, scopeLocked, setting.IsEncrypted, collection.Name);
                    scopes.Add(viewmodel);
                }
            }

            return scopes;
        }

        /// <summary>
        /// Each cast with "as" gives null when info is not that kind of source, and each
        /// type-specific helper returns false for null, so only the rules for the actual type
        /// apply. The general list at the end applies to every type, and the first rule that hides
        /// a name wins.
        /// </summary>
        private static bool ShouldShowProperty(string propertyName, DataSourceInfo info)
        {
            if (IsHiddenNavProperty(propertyName, info as NavDataSourceInfoBase))
            {
                return false;
            }

            if (IsHiddenUniversalProperty(propertyName, info as AdoDataSourceInfo))
            {
                return false;
            }

            if (IsHiddenCubeProperty(propertyName, info as CubeDataSourceInfo))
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
        /// These two names are hidden for every data source type.
        /// </summary>
        private static bool IsHiddenProperty(string propertyName)
        {
            if (propertyName.IsEquivalentTo("DisplayFavorites"))
            {
                return true;
            }

            if (propertyName.IsEquivalentTo("TableListFilter"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cube sources hide these two names whatever their other settings are.
        /// </summary>
        private static bool IsHiddenCubeProperty(string propertyName, CubeDataSourceInfo dataSource)
        {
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
        /// DefaultCompany is hidden for ADO sources except Snowflake and OracleEbs. Trace: a
        /// Redshift source hides DefaultCompany here, and also hides QuotePrefix through the
        /// warehouse rules below.
        /// </summary>
        private static bool IsHiddenUniversalProperty(string propertyName, AdoDataSourceInfo dataSource)
        {
            if (dataSource != null)
            {
                if (propertyName.IsEquivalentTo("DefaultCompany") && dataSource.Type != DataSourceType.Snowflake && dataSource.Type != DataSourceType.OracleEbs)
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
        /// Applies only to Snowflake, OracleEbs and Redshift; every other type falls through to
        /// false. There is no null check, so the source passed in must be non-null, which the only
        /// caller ensures.
        /// </summary>
        private static bool IsHiddenWarehouseOrGpProperty(string propertyName, DataSourceInfo dataSource)
        {
            if (dataSource.Type == DataSourceType.Snowflake || dataSource.Type == DataSourceType.OracleEbs || dataSource.Type == DataSourceType.Redshift)
            {
                if (propertyName.IsEquivalentTo("CaseSensitiveSchema"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("QuotePrefix"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("QuoteSuffix"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("LikePercent"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("LikeUnderscore"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("EscapePercentPrefix"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("EscapePercentSuffix"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("EscapeUnderscorePrefix"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("EscapeUnderscoreSuffix"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("DatePrefix"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("DateSuffix"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("DBTrue"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("DBFalse"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("TrimFormatString"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("DateFormat"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A subtype helper that returns false, either because the name is not its concern or
        /// because the rule shows it, lets the checks after it run. BlankFilterMatchesNull is then
        /// hidden for every Nav source.
        /// </summary>
        private static bool IsHiddenNavProperty(string propertyName, NavDataSourceInfoBase dataSource)
        {
            if (dataSource != null)
            {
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

                // Manually hide BlankFilterMatchesNull provider.
                if (propertyName.IsEquivalentTo("BlankFilterMatchesNull"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// These three names are hidden for this source kind no matter how it is configured.
        /// </summary>
        private static bool IsHiddenNavCFrontProperty(string propertyName, NavCFrontDataSourceInfo dataSource)
        {
            if (dataSource != null)
            {
                if (propertyName.IsEquivalentTo("CacheSize"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("CommitCache"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("BudgetUploadForm"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The drilldown rules run first, then fixed hides, then rules that depend on the
        /// authentication type.
        /// </summary>
        private static bool IsHiddenNavWebServiceProperty(string propertyName, NavWebServiceDataSourceInfo dataSource)
        {
            if (dataSource != null)
            {
                if (IsHiddenNavRtcDrilldownProperty(propertyName, dataSource))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("WindowsAuthentication"))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("Office365RefreshToken"))
                {
                    return true;
                }

                // Trace for the rules below: Windows hides UserId and Password, shows Domain and
                // hides the four Office365 fields. Office365 hides UserId, Password and Domain and
                // shows the Office365 fields. Any other type shows UserId and Password and hides
                // the rest.
                var authenticationType = dataSource.AuthenticationType.Value;

                if (propertyName.IsEquivalentTo("UserId") || propertyName.IsEquivalentTo("Password"))
                {
                    // A name matched here returns at once, so no later rule can change its
                    // visibility.
                    return authenticationType == NavWebServiceAuthenticationType.Windows || authenticationType == NavWebServiceAuthenticationType.Office365;
                }

                if (propertyName.IsEquivalentTo("Domain"))
                {
                    return !(authenticationType == NavWebServiceAuthenticationType.Windows);
                }

                if (propertyName.IsEquivalentTo("Office365AzureActiveDirectoryTenantId")
                    || propertyName.IsEquivalentTo("Office365ClientApplicationId")
                    || propertyName.IsEquivalentTo("Office365ClientApplicationUri")
                    || propertyName.IsEquivalentTo("Office365ServerApplicationIdUri"))
                {
                    return !(authenticationType == NavWebServiceAuthenticationType.Office365);
                }
            }

            return false;
        }

        private static bool IsHiddenNavSqlProperty(string propertyName, NavSqlDataSourceInfo dataSource)
        {
            if (dataSource != null)
            {
                // Drilldown visibility is decided before the authentication rules, using the
                // shared drilldown helper.
                if (IsHiddenNavRtcDrilldownProperty(propertyName, dataSource))
                {
                    return true;
                }

                // StartsWith(string) is case-sensitive and culture-sensitive. Because this runs
                // before the MultitenantApp rules below, every name with this prefix is hidden for
                // any type other than NavAzureSql.
                if (propertyName.StartsWith("Multitenant") && dataSource.Type != DataSourceType.NavAzureSql)
                {
                    return true;
                }

                // Trace: WindowsCurrentUser hides UserId, Password and Domain. WindowsOtherUser
                // shows all three. Any other type shows UserId and Password and hides Domain.
                if (propertyName.IsEquivalentTo("UserId") || propertyName.IsEquivalentTo("Password"))
                {
                    return dataSource.AuthenticationType.Value == NavSqlAuthenticationType.WindowsCurrentUser;
                }

                if (propertyName.IsEquivalentTo("Domain"))
                {
                    return !(dataSource.AuthenticationType.Value == NavSqlAuthenticationType.WindowsOtherUser);
                }

                if (propertyName.IsEquivalentTo("NavUserId") || propertyName.IsEquivalentTo("NavPassword"))
                {
                    // NavUserId and NavPassword are shown only when the user role type is NavUser.
                    return !(dataSource.UserRoleType.Value == NavSqlUserRoleType.NavUser);
                }

                if (propertyName.IsEquivalentTo("MultitenantAppUserId") || propertyName.IsEquivalentTo("MultitenantAppPassword"))
                {
                    // The multitenant app credentials follow the same pattern as the main ones
                    // above, but use the separate MultitenantAppAuthenticationType.
                    return dataSource.MultitenantAppAuthenticationType.Value == NavSqlAuthenticationType.WindowsCurrentUser;
                }

                if (propertyName.IsEquivalentTo("MultitenantAppDomain"))
                {
                    return !(dataSource.MultitenantAppAuthenticationType.Value == NavSqlAuthenticationType.WindowsOtherUser);
                }

                // These web service fields are always hidden for SQL sources, whatever the
                // authentication or drilldown settings are.
                if (propertyName.IsEquivalentTo("WebServiceServer") || propertyName.IsEquivalentTo("WebServicePort")
                    || propertyName.IsEquivalentTo("WebServiceInstance") || propertyName.IsEquivalentTo("WebServiceTimeout")
                    || propertyName.IsEquivalentTo("WebServiceUsesSsl") || propertyName.IsEquivalentTo("KeyAlgorithm"))
                {
                    return true;
                }

                // Manually hide WindowsAuthentication provider because it is covered by AuthenticationType.
                if (propertyName.IsEquivalentTo("WindowsAuthentication"))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsHiddenNavRemoteServiceProperty(string propertyName, NavRemoteServiceDataSourceInfo dataSource)
        {
            if (dataSource != null)
            {
                // All six names are hidden for this source kind before the shared drilldown check
                // runs. That check can therefore only change the result for ClientPath here.
                if (propertyName.IsEquivalentTo("DrilldownServer") || propertyName.IsEquivalentTo("RoleTailoredClientDrilldownPort") ||
                    propertyName.IsEquivalentTo("RoleTailoredClientInstance") || propertyName.IsEquivalentTo("WebClientDrilldownPort") ||
                    propertyName.IsEquivalentTo("WebClientDrilldownInstance") || propertyName.IsEquivalentTo("DrilldownUsesSsl"))
                {
                    return true;
                }

                if (IsHiddenNavRtcDrilldownProperty(propertyName, dataSource))
                {
                    return true;
                }

                if (propertyName.IsEquivalentTo("UserId") || propertyName.IsEquivalentTo("Password") || propertyName.IsEquivalentTo("Domain"))
                {
                    // UserId, Password and Domain are shown only with WindowsOtherUser
                    // authentication. NavUserId and NavPassword below are shown only with NavUser.
                    return !(dataSource.AuthenticationType.Value == NavRemoteServiceAuthenticationType.WindowsOtherUser);
                }

                if (propertyName.IsEquivalentTo("NavUserId") || propertyName.IsEquivalentTo("NavPassword"))
                {
                    return !(dataSource.AuthenticationType.Value == NavRemoteServiceAuthenticationType.NavUser);
                }

                // Manually hide WindowsAuthentication provider because it is covered by AuthenticationType.
                if (propertyName.IsEquivalentTo("WindowsAuthentication"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Shared by the web service, SQL and remote service rules; it has no null check, so
        /// callers pass it only non-null sources. Trace: with WebClient, DrilldownServer is shown,
        /// ClientPath and both role-tailored fields are hidden, and the three web client fields are
        /// shown.
        /// </summary>
        private static bool IsHiddenNavRtcDrilldownProperty(string propertyName, NavRtcDataSourceInfo dataSource)
        {
            // The drilldown type is read even when the name matches none of the rules below.
            var drilldownType = dataSource.DrilldownType.Value;

            if (propertyName.IsEquivalentTo("DrilldownServer"))
            {
                // The drilldown server is hidden only for the Grid type; every other drilldown
                // type shows it.
                return drilldownType == NavDrilldownType.Grid;
            }

            if (propertyName.IsEquivalentTo("RoleTailoredClientDrilldownPort") ||
                propertyName.IsEquivalentTo("RoleTailoredClientInstance") ||
                propertyName.IsEquivalentTo("ClientPath"))
            {
                return !(drilldownType == NavDrilldownType.RoleTailoredClient);
            }

            if (propertyName.IsEquivalentTo("WebClientDrilldownPort") ||
                propertyName.IsEquivalentTo("WebClientDrilldownInstance") ||
                propertyName.IsEquivalentTo("DrilldownUsesSsl"))
            {
                return !(drilldownType == NavDrilldownType.WebClient);
            }

            return false;
        }

        /// <summary>
        /// Returns true for fifteen connection-identity names and false for any other name. Only
        /// LoadSettingScopes calls it; collection entries use the collection's own check.
        /// </summary>
        private static bool IsSharedScopeLocked(string propertyName)
        {
            if (propertyName.IsEquivalentTo("Database"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("DatabaseName"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("NetType"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("Server"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("MultitenantAppServer"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("MultitenantAppDatabase"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("ServerType"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("WebServiceCodeunit"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("WebServiceInstance"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("WebServicePort"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("WebServiceServer"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("WebServiceUsesSsl"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("DynamicsDb"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("Port"))
            {
                return true;
            }
            if (propertyName.IsEquivalentTo("Instance"))
            {
                return true;
            }

            return false;
        }
    }
}
