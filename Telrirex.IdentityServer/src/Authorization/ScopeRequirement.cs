using System;
using Microsoft.AspNetCore.Authorization;

namespace Telrirex.IdentityServer.Authorization
{
    /// <summary>
    /// Met when the caller's token carries the scope.
    /// </summary>
    public class ScopeRequirement : IAuthorizationRequirement
    {
        public ScopeRequirement(string scope)
        {
            Scope = scope ?? throw new ArgumentNullException(nameof(scope));
        }

        public string Scope { get; }
    }
}
