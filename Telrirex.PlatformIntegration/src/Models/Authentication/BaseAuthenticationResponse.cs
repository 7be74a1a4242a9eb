/*
 * Carries either a token result or, with HasErrors set, the error message and the caught
 * exception.
 */
using System;

namespace Telrirex.PlatformIntegration.Models.Authentication
{
    public class BaseAuthenticationResponse
    {
        public bool HasErrors { get; set; }

        public string ErrorMessage { get; set; }

        public Exception Exception
        {
            get;
            set;
        }

        public JetAuthenticationResult AuthenticationResult { get; set; }
    }
}
