namespace Telrirex.PlatformIntegration.Util
{
   using System;
   using System.Diagnostics.CodeAnalysis;

   /// <summary>
   /// Class Constants.
   /// </summary>
   [ExcludeFromCodeCoverage]
   internal static class Constants
   {
      /// <summary>
      /// The minimum platform timeout value
      /// </summary>
      public static TimeSpan MinPlatformTimeoutValue => TimeSpan.FromDays(1);

      /// <summary>
      /// The maximum platform timeout value
      /// </summary>
      public static TimeSpan MaxPlatformTimeoutValue => TimeSpan.FromDays(14);

      /// <summary>
      /// Contains platform UserPermissions required to assign license.
      /// </summary>
      internal static class PlatformUserPermissions
      {
         /// <summary>
         /// All user permissions.
         /// </summary>
         public static readonly string[] All = {
                "PermissionAddUser",
                "PermissionEditUser",
                "PermissionDeleteUser",
                "PermissionDeactivateUser",
                "PermissionReactivateUser",
                "PermissionAssignLicense",
                "PermissionUnassignLicense" };
      }
   }
}
