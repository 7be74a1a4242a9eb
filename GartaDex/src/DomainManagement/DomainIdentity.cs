using System.Collections.Generic;
using System.Linq;

namespace GartaDex.DomainManagement
{
    /// <summary>
    /// A user or group found by a domain search. Active Directory results carry Domain and Name;
    /// Microsoft 365 results carry O365EmailAddress (users) or only the display name (groups).
    /// </summary>
    public class DomainIdentity
    {
        public DomainIdentityType Type { get; set; }

        public string Domain { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }

        public string EmailAddress { get; set; }

        public string O365EmailAddress { get; set; }

        public static DomainIdentity CreateFromOffice365User(string userPrincipalName, string displayName)
        {
            return new DomainIdentity { Type = DomainIdentityType.User, Name = userPrincipalName, FullName = displayName, EmailAddress = userPrincipalName, O365EmailAddress = userPrincipalName };
        }

        public static DomainIdentity CreateFromOffice365Group(string displayName)
        {
            return new DomainIdentity { Type = DomainIdentityType.Group, Name = displayName, FullName = displayName };
        }
    }

    /// <summary>
    /// One domain of an Active Directory forest with its child domains, shown as a tree node.
    /// </summary>
    public class ActiveDirectoryDomainTree
    {
        public ActiveDirectoryDomainTree(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public bool IsSelected { get; set; }

        public List<ActiveDirectoryDomainTree> Children { get; } = new List<ActiveDirectoryDomainTree>();

        /// <summary>
        /// This node followed by all nodes below it, depth first.
        /// </summary>
        public IEnumerable<ActiveDirectoryDomainTree> Descendants()
        {
            return new[] { this }.Concat(Children.SelectMany(c => c.Descendants()));
        }
    }
}
