/*
 * Maps a report run status to a localized caption for display.
 */
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    internal static class ReportStatusExtensions
    {
        #region Public Methods

        public static string ToCaptionString(this ReportStatus status)
        {
            switch (status)
            {
                case ReportStatus.Started:
                    return StringResources.RunningCaption;
                case ReportStatus.Complete:
                    return StringResources.CompleteCaption;
                case ReportStatus.Error:
                // Error and FatalError share one caption, so the display does not tell the two
                // apart.
                case ReportStatus.FatalError:
                    return StringResources.ErrorCaption;
                case ReportStatus.Cancelled:
                    return StringResources.CancelledCaption;
                // Any status not listed, including values outside the named cases, shows the
                // never-run caption instead of failing.
                default:
                    return StringResources.NeverRunCaption;
            }
        }

        #endregion
    }
}
