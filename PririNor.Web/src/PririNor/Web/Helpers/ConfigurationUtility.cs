using System.Web;

namespace PririNor.Web.Helpers
{
    /// <summary>
    /// The OneDrive refresh tokens of the signed-in user. They belong to the user, so they are kept
    /// with the user's session; null until a sign-in to OneDrive returned one.
    /// </summary>
    public static class ConfigurationUtility
    {
        public static string OneDriveRefreshToken
        {
            get { return HttpContext.Current.Session["OneDriveRefreshToken"] as string; }
            set { HttpContext.Current.Session["OneDriveRefreshToken"] = value; }
        }

        public static string OneDriveForBusinessRefreshToken
        {
            get { return HttpContext.Current.Session["OneDriveForBusinessRefreshToken"] as string; }
            set { HttpContext.Current.Session["OneDriveForBusinessRefreshToken"] = value; }
        }
    }
}
