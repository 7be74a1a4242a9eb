/*
 * Adapts an account-service user model to the claims resolver contract for users who sign in with
 * the Jet login type. It copies the login username, email and full name once at construction, and
 * it reports no UPN and no groups.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GartaDex;
using GartaDex.DomainManagement;
using BelviDor.Accounts.Shared;

namespace Telrirex.IdentityServer.DomainManagement
{
    internal class JetAccountClaimsResolver : IClaimsResolver
    {
        private readonly string myLoginUsername;
        private readonly string myEmail;
        private readonly string myFullName;

        public JetAccountClaimsResolver(UserModel userModel)
        {
            if (userModel == null) throw new ArgumentNullException(nameof(userModel));
            if (userModel.Logins == null) throw new ArgumentNullException(nameof(userModel.Logins));
            if (userModel.Profile == null) throw new ArgumentNullException(nameof(userModel.Profile));
            // Matches on the string that ToDataMemberString gives for Jet ("Jet"). A user may have
            // several logins, but one of them must be of that type or construction fails.
            var jetLogin = userModel.Logins.FirstOrDefault(l => l.AuthenticationType == ServiceAuthenticationType.Jet.ToDataMemberString());
            if (jetLogin == null) throw new InvalidOperationException("User does not have a jet login.");

            myLoginUsername = jetLogin.Username;
            myEmail = userModel.Profile.EmailAddress;
            myFullName = userModel.Profile.FullName;
        }

        public string GetLoginUsername()
        {
            return myLoginUsername;
        }

        public string GetUpn()
        {
            return String.Empty;
        }

        public string GetEmail()
        {
            // Null profile fields come back as empty strings, so callers never get null from this
            // getter or from GetFullName.
            return myEmail ?? String.Empty;
        }

        public string GetFullName()
        {
            return myFullName ?? String.Empty;
        }

        public IEnumerable<string> GetGroupNames()
        {
            return Array.Empty<string>();
        }

        /// <summary>
        /// This method has no await, so the returned task is already complete and holds the same
        /// empty result as GetGroupNames.
        /// </summary>
        public async Task<IEnumerable<string>> GetGroupNamesAsync()
        {
            return Array.Empty<string>();
        }
    }
}
