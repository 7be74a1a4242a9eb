/*
 * Declares an enumeration of MSAL error codes nested in MsalShared; None is first, so it is the
 * default value.
 */
using GartaDex;
using GartaDex.Attributes;

namespace GartaDex
{
    public class MsalShared
    {
        public enum MsalErrorCodes
        {
            None,
            UndefinedError,
            InvalidRequest,
            AuthenticationCanceled,
            InvalidGrant,
            InteractionRequired,
            WSTrustADFSConfigurationError,
            AADUserConsentRequired
        }
    }
}
