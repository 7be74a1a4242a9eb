using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Framework.ViewModels
{
    /// <summary>
    /// The ViewModel for the PublishReport Name Conflict Modal Dialog.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class PublishReportNameConflictViewModel: ViewModelBase
    {
        /// <summary>
        /// The Type of Report Upload
        /// </summary>
        public ReportUploadType? ReportUploadType { get; set; }
        /// <summary>
        /// The CopyReport message
        /// </summary>
        public string CopyReportMessage { get; private set; }

        public PublishReportNameConflictViewModel(string suggestedName)
        {
            // The suggested name fills the resource's format placeholder; a null name is formatted
            // as an empty string.
            this.CopyReportMessage = string.Format(StringResources.CopyReportMessage, suggestedName);
        }
    }
}
