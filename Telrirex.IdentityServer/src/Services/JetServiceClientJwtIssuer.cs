/*
 * Issues JWTs through IdentityServerTools, each starting from a common set of claims: a fresh id,
 * a fixed audience, and issued-at and authentication times taken from the current UTC time. The
 * service-to-service token adds two role claims, while the impersonated token copies every claim
 * of the given principal. Both tokens expire after 3600 seconds.
 */
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Threading.Tasks;
using IdentityModel;
using IdentityServer4;
using GartaDex.Identity;

namespace Telrirex.IdentityServer.Services
{
    internal class JetServiceClientJwtIssuer : IJetServiceClientJwtIssuer
    {
        private readonly IdentityServerTools myTools;

        public JetServiceClientJwtIssuer(IdentityServerTools tools)
        {
            myTools = tools ?? throw new ArgumentNullException(nameof(tools));
        }

        /// <inheritdoc />
        public async Task<string> IssueServiceToServiceJwtAsync()
        {
            List<Claim> claims = GetDefaultClaims();
            // These role claims mark the token as an admin, service-to-service caller.
            claims.Add(new Claim(JwtClaimTypes.Role, "admin"));
            claims.Add(new Claim(JwtClaimTypes.Role, "idsrv_to_service"));
            ClaimsIdentity claimsIdentity = new ClaimsIdentity(claims);
            var jetPrincipal = new JetPrincipal(claimsIdentity);
            return await myTools.IssueJwtAsync(3600 /* 1 hr */, jetPrincipal.Claims);
        }

        public async Task<string> IssueImpersonatedJwtAsync(JetPrincipal jetPrincipal)
        {
            if (jetPrincipal is null)
            {
                throw new ArgumentNullException(nameof(jetPrincipal));
            }

            List<Claim> claims = GetDefaultClaims();
            // The principal's claims are appended after the defaults and nothing here removes
            // duplicates, so a principal that carries its own audience claim leaves both values in
            // the list.
            claims.AddRange(jetPrincipal.Claims);

            return await myTools.IssueJwtAsync(3600 /* 1 hr */, claims);
        }

        private List<Claim> GetDefaultClaims()
        {
            // The time is captured once, so issued-at and authentication time are equal;
            // ToEpochTime gives seconds since the Unix epoch, for example 60 for one minute past
            // it.
            var now = DateTime.UtcNow;

            return new List<Claim>
            {
                new Claim(JwtClaimTypes.JwtId, Guid.NewGuid().ToString()),
                new Claim(JwtClaimTypes.Audience, "jst"),
                new Claim(JwtClaimTypes.IssuedAt, now.ToEpochTime().ToString(), ClaimValueTypes.Integer64),
                new Claim(JwtClaimTypes.AuthenticationTime, now.ToEpochTime().ToString(), ClaimValueTypes.Integer64)
            };
        }
    }
}
