/*
 * Backs the configuration screen for a warehouse data source reached through a remote web service.
 * Server, instance, port, timeout, certificate thumbprint and credentials are bound to the
 * WarehouseRemoteServiceDataSourceInfo held by the base view model. The constructor passes the
 * stored Domain and UserId settings to UpgradeLegacyDomainSetting, then the user id to SetDomain,
 * and every later UserId change calls SetDomain again. Port input is handled as text: PortString
 * stores the int only when the text parses into range, and the indexer turns the current text into
 * a validation message shown by PortToolTip. UpdateScopes resets every setting to default scopes
 * and clears the password.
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
    internal class WarehouseRemoteServiceDataSourceViewModel : AdoDataSourceViewModel, IPasswordViewModel, IDomainViewModel
    {
        /// <summary>
        /// Holds the raw port text separately from the stored int, so invalid input stays visible
        /// without changing Port. It stays null until first read.
        /// </summary>
        private string myPortString;
        private bool myIsAuthenticationSectionExpanded;
        /// <summary>
        /// Kept only on the view model; apart from the constructor's upgrade call, the info's
        /// Domain setting is touched here only through its scope.
        /// </summary>
        private string myDomain;

        public string UserId
        {
            get
            {
                return WarehouseRemoteServiceDataSource.UserId.Value;
            }

            set
            {
                if (WarehouseRemoteServiceDataSource.UserId.Value != value)
                {
                    WarehouseRemoteServiceDataSource.UserId.Value = value;
                    OnPropertyChanged("UserId");
                    // Called after the notification, and only when the user id actually changed.
                    this.SetDomain(value);
                }
            }
        }

        public SecureString Password
        {
            get
            {
                // A null stored password becomes an empty string in the info itself, so reading
                // this property may write to the data source.
                if (WarehouseRemoteServiceDataSource.Password.Value == null)
                {
                    WarehouseRemoteServiceDataSource.Password.Value = string.Empty;
                }

                return WarehouseRemoteServiceDataSource.Password.Value.ConvertToSecureString();
            }

            set
            {
                // The info stores the password as plain text, so the SecureString is converted
                // both to compare and to store.
                if (WarehouseRemoteServiceDataSource.Password.Value != value.ConvertToUnsecureString())
                {
                    WarehouseRemoteServiceDataSource.Password.Value = value.ConvertToUnsecureString();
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
                return WarehouseRemoteServiceDataSource.Server.Value;
            }

            set
            {
                if (WarehouseRemoteServiceDataSource.Server.Value != value)
                {
                    WarehouseRemoteServiceDataSource.Server.Value = value;
                    OnPropertyChanged("Server");
                }
            }
        }

        public int Timeout
        {
            get
            {
                return WarehouseRemoteServiceDataSource.Timeout.Value;
            }

            set
            {
                if (WarehouseRemoteServiceDataSource.Timeout.Value != value)
                {
                    WarehouseRemoteServiceDataSource.Timeout.Value = value;
                    OnPropertyChanged("Timeout");
                }
            }
        }


        public string Instance
        {
            get
            {
                return WarehouseRemoteServiceDataSource.Instance.Value;
            }

            set
            {
                if (WarehouseRemoteServiceDataSource.Instance.Value != value)
                {
                    WarehouseRemoteServiceDataSource.Instance.Value = value;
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
                    // Filled lazily from the stored port. For example, an unset port of 0 shows as
                    // "0" and is then reported invalid by the indexer.
                    myPortString = this.Port.ToString();
                }

                return myPortString;
            }

            set
            {
                if (myPortString != value)
                {
                    // Invalid text is still kept here. Raising PortToolTip makes the tooltip
                    // re-read the indexer's message.
                    myPortString = value;
                    OnPropertyChanged("PortString");
                    OnPropertyChanged("PortToolTip");
                    int port;
                    // Empty text stores 0. Out-of-range or non-numeric text, such as "70000" or
                    // "x", leaves Port at its previous value.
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
                // Uses the PortString validation message as tooltip text when there is one, and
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
                return WarehouseRemoteServiceDataSource.AllowedCertificateThumbprint.Value;
            }

            set
            {
                if (WarehouseRemoteServiceDataSource.AllowedCertificateThumbprint.Value != value)
                {
                    WarehouseRemoteServiceDataSource.AllowedCertificateThumbprint.Value = value;
                    OnPropertyChanged("AllowedCertificateThumbprint");
                }
            }
        }

        /// <summary>
        /// Written only by PortString's setter. It raises no notification and skips the equality
        /// check that the other setters make.
        /// </summary>
        private int Port
        {
            get
            {
                return WarehouseRemoteServiceDataSource.Port.Value;
            }

            set
            {
                WarehouseRemoteServiceDataSource.Port.Value = value;
            }
        }

        private WarehouseRemoteServiceDataSourceInfo WarehouseRemoteServiceDataSource
        {
            get
            {
                // This is null if DataSourceInfo is of another type. The accessors above depend on
                // the constructor passing a WarehouseRemoteServiceDataSourceInfo to the base.
                return DataSourceInfo as WarehouseRemoteServiceDataSourceInfo;
            }
        }

        public WarehouseRemoteServiceDataSourceViewModel(WarehouseRemoteServiceDataSourceInfo dataSource, IEnumerable<UserViewModel> users)
            : base(dataSource, users)
        {
            IsConnectionSectionExpanded = false;
            IsAuthenticationSectionExpanded = true;
            // Runs before UserId.Value is read for SetDomain, so SetDomain sees any change the
            // upgrade makes to the user id.
            this.UpgradeLegacyDomainSetting(dataSource.Domain, dataSource.UserId);
            this.SetDomain(dataSource.UserId.Value);
        }


        /// <summary>
        /// Empty text gives true with 0, and 1 through 65535 gives true. Anything else gives false,
        /// with port holding the parsed number, such as 70000, or 0 when parsing fails.
        /// </summary>
        private bool TryGetPort(string portString, out int port)
        {
            port = 0;
            if (string.IsNullOrEmpty(portString))
            {
                // Port is optional on the warehouse webservice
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
            var info = new WarehouseRemoteServiceDataSourceInfo(new DataSourceSettings(Name, DataSourceType.WarehouseRemoteDataService, IsShared, false));

            WarehouseRemoteServiceDataSource.Server.Scope = info.Server.Scope;
            WarehouseRemoteServiceDataSource.Instance.Scope = info.Instance.Scope;
            WarehouseRemoteServiceDataSource.Port.Scope = info.Port.Scope;
            WarehouseRemoteServiceDataSource.Timeout.Scope = info.Timeout.Scope;

            WarehouseRemoteServiceDataSource.UserId.Scope = info.UserId.Scope;

            WarehouseRemoteServiceDataSource.Password.Scope = info.Password.Scope;
            // The password is always cleared, through the setter, so a notification fires when it
            // was not empty.
            Password = string.Empty.ConvertToSecureString();

            // Only the scope changes; the view model's own Domain value is kept.
            WarehouseRemoteServiceDataSource.Domain.Scope = info.Domain.Scope;

            // Called after all scopes above are reassigned, so the reload sees the final set.
            ReloadScopes();
        }

        public override string GetPropertyCaption(string propertyName)
        {
            // "Port" is the stored setting's name, not the bound PortString. Unlisted names, such
            // as AllowedCertificateThumbprint, fall through to the base caption.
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

            return base.GetPropertyCaption(propertyName);
        }

        public override string Error
        {
            get
            {
                // No object-level error is ever reported; validation is per property through the
                // indexer.
                return null;
            }
        }

        public override string this[string propertyName]
        {
            get
            {
                // Properties other than PortString always validate as an empty string, meaning no
                // error.
                string result = string.Empty;
                if (propertyName == "PortString")
                {
                    int port;
                    // The result of TryGetPort is ignored and port alone is range-checked. "443"
                    // passes, while "x" and "70000" get the message, and so does empty text, which
                    // the setter stores as 0.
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
