/*
 * Exposes Host, Port, AccessToken, TrustStore and Authenticate as typed properties over
 * DbConnectionStringBuilder's key-value store, whose keys match case-insensitively; absent string
 * keys read as null, AccessToken and TrustStore skip blank assignments, and Authenticate reads as
 * true unless set otherwise.
 */
using System.ComponentModel;
using System.Data.Common;

namespace SelviZa.Stelvio.Reporting.GrpcClient
{
    [DefaultProperty(nameof(Host))]
    public class CloudConnectorConnectionStringBuilder : DbConnectionStringBuilder
    {
        public CloudConnectorConnectionStringBuilder()
        {
            this.Authenticate = true;
        }

        [DisplayName(nameof(AccessToken))]
        public string AccessToken
        {
            // Returns null when the key is absent, which ChannelPool treats as a request to fetch
            // a token.
            get => this.TryGetValue(nameof(this.AccessToken), out var value) ? (string)value : null;
            set
            {
                // Blank or whitespace values are skipped, so assigning one leaves any earlier
                // token in place.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    this[nameof(AccessToken)] = value;
                }
            }
        }

        [DisplayName(nameof(Authenticate))]
        public bool Authenticate
        {
            // The stored text is parsed, and absent or unparseable text gives true;
            // Authenticate=no reads as true, and only a value like false turns authentication off.
            get => this.TryGetValue(nameof(this.Authenticate), out var value) && bool.TryParse((string)value, out var result)
                ? result
                : true;
            set => this[nameof(Authenticate)] = value;
        }

        [DisplayName(nameof(Host))]
        public string Host
        {
            get => this.TryGetValue(nameof(this.Host), out var value) ? (string)value : null;
            set => this[nameof(Host)] = value;
        }

        [DisplayName(nameof(Port))]
        public string Port
        {
            // Kept as text; ChannelPool parses it and rejects values that are not integers.
            get => this.TryGetValue(nameof(this.Port), out var value) ? (string)value : null;
            set => this[nameof(Port)] = value;
        }

        [DisplayName(nameof(TrustStore))]
        public string TrustStore
        {
            get => this.TryGetValue(nameof(this.TrustStore), out var value) ? (string)value : null;
            set
            {
                // Blank values are skipped here as well; a non-blank path must name an existing
                // file when ChannelPool builds credentials.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    this[nameof(TrustStore)] = value;
                }
            }
        }
    }
}
