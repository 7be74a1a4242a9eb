/*
 * Declares directory lookups: forest domains, domain trees, the root domain, and identity searches
 * by text, by text within one domain, by email, or restricted to users or groups. As an
 * IDisposable, each instance is disposed after use.
 */
using GartaDex.DomainManagement;
using System;
using System.Collections.Generic;

namespace GartaDex.DomainManagement
{
    public interface IDomainSearcher : IDisposable
    {
        IReadOnlyList<string> GetDomainsInForest();

        List<ActiveDirectoryDomainTree> GetAdDomainTrees();

        string GetRootAdDomain();

        IList<DomainIdentity> Search(string search, string domain);

        IList<DomainIdentity> Search(string search);

        IList<DomainIdentity> SearchUserByEmail(string search);

        IList<DomainIdentity> SearchUsers(string search);

        IList<DomainIdentity> SearchGroups(string search);
    }
}
