using System;
using System.Collections.Generic;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;

namespace GartaDex.DomainManagement
{
    /// <summary>
    /// Claims of an Active Directory user (Windows only). The login username is DOMAIN\name; the
    /// UPN, e-mail and full name come from the directory, empty when the user has none; group
    /// names are DOMAIN\group, as the accounts service stores groups.
    /// </summary>
    public class ActiveDirectoryClaimsResolver : IClaimsResolver
    {
        private readonly WindowsIdentity myWindowsIdentity;
        private readonly string myLoginUsername;
        private readonly Lazy<UserPrincipal> myUser;

        /// <summary>
        /// For a user who has just logged on: the groups come from the logon token.
        /// </summary>
        public ActiveDirectoryClaimsResolver(WindowsIdentity windowsIdentity)
            : this(windowsIdentity?.Name)
        {
            myWindowsIdentity = windowsIdentity;
        }

        /// <summary>
        /// For a user known by name only (DOMAIN\name): everything comes from the directory.
        /// </summary>
        public ActiveDirectoryClaimsResolver(string loginUsername)
        {
            if (string.IsNullOrEmpty(loginUsername)) throw new ArgumentNullException(nameof(loginUsername));

            myLoginUsername = loginUsername;
            myUser = new Lazy<UserPrincipal>(FindUser);
        }

        public string GetLoginUsername()
        {
            return myLoginUsername;
        }

        public string GetUpn()
        {
            return myUser.Value?.UserPrincipalName ?? string.Empty;
        }

        public string GetEmail()
        {
            return myUser.Value?.EmailAddress ?? string.Empty;
        }

        public string GetFullName()
        {
            return myUser.Value?.DisplayName ?? string.Empty;
        }

        public IEnumerable<string> GetGroupNames()
        {
            IEnumerable<IdentityReference> groups = myWindowsIdentity != null
                ? myWindowsIdentity.Groups
                : (IEnumerable<IdentityReference>)myUser.Value?.GetAuthorizationGroups().Select(g => g.Sid) ?? Enumerable.Empty<IdentityReference>();

            // Groups without an account name (such as logon SIDs) cannot be translated and are left out.
            var names = new List<string>();
            foreach (IdentityReference group in groups)
            {
                try
                {
                    names.Add(group.Translate(typeof(NTAccount)).Value);
                }
                catch (IdentityNotMappedException)
                {
                }
            }

            return names;
        }

        public Task<IEnumerable<string>> GetGroupNamesAsync()
        {
            return Task.Run(() => GetGroupNames());
        }

        private UserPrincipal FindUser()
        {
            int slashIndex = myLoginUsername.IndexOf('\\');
            string domain = slashIndex >= 0 ? myLoginUsername.Substring(0, slashIndex) : null;

            var context = new PrincipalContext(ContextType.Domain, domain);
            return UserPrincipal.FindByIdentity(context, IdentityType.SamAccountName, myLoginUsername);
        }
    }
}
