/*
 * Reads typed values from the AppSettings section of configuration: the authentication type,
 * whether Microsoft Graph credentials are present, and the session timeout. Each method throws
 * ArgumentNullException on a null configuration and reads the raw key every time, with no caching.
 */
using GartaDex;
using Microsoft.Extensions.Configuration;
using System;

namespace Telrirex.IdentityServer.Extensions
{
    internal static class IConfigurationExtensions
    {
        public static ServiceAuthenticationType GetAuthenticationType(this IConfiguration configuration)
        {
            _ = configuration ?? throw new ArgumentNullException(nameof(configuration));

            string authType = configuration["AppSettings:AuthenticationType"];
            // Parsing ignores case, so "windows" and "Windows" give the same value; a missing key
            // yields null, which fails to parse and leads to the throw.
            if (Enum.TryParse(authType, true, out ServiceAuthenticationType authenticationType))
            {
                return authenticationType;
            }
            else
            {
                throw new InvalidOperationException("AppSettings:AuthenticationType value is invalid.");
            }
        }

        public static bool IsOffice365Configured(this IConfiguration configuration)
        {
            _ = configuration ?? throw new ArgumentNullException(nameof(configuration));

            // GetAuthenticationType throws on an invalid type setting, so this check propagates
            // that exception rather than returning false.
            if (configuration.GetAuthenticationType() == ServiceAuthenticationType.Windows
                || configuration.GetAuthenticationType() == ServiceAuthenticationType.Office365)
            {
                // All three settings must be non-empty; a single missing or empty one makes the
                // result false.
                if (!String.IsNullOrEmpty(configuration["AppSettings:Tenant"])
                    && !String.IsNullOrEmpty(configuration["AppSettings:MicrosoftGraphClientId"])
                    && !String.IsNullOrEmpty(configuration["AppSettings:MicrosoftGraphClientSecret"]))
                {
                    return true;
                }
            }

            return false;
        }

        public static int GetSessionTimeoutMinutes(this IConfiguration configuration)
        {
            _ = configuration ?? throw new ArgumentNullException(nameof(configuration));

            // Int32.Parse throws ArgumentNullException when the key is missing and FormatException
            // when the value is not a whole number.
            return Int32.Parse(configuration["AppSettings:SessionTimeoutMinutes"]);
        }
    }
}
