using System.IO;

namespace Telrirex.WordExport.ViewModels {
    /// <summary>
    /// What the export pages share besides the page state: a notice shown on the page, whether
    /// validation failed, and whether the document name can be a file name.
    /// </summary>
    internal partial class ConfigureWordPageViewModel {
        private string myErrorText;

        /// <summary>
        /// A notice for the page (no charts, names created on save); it does not fail the page.
        /// </summary>
        public string ErrorText {
            get => myErrorText;
            set {
                if (myErrorText != value) {
                    myErrorText = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool HasValidationError => !string.IsNullOrEmpty(ValidationErrorText);

        /// <summary>
        /// Not blank and without characters a file name cannot hold.
        /// </summary>
        public bool IsValidDocumentName =>
            !string.IsNullOrWhiteSpace(ExportSettings.FileName) && ExportSettings.FileName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
    }
}
