/*
 * Turns a stored ExceptionInfo into a display message, giving an empty string for null so callers
 * need no null check.
 */
using Newtonsoft.Json;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    internal static class ExceptionInfoExtensions
    {
        #region Public Methods

        public static string GetExceptionMessage(this ExceptionInfo info)
        {
            return info == null ? string.Empty : info.Deserialize().GetJetErrorMessage();
        }

        #endregion
    }
}
