/*
 * Builds the authentication page for a web-service data source. It offers a list of
 * authentication-type view models chosen by the data source type and keeps the selected one in
 * sync with Info.AuthenticationType. The selection flows one way, from the chosen item's
 * AuthenticationType into Info, and a null selection leaves Info unchanged.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.DataSourceSettings.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class NavWebServiceAuthenticationViewModel : PageViewModel
    {
        private SettingViewModel<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>> myCurrentAuthenticationType;
        private ObservableCollection<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>> myAuthenticationTypes;

        public ObservableCollection<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>> AuthenticationTypes
        {
            get
            {
                // The list is built once, on first read. Non-cloud sources get five choices and
                // BusinessCentralWebServicesCloud gets two; only the UserName entry is created
                // with domainVisible true. Each entry's constructor may query the sign-in status
                // when an account id is stored.
                if (myAuthenticationTypes == null)
                {
                    myAuthenticationTypes = new ObservableCollection<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>>();

                    if (Info.Type != DataSourceType.BusinessCentralWebServicesCloud)
                    {
                        myAuthenticationTypes.Add(new NavWebServiceAuthenticationTypeViewModel(Info, StringResources.NavWebServiceAuthenticationType_Windows, NavWebServiceAuthenticationType.Windows, false));
                        myAuthenticationTypes.Add(new NavWebServiceAuthenticationTypeViewModel(Info, StringResources.NavWebServiceAuthenticationType_UserName, NavWebServiceAuthenticationType.UserName, true));
                        myAuthenticationTypes.Add(new NavWebServiceAuthenticationTypeViewModel(Info, StringResources.NavWebServiceAuthenticationType_NavUserPassword, NavWebServiceAuthenticationType.NavUserPassword, false));
                        myAuthenticationTypes.Add(new NavWebServiceAuthenticationTypeViewModel(Info, StringResources.NavWebServiceAuthenticationType_AccessControlService, NavWebServiceAuthenticationType.AccessControlService, false));
                        myAuthenticationTypes.Add(new NavWebServiceAuthenticationTypeViewModel(Info, StringResources.NavWebServiceAuthenticationType_Office365, NavWebServiceAuthenticationType.Office365, false));
                    }
                    else
                    {
                        myAuthenticationTypes.Add(new NavWebServiceAuthenticationTypeViewModel(Info, StringResources.NavWebServiceAuthenticationType_Dynamics365, NavWebServiceAuthenticationType.Dynamics365, false));
                        // This entry has its own caption but carries the AccessControlService
                        // value, so a stored AccessControlService type selects it on a cloud
                        // source.
                        myAuthenticationTypes.Add(new NavWebServiceAuthenticationTypeViewModel(Info, StringResources.NavWebServiceAuthenticationType_ServiceToService, NavWebServiceAuthenticationType.AccessControlService, false));
                    }
                }

                return myAuthenticationTypes;
            }
        }

        public SettingViewModel<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>> CurrentAuthenticationType
        {
            get
            {
                if (myCurrentAuthenticationType == null)
                {
                    // FirstOrDefault yields null if the stored type is not in the list for this data source
                    // type, for example a type saved for a different data source type.
                    myCurrentAuthenticationType = new SettingViewModel<NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>>() { Value = AuthenticationTypes.FirstOrDefault(a => a.AuthenticationType == Info.AuthenticationType.Value), IsShared = Info.AuthenticationType.Scope == SettingScope.Server };
                    // A null selection is ignored, so Info keeps the last real type.
                    myCurrentAuthenticationType.ValueChanging += (sender, e) => { if (e.Value != null) Info.AuthenticationType.Value = e.Value.AuthenticationType; };
                }

                return myCurrentAuthenticationType;
            }
        }

        private NavWebServiceDataSourceInfo Info { get; set; }

        public NavWebServiceAuthenticationViewModel(NavWebServiceDataSourceInfo info)
            : base(StringResources.AuthenticationHeader, StringResources.AuthenticationCaption)
        {
            // Must be set first, because the getters used below read Info.
            Info = info;
            // For this product the type is forced to Dynamics365 before CurrentAuthenticationType
            // is first read, so that setting is created with the Dynamics365 value and then marked
            // shared.
            if (ProductManager.Instance.IsTelrirexFinancials)
            {
                Info.AuthenticationType = NavWebServiceAuthenticationType.Dynamics365;
                CurrentAuthenticationType.IsShared = true;
            }
            // Reselects from the list by the stored type. If that type has no entry, for example
            // Dynamics365 on a non-cloud source, the value is null and the null guard keeps Info
            // unchanged.
            CurrentAuthenticationType.Value = AuthenticationTypes.FirstOrDefault(a => a.AuthenticationType == Info.AuthenticationType);
        }
    }
}
