using GartaDex;
using GartaDex.DomainManagement;
using BelviDor.Accounts.Shared;

namespace Telrirex.IdentityServer.DomainManagement
{
    /// <summary>
    /// Token issuance asks for a resolver on every request, passing the configured authentication
    /// type together with the looked-up user record.
    /// </summary>
    public interface IClaimsResolverFactory
    {
        /// <summary>
        ///     Gets an instance of the factory that should be used for validation for login attempts
        ///     against the specified directory.
        /// </summary>
        /// <param name="type"> The authentication type the user is using.</param>
        /// <param name="userModel"> The jet user model we are validating against (e.g. contains their email).</param>
        /// <returns> The claims resolver for the specified type.</returns>
        IClaimsResolver GetClaimsResolver(ServiceAuthenticationType type, UserModel userModel);
    }
}
