/*
 * Describes a platform user with profile, organisation, status and licenses, and derives the full
 * name, active state and designer status.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GartaDex
{
    public class PlatformUser
    {
        public int UserId { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string FullName { get { return FirstName + " " + LastName; } }

        public int OrganizationId { get; set; }
        public string OrganizationName { get; set; }
        public List<PlatformLicense> Licenses { get; set; }
        public string UserStatus { get; set; }
        public List<PlatformLicenseAssignment> LicenseAssignments { get; set; }
        public bool IsAdmin { get; set; }

        /// <summary>
        /// Active only when the status equals USERSTATUSACTIVE, ignoring case; a null status counts
        /// as inactive.
        /// </summary>
        public bool IsActive { get { return UserStatus != null && UserStatus.ToUpper() == "USERSTATUSACTIVE"; } }
        public bool IsDesigner
        {
            get
            {
                // A null license list means the user is not a designer; otherwise any license name
                // containing DESIGN, in any case, qualifies.
                if(Licenses != null)
                  return Licenses.Any(l => l.License.ToUpper().Contains("DESIGN"));

                return false;
            }
        }
    }
}
