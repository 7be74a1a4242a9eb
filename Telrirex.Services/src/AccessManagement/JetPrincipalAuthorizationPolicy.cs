using System.Collections.Generic;
using System.IdentityModel.Claims;
using System.IdentityModel.Policy;
using System.Security.Claims;
using System.Security.Principal;
using System.ServiceModel;

namespace Telrirex.Services.AccessManagement
{
    /// <summary>
    /// Represents the authorization policy used for claims when using <see cref="JetAuthorizationManager"/>
    /// </summary>
    internal class JetPrincipalAuthorizationPolicy : IAuthorizationPolicy
    {
        /// <summary>
        /// The name of the property on <see cref="OperationContext"/> that the <see cref="IPrincipal"/> will be set on.
        /// </summary>
        public const string JetPrincipalName = @"JetPrincipal";

        /// <summary>
        /// The <see cref="ClaimSet"/> issuer for this policy implementation.
        /// </summary>
        public ClaimSet Issuer { get; } = ClaimSet.System;

        /// <summary>
        /// The Id for this <see cref="JetPrincipalAuthorizationPolicy"/>
        /// </summary>
        public string Id { get; } = @"{08B45155-E936-490F-AB3B-3E744C249124}";

        /// <summary>
        /// Evaluates the current policy and determines what the service should do with the associated authorization.
        /// </summary>
        /// <param name="evaluationContext">The <see cref="EvaluationContext"/> to determine the authorization information from</param>
        /// <param name="state">The state that should be transferred to the next assertion stage.</param>
        /// <returns>True if a principal was found on the incoming message, otherwise false.</returns>
        public bool Evaluate(EvaluationContext evaluationContext, ref object state)
        {
            // The principal must already be in the incoming message properties under
            // JetPrincipalName when WCF evaluates this policy. Returning false leaves the policy
            // open for re-evaluation if other policies add claims.
            if(OperationContext.Current.IncomingMessageProperties.TryGetValue(JetPrincipalName, out var principalObject))
            {
                var principal = principalObject as ClaimsPrincipal;

                this.SetupIdentity(evaluationContext, principal);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets the identity/principal set on the evaluation context.
        /// </summary>
        /// <param name="evaluationContext">The <see cref="EvaluationContext"/> to set up the identity for.</param>
        /// <param name="principal">The <see cref="IPrincipal"/> to set up on the evaluation context.</param>
        private void SetupIdentity(EvaluationContext evaluationContext, IPrincipal principal)
        {
            // CheckAccessCore in JetAuthorizationManager reads this same "Principal" key.
            evaluationContext.Properties["Principal"] = principal;

            // Another policy may have created the "Identities" list already. It is reused so
            // earlier identities are kept and this one is appended.
            if(!evaluationContext.Properties.TryGetValue("Identities", out var identitiesObject))
            {
                identitiesObject = new List<IIdentity>(1);
                evaluationContext.Properties.Add("Identities", identitiesObject);
            }

            // If an existing "Identities" value is not an IList<IIdentity>, no identity is added,
            // but "Principal" stays set.
            if(identitiesObject is IList<IIdentity> identityList)
            {
                identityList.Add(principal.Identity);
            }
        }
    }
}
