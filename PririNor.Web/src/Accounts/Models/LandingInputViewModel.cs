/*
 * Form fields posted to the landing action after sign-in.
 */
using System.Reflection;

namespace PririNor.Web.Areas.Accounts.Models
{
  [Obfuscation(Exclude = true)]
  public class LandingInputViewModel
  {
    public string RedirectUri { get; set; }
    public int? TimeZoneOffset { get; set; }
  }
}
