/*
 * Carries the values of an authorization exchange: client and tenant ids, a redirect URI, an
 * authorization code and a secret. Each property is backed by a private field. The setter's
 * inequality check changes nothing observable, since it raises no notification. The data contract
 * fixes the wire name and namespace, and [Serializable] also lets field-based formatters handle
 * the type.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Telrirex.Services.Shared.Models
{
    [Obfuscation(Exclude = true)]
    [DataContract(Namespace = "https://servicetier.example/ServiceTier/Schemas/2015/3", Name = "AuthenticationDetails")]
    [Serializable]
    public class AuthenticationDetails
    {
        private string myClientId;
        private string myTenantId;
        private string myTelrirexHubRedirectUrl;
        private string mySecret;
        private string myAuthorizationCode;

        /// <summary>
        /// Data-contract serialization uses property names such as ClientID, while [Serializable]
        /// formatters use the private field names, so renaming either one changes one of the two
        /// wire formats.
        /// </summary>
        [DataMember]
        public string ClientID
        {
            get
            {
                return myClientId;
            }
            set
            {
                if (myClientId != value)
                {
                    myClientId = value;
                }
            }
        }

        [DataMember]
        public string TenantID
        {
            get
            {
                return myTenantId;
            }
            set
            {
                if (myTenantId != value)
                {
                    myTenantId = value;
                }
            }
        }

        /// <summary>
        /// Backed by myTelrirexHubRedirectUrl; the differing field name matters only for
        /// field-based serialization.
        /// </summary>
        [DataMember]
        public string RedirectURI
        {
            get
            {
                return myTelrirexHubRedirectUrl;
            }
            set
            {
                if (myTelrirexHubRedirectUrl != value)
                {
                    myTelrirexHubRedirectUrl = value;
                }
            }
        }

        [DataMember]
        public string AuthorizationCode
        {
            get
            {
                return myAuthorizationCode;
            }
            set
            {
                if (myAuthorizationCode != value)
                {
                    myAuthorizationCode = value;
                }
            }
        }

        [DataMember]
        public string Secret
        {
            get
            {
                return mySecret;
            }
            set
            {
                if (mySecret != value)
                {
                    mySecret = value;
                }
            }
        }
    }
}
