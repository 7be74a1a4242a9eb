using System;
using System.Collections.Generic;
using System.Reflection;

using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using PririNor.Web.Helpers;
using GartaDex;
using static GartaDex.Extensions;
using  GartaDex.Resources;

namespace PririNor.Web.Areas.DataSources.Models.Nav
{
    /// <summary>
    /// A <see cref="NavRemoteDataServiceDataSourceViewModel"/> is a wrapper around the properties of a <see cref="NavRemoteServiceDataSourceInfo"/> to support model binding and validation.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public class NavRemoteDataServiceDataSourceViewModel : NavDataSourceViewModel
    {
        /// <summary>
        /// Built on first read of AuthenticationTypes and then reused for the life of this
        /// instance.
        /// </summary>
        private List<DropdownItemViewModel> myAuthenticationTypes;

        /// <summary>
        /// Authentication type used to connect to NAV.
        /// </summary>
        public NavRemoteServiceAuthenticationType AuthenticationType { get; set; }

        /// <summary>
        /// Account name for the IIS sign-in; written back as IisUserName by
        /// UpdateAuthenticationInfo.
        /// </summary>
        public string IisUsername { get; set; }

        public string IisUserDomain { get; set; }

        /// <summary>
        /// True when the stored IIS password is non-empty. The form uses this flag instead of the
        /// password, which is never loaded into the model.
        /// </summary>
        public bool IsIisUserPasswordSet { get; set; }

        /// <summary>
        /// Empty on load. On save, null, empty or whitespace-only input keeps the stored IIS
        /// password.
        /// </summary>
        public string IisUserPassword { get; set; }

        /// <summary>
        /// Authentication types used to connect to NAV.
        /// </summary>
        public List<DropdownItemViewModel> AuthenticationTypes
        {
            get
            {
                if (myAuthenticationTypes == null)
                {
                    myAuthenticationTypes = new List<DropdownItemViewModel>();
                    // Each item's value is the enum's integer as a decimal string, for example "3"
                    // for a member with value 3. A posted choice therefore binds back to
                    // AuthenticationType as a number, and the translated caption is used only for
                    // display.
                    myAuthenticationTypes.Add(new DropdownItemViewModel(((int)NavRemoteServiceAuthenticationType.WindowsCurrentUser).ToString("D"), NavRemoteServiceAuthenticationType.WindowsCurrentUser.GetTranslatedValue()));
                    myAuthenticationTypes.Add(new DropdownItemViewModel(((int)NavRemoteServiceAuthenticationType.NavUser).ToString("D"), NavRemoteServiceAuthenticationType.NavUser.GetTranslatedValue()));
                }

                return myAuthenticationTypes;
            }
        }

        /// <summary>
        /// Port for the remote service, copied to and from the data source's Port.
        /// </summary>
        public int Port { get; set; }

        public string Instance { get; set; }

        /// <summary>
        /// Copied to and from the data source's Timeout as is; no unit or range is checked here.
        /// </summary>
        public int Timeout { get; set; }

        /// <summary>
        /// Stored as entered; no format check is done in this class.
        /// </summary>
        public string AllowedCertificateThumbprint { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavRemoteDataServiceDataSourceViewModel"/> class.
        /// </summary>
        public NavRemoteDataServiceDataSourceViewModel() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="NavRemoteDataServiceDataSourceViewModel"/> class.
        /// </summary>
        /// <param name="dataSourceInfo">A <see cref="NavRemoteServiceDataSourceInfo"/> object to wrap.</param>
        /// <param name="users">A collection of <see cref="IdentityViewModel"/> objects.</param>
        internal NavRemoteDataServiceDataSourceViewModel(NavRemoteServiceDataSourceInfo dataSourceInfo, IEnumerable<Accounts.Models.IdentityViewModel> users) : base(dataSourceInfo, users)
        {
            if (dataSourceInfo == null)
            {
                throw new ArgumentNullException("dataSourceInfo");
            }

            // The base constructor has already run, so the shared NAV fields are filled before the
            // remote-service fields below.
            AuthenticationType = dataSourceInfo.AuthenticationType.Value;
            NavUserId = dataSourceInfo.NavUserId.Value;
            // The stored password is never sent to the view. Only NavPasswordIsSet tells the form
            // that one exists.
            NavPassword = string.Empty;
            // An empty stored password counts as not set, the same as null.
            NavPasswordIsSet = !string.IsNullOrEmpty(dataSourceInfo.NavPassword.Value);
            IisUserDomain = dataSourceInfo.IisUserDomain.Value;
            IisUsername = dataSourceInfo.IisUserName.Value;
            // Same rule as the NAV password: the field starts blank and only the flag reflects the
            // stored value.
            IisUserPassword = string.Empty;
            IsIisUserPasswordSet = !string.IsNullOrEmpty(dataSourceInfo.IisUserPassword.Value);
            Server = dataSourceInfo.Server.Value;
            Port = dataSourceInfo.Port.Value;
            Instance = dataSourceInfo.Instance.Value;
            Timeout = dataSourceInfo.Timeout.Value;
            AllowedCertificateThumbprint = dataSourceInfo.AllowedCertificateThumbprint.Value;
        }

        /// <summary>
        /// Updates the specified <see cref="DataSourceInfo"/> data source with the contents of this view model.
        /// </summary>
        /// <param name="dataSourceInfo">The data source to update.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="dataSourceInfo"/> parameter is <c>null</c>.</exception>
        internal override void UpdateAuthenticationInfo(DataSourceInfo dataSourceInfo)
        {
            if (dataSourceInfo == null)
            {
                throw new ArgumentNullException("dataSourceInfo");
            }

            // Only the remote-service info type is accepted. Any other DataSourceInfo raises
            // ArgumentException, not a silent no-op.
            NavRemoteServiceDataSourceInfo navDataSourceInfo = dataSourceInfo as NavRemoteServiceDataSourceInfo;
            if (navDataSourceInfo == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavRemoteServiceDataSourceInfo), dataSourceInfo.GetType()));
            }

            // The base method writes UserId and Password only when the info is also a
            // NavRtcDataSourceInfo. Otherwise it changes nothing, and the fields below are still
            // written.
            base.UpdateAuthenticationInfo(navDataSourceInfo);

            navDataSourceInfo.AuthenticationType.Value = AuthenticationType;
            // The user id is always overwritten, even with null or empty. Only the passwords are
            // kept when no new value is entered.
            navDataSourceInfo.NavUserId.Value = NavUserId;
            // Whitespace-only input is treated as no new password, so a blank field on the form
            // never clears the stored one.
            if (!string.IsNullOrWhiteSpace(NavPassword))
            {
                navDataSourceInfo.NavPassword.Value = NavPassword;
            }
            // Domain and user name are overwritten on every save, unlike the IIS password below.
            navDataSourceInfo.IisUserDomain.Value = IisUserDomain;
            navDataSourceInfo.IisUserName.Value = IisUsername;
            if (!string.IsNullOrWhiteSpace(IisUserPassword))
            {
                navDataSourceInfo.IisUserPassword.Value = IisUserPassword;
            }
        }

        /// <summary>
        /// Updates the specified <see cref="DataSourceInfo"/> data source with the contents of this view model.
        /// </summary>
        /// <param name="dataSourceInfo">The data source to update.</param>
        /// <exception cref="ArgumentNullException">The <paramref name="dataSourceInfo"/> parameter is <c>null</c>.</exception>
        internal override void UpdateConnectionInfo(DataSourceInfo dataSourceInfo)
        {
            if (dataSourceInfo == null)
            {
                throw new ArgumentNullException("dataSourceInfo");
            }

            // Same type rule as UpdateAuthenticationInfo: a non-remote info raises
            // ArgumentException.
            NavRemoteServiceDataSourceInfo navDataSourceInfo = dataSourceInfo as NavRemoteServiceDataSourceInfo;
            if (navDataSourceInfo == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(NavRemoteServiceDataSourceInfo), dataSourceInfo.GetType()));
            }

            navDataSourceInfo.Server.Value = Server;
            // DefaultCompany is declared outside this class and is saved together with the
            // connection fields.
            navDataSourceInfo.DefaultCompany.Value = DefaultCompany;
            navDataSourceInfo.Port.Value = Port;
            navDataSourceInfo.Instance.Value = Instance;
            navDataSourceInfo.Timeout.Value = Timeout;
            navDataSourceInfo.AllowedCertificateThumbprint.Value = AllowedCertificateThumbprint;
        }

        /// <summary>
        /// Gets the caption used to define a property on the web form.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="info">A <see cref="DataSourceInfo"/>.</param>
        /// <returns>A formatted string used as the display caption of the property.</returns>
        internal override string GetPropertyCaption(string propertyName, DataSourceInfo info)
        {
            // Names are compared with IsEquivalentTo; the first match wins. Names not listed here
            // fall through to the base captions.
            if (propertyName.IsEquivalentTo("Server"))
            {
                return StringResources.ServerPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("Port"))
            {
                return StringResources.PortPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("NavUserId"))
            {
                return StringResources.NavUserIdPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("NavPassword"))
            {
                return StringResources.NavPasswordPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("Timeout"))
            {
                // Timeout shares its caption with the web-service timeout field.
                return StringResources.WebServiceTimeoutPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("Instance"))
            {
                return StringResources.WebServiceInstancePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("IisUserDomain"))
            {
                return StringResources.IisUserDomainPropertyCaption;
            }

            if (propertyName.IsEquivalentTo("IisUserName"))
            {
                return StringResources.IisUserNamePropertyCaption;
            }

            if (propertyName.IsEquivalentTo("IisUserPassword"))
            {
                return StringResources.IisUserPasswordPropertyCaption;
            }

            // Anything not matched above, such as Domain or LCID, gets its caption from the NAV
            // base class.
            return base.GetPropertyCaption(propertyName, info);
        }
    }
}
