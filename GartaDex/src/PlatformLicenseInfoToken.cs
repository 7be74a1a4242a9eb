/*
 * Collects an organisation's license summary: user names sorted into designer and viewer lists,
 * plus organisation and signed-in user details.
 */
using System.Collections.Generic;

namespace GartaDex
{
    public class PlatformLicenseInfoToken
    {
        public List<string> Designers { get; set; }
        public List<string> Viewers { get; set; }

        public string OrgName { get; set; }
        public string OrgId { get; set; }

        public string AuthenticatedUserEmail { get; set; }
        public bool SigninMethodFederated { get; set; }

        public PlatformLicenseInfoToken()
        {
            Designers = new List<string>();
            Viewers = new List<string>();
        }

        /// <summary>
        /// Matching is a case-insensitive substring search, so "Designer" counts; each user enters
        /// each list at most once, as first and last name joined by a space, and a license naming
        /// both roles adds the user to both.
        /// </summary>
        public void ProcessUser(string firstName, string lastName, List<string> licenses)
        {
            bool designAdded = false;
            bool viewerAdded = false;

            foreach (var license in licenses)
            {
                if (license.ToUpper().Contains("DESIGN") && !designAdded)
                {
                    designAdded = true;
                    Designers.Add(firstName + " " + lastName);
                }

                if (license.ToUpper().Contains("VIEWER") && !viewerAdded)
                {
                    viewerAdded = true;
                    Viewers.Add(firstName + " " + lastName);
                }
            }
        }
    }
}
