using GartaDex;
using GartaDex.DomainManagement;
using GartaDex.Identity;
using System.Threading.Tasks;
using BelviDor.Accounts.Shared;

namespace Telrirex.IdentityServer.DomainManagement
{
    /// <summary>
    ///     Responsible for running the logic required for validate a login attempt and creation of the return JetPrincipal
    ///     to return.
    /// </summary>
    public interface ILoginDirector
    {
        /// <summary>
        ///     Runs the logic required to validate the login attempt against the required source (e.g. user store
        ///     or Azure AD).
        /// </summary>
        /// <param name="currentLoginResolver"> The claims resolver to use.</param>
        /// <param name="currentLoginType"> The type of login being made.</param>
        /// <param name="selectedLanguage">The selected language from a login page.</param>
        /// <returns> The required Jet principal.</returns>
        Task<JetPrincipal> ExecuteLoginFlow(IClaimsResolver currentLoginResolver, ServiceAuthenticationType currentLoginType, string selectedLanguage);
        /// <summary>
        ///     Validates the incoming Jet principal.
        /// </summary>
        /// <param name="currentLoginResolver"> The claims resolver to use.</param>
        /// <param name="currentLoginType"> The type of login being made.</param>
        /// <param name="selectedLanguage">The selected language from a login page.</param>
        Task<UserValidationModel> ValidateJstUser(IClaimsResolver currentLoginResolver, ServiceAuthenticationType currentLoginType, string selectedLanguage);
    }
}
