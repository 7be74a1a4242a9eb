/*
 * Holds the view-side copy of a back-end Identity, built once from the service object and then
 * read by views and the session. The constructor copies fields and derives display values and
 * permission flags. It reads SessionWrapper.IdentityProvider, so that must be set first.
 * IsCurrentUser and Username compare against SessionWrapper.CurrentUser each time they are read.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using PririNor.Web.Helpers;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using System.Collections.Generic;
using static GartaDex.Resources.StringResources;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Accounts.Models
{
  [Obfuscation(Exclude = true)]
  public class IdentityViewModel
  {
    public long Id { get; set; }
    public Guid Uuid { get; set; }
    public string Name { get; set; }
    public string Domain { get; set; }
    public string FullName { get; set; }
    public string UserInitials { get; set; }
    [DataType(DataType.EmailAddress)]
    [EmailAddress]
    public string EmailAddress { get; set; }

    public SecurityLevel SecurityLevel { get; set; }
    public string SecurityLevelCaption { get; set; }

    public IdentityType Type { get; set; }
    public string TypeCaption { get; set; }

    public bool CanCreateDataSources { get; set; }
    /// <summary>
    /// Needs SessionWrapper.CurrentUser to be set. A group is never the current user, even when the
    /// ids match.
    /// </summary>
    public bool IsCurrentUser => SessionWrapper.CurrentUser.Id == Id && Type == IdentityType.User;

    
    public string DomainId { get; set; }

    public bool IsLocal { get; set; }

    public bool? CeipOptIn { get; set; }
    public Guid CeipUserId { get; set; }

    public Collection<PermissionType> Permissions { get; set; }

    public IdentityViewModel()
    { }

    /// <summary>
    /// Takes a dynamic argument but accepts only an Identity: null throws ArgumentNullException,
    /// and any other type throws ArgumentException naming both types.
    /// </summary>
    public IdentityViewModel(dynamic identity)
    {
      if (identity == null)
        throw new ArgumentNullException(nameof(identity));
      
      if (identity is Identity ident)
      {
        Id = ident.Id ?? 0;
        Uuid = ident.Uuid;
        // For aad sign-ins the Office 365 address becomes the name when present, otherwise the
        // plain name is used.
        if (SessionWrapper.IdentityProvider.Equals("aad", StringComparison.InvariantCultureIgnoreCase))
        {
          Name = ident.O365EmailAddress ?? ident.Name;
        } else
        {
          Name = ident.Name;
        }
        Domain = ident.Domain;
        EmailAddress = ident.EmailAddress;
        // A blank full name falls back to Name, so initials come from the name when no full name
        // exists.
        FullName = string.IsNullOrWhiteSpace(ident.FullName) ? Name : ident.FullName;
        UserInitials = FullName.ToInitials();
        CanCreateDataSources = ident.CanCreateDataSources;
        Type = ident.Type;
        TypeCaption = Type.ToCaptionString();
        SecurityLevel = ident.SecurityLevel;
        DomainId = ident.DomainId;
        O365Email = ident.O365EmailAddress;
        SecurityLevelCaption = ident.SecurityLevel == SecurityLevel.Admin
          ? StringResources.AdminCaption
          : StringResources.UserCaption;
        // Only users carry analytics settings; for groups CeipOptIn stays null and CeipUserId
        // stays Guid.Empty.
        if (Type == IdentityType.User)
        {
          CeipOptIn = ident.CeipOptIn;
          CeipUserId = ident.CeipUserId;
        }
        IsAdmin = SecurityLevel == SecurityLevel.Admin;
        Permissions = ident.WebPermissions;
        HasReportChangeOwnerPermission = ident.HasWebPermission(PermissionType.ReportChangeOwner);
        HasFolderAdminPermission = ident.HasWebPermission(PermissionType.FolderAdmin);
        HasBudgetOwnerPermission = ident.HasWebPermission(PermissionType.EditBudgets);
        CanViewAllReports = ident.CanViewAllReports();

        IsBudgetUser = ((Identity)ident).IsBudgetUser;
        HasBudgetingRole = ((Identity)ident).HasBudgetingRole;

        // Budget access comes either from the EditBudgets permission or from being a budget user.
        HasBudgetAccessPermission = HasBudgetOwnerPermission || IsBudgetUser; 
      } else { throw new ArgumentException(string.Format("Expected a {0}, received a {1} instead.", typeof(Identity), identity.GetType())); }
    }

    public bool IsAdmin { get; }
    public bool HasReportChangeOwnerPermission { get; set; }
    public bool HasFolderAdminPermission { get; set; }

    public bool HasBudgetOwnerPermission { get; set; }
    public bool HasBudgetAccessPermission { get; }
    public bool CanViewAllReports { get; }

    /// <summary>
    /// Empty unless this is the signed-in user and the session has a user name.
    /// </summary>
    public string Username => (IsCurrentUser && SessionWrapper.UserName != null) ? SessionWrapper.UserName : string.Empty;

    public bool IsBudgetUser { get; }

    public bool HasBudgetingRole { get; }
    public string O365Email { get; set; }

    public Dictionary<string, DataSourcePermission> DataSourcePermissions { get; set; }
  }

  public class DataSourcePermission
  {
    public long Id { get; set; }
    public bool CanUseDataSource { get; set; }
  }
}
