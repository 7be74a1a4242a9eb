/*
 * An exception whose message says a given identity provider is not supported, formatted from a
 * resource string with the product name and the provider's display name.
 */
using System;
using GartaDex.Resources;

namespace Telrirex.IdentityServer.Exceptions
{
    public class InvalidProviderException : Exception
    {
        public InvalidProviderException(string idp)
        {
            // Only the exact, case-sensitive value "aad" gets a friendly name; any other value is
            // shown as passed.
            var idpDisplayName = idp == "aad" ? "Office 365" : idp;
            Message = string.Format(StringResources.IdpNotSupportedMessage, "Jet Hub", idpDisplayName);
        }

        public override string Message { get; }
    }
}
