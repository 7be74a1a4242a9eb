/*
 * Searches Active Directory over LDAP and maps each hit to a DomainIdentity. Each search joins an
 * object-type filter with a name filter built from the escaped text, and runs it under the given
 * domain or else under the forest's root domain. Find turns each result's SID into the domain and
 * account name. The forest members open the current Forest and dispose it after each call.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Linq;
using System.Security.Principal;
using System.Text;

namespace GartaDex.DomainManagement
{
    /// <summary>
    /// Searches the Active Directory forest of this machine for users and groups (Windows only).
    /// Names are matched by prefix on account name, display name and e-mail; each result carries
    /// its NetBIOS domain and account name.
    /// </summary>
    public class JetActiveDirectorySearcher : IDomainSearcher
    {
        /// <summary>
        /// Matches user accounts: the person category together with the user class.
        /// </summary>
        private const string UserFilter = "(&(objectCategory=person)(objectClass=user))";
        private const string GroupFilter = "(objectCategory=group)";

        public IReadOnlyList<string> GetDomainsInForest()
        {
            using (var forest = Forest.GetCurrentForest())
            {
                // ToList runs inside the using block, so the names are read before the forest is
                // disposed.
                return forest.Domains.Cast<Domain>().Select(d => d.Name).ToList();
            }
        }

        public List<ActiveDirectoryDomainTree> GetAdDomainTrees()
        {
            using (var forest = Forest.GetCurrentForest())
            {
                // Domains without a parent are the roots of the forest's trees; ToTree fills in
                // the children of each.
                return forest.Domains.Cast<Domain>()
                    .Where(d => d.Parent == null)
                    .Select(ToTree)
                    .ToList();
            }
        }

        public string GetRootAdDomain()
        {
            using (var forest = Forest.GetCurrentForest())
            {
                return forest.RootDomain.Name;
            }
        }

        public IList<DomainIdentity> Search(string search, string domain)
        {
            return Find(domain, $"(|{UserFilter}{GroupFilter})", NameFilter(search));
        }

        public IList<DomainIdentity> Search(string search)
        {
            return Search(search, GetRootAdDomain());
        }

        public IList<DomainIdentity> SearchUserByEmail(string search)
        {
            // An exact match on mail: the text is escaped but gets no trailing wildcard.
            return Find(GetRootAdDomain(), UserFilter, $"(mail={Escape(search)})");
        }

        public IList<DomainIdentity> SearchUsers(string search)
        {
            return Find(GetRootAdDomain(), UserFilter, NameFilter(search));
        }

        public IList<DomainIdentity> SearchGroups(string search)
        {
            return Find(GetRootAdDomain(), GroupFilter, NameFilter(search));
        }

        public void Dispose()
        {
        }

        private static ActiveDirectoryDomainTree ToTree(Domain domain)
        {
            var tree = new ActiveDirectoryDomainTree(domain.Name);
            // Recurses through the child domains, so each tree keeps the full depth of the
            // hierarchy.
            tree.Children.AddRange(domain.Children.Cast<Domain>().Select(ToTree));
            return tree;
        }

        private static string NameFilter(string search)
        {
            // An empty text is refused, since it would turn each clause into a bare presence test
            // such as (mail=*).
            if (string.IsNullOrEmpty(search)) throw new ArgumentNullException(nameof(search));

            string text = Escape(search);
            // For the text jo this is (|(sAMAccountName=jo*)(displayName=jo*)(mail=jo*)).
            return $"(|(sAMAccountName={text}*)(displayName={text}*)(mail={text}*))";
        }

        /// <summary>
        /// Escapes the characters that have a meaning in an LDAP filter (RFC 4515).
        /// </summary>
        private static string Escape(string text)
        {
            var escaped = new StringBuilder();
            foreach (char c in text)
            {
                // Each special character becomes a backslash and two hex digits: a*b becomes
                // a\2ab, and ( becomes \28.
                escaped.Append(c == '\\' || c == '*' || c == '(' || c == ')' || c == '\0' ? $"\\{(int)c:x2}" : c.ToString());
            }

            return escaped.ToString();
        }

        private static IList<DomainIdentity> Find(string domain, string typeFilter, string nameFilter)
        {
            // The filter sent is (&type name), and only the four attributes read below are loaded.
            using (var root = new DirectoryEntry("LDAP://" + domain))
            using (var searcher = new DirectorySearcher(root, $"(&{typeFilter}{nameFilter})", new[] { "objectSid", "objectCategory", "displayName", "mail" }))
            using (SearchResultCollection results = searcher.FindAll())
            {
                var identities = new List<DomainIdentity>();
                foreach (SearchResult result in results)
                {
                    // DOMAIN\name, with the NetBIOS domain the accounts service stores.
                    var sid = new SecurityIdentifier((byte[])result.Properties["objectSid"][0], 0);
                    // For example CORP\sales splits into CORP and sales; a name with no backslash
                    // puts the same text in both Domain and Name.
                    string[] account = sid.Translate(typeof(NTAccount)).Value.Split('\\');
                    // objectCategory holds a distinguished name; one starting with CN=Group marks
                    // a group, and any other value a user.
                    bool isGroup = ((string)result.Properties["objectCategory"][0]).StartsWith("CN=Group", StringComparison.OrdinalIgnoreCase);

                    identities.Add(new DomainIdentity
                    {
                        Type = isGroup ? DomainIdentityType.Group : DomainIdentityType.User,
                        Domain = account[0],
                        Name = account[account.Length - 1],
                        FullName = result.Properties["displayName"].Count > 0 ? (string)result.Properties["displayName"][0] : null,
                        EmailAddress = result.Properties["mail"].Count > 0 ? (string)result.Properties["mail"][0] : null
                    });
                }

                return identities;
            }
        }
    }
}
