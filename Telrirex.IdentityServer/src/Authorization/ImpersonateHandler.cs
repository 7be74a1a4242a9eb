using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;

namespace Telrirex.IdentityServer.Authorization
{
    /// <summary>
    /// Checks a ScopeRequirement against the "scope" claims of the bearer token; a token may hold
    /// the scopes as separate claims or as one space-separated claim.
    /// </summary>
    public class ImpersonateHandler : AuthorizationHandler<ScopeRequirement>
    {
        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, ScopeRequirement requirement)
        {
            bool hasScope = context.User.FindAll("scope")
                .SelectMany(c => c.Value.Split(' '))
                .Contains(requirement.Scope);

            if (hasScope)
            {
                context.Succeed(requirement);
            }

            return Task.CompletedTask;
        }
    }
}
