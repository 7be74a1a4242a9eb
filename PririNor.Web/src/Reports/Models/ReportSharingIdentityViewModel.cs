/*
 * Builds a display row for one identity a report is shared with, from a ReportSharingIdentity
 * passed as dynamic. The parameterless constructor leaves every property at its default.
 */
using System;
using System.Reflection;
using PririNor.Web.Areas.Accounts.Models;
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    [Obfuscation(Exclude = true)]
    public class ReportSharingIdentityViewModel
    {
        public long? Id { get; set; }
        public IdentityType Type { get; set; }
        public string TypeCaption { get; set; }
        public string Name { get; private set; }

        public bool HasDataSourcePermissions { get; private set; }
        public bool IsOwner { get; private set; }
        /// <summary>
        /// The dynamic constructor never sets this, so it stays at its default unless assigned
        /// afterwards.
        /// </summary>
        public SharedCollectionStatus SharedStatus { get; set; }

        public ReportSharingIdentityViewModel()
        {
        }

        public ReportSharingIdentityViewModel(dynamic identity)
        {
            if (identity == null)
            {
                throw new ArgumentNullException("identity");
            }
            var reportSharingIdentity = identity as ReportSharingIdentity;
            if (reportSharingIdentity == null)
            {
                throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(ReportSharingIdentity), identity.GetType()));
            }

            Id = reportSharingIdentity.Identity.Id;
            Type = reportSharingIdentity.Identity.Type;
            // For the owner, the owner caption replaces the identity type caption; Type still
            // holds the real identity type.
            TypeCaption = reportSharingIdentity.IsOwner ? StringResources.OwnerCaption : reportSharingIdentity.Identity.Type.ToCaptionString();
            // FullName is shown when it has visible text; a null, empty or whitespace full name
            // falls back to the identity's Name.
            Name = string.IsNullOrWhiteSpace(reportSharingIdentity.Identity.FullName) ? reportSharingIdentity.Identity.Name : reportSharingIdentity.Identity.FullName;
            HasDataSourcePermissions = reportSharingIdentity.HasDataSourcePermissions;
            IsOwner = reportSharingIdentity.IsOwner;
        }
    }
}
