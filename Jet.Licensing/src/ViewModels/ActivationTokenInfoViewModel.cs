/*
 * Presents one activation token as display-ready text and visibility flags for a bound view. Most
 * members read straight from the token, which is set once in the constructor. A few format their
 * value: the code is upper-cased, the expiry falls back to a "does not expire" caption, and the
 * status maps to a caption. The connector list and the designer and viewer lists are built on
 * first read and then cached. Designers and viewers are filled together by PopulateUsers, so
 * reading either one loads both. They come from the platform integration service when the install
 * is on the platform, and from the activation token manager otherwise.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Telrirex.Licensing.Resources;
using Telrirex.Licensing.Shared;
using Telrirex.PlatformIntegration;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using GartaDex.Resources;
using TalbeTia;

namespace Telrirex.Licensing.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class ActivationTokenInfoViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays null until Connectors is first read. After that the same collection is returned,
        /// so later reads do not rebuild it.
        /// </summary>
        private ObservableCollection<ConnectorViewModel> myConnectors;
        /// <summary>
        /// Always created together with myViewers inside PopulateUsers.
        /// </summary>
        private ObservableCollection<string> myDesigners;
        private ObservableCollection<string> myViewers;

        /// <summary>
        /// A null currentConnector makes DisplayCurrentConnector false.
        /// </summary>
        public ActivationTokenInfoViewModel(ActivationToken token, string currentConnector = null)
        {
            Token = token;
            CurrentConnector = currentConnector;
        }

        /// <summary>
        /// Token.Code is compared with Guid.Empty elsewhere, and Guid.ToString gives lowercase hex
        /// digits, so this line upper-cases them for display.
        /// </summary>
        public string Code => this.Token.Code.ToString().ToUpperInvariant();
        public string UnlicensedReason => this.Token.GetUnlicensedMessage();
        /// <summary>
        /// True only for Unlicensed. Designer, Viewer and any other status hide the reason.
        /// </summary>
        public bool DisplayUnlicensedReason => this.Token.UserStatus == UserLicenseStatus.Unlicensed;
        public string LastSupportedVersion => Token.LastSupportedVersion;
        public string DomainName => this.Token.DomainName;
        public string UserName => this.Token.UserName;
        public string MachineName => this.Token.MachineName;

        public ObservableCollection<ConnectorViewModel> Connectors
        {
            get
            {
                // Entries are added grouped by licence kind in a fixed order: Navision, universal,
                // Great Plains, enterprise, then Business Central. Each number becomes one entry
                // labelled with its kind.
                if (this.myConnectors == null)
                {
                    this.myConnectors = new ObservableCollection<ConnectorViewModel>();
                    foreach (var navLicenseNumber in this.Token.NavLicenseNumbers)
                    {
                        this.myConnectors.Add(new ConnectorViewModel
                        {
                            ConnectorNumber = navLicenseNumber,
                            ConnectorType = StringResources.NavisionCaption
                        });
                    }

                    foreach (var universalLicenseNumber in this.Token.UniversalLicenseNumbers)
                    {
                        this.myConnectors.Add(new ConnectorViewModel
                        {
                            ConnectorNumber = universalLicenseNumber,
                            ConnectorType = StringResources.UniversalCaption
                        });
                    }

                    foreach (var gpLicenseNumber in this.Token.GpLicenseNumbers)
                    {
                        this.myConnectors.Add(new ConnectorViewModel
                        {
                            ConnectorNumber = gpLicenseNumber,
                            ConnectorType = StringResources.GreatPlainsCaption
                        });
                    }

                    // Enterprise numbers get a fixed label here instead of a resource caption.
                    foreach (var gpLicenseNumber in this.Token.EnterpriseLicenseNumbers)
                    {
                        this.myConnectors.Add(new ConnectorViewModel
                        {
                            ConnectorNumber = gpLicenseNumber,
                            ConnectorType = "Telrirex Telemetry"
                        });
                    }

                    foreach (var gpLicenseNumber in this.Token.BusinessCentralLicenseNumbers)
                    {
                        this.myConnectors.Add(new ConnectorViewModel
                        {
                            ConnectorNumber = gpLicenseNumber,
                            ConnectorType = "Dynamics 365 Business Central"
                        });
                    }
                }

                return myConnectors;
            }
        }

        public ObservableCollection<string> Designers
        {
            get
            {
                // A first read of Designers also fills Viewers, and the reverse is true too.
                // Either getter triggers PopulateUsers only while its own field is null.
                if (this.myDesigners == null)
                {
                    this.PopulateUsers();
                }

                return myDesigners;
            }
        }

        public ObservableCollection<string> Viewers
        {
            get
            {
                if (this.myViewers == null)
                {
                    this.PopulateUsers();
                }

                return myViewers;
            }
        }

        public string CompanyName => this.Token.CompanyName;

        public string ExpirationDate
        {
            get
            {
                // The date uses the current culture's short date pattern, so the text shown
                // depends on the user's locale.
                if (Token.ExpirationDate.HasValue)
                {
                    return Token.ExpirationDate.Value.ToShortDateString();
                }

                return ActivationResources.DoesNotExpireCaption;
            }
        }

        public string CurrentConnector { get; private set; }
        public bool DisplayCurrentConnector => this.CurrentConnector != null;

        public string UserEmail => Token.EmailAddress;
        public bool IsPlatform => this.Token.IsPlatform;

        public string UserStatus
        {
            get
            {
                // Any status other than these three yields an empty string.
                switch (Token.UserStatus)
                {
                    case UserLicenseStatus.Designer:
                        return ActivationResources.DesignerCaption;
                    case UserLicenseStatus.Viewer:
                        return ActivationResources.ViewerCaption;
                    case UserLicenseStatus.Unlicensed:
                        return ActivationResources.UnlicensedCaption;
                }

                return string.Empty;
            }
        }

        public bool DisplayActivationCode
        {
            // Shown only when the install is not on the platform and the license is not a hosted
            // license.
            get { return !TelrirexSettings.Instance.Platform && Token.LicenseType != LicenseType.Hosted; }
        }

        /// <summary>
        /// This is the hosted check from DisplayActivationCode without the platform condition.
        /// </summary>
        public bool DisplayLicenseTypeNotHosted => Token.LicenseType != LicenseType.Hosted;

        private ActivationToken Token { get; set; }

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Both collections are assigned before anything is added. This keeps the fields non-null
        /// when the Viewers and Designers getters are called below. Without that ordering those
        /// getters would call PopulateUsers again and recurse.
        /// </summary>
        private void PopulateUsers()
        {
            try
            {
                this.myDesigners = new ObservableCollection<string>();
                this.myViewers = new ObservableCollection<string>();
                LicenseInfoToken licenseInfo = null;
                if (TelrirexSettings.Instance.Platform)
                {
                    var info = PlatformIntegrationService.Instance.GetLicenseInformation(false, false);
                    licenseInfo = LicenseInfoToken.GeneratePlatformToken(info.Designers, info.Viewers);
                }
                else
                {
                    // Off the platform, users are looked up by this token's activation code.
                    licenseInfo = ActivationTokenManager.Instance.Product.GetLicenseInfo(Token.Code);
                }
                // Viewers are added first. If adding the designers then fails, the viewers already
                // added stay and the error entry follows in Designers.
                Viewers.AddRange(licenseInfo.Viewers);
                Designers.AddRange(licenseInfo.Designers);
            }
            catch (System.Exception ex)
            {
                // Any failure, including a null licenseInfo, is shown as one formatted message
                // inside Designers. The fields are already non-null at this point, so later reads
                // do not retry the load.
                this.Designers.Add(string.Format(CultureInfo.CurrentCulture, ActivationResources.CouldNotLoadUsersMessage, ex.GetErrorMessage(false)));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
