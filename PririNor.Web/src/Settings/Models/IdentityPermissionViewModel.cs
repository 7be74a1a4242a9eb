/*
 * Pairs a permission type with the identities holding it, and supplies a caption for a security
 * level. Reading the identities never yields null, so callers can enumerate them directly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using PririNor.Web.Areas.Accounts.Models;
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Settings.Models
{
    [Obfuscation(Exclude = true)]
    public class IdentityPermissionViewModel
    {
        #region Fields

        private IEnumerable<IdentityViewModel> myIdentities;

        #endregion

        #region Constructors and Destructors

        public IdentityPermissionViewModel() { }

        public IdentityPermissionViewModel(PermissionType type, IEnumerable<IdentityViewModel> identities)
        {
            Type = type;
            Identities = identities;
        }

        #endregion

        #region

        public PermissionType Type { get; set; }

        public IEnumerable<IdentityViewModel> Identities
        {
            // Creates and keeps an empty list when nothing was assigned, as after the
            // parameterless constructor or when null was passed in.
            get { return myIdentities ?? (myIdentities = new List<IdentityViewModel>()); }

            private set { myIdentities = value; }
        }

        #endregion
    }

    internal static class SecurityLevelExtensions
    {
        public static string ToCaptionString(this SecurityLevel securityLevel)
        {
            switch (securityLevel)
            {
                case SecurityLevel.Admin:
                    return StringResources.AdminCaption;
                // Every level other than Admin, including unnamed values, gets the user caption.
                default:
                    return StringResources.UserCaption;
            }
        }
    }
}
