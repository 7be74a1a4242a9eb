/*
 * Binds the output file name and folder of the shared DataExportSettings to a configuration page,
 * fills defaults from the open workbook's path, and validates both fields. The setters write
 * straight through to ExportSettings, so the export reads the same values later. The indexer
 * returns error text per field and updates ValidationErrorText as a side effect. Error and
 * ValidatePage both read the same checks.
 */
using System;
using System.IO;
using Telrirex.Excel;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.WordExport.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class OutputViewModel : ConfigureWordPageViewModel
    {
        /// <summary>
        /// Has no backing field: the value lives in ExportSettings.FileName, which
        /// ValidateOutputPath later reads.
        /// </summary>
        public string DocumentName
        {
            get { return ExportSettings.FileName; }
            set
            {
                if (ExportSettings.FileName != value)
                {
                    ExportSettings.FileName = value;
                    OnPropertyChanged("DocumentName");
                }
            }
        }

        public string Location
        {
            get { return ExportSettings.ExportDirectory; }

            set
            {
                if (ExportSettings.ExportDirectory != value)
                {
                    ExportSettings.ExportDirectory = value;
                    OnPropertyChanged("Location");
                }
            }
        }

        public bool IsValidLocation
        {
            get { return Directory.Exists(Location); }
        }

        public OutputViewModel(DataExportSettings exportSettings)
            : base(StringResources.OutputCaption, String.Empty, StringResources.ExportToWordConfigurationOutputSubHeader, exportSettings)
        {
            // Defaults only fill blank settings. Example: a report at C:\Reports\Q1.xlsx gives the
            // name "Q1" and the folder C:\Reports. A report name with no folder falls back to the
            // user's documents folder.
            if (String.IsNullOrWhiteSpace(ExportSettings.FileName))
            {
                ExportSettings.FileName = Path.GetFileNameWithoutExtension(ExcelContext.Instance.ReportName);
            }

            if (String.IsNullOrWhiteSpace(ExportSettings.ExportDirectory))
            {
                string reportDirectory = Path.GetDirectoryName(ExcelContext.Instance.ReportName);
                ExportSettings.ExportDirectory = String.IsNullOrWhiteSpace(reportDirectory) ? Environment.GetFolderPath(Environment.SpecialFolder.Personal) : reportDirectory;
            }
        }

        public override void ValidatePage()
        {
            // Sets the generic message when either field is invalid; the empty property name tells
            // bindings that every property changed, so the indexer runs again for each field.
            ValidationErrorText = !IsValidDocumentName || !IsValidLocation ? StringResources.NavigationPageGenericValidationErrorMessage : null;
            OnPropertyChanged(String.Empty);
        }

        public override string Error
        {
            get
            {
                // Both fields are read first because each indexer call also rewrites
                // ValidationErrorText. When both are valid the result is a single space, and
                // ValidationErrorText is cleared.
                string myDocumentName = this["DocumentName"];
                string myLocation = this["Location"];
                if (String.IsNullOrEmpty(myDocumentName) && String.IsNullOrEmpty(myLocation))
                {
                    ValidationErrorText = String.Empty;
                }
                return myDocumentName + " " + myLocation;
            }
        }

        /// <summary>
        /// A case clears ValidationErrorText only when the other field is valid too, so fixing one
        /// field while the other is still wrong keeps the page message. "Name" returns the generic
        /// message only while validation styling is on, and unknown or null names give an empty
        /// string.
        /// </summary>
        public override string this[string propertyName]
        {
            get
            {
                switch (propertyName ?? string.Empty)
                {
                    case "DocumentName":
                        if (!IsValidDocumentName)
                        {
                            ValidationErrorText = StringResources.NavigationPageGenericValidationErrorMessage;
                            return String.IsNullOrEmpty(DocumentName) ? StringResources.MissingFileNameMessage : StringResources.InvalidFileNameMessage;
                        }

                        if (IsValidLocation)
                        {
                            ValidationErrorText = String.Empty;
                        }

                        return String.Empty;

                    case "Location":

                        if (!IsValidLocation)
                        {
                            ValidationErrorText = StringResources.NavigationPageGenericValidationErrorMessage;
                            return String.Format(StringResources.InvalidOutputLocationPathMessage, Location);
                        }

                        if (IsValidDocumentName)
                        {
                            ValidationErrorText = String.Empty;
                        }

                        return String.Empty;

                    case "Name":
                        if (!IsValidDocumentName || !IsValidLocation)
                        {
                            if (IsValidationStylingEnabled)
                            {
                                return StringResources.NavigationPageGenericValidationErrorMessage;
                            }
                        }

                        return String.Empty;

                    default:
                        return String.Empty;
                }
            }
        }
    }
}
