/*
 * Maps authentication types to fixed strings. ToDataMemberString gives the login type names that
 * are compared against a user's logins and sent to the account service, and ToIdentityProvider
 * gives the provider name placed on the principal.
 */
using System;
using GartaDex;

namespace Telrirex.IdentityServer.DomainManagement
{
    public static class ServiceAuthenticationTypeExtensions
    {
        /// <summary>
        /// Office365 maps to "AzureActiveDirectory" here but to "aad" in ToIdentityProvider. Any
        /// value outside the three listed cases throws InvalidOperationException.
        /// </summary>
        public static string ToDataMemberString(this ServiceAuthenticationType authenticationType)
        {
            switch (authenticationType) {
                case ServiceAuthenticationType.Office365:
                    return "AzureActiveDirectory";
                case ServiceAuthenticationType.Windows:
                    return "ActiveDirectory";
                case ServiceAuthenticationType.Jet:
                    return "Jet";
                default:
                    throw new InvalidOperationException($"Invalid authentication type {authenticationType}.");
            }
        }

        /// <summary>
        /// Here Windows and Jet map to their own names, while Office365 maps to "aad".
        /// </summary>
        public static string ToIdentityProvider(this ServiceAuthenticationType authenticationType)
        {
            switch (authenticationType) {
                case ServiceAuthenticationType.Office365:
                    return "aad";
                case ServiceAuthenticationType.Windows:
                    return "Windows";
                case ServiceAuthenticationType.Jet:
                    return "Jet";
                default:
                    throw new InvalidOperationException($"Invalid authentication type {authenticationType}.");
            }
        }
    }
}
