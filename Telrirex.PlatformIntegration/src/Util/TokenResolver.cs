/*
 * Reads the claims from the ID token of an authentication result.
 */
namespace Telrirex.PlatformIntegration.Util
{
   using System;
   using System.Collections.Generic;
   using System.Diagnostics.CodeAnalysis;
   using System.IdentityModel.Tokens.Jwt;
   using System.Linq;
   using System.Security.Claims;
   using Microsoft.Identity.Client;

   [SuppressMessage("Microsoft.Maintainability", "CA1515:Consider making public types internal", Justification = "We want to expose this one to only some projects.")]
   public class TokenResolver : ITokenResolver
   {
      public IEnumerable<Claim> GetTokenClaims(AuthenticationResult authenticationResult)
      {
         string idToken = authenticationResult?.IdToken;
         // A null result and a result without an ID token both throw ArgumentNullException.
         if (idToken == null)
         {
            throw new ArgumentNullException(nameof(authenticationResult));
         }

         // The token is only decoded here; its signature and lifetime are not checked.
         IEnumerable<Claim> claims = new JwtSecurityToken(idToken)
            ?.Claims;

         // Throws when the claim collection is null or empty.
         if (!claims?.Any() ?? true)
         {
            throw new ArgumentException("Empty claim collection.");
         }

         return claims;
      }
   }
}
