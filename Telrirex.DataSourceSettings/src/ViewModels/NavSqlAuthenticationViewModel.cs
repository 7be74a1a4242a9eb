/*
 * Builds the authentication page for a NAV SQL data source, with three separate selections: the
 * authentication type, the authentication type used for multitenant databases, and the user role
 * type. Each selection has a fixed list of entries and a setting view model holding the entry that
 * matches the corresponding info setting, and both are created on first read and cached. Each
 * setting's ValueChanging handler writes the chosen entry's enum into its own info setting, so the
 * three choices never overwrite each other. IsMultitenant is computed from the data source type
 * each time it is read. The constructor must assign Info first, because every getter reads it.
 */
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

namespace Telrirex.DataSourceSettings.ViewModels
{
   //
   //********************************************************************
   /// <summary>
   /// Represents a NAV data source authentication settings view model.
   /// </summary>
   //********************************************************************
   //
   [Obfuscation(Exclude = true)]
   internal class NavSqlAuthenticationViewModel : PageViewModel
   {
      //
      //********************************************************************
      /// <summary>
      /// Gets the available authentication types.
      /// </summary>
      //********************************************************************
      //
      public ObservableCollection<NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType>> AuthenticationTypes
      //********************************************************************
      {
         // Cached after the first read, so CurrentAuthenticationType's getter picks its entry from
         // the same instances that bindings see.
         get
         {
            if (myAuthenticationTypes == null)
            {
               // Only the Other user entry is created with the flag set to true, matching the
               // other authentication lists.
               myAuthenticationTypes = new ObservableCollection<NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType>>
               {
                  new NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType>(Info,
                     StringResources.WindowsAuthenticationCurrentUserCaption, NavSqlAuthenticationType.WindowsCurrentUser, false),
                  new NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType>(Info,
                     StringResources.WindowsAuthenticationOtherUserCaption, NavSqlAuthenticationType.WindowsOtherUser, true),
                  new NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType>(Info,
                     StringResources.SqlServerAuthenticationCaption, NavSqlAuthenticationType.SqlServer, false),
               };
            }
            return myAuthenticationTypes;
         }
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets the authentication type setting for multitenant databases.
      /// </summary>
      //********************************************************************
      //
      public ObservableCollection<NavSqlMultitenantAuthenticationTypeViewModel> MultitenantAuthenticationTypes
      //********************************************************************
      {
         // Built from the same Info as AuthenticationTypes, but its entries are separate objects,
         // so a selection in one list is never a selection in the other.
         get
         {
            if (myMultitenantAuthenticationTypes == null)
            {
               // This list has the same three types as AuthenticationTypes but uses the
               // multitenant view model, which is bound to MultitenantAppAuthenticationType.
               myMultitenantAuthenticationTypes = new ObservableCollection<NavSqlMultitenantAuthenticationTypeViewModel>
               {
                  new NavSqlMultitenantAuthenticationTypeViewModel(Info,
                     StringResources.WindowsAuthenticationCurrentUserCaption, NavSqlAuthenticationType.WindowsCurrentUser, false),
                  new NavSqlMultitenantAuthenticationTypeViewModel(Info,
                     StringResources.WindowsAuthenticationOtherUserCaption, NavSqlAuthenticationType.WindowsOtherUser, true),
                  new NavSqlMultitenantAuthenticationTypeViewModel(Info,
                     StringResources.SqlServerAuthenticationCaption, NavSqlAuthenticationType.SqlServer, false),
               };
            }
            return myMultitenantAuthenticationTypes;
         }
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets the user role types: the current user or a specified user.
      /// </summary>
      //********************************************************************
      //
      public ObservableCollection<NavSqlUserRoleTypeViewModel> UserRoleTypes
      //********************************************************************
      {
         // Two entries and no boolean flag, unlike the authentication lists. Role types use their
         // own enum, NavSqlUserRoleType, which is stored in Info.UserRoleType.
         get
         {
            if (myUserRoleTypes == null)
            {
               myUserRoleTypes = new ObservableCollection<NavSqlUserRoleTypeViewModel>
               {
                  new NavSqlUserRoleTypeViewModel(Info,
                     StringResources.WindowsAuthenticationCurrentUserCaption, NavSqlUserRoleType.WindowsCurrentUser),
                  new NavSqlUserRoleTypeViewModel(Info,
                     StringResources.NavWebServiceAuthenticationType_NavUserPassword, NavSqlUserRoleType.NavUser),
               };
            }
            return myUserRoleTypes;
         }
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets the authentication type setting.
      /// </summary>
      //********************************************************************
      //
      public SettingViewModel<NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType>> CurrentAuthenticationType
      //********************************************************************
      {
         get
         {
            // The setting is built only while the field is null, so the handler is attached once.
            // First throws InvalidOperationException if Info.AuthenticationType.Value is not one
            // of the three listed types.
            if (myCurrentAuthenticationType == null)
            {
               myCurrentAuthenticationType = new SettingViewModel<NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType>>
               {
                  Value = AuthenticationTypes.First(a => a.AuthenticationType == Info.AuthenticationType.Value),
                  IsShared = Info.AuthenticationType.Scope == SettingScope.Shared
               };
               // Copies only the enum of the incoming entry; for example, choosing the SQL Server
               // entry sets Info.AuthenticationType.Value to SqlServer. The multitenant and role
               // settings are left untouched.
               myCurrentAuthenticationType.ValueChanging += (sender, e) =>
               {
                  Info.AuthenticationType.Value = e.Value.AuthenticationType;
               };
            }
            return myCurrentAuthenticationType;
         }
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets the multitenant authentication type setting.
      /// </summary>
      //********************************************************************
      //
      public SettingViewModel<NavSqlMultitenantAuthenticationTypeViewModel> CurrentMultitenantAuthenticationType
      //********************************************************************
      {
         get
         {
            // Reads Info.MultitenantAppAuthenticationType, not Info.AuthenticationType, so the two
            // selections can hold different types. A stored value outside the three listed types
            // makes First throw.
            if (myCurrentMultitenantAuthenticationType == null)
            {
               myCurrentMultitenantAuthenticationType = new SettingViewModel<NavSqlMultitenantAuthenticationTypeViewModel>
               {
                  Value = MultitenantAuthenticationTypes.First(a => a.AuthenticationType == Info.MultitenantAppAuthenticationType.Value),
                  IsShared = Info.MultitenantAppAuthenticationType.Scope == SettingScope.Shared
               };
               // Writes back to MultitenantAppAuthenticationType only, never to the plain
               // authentication type.
               myCurrentMultitenantAuthenticationType.ValueChanging += (sender, e) =>
               {
                  Info.MultitenantAppAuthenticationType.Value = e.Value.AuthenticationType;
               };
            }
            return myCurrentMultitenantAuthenticationType;
         }
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets the user role type setting.
      /// </summary>
      //********************************************************************
      //
      public SettingViewModel<NavSqlUserRoleTypeViewModel> CurrentUserRoleType
      //********************************************************************
      {
         get
         {
            // Matches on UserRoleType instead of AuthenticationType. A stored role other than
            // WindowsCurrentUser or NavUser makes First throw InvalidOperationException.
            if (myCurrentUserRoleType == null)
            {
               myCurrentUserRoleType = new SettingViewModel<NavSqlUserRoleTypeViewModel>
               {
                  Value = UserRoleTypes.First(a => a.UserRoleType == Info.UserRoleType.Value),
                  IsShared = Info.UserRoleType.Scope == SettingScope.Shared
               };
               // Copies the chosen role; for example, the NAV user entry sets
               // Info.UserRoleType.Value to NavUser.
               myCurrentUserRoleType.ValueChanging += (sender, e) =>
               {
                  Info.UserRoleType.Value = e.Value.UserRoleType;
               };
            }
            return myCurrentUserRoleType;
         }
      }

      //
      //********************************************************************
      /// <summary>
      /// Gets if the data source is multitenant.
      /// </summary>
      //********************************************************************
      //
      public bool IsMultitenant
      //********************************************************************
      {
         // Reads Type through the DataSourceInfo view of Info and is recomputed on every read
         // instead of being cached like the other properties. For example,
         // BusinessCentralSqlMultitenant fails the first comparison, passes the second and gives
         // true.
         get
         {
            // Only these two types count as multitenant; any other NAV SQL type gives false.
            return (((DataSourceInfo)Info).Type == DataSourceType.NavisionSqlMultitenant ||
                    ((DataSourceInfo)Info).Type == DataSourceType.BusinessCentralSqlMultitenant);
         }
      }

      //
      //********************************************************************
      private NavSqlDataSourceInfo Info
      //********************************************************************
      {
         // Assigned only in the constructor, before any lazy getter runs; all six lazy members
         // build from it.
         get;
         set;
      }

      //
      //********************************************************************
      public NavSqlAuthenticationViewModel(
         NavSqlDataSourceInfo info)
         : base(StringResources.AuthenticationHeader, StringResources.AuthenticationCaption)
      //********************************************************************
      {
         // Info must be set before the three assignments below, because each of them first calls a
         // getter that reads it.
         Info = info;
         // Each getter creates its setting before the assignment, and every assignment goes
         // through ValueChanging, so it writes the matched value back to the info.
         CurrentAuthenticationType.Value = AuthenticationTypes.FirstOrDefault(a => (SettingValue<NavSqlAuthenticationType>)a.AuthenticationType == Info.AuthenticationType);
         // FirstOrDefault cannot return null here, because the getter has just used First with the
         // same match, which would already have thrown.
         CurrentMultitenantAuthenticationType.Value = MultitenantAuthenticationTypes.FirstOrDefault(
            a => (SettingValue<NavSqlAuthenticationType>)a.AuthenticationType == Info.MultitenantAppAuthenticationType);
         // Set last; the three assignments are independent of each other because each setting
         // writes to a different info setting.
         CurrentUserRoleType.Value = UserRoleTypes.FirstOrDefault(
            a => (SettingValue<NavSqlUserRoleType>)a.UserRoleType == Info.UserRoleType);
      }

      //
      //********************************************************************
      /// <summary>
      /// Shared list of authentication types for this data source.
      /// </summary>
      //********************************************************************
      //
      private ObservableCollection<NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType>> myAuthenticationTypes;
      /// <summary>
      /// Each of these fields stays null until its property is first read and is never reset, so
      /// each list and setting is built at most once per view model.
      /// </summary>
      private ObservableCollection<NavSqlMultitenantAuthenticationTypeViewModel> myMultitenantAuthenticationTypes;
      private ObservableCollection<NavSqlUserRoleTypeViewModel> myUserRoleTypes;
      /// <summary>
      /// These three setting fields hold the only instances whose ValueChanging handlers write back
      /// to Info.
      /// </summary>
      private SettingViewModel<NavRtcAuthenticationTypeViewModel<NavSqlAuthenticationType>> myCurrentAuthenticationType;
      private SettingViewModel<NavSqlMultitenantAuthenticationTypeViewModel> myCurrentMultitenantAuthenticationType;
      private SettingViewModel<NavSqlUserRoleTypeViewModel> myCurrentUserRoleType;
   }
}
