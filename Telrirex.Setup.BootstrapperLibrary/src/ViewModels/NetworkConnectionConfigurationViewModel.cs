/*
 * Backs the network connection page of the setup wizard, which collects the service tier host and
 * port and an optional hub URL. Each value is read lazily from an engine variable on first access
 * and written back through WriteVariable whenever its setter changes it. The port lives on the
 * shared ServiceTier object rather than in a field here. Validation runs through the
 * IDataErrorInfo indexer, which IsNextEnabled queries. The hub URL is rewritten to an https form
 * when its field loses focus.
 */
using System;
using System.ComponentModel;
using System.Net;
using System.Web;
using System.Windows.Input;
using Telrirex.Setup.BootstrapperLibrary.Models;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using GartaDex;
using Telrirex.Services.Shared;
using static Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    class NetworkConnectionConfigurationViewModel : ConfigurationPageViewModelBase, IDataErrorInfo
    {
        /// <summary>
        /// Empty or whitespace counts as unset, so the getter retries the saved variable and the
        /// DNS default on every read until a real host is stored.
        /// </summary>
        private string myServiceTierHost;
        private string myJetHubUrl;
        private bool mySkipJetHubUrl;
        private bool myIsJetHubUrlRequired;
        private bool myIsHostAndPortRequired;
        private ICommand myJetHubEndpointLostFocusCommand;

        public string ServiceTierHost
        {
            get
            {
                // Filled lazily: from the saved variable first, otherwise, when host and port are
                // required, from the local DNS host name. The setter is used for that default so
                // it is saved and notified.
                if (string.IsNullOrWhiteSpace(this.myServiceTierHost))
                {
                    string savedServiceTierHost;
                    if (this.TryReadVariable("ServiceTierHost", out savedServiceTierHost))
                    {
                        this.myServiceTierHost = savedServiceTierHost;
                    }
                    else if (this.IsHostAndPortRequired)
                    {
                        this.ServiceTierHost = Dns.GetHostEntry(string.Empty).HostName;
                    }
                }

                return this.myServiceTierHost;
            }

            set
            {
                if (this.myServiceTierHost != value)
                {
                    this.myServiceTierHost = value;
                    this.WriteVariable("ServiceTierHost", this.myServiceTierHost ?? string.Empty);
                    this.OnPropertyChanged("ServiceTierHost");
                    this.OnPropertyChanged("IsNextEnabled");
                }
            }
        }

        public int? ServiceTierPort
        {
            get
            {
                // UserSetToNull stops a port the user cleared from being refilled with the saved
                // value or the 7090 default on the next read.
                if (!this.ServiceTier.ServiceTierPort.HasValue && !this.UserSetToNull)
                {
                    int savedServiceTierPort;
                    if (this.TryReadVariable("ServiceTierPort", out savedServiceTierPort))
                    {
                        this.ServiceTier.ServiceTierPort = savedServiceTierPort;
                    }
                    else
                    {
                        // Goes through the setter so the 7090 default is also written to the
                        // ServiceTierPort variable.
                        this.ServiceTierPort = ServiceConstants.DefaultServiceTierPort;
                    }
                }

                return this.ServiceTier.ServiceTierPort;
            }

            set
            {
                if (this.ServiceTier.ServiceTierPort != value)
                {
                    this.ServiceTier.ServiceTierPort = value;
                    // A cleared port is saved as an empty string, not removed.
                    WriteVariable("ServiceTierPort", value.HasValue ? Convert.ToString(value.Value) : string.Empty);
                    this.OnPropertyChanged("ServiceTierPort");
                    // Set only when the value actually changes, so assigning null to an
                    // already-null port leaves the flag as it was.
                    this.UserSetToNull = !this.ServiceTier.ServiceTierPort.HasValue;
                    this.OnPropertyChanged("IsNextEnabled");
                }
            }
        }

        public string JetHubUrl
        {
            get
            {
                // Only null triggers the variable lookup, so an empty string from SkipJetHubUrl
                // stays empty and is not refilled.
                if (this.myJetHubUrl == null)
                {
                    string volatileJetHubUrl;
                    if (this.TryReadVariable("JetHubUrl", out volatileJetHubUrl))
                    {
                        this.myJetHubUrl = volatileJetHubUrl;
                    }
                }

                return this.myJetHubUrl;
            }

            set
            {
                if (this.myJetHubUrl != value)
                {
                    this.myJetHubUrl = value;
                    // Saved with a trailing slash. The stored field keeps the value as entered,
                    // and the lost-focus handler compares against that field.
                    this.WriteVariable("JetHubUrl", VirtualPathUtility.AppendTrailingSlash(this.myJetHubUrl));

                    // Reset first so a value that cannot become an absolute Uri, such as an empty
                    // or relative string, leaves the port at -1. In that case the WebPortalPort
                    // variable keeps whatever it held before.
                    this.JetHubPort = -1;

                    try
                    {
                        var uri = new Uri(this.myJetHubUrl);
                        this.JetHubPort = uri.Port;
                        this.WriteVariable("WebPortalPort", this.JetHubPort.ToString());
                    }
                    catch
                    {
                    }

                    this.OnPropertyChanged("JetHubUrl");
                    this.OnPropertyChanged("IsNextEnabled");
                }
            }
        }

        public bool SkipJetHubUrl
        {
            get
            {
                return this.mySkipJetHubUrl;
            }

            set
            {
                if (this.mySkipJetHubUrl != value)
                {
                    this.mySkipJetHubUrl = value;
                    // Skipping clears the URL, which also clears the saved variable.
                    if (this.mySkipJetHubUrl)
                    {
                        this.JetHubUrl = string.Empty;
                    }

                    this.OnPropertyChanged("SkipJetHubUrl");
                }
            }
        }

        public bool IsHostAndPortRequired
        {
            get
            {
                return this.myIsHostAndPortRequired;
            }

            set
            {
                if (this.myIsHostAndPortRequired != value)
                {
                    this.myIsHostAndPortRequired = value;
                    this.OnPropertyChanged("IsHostAndPortRequired");
                }
            }
        }

        public bool IsJetHubUrlRequired
        {
            get
            {
                return this.myIsJetHubUrlRequired;
            }

            set
            {
                if (this.myIsJetHubUrlRequired != value)
                {
                    this.myIsJetHubUrlRequired = value;
                    this.OnPropertyChanged("IsJetHubUrlRequired");
                }
            }
        }

        public ICommand JetHubEndpointLostFocusCommand
        {
            // Created once on first access and reused for later bindings.
            get { return this.myJetHubEndpointLostFocusCommand ?? (this.myJetHubEndpointLostFocusCommand = new Command(this.JetHubEndpointLostFocus)); }
        }

        /// <summary>
        /// Captions are formatted once, when the instance is built, from the resource templates.
        /// </summary>
        public string ServiceTierHostCaption { get; } =
            string.Format(BootstrapperResources.ServiceTierDNSEntryV2, "PrinoRio");

        public string ServiceTierPortCaption { get; } =
            string.Format(BootstrapperResources.PrinoRioPortCaptionV3, "PrinoRio");

        public string JetHubUrlCaption { get; } =
            string.Format(BootstrapperResources.HubUrlLabelV2, "Jet Hub");

        public string WeDontUseTheJetHubMessage { get; } =
            string.Format(BootstrapperResources.WeDoNotUseTheJetHubMessage, "Jet Hub");

        private ServiceTier ServiceTier { get; }

        /// <summary>
        /// Null until the hub URL setter runs, then -1 or the parsed port.
        /// </summary>
        private int? JetHubPort { get; set; }

        /// <summary>
        /// Set by the indexer on the first ServiceTierHost query that fails to parse, and never
        /// cleared afterwards.
        /// </summary>
        private bool HasServiceHostNameValidated { get; set; }

        private bool HasJetHubUrlValidated { get; set; }

        private bool UserSetToNull { get; set; } = false;

        public override int PageOrder
        {
            get { return 20; }
        }

        public NetworkConnectionConfigurationViewModel(string title, ServiceTier serviceTier, Variables<string> engineVariables)
            : base(title, engineVariables)
        {
            // A null service tier is rejected here because the ServiceTierPort property
            // dereferences it on every access.
            if (serviceTier == null)
            {
                throw new ArgumentNullException(nameof(serviceTier));
            }

            this.ServiceTier = serviceTier;
            this.IsRequiredFieldsTagVisible = true;
        }

        /// <summary>
        /// Switches the required-fields tag and picks the page header caption.
        /// IsHostAndPortRequired and IsJetHubUrlRequired are not changed here and must be set
        /// separately.
        /// </summary>
        public void SetIsRequired(bool isRequired)
        {
            this.IsRequiredFieldsTagVisible = isRequired;
            var title = isRequired ? BootstrapperResources.NetworkConnectionSettingsPageCaption : BootstrapperResources.NetworkConnectionSettingsPageOptionalCaption;
            this.Header = new HeaderViewModel(title);
        }

        public string Error { get; private set; }

        /// <summary>
        /// Host and hub errors are held back on the first query of each, so an empty form shows no
        /// errors until it is checked again. Port errors show at once.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                // Port errors do not depend on the first-query flags, so they are reported from
                // the very first query.
                if (propertyName == "ServiceTierPort")
                {
                    // allowNull lets an empty port pass when host and port are optional.
                    return this.ValidatePort(this.ServiceTierPort, !this.IsHostAndPortRequired);
                }

                string urlCandidate;
                if (propertyName == "ServiceTierHost")
                {
                    if (this.TryParseUri(this.ServiceTierHost, out urlCandidate, !this.IsHostAndPortRequired))
                    {
                        return null;
                    }

                    if (this.HasServiceHostNameValidated)
                    {
                        return BootstrapperResources.ValidUrlRequiredMessageV2;
                    }

                    this.HasServiceHostNameValidated = true;
                }
                else if (propertyName == "JetHubUrl")
                {
                    if (this.HasJetHubUrlValidated)
                    {
                        // Once SkipJetHubUrl is on, the hub URL never reports an error, whatever
                        // it contains.
                        return !this.SkipJetHubUrl && !this.TryParseUri(this.JetHubUrl, out urlCandidate, !this.IsJetHubUrlRequired) ? BootstrapperResources.ValidUrlRequiredMessageV2 : null;
                    }

                    this.HasJetHubUrlValidated = true;
                }
                else if (propertyName == "JetHubPort")
                {
                    // A port of -1, left by an unparsable hub URL, fails as invalid, while a null
                    // port gives the no-port message.
                    return this.ValidatePort(this.JetHubPort);
                }

                return null;
            }
        }

        public override bool IsNextEnabled
        {
            get
            {
                // Reading ServiceTierPort here can trigger its lazy default, and reading
                // ServiceTierHost can trigger the DNS lookup.
                return this["ServiceTierPort"] == null &&
                        this["ServiceTierHost"] == null &&
                        this["JetHubUrl"] == null &&
                        this["ServiceTierPort"] == null;
            }
        }

        /// <summary>
        /// Returns null when valid, otherwise a resource message. For example, 0 or a negative
        /// number gives InvalidPortCaption, and so does any value above
        /// ServiceConstants.MaximumPort.
        /// </summary>
        private string ValidatePort(int? port, bool allowNull = false)
        {
            if (!port.HasValue)
            {
                return allowNull ? null : BootstrapperResources.NoPortCaption;
            }

            // Valid ports are 1 to 65535 inclusive.
            if (port.Value <= 0 || port.Value > ServiceConstants.MaximumPort)
            {
                return BootstrapperResources.InvalidPortCaption;
            }

            return null;
        }

        private bool TryParseUri(string input, out string parsedUri, bool allowEmpty = false)
        {
            parsedUri = null;
            if (string.IsNullOrEmpty(input))
            {
                // Null or empty input passes only when the field is optional, and then parsedUri
                // stays null.
                return allowEmpty;
            }

            Uri parsedValue;
            // The string must be well formed as well as parseable, so text that Uri.TryCreate
            // would accept after escaping is still rejected.
            if (Uri.IsWellFormedUriString(input, UriKind.RelativeOrAbsolute) &&
                Uri.TryCreate(input, UriKind.RelativeOrAbsolute, out parsedValue))
            {
                try
                {
                    if (parsedValue.IsAbsoluteUri)
                    {
                        parsedUri = "https://" + parsedValue.Authority + parsedValue.AbsolutePath;
                    }
                    else
                    {
                        parsedUri = "https://" + parsedValue.OriginalString;
                    }
                }
                catch (InvalidOperationException)
                {
                    // If reading the parts throws, the text is accepted as typed, without the
                    // https prefix.
                    parsedUri = parsedValue.OriginalString;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// When the field loses focus, the URL is replaced with its https-normalised form. This
        /// goes through the setter, so the variable and port are updated as well.
        /// </summary>
        private void JetHubEndpointLostFocus()
        {
            string parsedUri;
            // Input that fails to parse is left as the user typed it, and the indexer reports the
            // error.
            if (this.TryParseUri(this.JetHubUrl, out parsedUri, !this.IsJetHubUrlRequired))
            {
                // The comparison skips the setter when the text is already normalised, so the
                // variable and port are not rewritten for nothing.
                if (parsedUri != this.JetHubUrl)
                {
                    // An optional field left empty gives a null parsedUri. Since that differs from
                    // the empty string, the setter receives null and saves the variable through
                    // AppendTrailingSlash.
                    this.JetHubUrl = parsedUri;
                }
            }
        }
    }
}
