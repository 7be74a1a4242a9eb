using System;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;

namespace GartaDex
{
    static class PrincipalExtensions
    {
        /// <summary>
        /// Returns the part before the backslash of the DOMAIN\name account. Returns empty when
        /// there is no backslash or the SID cannot be translated.
        /// </summary>
        public static string GetDomain(this Principal principal)
        {
            try
            {
                var ntAccount = principal.Sid.Translate(typeof(NTAccount)).ToString();
                var index = ntAccount.IndexOf(@"\");
                return (index >= 0) ? ntAccount.Substring(0, index) : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }
    }
}
