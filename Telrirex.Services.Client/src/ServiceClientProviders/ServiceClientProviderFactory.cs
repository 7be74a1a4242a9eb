using System.ServiceModel;

namespace Telrirex.Services.Client.ServiceClientProviders
{
    /// <summary>
    /// This is a static factory object for creating ServiceClientProviders
    /// </summary>
    internal static class ServiceClientProviderFactory
    {
        /// <summary>
        /// Constructs a client provider.
        /// </summary>
        /// <returns>If the service endpoint uses Windows authentication, a Windows authentication provider;
        ///  Otherwise, an OAuth provider.</returns>
        public static IServiceClientProvider GetServiceClientProvider(bool useWindowsAuth, IUserTokenServiceClientProviderConfiguration configuration)
        {
            // The same configuration serves both branches. The OAuth branch uses it as a user
            // token configuration.
            return useWindowsAuth
                ? (IServiceClientProvider)new WindowsAuthServiceClientProvider(configuration)
                : new OAuthServiceClientProvider(configuration);
        }
    }
}
