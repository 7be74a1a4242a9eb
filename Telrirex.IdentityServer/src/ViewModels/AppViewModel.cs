/*
 * Exposes a fixed feature name as a static read-only property.
 */
namespace Telrirex.IdentityServer.ViewModels
{
    public class AppViewModel
    {
        public static string JetHubFeatureName { get; } = "Jet Hub";
    }
}
