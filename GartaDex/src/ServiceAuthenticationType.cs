using System.Reflection;

namespace GartaDex
{
    /// <summary>
    /// Set the authentication type that will be used to connect to the Service Tier
    /// </summary>
    [Obfuscation(Exclude = true)]
    public enum ServiceAuthenticationType
    {
        /// <summary>
        /// Implicit values: keep the order, because stored values depend on it.
        /// </summary>
        Windows,
        Office365,
        Jet,
        Platform
    }
}
