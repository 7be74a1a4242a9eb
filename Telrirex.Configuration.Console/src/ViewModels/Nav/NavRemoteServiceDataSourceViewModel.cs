/*
 * Presents the connection and credential settings of a remote-service data source for editing.
 * Most properties read from and write to the NavRemoteServiceDataSourceInfo behind the base view
 * model, and raise a change notification only when the stored value actually changes. The port is
 * edited as text. PortString keeps what was typed and copies it into the stored port only when
 * TryGetPort accepts it. The indexer and Error re-run that check to produce the validation
 * message, which PortToolTip also shows. UpdateScopes passes a freshly built info object through
 * the base overload, copies its per-setting scopes onto the edited source, then calls
 * ReloadScopes.
 */
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Security;

using Telrirex.Data.Shared.Nav;
using GartaDex;
using GartaDex.Resources;

using BelviDor.Shared.Client;
using Telrirex.Configuration.Console.Properties;
using Telrirex.Data.Shared;
using Telrirex.Services.Client;
using BelviDor.Accounts.Shared;
using TalbeTia.UI.ViewModels;

namespace Telrirex.Configuration.Console.ViewModels.Nav
{
    [Obfuscation(Exclude = true)]
    internal class NavRemoteServiceDataSourceViewModel : NavRtcDataSourceViewModel
    {
        /// <summary>
        /// Raw port text as last typed, kept apart from the stored port so that invalid input stays
        /// visible in the editor; null until PortString is first read or set.
        /// </summary>
        private string myPortString;
        /// <summary>
        /// Expanded state of the connection section lives only in this field, not in the data
        /// source, and starts as false.
        /// </summary>
        private bool myIsConnectionSectionExpanded;

        /// <summary>
        /// Cached selection; the AuthenticationType getter rebuilds it whenever it is null or holds
        /// Default.
        /// </summary>
        private EnumViewModel<NavRemoteServiceAuthenticationType> myAuthenticationType;
        /// <summary>
        /// Filled lazily by AuthenticationTypes on first read.
        /// </summary>
        private List<EnumViewModel<NavRemoteServiceAuthenticationType>> myAuthenticationTypes;

        /// <summary>
        /// Private because the editor binds to PortString; this setter raises no change
        /// notification of its own.
        /// </summary>
        private int Port
        {
            get { return NavRemoteServiceDataSource.Port.Value; }
            set { NavRemoteServiceDataSource.Port.Value = value; }
        }

        public string Server
        {
            get { return NavRemoteServiceDataSource.Server.Value; }
            set
            {
                // Like the other pass-through setters below, an unchanged value returns early, so
                // assigning the same value raises no notification.
                if (NavRemoteServiceDataSource.Server.Value == value)
                {
                    return;
                }

                NavRemoteServiceDataSource.Server.Value = value;

                OnPropertyChanged(nameof(Server));
            }
        }

        public string PortString
        {
            get
            {
                // The first read seeds the text from the stored port, so a stored 8080 becomes
                // "8080".
                if (myPortString == null)
                {
                    myPortString = Port.ToString();
                }

                return myPortString;
            }
            set
            {
                if (myPortString != value)
                {
                    myPortString = value;

                    // Both notifications go out before parsing, because the tooltip text depends
                    // on the validation result for the new text.
                    OnPropertyChanged(nameof(PortString));
                    OnPropertyChanged(nameof(PortToolTip));

                    int port;

                    // Trace: "8080" stores 8080. "70000" parses but fails the range check, so the
                    // stored port keeps its old value while the text still shows 70000. Empty text
                    // is accepted and stores 0.
                    if (TryGetPort(value, out port))
                    {
                        Port = port;
                    }
                }
            }
        }
        public string PortToolTip
        {
            get
            {
                // Reuses the indexer, so the tooltip shows exactly the validation message bound to
                // PortString and falls back to the normal tooltip when there is none.
                var error = this[nameof(PortString)];

                if (!string.IsNullOrEmpty(error))
                {
                    return error;
                }

                return StringResources.PrinoRioPortToolTip;
            }
        }

        public string Instance
        {
            get { return NavRemoteServiceDataSource.Instance.Value; }
            set
            {
                if (NavRemoteServiceDataSource.Instance.Value == value)
                {
                    return;
                }

                NavRemoteServiceDataSource.Instance.Value = value;

                OnPropertyChanged(nameof(Instance));
            }
        }

        public bool IsConnectionSectionExpanded
        {
            get
            {
                return myIsConnectionSectionExpanded;
            }
            set
            {
                if (myIsConnectionSectionExpanded != value)
                {
                    myIsConnectionSectionExpanded = value;

                    OnPropertyChanged(nameof(IsConnectionSectionExpanded));
                }
            }
        }


        public IEnumerable<EnumViewModel<NavRemoteServiceAuthenticationType>> AuthenticationTypes
        {
            get
            {
                // Only Basic and Ntlm are offered; Default is never in this list.
                if (myAuthenticationTypes == null)
                {
                    myAuthenticationTypes = new List<EnumViewModel<NavRemoteServiceAuthenticationType>>();

                    myAuthenticationTypes.Add(new EnumViewModel<NavRemoteServiceAuthenticationType>(NavRemoteServiceAuthenticationType.Basic));
                    myAuthenticationTypes.Add(new EnumViewModel<NavRemoteServiceAuthenticationType>(NavRemoteServiceAuthenticationType.Ntlm));
                }

                return myAuthenticationTypes;
            }
        }
        public EnumViewModel<NavRemoteServiceAuthenticationType> AuthenticationType
        {
            get
            {
                // Default is treated like an empty cache, so the selection is re-read from the
                // data source on every get while it still holds Default.
                if (myAuthenticationType == null || myAuthenticationType.Value == NavRemoteServiceAuthenticationType.Default)
                {
                    myAuthenticationType = new EnumViewModel<NavRemoteServiceAuthenticationType>(NavRemoteServiceDataSource.AuthenticationType);
                }

                return myAuthenticationType;
            }
            set
            {
                // A null selection falls back to the first entry, which is Basic.
                myAuthenticationType = value ?? AuthenticationTypes.First();

                // The field is replaced even when the stored value already matches, but the data
                // source write and the notification happen only on a real change.
                if (NavRemoteServiceDataSource.AuthenticationType.Value != myAuthenticationType.Value)
                {
                    NavRemoteServiceDataSource.AuthenticationType.Value = myAuthenticationType.Value;

                    OnPropertyChanged(nameof(AuthenticationType));
                }
            }
        }

        public string NavUserId
        {
            get { return NavRemoteServiceDataSource.NavUserId.Value; }
            set
            {
                if (NavRemoteServiceDataSource.NavUserId.Value == value)
                {
                    return;
                }

                NavRemoteServiceDataSource.NavUserId.Value = value;

                OnPropertyChanged(nameof(NavUserId));
            }
        }
        public SecureString NavPassword
        {
            get
            {
                // A null stored password is turned into an empty string in the data source before
                // conversion, so merely reading this property can modify the data source.
                if (NavRemoteServiceDataSource.NavPassword.Value == null)
                {
                    NavRemoteServiceDataSource.NavPassword.Value = string.Empty;                   
                }

                return NavRemoteServiceDataSource.NavPassword.Value.ConvertToSecureString();
            }
            set
            {
                // The comparison is done on the plain strings, so setting the same password again
                // raises no notification.
                if (NavRemoteServiceDataSource.NavPassword.Value == value.ConvertToUnsecureString())
                {
                    return;
                }

                NavRemoteServiceDataSource.NavPassword.Value = value.ConvertToUnsecureString();

                OnPropertyChanged(nameof(NavPassword));
            }
        }

        public int Timeout
        {
            get { return NavRemoteServiceDataSource.Timeout.Value; }
            set
            {
                // No range check is applied here, unlike the port, which is validated through
                // PortString.
                if (value == NavRemoteServiceDataSource.Timeout.Value)
                {
                    return;
                }

                NavRemoteServiceDataSource.Timeout.Value = value;

                OnPropertyChanged(nameof(Timeout));
            }
        }


        public string NavPasswordPropertyCaption
        {
            // Same caption that GetPropertyCaption returns for NavPassword, exposed for direct
            // binding.
            get { return StringResources.NavPasswordPropertyCaption; }
        }

        public string IisUserName
        {
            get { return NavRemoteServiceDataSource.IisUserName; }
            set
            {
                if (value == NavRemoteServiceDataSource.IisUserName.Value)
                {
                    return;
                }

                NavRemoteServiceDataSource.IisUserName.Value = value;

                OnPropertyChanged(nameof(IisUserName));
            }
        }

        public string IisUserDomain
        {
            get { return NavRemoteServiceDataSource.IisUserDomain; }
            set
            {
                if (value == NavRemoteServiceDataSource.IisUserDomain.Value)
                {
                    return;
                }

                NavRemoteServiceDataSource.IisUserDomain.Value = value;

                OnPropertyChanged(nameof(IisUserDomain));
            }
        }

        public SecureString IisUserPassword
        {
            get
            {
                // Same null-to-empty normalisation as NavPassword, with the same side effect on
                // the data source when read.
                if (NavRemoteServiceDataSource.IisUserPassword.Value == null)
                {
                    NavRemoteServiceDataSource.IisUserPassword.Value = string.Empty;
                }

                return NavRemoteServiceDataSource.IisUserPassword.Value.ConvertToSecureString();
            }
            set
            {
                if (NavRemoteServiceDataSource.IisUserPassword.Value == value.ConvertToUnsecureString())
                {
                    return;
                }

                NavRemoteServiceDataSource.IisUserPassword.Value = value.ConvertToUnsecureString();

                OnPropertyChanged(nameof(IisUserPassword));
            }
        }

        public string AllowedCertificateThumbprint
        {
            get { return NavRemoteServiceDataSource.AllowedCertificateThumbprint; }
            set
            {
                if (NavRemoteServiceDataSource.AllowedCertificateThumbprint.Value == value)
                {
                    return;
                }

                NavRemoteServiceDataSource.AllowedCertificateThumbprint.Value = value;

                OnPropertyChanged(nameof(AllowedCertificateThumbprint));
            }
        }

        private NavRemoteServiceDataSourceInfo NavRemoteServiceDataSource
        {
            // Typed view of the base DataSourceInfo; the as cast yields null if the base holds
            // some other info type.
            get { return DataSourceInfo as NavRemoteServiceDataSourceInfo; }
        }

        public NavRemoteServiceDataSourceViewModel(NavRemoteServiceDataSourceInfo dataSource, IEnumerable<UserViewModel> users) : base(dataSource, users)
        {
            // The authentication section starts expanded, while the connection section starts
            // collapsed because its field defaults to false.
            IsAuthenticationSectionExpanded = true;
        }

        /// <summary>
        /// Returns true for empty text, with port 0, and for integers from 1 to 65535. Non-numeric
        /// text returns false with port 0. An out-of-range number returns false but leaves the
        /// parsed value in port, for example 70000.
        /// </summary>
        private bool TryGetPort(string portString, out int port)
        {
            port = 0;

            if (string.IsNullOrEmpty(portString))
            {
                return true;
            }

            return (int.TryParse(portString, out port) && (port >= 1 && port <= 65535));
        }

        /// <summary>
        /// Maps this class's own property names to display captions and defers all other names to
        /// the base. The port caption is keyed by Port, not PortString.
        /// </summary>
        public override string GetPropertyCaption(string propertyName)
        {
            if (propertyName.IsEquivalentTo(nameof(Server)))
            {
                return StringResources.ServerPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(Port)))
            {
                return StringResources.PortPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(NavUserId)))
            {
                return StringResources.NavUserIdPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(NavPassword)))
            {
                return StringResources.NavPasswordPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(Timeout)))
            {
                return StringResources.WebServiceTimeoutPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(Instance)))
            {
                return StringResources.WebServiceInstancePropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(IisUserDomain)))
            {
                return StringResources.IisUserDomainPropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(IisUserName)))
            {
                return StringResources.IisUserNamePropertyCaption;
            }
            if (propertyName.IsEquivalentTo(nameof(IisUserPassword)))
            {
                return StringResources.IisUserPasswordPropertyCaption;
            }

            return base.GetPropertyCaption(propertyName);
        }

        protected override void UpdateScopes()
        {
            JetLogger.Instance.Log();
            // A fresh info object is built from the current name and sharing flag, with the
            // remote-service type and a false final argument; it is the source of the scope values
            // copied below.
            NavRemoteServiceDataSourceInfo originalDataSource = new NavRemoteServiceDataSourceInfo(new Services.Shared.Models.DataSourceSettings(Name, DataSourceType.NavisionRemoteDataService, IsShared, false));
            // The copies below read the fresh object's scopes only after this overload has run on
            // it, so this call has to come first.
            UpdateScopes(originalDataSource);

            // Each setting's scope is assigned individually from the fresh object onto the edited
            // data source.
            NavRemoteServiceDataSource.Server.Scope = originalDataSource.Server.Scope;
            NavRemoteServiceDataSource.Port.Scope = originalDataSource.Port.Scope;
            NavRemoteServiceDataSource.Instance.Scope = originalDataSource.Instance.Scope;
            NavRemoteServiceDataSource.DefaultCompany.Scope = originalDataSource.DefaultCompany.Scope;
            NavRemoteServiceDataSource.AuthenticationType.Scope = originalDataSource.AuthenticationType.Scope;
            NavRemoteServiceDataSource.NavUserId.Scope = originalDataSource.NavUserId.Scope;
            NavRemoteServiceDataSource.NavPassword.Scope = originalDataSource.NavPassword.Scope;
            NavRemoteServiceDataSource.UserId.Scope = originalDataSource.UserId.Scope;
            NavRemoteServiceDataSource.Password.Scope = originalDataSource.Password.Scope;
            NavRemoteServiceDataSource.Domain.Scope = originalDataSource.Domain.Scope;
            NavRemoteServiceDataSource.IisUserDomain.Scope = originalDataSource.IisUserDomain.Scope;
            NavRemoteServiceDataSource.IisUserName.Scope = originalDataSource.IisUserName.Scope;
            NavRemoteServiceDataSource.IisUserPassword.Scope = originalDataSource.IisUserPassword.Scope;

            // Called only once every scope above has been assigned.
            ReloadScopes();
        }

        public override string Error
        {
            get
            {
                // The object-level error is just the port error, so an invalid port is the only
                // condition reported here.
                return this[nameof(PortString)];
            }
        }

        public override string this[string propertyName]
        {
            get
            {
                var error = string.Empty;

                // Only PortString is validated, and every other name yields an empty string,
                // meaning no error. The name is compared with ==, whereas GetPropertyCaption uses
                // IsEquivalentTo.
                if (propertyName == nameof(PortString))
                {
                    int port;
                    TryGetPort(PortString, out port);

                    // Empty text passes TryGetPort with port 0 and so still reports an error here.
                    // "abc" also leaves 0, and "70000" exceeds the upper bound.
                    if (port <= 0 || port > 65535)
                    {
                        error = StringResources.InvalidConfigurationServicePortMessage;
                    }
                }

                return error;
            }
        }
    }
}
