using System;
using System.Linq;
using System.Security.Claims;
using GartaDex;
using GartaDex.Identity;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;

namespace Telrirex.Services
{
    /// <summary>
    /// Checks on principals, identities and assignment states that the services share.
    /// </summary>
    internal static class ModelExtensions
    {
        /// <summary>
        /// The principal carries the group claim DOMAIN\name (case-insensitive); a group without a
        /// domain matches its bare name.
        /// </summary>
        public static bool IsInGroup(this JetPrincipal principal, string name, string domain)
        {
            string group = string.IsNullOrEmpty(domain) ? name : domain + "\\" + name;
            return principal.FindAll(JetClaimTypes.Group).Any(c => string.Equals(c.Value, group, StringComparison.OrdinalIgnoreCase));
        }

        public static bool IsApproverOwner(this AssignmentState state)
        {
            return state.ApproverId > 0 && state.Owners.Any(o => o.Id == state.ApproverId);
        }

        public static bool IsContributorOwner(this AssignmentState state)
        {
            return state.ContributorId > 0 && state.Owners.Any(o => o.Id == state.ContributorId);
        }

        public static bool IsApproverContributor(this AssignmentState state)
        {
            return state.ApproverId > 0 && state.ApproverId == state.ContributorId;
        }
    }
}
