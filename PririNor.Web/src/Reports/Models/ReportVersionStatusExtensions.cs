using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace PririNor.Web.Areas.Reports.Models
{
    /// <summary>
    ///     This class handles the transformation of strongly typed <see cref="ReportVersionStatus" /> into
    ///     strings.
    /// </summary>
    public static class ReportVersionStatusExtensions
    {
        #region Public Methods

        /// <summary>
        ///     Projects <see cref="ReportVersionStatus" /> into a display ready string.
        /// </summary>
        /// <param name="status">
        ///     The Status.
        /// </param>
        /// <returns>
        ///     A display ready <see cref="string" />.
        /// </returns>
        public static string ToCaptionString(this ReportVersionStatus status)
        {
            // Any status not listed below, including a value outside the enum, matches no case and
            // yields an empty string instead of throwing.
            var statusString = string.Empty;
            // Each known status maps to its own localized caption resource.
            switch (status)
            {
                case ReportVersionStatus.Uploaded:
                    statusString = StringResources.UploadedCaption;
                    break;
                case ReportVersionStatus.Processing:
                    statusString = StringResources.ProcessingCaption;
                    break;
                case ReportVersionStatus.Ready:
                    statusString = StringResources.ReadyCaption;
                    break;
                case ReportVersionStatus.Error:
                    statusString = StringResources.ErrorCaption;
                    break;
                case ReportVersionStatus.NameConflict:
                    statusString = StringResources.NameConflictCaption;
                    break;
            }

            return statusString;
        }

        #endregion
    }
}
