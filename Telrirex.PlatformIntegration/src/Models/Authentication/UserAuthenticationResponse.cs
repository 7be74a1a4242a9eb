/*
 * Adds the user built from token claims and a silent-flow flag.
 */
namespace Telrirex.PlatformIntegration.Models.Authentication
{
    public class UserAuthenticationResponse : BaseAuthenticationResponse
    {
        public CloudUser User { get; set; }

    public bool ValidatedWithSilentFlow { get; set; }
    }
}
