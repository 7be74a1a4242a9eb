/*
 * Gives the localized caption for user and group identity types, and falls back to the enum name
 * for any other type.
 */
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Accounts.Models
{
  internal static class IdentityTypeExtensions
  {
    public static string ToCaptionString(this IdentityType type)
    {
      switch (type)
      {
        case IdentityType.User: return StringResources.UserCaption;
        case IdentityType.Group: return StringResources.GroupCaption;
        default: return type.ToString();
      }
    }
  }
}
