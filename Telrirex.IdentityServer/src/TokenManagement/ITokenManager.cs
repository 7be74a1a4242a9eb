namespace Telrirex.IdentityServer.TokenManagement
{
    /// <summary>
    ///     Responsible for managing the token Jet needs.
    /// </summary>
    public interface ITokenManager
    {
        /// <summary>
        ///     Gets the Office365 access token to use for the system.
        /// </summary>
        /// <returns> The token to use to talk to office365.</returns>
        string GetOffice365AccessToken();
    }
}
