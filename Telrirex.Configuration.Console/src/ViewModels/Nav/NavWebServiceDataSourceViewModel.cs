/*
 * Exposes the settings of a web-service data source to the configuration console as bindable
 * properties, layered on the RTC data source view model it extends. Every property reads and
 * writes a field of the underlying NavWebServiceDataSourceInfo, reached through the private
 * NavWebServiceDataSource cast of the base DataSourceInfo. Setters write only when the value
 * differs and then raise a change notification, so bindings refresh without redundant events.
 * Picking an authentication type can also force other settings and captions to change.
 * UpdateScopes rebuilds a default info object and copies its field scopes back, choosing which
 * credential fields to touch by the current authentication type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Configuration.Console.ViewModels.Nav
{
    /// <summary>
    /// View model for one web-service data source; the base class holds the shared RTC settings,
    /// drilldown and SSL options, while this class adds the authentication type, codeunit, tenant,
    /// paging, message size and Office 365 fields.
    /// </summary>
    [Obfuscation(Exclude=true)]
    internal class NavWebServiceDataSourceViewModel : NavRtcDataSourceViewModel
    {
        /// <summary>
        /// Cached wrapper for the selected authentication type; built lazily from the data source
        /// the first time the getter runs.
        /// </summary>
        private EnumViewModel<NavWebServiceAuthenticationType> myAuthenticationType;
        /// <summary>
        /// Cached list of choices for the authentication picker, filled once by the
        /// AuthenticationTypes getter and never rebuilt afterwards.
        /// </summary>
        private List<EnumViewModel<NavWebServiceAuthenticationType>> myAuthenticationTypes;

        public EnumViewModel<NavWebServiceAuthenticationType> AuthenticationType
        {
            // When the cache is empty, wraps the value now stored on the data source, so the first
            // read always matches the saved setting.
            get { return myAuthenticationType ?? (myAuthenticationType = new EnumViewModel<NavWebServiceAuthenticationType>(NavWebServiceDataSource.AuthenticationType)); }
            set
            {
                // A null selection falls back to the first entry of AuthenticationTypes, so the
                // cache is never left null; the new instance is stored even when its value equals
                // the current one.
                myAuthenticationType = value ?? AuthenticationTypes.First();

                // Only a real change is written back and announced; re-selecting the same type
                // updates the cache but raises no events.
                if (NavWebServiceDataSource.AuthenticationType.Value != myAuthenticationType.Value)
                {
                    NavWebServiceDataSource.AuthenticationType.Value = myAuthenticationType.Value;

                    // AccessControlService forces the drilldown type to Grid and turns on SSL for
                    // both drilldown and web service; SslOptional returns false for this type, so
                    // those SSL settings are not left to the user.
                    if (NavWebServiceDataSource.AuthenticationType.Value == NavWebServiceAuthenticationType.AccessControlService)
                    {
                        DrilldownType = DrilldownTypes.Where(dt => dt.Value == NavDrilldownType.Grid).FirstOrDefault();
                        DrilldownUsesSsl = true;
                        WebServiceUsesSsl = true;
                    }

                    // The other three notifications go out because the password caption and SSL
                    // optionality are derived from the authentication type, and the drilldown
                    // choices are re-read so the forced Grid selection shows.
                    OnPropertyChanged("AuthenticationType");
                    OnPropertyChanged("PasswordPropertyCaption");
                    OnPropertyChanged("DrilldownTypes");
                    OnPropertyChanged("SslOptional");
                }
            }
        }
        
        public string WebServiceCodeunit
        {
            get { return NavWebServiceDataSource.WebServiceCodeunit.Value; }
            set
            {
                if (NavWebServiceDataSource.WebServiceCodeunit.Value != value)
                {
                    NavWebServiceDataSource.WebServiceCodeunit.Value = value;
                    OnPropertyChanged("WebServiceCodeunit");
                }
            }
        }
        
        public string TenantId
        {
            get { return NavWebServiceDataSource.TenantId.Value; }
            set
            {
                if (NavWebServiceDataSource.TenantId.Value != value)
                {
                    NavWebServiceDataSource.TenantId.Value = value;
                    OnPropertyChanged("TenantId");
                }
            }
        }
        
        /// <summary>
        /// Exposed as a double and backed by the PageSizeV2 field of the data source.
        /// </summary>
        public double PageSize
        {
            get { return NavWebServiceDataSource.PageSizeV2.Value; }
            set
            {
                if (NavWebServiceDataSource.PageSizeV2.Value != value)
                {
                    NavWebServiceDataSource.PageSizeV2.Value = value;
                    OnPropertyChanged("PageSize");
                }
            }
        }

        public int MaxMessageSize
        {
            get { return NavWebServiceDataSource.MaxMessageSize.Value; }
            set
            {
                if (NavWebServiceDataSource.MaxMessageSize.Value != value)
                {
                    NavWebServiceDataSource.MaxMessageSize.Value = value;
                    OnPropertyChanged("MaxMessageSize");
                }
            }
        }

        /// <summary>
        /// The list depends on the type stored when it is first read: a source set to
        /// AccessControlService gets only that one choice, any other source gets Windows, UserName,
        /// Certificate, WebServiceAccessKey and Office365, so AccessControlService is offered only
        /// to a source that already uses it.
        /// </summary>
        public IEnumerable<EnumViewModel<NavWebServiceAuthenticationType>> AuthenticationTypes
        {
            get
            {
                if(myAuthenticationTypes == null)
                {
                    if (NavWebServiceDataSource.AuthenticationType == NavWebServiceAuthenticationType.AccessControlService)
                    {
                        myAuthenticationTypes = new List<EnumViewModel<NavWebServiceAuthenticationType>>();
                        myAuthenticationTypes.Add(new EnumViewModel<NavWebServiceAuthenticationType>(NavWebServiceAuthenticationType.AccessControlService));
                    }
                    else
                    {
                        myAuthenticationTypes = new List<EnumViewModel<NavWebServiceAuthenticationType>>();
                        myAuthenticationTypes.Add(new EnumViewModel<NavWebServiceAuthenticationType>(NavWebServiceAuthenticationType.Windows));
                        myAuthenticationTypes.Add(new EnumViewModel<NavWebServiceAuthenticationType>(NavWebServiceAuthenticationType.UserName));
                        myAuthenticationTypes.Add(new EnumViewModel<NavWebServiceAuthenticationType>(NavWebServiceAuthenticationType.Certificate));
                        myAuthenticationTypes.Add(new EnumViewModel<NavWebServiceAuthenticationType>(NavWebServiceAuthenticationType.WebServiceAccessKey));
                        myAuthenticationTypes.Add(new EnumViewModel<NavWebServiceAuthenticationType>(NavWebServiceAuthenticationType.Office365));
                    }
                }
                return myAuthenticationTypes;
            }
        }
        
        public string Office365AzureActiveDirectoryTenantId
        {
            get { return NavWebServiceDataSource.Office365AzureActiveDirectoryTenantId.Value; }
            set
            {
                if (NavWebServiceDataSource.Office365AzureActiveDirectoryTenantId.Value != value)
                {
                    NavWebServiceDataSource.Office365AzureActiveDirectoryTenantId.Value = value;
                    OnPropertyChanged("Office365AzureActiveDirectoryTenantId");
                }
            }
        }

        public string Office365ClientApplicationId
        {
            get { return NavWebServiceDataSource.Office365ClientApplicationId.Value; }
            set
            {
                if (NavWebServiceDataSource.Office365ClientApplicationId.Value != value)
                {
                    NavWebServiceDataSource.Office365ClientApplicationId.Value = value;
                    OnPropertyChanged("Office365ClientApplicationId");
                }
            }
        }

        public string Office365ClientApplicationUri
        {
            get { return NavWebServiceDataSource.Office365ClientApplicationUri.Value; }
            set
            {
                if (NavWebServiceDataSource.Office365ClientApplicationUri.Value != value)
                {
                    NavWebServiceDataSource.Office365ClientApplicationUri.Value = value;
                    OnPropertyChanged("Office365ClientApplicationUri");
                }
            }
        }

        public string Office365ServerApplicationIdUri
        {
            get { return NavWebServiceDataSource.Office365ServerApplicationIdUri.Value; }
            set
            {
                if (NavWebServiceDataSource.Office365ServerApplicationIdUri.Value != value)
                {
                    NavWebServiceDataSource.Office365ServerApplicationIdUri.Value = value;
                    OnPropertyChanged("Office365ServerApplicationIdUri");
                }
            }
        }

        /// <summary>
        /// For WebServiceAccessKey the password field is labelled as the access key; every other
        /// type uses the normal password caption. AuthenticationType raises a change for this
        /// property whenever the type changes.
        /// </summary>
        public override string PasswordPropertyCaption
        {
            get { return NavWebServiceDataSource.AuthenticationType.Value == NavWebServiceAuthenticationType.WebServiceAccessKey ? StringResources.WebServiceAccessKeyPropertyCaption : StringResources.PasswordPropertyCaption; }
        }

        /// <summary>
        /// Typed view of the base DataSourceInfo; the as-cast gives null if the info is of another
        /// type, and the constructor only accepts a NavWebServiceDataSourceInfo.
        /// </summary>
        private NavWebServiceDataSourceInfo NavWebServiceDataSource
        {
            get { return DataSourceInfo as NavWebServiceDataSourceInfo; }
        }

        public NavWebServiceDataSourceViewModel(NavWebServiceDataSourceInfo dataSource, IEnumerable<UserViewModel> users)
            : base(dataSource, users)
        {
            // Opens the console with the authentication section expanded.
            IsAuthenticationSectionExpanded = true;
        }

        public override bool SslOptional
        {
            // Reads through the AuthenticationType wrapper, so it follows the cached selection
            // rather than reading the data source directly.
            get { return AuthenticationType.Value != NavWebServiceAuthenticationType.AccessControlService; }
        }

        protected override void UpdateScopes()
        {
            JetLogger.Instance.Log((Func<object>)null);

            // A new info object built from the current name, type and shared flag serves only as
            // the source of default scopes; its field values are not copied.
            var defaults = new NavWebServiceDataSourceInfo(new DataSourceSettings(Name, DataSourceInfo.Type, IsShared, false));
            // The base overload applies the defaults to the fields the base class owns; the
            // assignments below cover the fields this class adds.
            UpdateScopes(defaults);
            
            NavWebServiceDataSource.PageSizeV2.Scope = defaults.PageSizeV2.Scope;
            NavWebServiceDataSource.MaxMessageSize.Scope = defaults.MaxMessageSize.Scope;
            NavWebServiceDataSource.WebServiceCodeunit.Scope = defaults.WebServiceCodeunit.Scope;
            NavWebServiceDataSource.TenantId.Scope = defaults.TenantId.Scope;
            NavWebServiceDataSource.AuthenticationType.Scope = defaults.AuthenticationType.Scope;
            // Credential scopes follow the authentication type. Windows touches none of them;
            // Office365 takes the Office 365 branch; UserName, Certificate, WebServiceAccessKey
            // and AccessControlService reset the user id and password scopes.
            if (NavWebServiceDataSource.AuthenticationType.Value != NavWebServiceAuthenticationType.Windows && NavWebServiceDataSource.AuthenticationType.Value != NavWebServiceAuthenticationType.Office365)
            {
                NavWebServiceDataSource.UserId.Scope = defaults.UserId.Scope;
                NavWebServiceDataSource.Password.Scope = defaults.Password.Scope;
                // The stored password is replaced with an empty secure string whenever the user id
                // and password scopes are reset.
                Password = string.Empty.ConvertToSecureString();
                if (NavWebServiceDataSource.AuthenticationType.Value == NavWebServiceAuthenticationType.UserName)
                {
                    // Only UserName authentication resets the domain scope; for example
                    // Certificate resets user id and password but leaves the domain as it was.
                    NavWebServiceDataSource.Domain.Scope = defaults.Domain.Scope;
                }
            }
            else if (NavWebServiceDataSource.AuthenticationType.Value == NavWebServiceAuthenticationType.Office365)
            {
                NavWebServiceDataSource.Office365AzureActiveDirectoryTenantId.Scope = defaults.Office365AzureActiveDirectoryTenantId.Scope;
                NavWebServiceDataSource.Office365ClientApplicationId.Scope = defaults.Office365ClientApplicationId.Scope;
                NavWebServiceDataSource.Office365ClientApplicationUri.Scope = defaults.Office365ClientApplicationUri.Scope;
                NavWebServiceDataSource.Office365ServerApplicationIdUri.Scope = defaults.Office365ServerApplicationIdUri.Scope;
            }
            // Runs for every authentication type, outside the branches above.
            NavWebServiceDataSource.Microsoft365UserAccountId.Scope = defaults.Microsoft365UserAccountId.Scope;

            // Must come last so the view reloads the scopes after all of them have been replaced.
            ReloadScopes();
        }

        /// <summary>
        /// Each property added by this class is matched in turn against its name; the first match
        /// returns its resource caption, and any other name is passed to the base class. Password
        /// maps to PasswordPropertyCaption, so its label follows the authentication type.
        /// </summary>
        public override string GetPropertyCaption(string propertyName)
        {
            if (propertyName.IsEquivalentTo("WebServiceCodeunit"))
            {
                return StringResources.WebServiceCodeunitPropertyCaption;
            }
            
            if (propertyName.IsEquivalentTo("PageSize"))
            {
                return StringResources.PageSizePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("MaxMessageSize"))
            {
                return StringResources.MaxMessageSizePropertyCaption;
            }
            
            if (propertyName.IsEquivalentTo("Password"))
            {
                return PasswordPropertyCaption;
            }
            
            if (propertyName.IsEquivalentTo("Office365AzureActiveDirectoryTenantId"))
            {
                return StringResources.AzureActiveDirectoryTenantIdPropertyCaption;
            }
            
            if (propertyName.IsEquivalentTo("Office365ClientApplicationId"))
            {
                return StringResources.ClientApplicationIdPropertyCaption;
            }
            
            if (propertyName.IsEquivalentTo("Office365ClientApplicationUri"))
            {
                return StringResources.ClientApplicationUriPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("Office365ServerApplicationIdUri"))
            {
                return StringResources.ServerApplicationIdUriPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("TenantId"))
            {
                return StringResources.WebServiceTenantIdPropertyCaption;
            }

            return base.GetPropertyCaption(propertyName);
        }
    }
}
