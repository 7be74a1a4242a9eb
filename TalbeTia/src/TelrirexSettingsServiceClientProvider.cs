/*
 * Lazily builds one IServiceClientProvider from the current Telrirex settings on first access,
 * under a lock, and returns the cached instance afterwards.
 */
using Telrirex.Services.Client.ServiceClientProviders;

namespace TalbeTia
{
    internal static class TelrirexSettingsServiceClientProvider
    {
        private static readonly object myLockObject = new object();
        private static IServiceClientProvider myServiceClientProvider;

        public static IServiceClientProvider Instance
        {
            get
            {
                lock (myLockObject)
                {
                    // The Windows-auth flag and the configuration are read only at build time, so
                    // later settings changes take effect only after Reset.
                    if (myServiceClientProvider == null)
                    {
                        myServiceClientProvider = ServiceClientProviderFactory.GetServiceClientProvider(TelrirexSettings.Instance.UseWindowsAuth, new TelrirexSettingsServiceClientProviderConfiguration());
                    }

                    return myServiceClientProvider;
                }
            }
        }

        /// <summary>
        /// Clearing the cache makes the next Instance read build a fresh provider.
        /// </summary>
        public static void Reset()
        {
            myServiceClientProvider = null;
        }
    }
}
