using System.Threading.Tasks;
using GartaDex.Identity;

namespace Telrirex.IdentityServer.Services
{
    /// <summary>
    ///     Responsible for issuing Jet JWT's to Jet internal services.
    /// </summary>
    public interface IJetServiceClientJwtIssuer
    {
        Task<string> IssueServiceToServiceJwtAsync();
        /// <summary>
        /// The token controller returns this string unchanged in its token field.
        /// </summary>
        Task<string> IssueImpersonatedJwtAsync(JetPrincipal jetPrincipal);
    }
}
