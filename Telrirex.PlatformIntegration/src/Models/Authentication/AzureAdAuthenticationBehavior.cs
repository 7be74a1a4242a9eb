namespace Telrirex.PlatformIntegration.Models.Authentication;

/// <summary>
/// Specifies the authentication methods for a user.
/// </summary>
/// <remarks>Used for specifying if the authentication should try a silent authentication only, an interactive only, or First silent then interactive.</remarks>
public enum AzureAdAuthenticationBehavior
{
    /// <summary>
    /// Attempt to authenticate silently, and then interactively.
    /// </summary>
    SilentThenInteractive,
    /// <summary>
    /// Authenticate interactively, never trying a silent authentication.
    /// </summary>
    AlwaysInteractive,
    /// <summary>
    /// Only Silent - throw an exception if the authentication cannot be done silently.
    /// </summary>
    OnlySilent
}
