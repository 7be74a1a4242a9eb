/*
 * Declares reads of a user's login name, UPN, email, full name and group names, with groups also
 * available as a Task.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GartaDex.DomainManagement
{
    public interface IClaimsResolver
    {
        string GetLoginUsername();

        string GetUpn();

        string GetEmail();

        string GetFullName();

        IEnumerable<string> GetGroupNames();

        Task<IEnumerable<string>> GetGroupNamesAsync();
    }
}
