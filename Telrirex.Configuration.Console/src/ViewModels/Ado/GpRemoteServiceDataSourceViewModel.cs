/*
 * Backs the configuration screen for a data source reached through a remote web service. Server,
 * instance, port, timeout, company, certificate thumbprint and credentials are bound to the
 * GpRemoteServiceDataSourceInfo that the base view model holds as DataSourceInfo. The constructor
 * calls UpgradeLegacyDomainSetting with the stored Domain and UserId settings, then SetDomain with
 * the user id, and each later UserId change calls SetDomain again. The port is edited as text:
 * PortString keeps the raw input and writes the stored int only when it parses. The string indexer
 * reports a port validation message, which PortToolTip shows in place of the default tooltip.
 * UpdateScopes resets every setting to its default scope and clears the password.
 */
using System;
using System.Collections.Generic;
using System.Security;
using TalbeTia.UI.ViewModels;
using Telrirex.Data.Shared.Ado;
using Telrirex.Services.Client;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

#pragma warning disable 1591

namespace Telrirex.Configuration.Console.ViewModels.Ado
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class GpRemoteServiceDataSourceViewModel : AdoDataSourceViewModel, IPasswordViewModel, IDomainViewModel
    {
        /// <summary>
        /// Raw text from the port box, kept apart from the stored int so that invalid input can be
        /// shown and validated without overwriting Port. It stays null until first read.
        /// </summary>
        private string myPortString;
        private bool myIsAuthenticationSectionExpanded;
        /// <summary>
        /// Domain lives only on the view model. The info's Domain setting is touched here only
        /// through its scope in UpdateScopes and through the constructor's upgrade call.
        /// </summary>
        private string myDomain;

        public string UserId
        {
            get
            {
                return GpRemoteServiceDataSource.UserId.Value;
            }

            set
            {
                if (GpRemoteServiceDataSource.UserId.Value != value)
                {
                    GpRemoteServiceDataSource.UserId.Value = value;
                    OnPropertyChanged("UserId");
                    // SetDomain runs after the UserId notification, and only when the user id
                    // actually changed.
                    this.SetDomain(value);
                }
            }
        }

        public SecureString Password
        {
            get
            {
                // A null stored password is replaced with an empty string in the info itself, so
                // this getter can write to the data source.
                if (GpRemoteServiceDataSource.Password.Value == null)
                {
                    GpRemoteServiceDataSource.Password.Value = string.Empty;
                }

                return GpRemoteServiceDataSource.Password.Value.ConvertToSecureString();
            }

            set
            {
                // The stored password is a plain string, so the SecureString is converted to plain
                // text for both the comparison and the write.
                if (GpRemoteServiceDataSource.Password.Value != value.ConvertToUnsecureString())
                {
                    GpRemoteServiceDataSource.Password.Value = value.ConvertToUnsecureString();
                    OnPropertyChanged("Password");
                }
            }
        }

        public string Domain
        {
            get
            {
                return myDomain;
            }

            set
            {
                if (myDomain != value)
                {
                    myDomain = value;
                    OnPropertyChanged("Domain");
                }
            }
        }

        public bool IsAuthenticationSectionExpanded
        {
            get
            {
                return myIsAuthenticationSectionExpanded;
            }

            set
            {
                if (myIsAuthenticationSectionExpanded != value)
                {
                    myIsAuthenticationSectionExpanded = value;
                    OnPropertyChanged("IsAuthenticationSectionExpanded");
                }
            }
        }

        public string Server
        {
            get
            {
                return GpRemoteServiceDataSource.Server.Value;
            }

            set
            {
                if (GpRemoteServiceDataSource.Server.Value != value)
                {
                    GpRemoteServiceDataSource.Server.Value = value;
                    OnPropertyChanged("Server");
                }
            }
        }

        public int Timeout
        {
            get
            {
                return GpRemoteServiceDataSource.Timeout.Value;
            }

            set
            {
                if (GpRemoteServiceDataSource.Timeout.Value != value)
                {
                    GpRemoteServiceDataSource.Timeout.Value = value;
                    OnPropertyChanged("Timeout");
                }
            }
        }


        public string DefaultCompany
        {
            get
            {
                return GpRemoteServiceDataSource.DefaultCompany.Value;
            }

            set
            {
                if (GpRemoteServiceDataSource.DefaultCompany.Value != value)
                {
                    GpRemoteServiceDataSource.DefaultCompany.Value = value;
                    OnPropertyChanged("DefaultCompany");
                }
            }
        }

        public string Instance
        {
            get
            {
                return GpRemoteServiceDataSource.Instance.Value;
            }

            set
            {
                if (GpRemoteServiceDataSource.Instance.Value != value)
                {
                    GpRemoteServiceDataSource.Instance.Value = value;
                    OnPropertyChanged("Instance");
                }
            }
        }

        public string PortString
        {
            get
            {
                if (myPortString == null)
                {
                    // Seeded lazily from the stored int. For example, a stored 0 shows as "0",
                    // which the indexer then flags as invalid.
                    myPortString = this.Port.ToString();
                }

                return myPortString;
            }

            set
            {
                if (myPortString != value)
                {
                    // The text is kept even when it is invalid. Notifying PortToolTip as well lets
                    // the tooltip pick up the new validation message.
                    myPortString = value;
                    OnPropertyChanged("PortString");
                    OnPropertyChanged("PortToolTip");
                    int port;
                    // Only accepted text reaches Port. Empty text stores 0, while "70000" or "abc"
                    // leaves the previous Port unchanged.
                    if (TryGetPort(value, out port))
                    {
                        this.Port = port;
                    }
                }
            }
        }

        public string PortToolTip
        {
            get
            {
                // Shows the indexer's PortString error as the tooltip when there is one, and
                // otherwise the default port tooltip.
                var portString = this["PortString"];
                if (!string.IsNullOrEmpty(portString))
                {
                    return portString;
                }

                return StringResources.PrinoRioPortToolTip;
            }
        }

        public string AllowedCertificateThumbprint
        {
            get
            {
                return GpRemoteServiceDataSource.AllowedCertificateThumbprint.Value;
            }

            set
            {
                if (GpRemoteServiceDataSource.AllowedCertificateThumbprint.Value != value)
                {
                    GpRemoteServiceDataSource.AllowedCertificateThumbprint.Value = value;
                    OnPropertyChanged("AllowedCertificateThumbprint");
                }
            }
        }

        /// <summary>
        /// Not bound directly; it is written only through PortString. The setter does no equality
        /// check and raises no change notification.
        /// </summary>
        private int Port
        {
            get
            {
                return GpRemoteServiceDataSource.Port.Value;
            }

            set
            {
                GpRemoteServiceDataSource.Port.Value = value;
            }
        }

        private GpRemoteServiceDataSourceInfo GpRemoteServiceDataSource
        {
            get
            {
                // This is null if DataSourceInfo is of another type. The accessors above rely on
                // the constructor having passed a GpRemoteServiceDataSourceInfo to the base.
                return DataSourceInfo as GpRemoteServiceDataSourceInfo;
            }
        }

        public GpRemoteServiceDataSourceViewModel(GpRemoteServiceDataSourceInfo dataSource, IEnumerable<UserViewModel> users)
            : base(dataSource, users)
        {
            IsConnectionSectionExpanded = false;
            IsAuthenticationSectionExpanded = true;
            // The upgrade receives the Domain and UserId setting objects and runs before
            // UserId.Value is read for SetDomain, so any change it makes to the user id is seen
            // there.
            this.UpgradeLegacyDomainSetting(dataSource.Domain, dataSource.UserId);
            this.SetDomain(dataSource.UserId.Value);
        }


        /// <summary>
        /// Returns true with port 0 for empty text, and true for 1 through 65535. Otherwise it
        /// returns false, with port left as int.TryParse set it, for example 70000, or 0 for
        /// unparseable text.
        /// </summary>
        private bool TryGetPort(string portString, out int port)
        {
            port = 0;
            if (string.IsNullOrEmpty(portString))
            {
                // Port is optional on the GP webservice
                return true;
            }

            if (int.TryParse(portString, out port) && port >= 1 && port <= ushort.MaxValue)
            {
                return true;
            }

            return false;
        }

        protected override void UpdateScopes()
        {
            base.UpdateScopes();
            // The new info is built from the current Name and IsShared only to supply the default
            // Scope of each setting.
            var info = new GpRemoteServiceDataSourceInfo(new DataSourceSettings(Name, DataSourceType.GreatPlainsRemoteDataService, IsShared, false));

            GpRemoteServiceDataSource.Server.Scope = info.Server.Scope;
            GpRemoteServiceDataSource.DefaultCompany.Scope = info.DefaultCompany.Scope;
            GpRemoteServiceDataSource.Instance.Scope = info.Instance.Scope;
            GpRemoteServiceDataSource.Port.Scope = info.Port.Scope;
            GpRemoteServiceDataSource.Timeout.Scope = info.Timeout.Scope;

            GpRemoteServiceDataSource.UserId.Scope = info.UserId.Scope;

            GpRemoteServiceDataSource.Password.Scope = info.Password.Scope;
            // The password is cleared on every call, through the setter, so a notification fires
            // when it was not already empty.
            Password = string.Empty.ConvertToSecureString();

            // Only the scope is reset; the view model's own Domain value is left as it is.
            GpRemoteServiceDataSource.Domain.Scope = info.Domain.Scope;

            // Runs only after every scope above has been reassigned.
            ReloadScopes();
        }

        public override string GetPropertyCaption(string propertyName)
        {
            // Keys are setting names: "Port" names the stored setting, while the editable property
            // is PortString. Names not listed, such as AllowedCertificateThumbprint, fall through
            // to the base caption.
            if (propertyName.IsEquivalentTo("Server"))
            {
                return StringResources.ServerPropertyCaption;
            }
            if (propertyName.IsEquivalentTo("UserId"))
            {
                return StringResources.UserIdPropertyCaption;
            }
            if (propertyName.IsEquivalentTo("Password"))
            {
                return StringResources.PasswordPropertyCaption;
            }
            if (propertyName.IsEquivalentTo("FriendlyNames"))
            {
                return StringResources.FriendlyNamesGpPropertyCaption;
            }
            if (propertyName.IsEquivalentTo("FriendlyGroupName"))
            {
                return StringResources.FriendlyNamesGroupGpPropertyCaption;
            }
            if (propertyName.IsEquivalentTo("Instance"))
            {
                return StringResources.WebServiceInstancePropertyCaption;
            }
            if (propertyName.IsEquivalentTo("Port"))
            {
                return StringResources.PortPropertyCaption;
            }
            if (propertyName.IsEquivalentTo("Timeout"))
            {
                return StringResources.WebServiceTimeoutPropertyCaption;
            }
            if (propertyName.IsEquivalentTo("DefaultCompany"))
            {
                return StringResources.DefaultCompanyPropertyCaption;
            }

            return base.GetPropertyCaption(propertyName);
        }

        public override string Error
        {
            get
            {
                // No object-level error is ever reported; per-property errors come only from the
                // indexer.
                return null;
            }
        }

        public override string this[string propertyName]
        {
            get
            {
                // An empty string means no error, which is what every property other than
                // PortString always gets.
                string result = string.Empty;
                if (propertyName == "PortString")
                {
                    int port;
                    // The return value is ignored and the range is checked on port alone. So
                    // "8080" gives no message, while "abc" and "70000" produce it. Empty text,
                    // which the setter accepts and stores as 0, also produces the message here.
                    TryGetPort(this.PortString, out port);
                    if (port <= 0 || port > ushort.MaxValue)
                    {
                        result = StringResources.InvalidConfigurationServicePortMessage;
                    }
                }

                return result;
            }
        }
    }
}
