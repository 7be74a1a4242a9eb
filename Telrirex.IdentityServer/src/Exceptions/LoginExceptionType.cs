using GartaDex.DomainManagement;

namespace Telrirex.IdentityServer.Exceptions
{
    /// <summary>
    ///     Represents an exception that occurred during the login flow to give context to the code as
    ///     to the issue that was encountered.
    /// </summary>
    public enum LoginExceptionType
    {
        /// <summary>
        ///     The user was not a valid Jet user and some login flows do not allow for federated AD account
        ///     with multiple domains (e.g. impersonation).
        /// </summary>
        InvalidJstUser,

        /// <summary>
        ///     A service that the <see cref="IClaimsResolver"/> requires is not running.
        /// </summary>
        ServiceNotRunning
    }
}
