/*
 * Choose the data template for an authentication option in three settings views, keyed on the
 * option's enum value and, for web services, also on the data source type. Each selector finds its
 * template by resource key, searching up the element tree and then the application resources.
 * Items or values a selector does not handle fall back to the base selector. Keys such as
 * WindowsAuthenticationOtherUserTemplate and NavUserTemplate are shared across selectors, so
 * renaming a resource means changing every selector that uses it.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using GartaDex;
using Telrirex.Data.Shared.Nav;
using Telrirex.DataSourceSettings.ViewModels;

namespace Telrirex.DataSourceSettings.TemplateSelectors
{
	[Obfuscation(Exclude = true)]
    internal class NavRemoteServiceAuthenticationTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // A container that is not a FrameworkElement cannot look up resources, so it goes to
            // the base selector, as does a null item.
            if (container is FrameworkElement validContainer && item != null)
            {
                // The item is cast directly, so an item of any other type throws
                // InvalidCastException. Enum values without a case get the base result.
                switch (((NavRtcAuthenticationTypeViewModel<NavRemoteServiceAuthenticationType>)item).AuthenticationType)
                {
                    case NavRemoteServiceAuthenticationType.WindowsOtherUser:
                        // FindResource throws if the key is missing. If the resource exists but is
                        // not a template, as DataTemplate yields null.
                        return validContainer.FindResource("WindowsAuthenticationOtherUserTemplate") as DataTemplate;

                    case NavRemoteServiceAuthenticationType.NavUser:
                        return validContainer.FindResource("NavUserTemplate") as DataTemplate;
                }
            }
            // The base DataTemplateSelector returns null, so the item gets no chosen template.
            return base.SelectTemplate(item, container);
        }
    }

	[Obfuscation(Exclude = true)]
    internal class NavSqlAuthenticationTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement validContainer && item != null)
            {
                // Items are type-tested here rather than cast, so this selector serves both the
                // SQL authentication list and the user role list and ignores anything else.
                if (item is NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType> authenticationTypeViewModel)
                {
                    switch (authenticationTypeViewModel.AuthenticationType)
                    {
                        case NavSqlAuthenticationType.WindowsCurrentUser:
                            return validContainer.FindResource("WindowsAuthenticationCurrentUserTemplate") as DataTemplate;

                        case NavSqlAuthenticationType.WindowsOtherUser:
                            return validContainer.FindResource("WindowsAuthenticationOtherUserTemplate") as DataTemplate;

                        case NavSqlAuthenticationType.SqlServer:
                            return validContainer.FindResource("SqlServerAuthentication") as DataTemplate;
                    }
                }
                else
                {
                    // User roles reuse the current-user and NavUserTemplate templates that the
                    // authentication types also use.
                    if (item is NavSqlUserRoleTypeViewModel navSqlUserTypeViewModel)
                    {
                        switch (navSqlUserTypeViewModel.UserRoleType)
                        {
                            case NavSqlUserRoleType.WindowsCurrentUser:
                                return validContainer.FindResource("WindowsAuthenticationCurrentUserTemplate") as DataTemplate;

                            case NavSqlUserRoleType.NavUser:
                                return validContainer.FindResource("NavUserTemplate") as DataTemplate;
                        }
                    }
                }
            }
            return base.SelectTemplate(item, container);
        }
    }

	[Obfuscation(Exclude = true)]
    internal class NavWebServiceAuthenticationTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (container is FrameworkElement validContainer && item != null)
            {
                // The item is cast directly, as in the remote service selector, so an item of
                // another type throws.
                var viewModel = (NavRtcAuthenticationTypeViewModel<NavWebServiceAuthenticationType>)item;
                switch (viewModel.AuthenticationType)
                {
                    case NavWebServiceAuthenticationType.Windows:
                        return validContainer.FindResource("WindowsAuthenticationTemplate") as DataTemplate;

                    case NavWebServiceAuthenticationType.UserName:
                        return validContainer.FindResource("UserNameAuthenticationTemplate") as DataTemplate;

                    case NavWebServiceAuthenticationType.NavUserPassword:
                        return validContainer.FindResource("NavUserPasswordAuthenticationTemplate") as DataTemplate;

                    case NavWebServiceAuthenticationType.AccessControlService:
                        // AccessControlService has two templates. A
                        // NavWebServiceAuthenticationTypeViewModel whose source is
                        // BusinessCentralExtendedSql gets the service-to-service OAuth template,
                        // and every other item gets the AccessControlService one.
                        if (viewModel is NavWebServiceAuthenticationTypeViewModel webServiceViewModel
                            && webServiceViewModel.Info.Type == DataSourceType.BusinessCentralExtendedSql)
                        {
                            return validContainer.FindResource("ServiceToServiceOAuthAuthenticationTemplate") as DataTemplate;
                        }
                        return validContainer.FindResource("AccessControlServiceAuthenticationTemplate") as DataTemplate;

                    case NavWebServiceAuthenticationType.Office365:
                        return validContainer.FindResource("Office365AuthenticationTemplate") as DataTemplate;

                    case NavWebServiceAuthenticationType.Dynamics365:
                        return validContainer.FindResource("Dynamics365AuthenticationTemplate") as DataTemplate;
                }
            }
            return base.SelectTemplate(item, container);
        }
    }
}
