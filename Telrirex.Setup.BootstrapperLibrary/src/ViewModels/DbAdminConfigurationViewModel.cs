using System;
using System.Reflection;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    /// <summary>
    /// The page that names the first administrator of a new service database. The kind of
    /// account follows the sign-in type chosen earlier, which is read when the page is used.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class DbAdminConfigurationViewModel : ConfigurationPageViewModelBase
    {
        private readonly Func<bool> myGetUseSingleSignOn;
        private readonly Func<ServiceAuthenticationType> myGetAuthenticationType;
        private readonly Func<string> myGetTenantId;
        private DefaultAdminUserViewModel myDefaultAdmin;

        public override int PageOrder => 45;

        public string TenantId => myGetTenantId();

        /// <summary>
        /// Made again when the sign-in type has changed: the installing Windows user for Active
        /// Directory, a product account (user name, email and password) for unauthenticated
        /// installs, and an Office 365 account otherwise.
        /// </summary>
        public DefaultAdminUserViewModel DefaultAdmin
        {
            get
            {
                var adminType = GetAdminAuthenticationType();
                if (myDefaultAdmin == null || myDefaultAdmin.AuthenticationType != adminType)
                {
                    myDefaultAdmin = new DefaultAdminUserViewModel(adminType, () => OnPropertyChanged(nameof(IsNextEnabled)));
                    OnPropertyChanged(nameof(DefaultAdmin));
                }
                return myDefaultAdmin;
            }
        }

        public override bool IsNextEnabled
        {
            get
            {
                var admin = DefaultAdmin;
                // With single sign-on the administrator's Office 365 account is needed too.
                if (admin.AuthenticationType != ServiceAuthenticationType.SingleSignOn)
                    return admin.IsValid && (!myGetUseSingleSignOn() || !string.IsNullOrEmpty(admin.O365Upn));

                return admin.ValidateUsername() == null && admin.ValidateFullName() == null &&
                       admin.ValidateEmailAddress() == null && admin.ValidatePassword() == null;
            }
        }

        public DbAdminConfigurationViewModel(Func<bool> getUseSingleSignOn, Func<ServiceAuthenticationType> getAuthenticationType, Func<string> getTenantId, Variables<string> engineVariables)
            : base(BootstrapperResources.SeedingDbAdminUserTitle, engineVariables)
        {
            myGetUseSingleSignOn = getUseSingleSignOn ?? throw new ArgumentNullException(nameof(getUseSingleSignOn));
            myGetAuthenticationType = getAuthenticationType ?? throw new ArgumentNullException(nameof(getAuthenticationType));
            myGetTenantId = getTenantId ?? throw new ArgumentNullException(nameof(getTenantId));
            IsRequiredFieldsTagVisible = true;
        }

        private ServiceAuthenticationType GetAdminAuthenticationType()
        {
            var authenticationType = myGetAuthenticationType();
            if (authenticationType == ServiceAuthenticationType.ActiveDirectory)
                return ServiceAuthenticationType.WindowsOnly;
            if (authenticationType == ServiceAuthenticationType.Unauthenticated)
                return ServiceAuthenticationType.SingleSignOn;
            return ServiceAuthenticationType.Office365;
        }
    }
}
