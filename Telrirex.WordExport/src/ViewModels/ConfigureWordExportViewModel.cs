/*
 * Drives a four-page Word export configuration over one settings object loaded from the current
 * report and handed to every page, so all pages read and edit the same instance. Save first
 * validates the ranges page and then the output page. Only if both pass does it copy the named
 * cell references and chart choices back into the settings. It then adds any missing names to the
 * workbook, marks the settings saved and writes them back to the report.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using TalbeTia.UI;
using TalbeTia.UI.ViewModels;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Framework;
using GartaDex;

namespace Telrirex.WordExport.ViewModels {
    [Obfuscation(Exclude = true)]
    internal class ConfigureWordExportViewModel : ViewModelBase {
        public ObservableCollection<PageViewModel> Pages =>
            myPages ?? (myPages = new ObservableCollection<PageViewModel>());

        public PageViewModel CurrentPage {
            get => myCurrentPage;
            set {
                if (myCurrentPage != value) {
                    myCurrentPage = value;

                    // IsRangesPageActive is derived from CurrentPage, so it has to be re-notified
                    // whenever the page changes.
                    OnPropertyChanged("CurrentPage");
                    OnPropertyChanged("IsRangesPageActive");
                }
            }
        }

        public bool IsRangesPageActive => CurrentPage is RangesViewModel;

        public RangesViewModel RangesPage { get; }
        public ChartsViewModel ChartsPage { get; }
        public TemplateViewModel TemplatePage { get; }
        public OutputViewModel OutputPage { get; }

        DataExportSettings ExportSettings { get; set; }

        public ConfigureWordExportViewModel() {
            try {
                ExportSettings = ExcelContext.Instance.Report.GetWordExportSettings();
            }
            catch (Exception e) {
                // A load failure is reported, and default settings are used instead so the pages
                // can still be built.
                ErrorHandler.ShowError(e);
                ExportSettings = new DataExportSettings();
            }

            RangesPage = new RangesViewModel(ExportSettings);
            ChartsPage = new ChartsViewModel(ExportSettings);
            OutputPage = new OutputViewModel(ExportSettings);
            // CanEdit is passed as a delegate, so the template page checks the ranges validation
            // state each time it calls it, not once here.
            TemplatePage = new TemplateViewModel(ExportSettings, CanEdit);

            Pages.Add(RangesPage);
            Pages.Add(ChartsPage);
            Pages.Add(TemplatePage);
            Pages.Add(OutputPage);

            // Going through the setter raises the change notifications, and the dialog opens on
            // the ranges page.
            CurrentPage = RangesPage;
        }

        public bool Save() {
            if (CanSave()) {
                UpdateCellReferences();
                UpdateCharts();
                UpdateWorkbookNamedRanges();

                ExportSettings.Saved = true;

                ExcelContext.Instance.Report.SaveWordExportSettings(ExportSettings);

                return true;
            }

            return false;
        }

        public bool CanSave() {
            // If the ranges page fails, the output page is not validated at all, and Save changes
            // nothing.
            RangesPage.ValidatePage();
            if (RangesPage.HasValidationError)
                return false;

            OutputPage.ValidatePage();

            return OutputPage.HasValidationError == false;
        }

        bool CanEdit() {
            return RangesPage.HasValidationError == false;
        }

        void UpdateCellReferences() {
            // The list is cleared and rebuilt so that deleted references drop out. A reference is
            // kept only when both its name and its value are non-blank.
            ExportSettings.NamedRangeNames.Clear();

            // Update the settings.
            foreach (var cellReference in RangesPage.CellReferences) {
                if (!string.IsNullOrWhiteSpace(cellReference.Name) && !string.IsNullOrWhiteSpace(cellReference.Value)) {
                    ExportSettings.NamedRangeNames.Add(cellReference.Name);
                }
            }
        }

        void UpdateCharts() {
            ExportSettings.Charts.Clear();

            foreach (var chart in ChartsPage.Charts) {
                // Each chart is keyed by its unique name, and its display name is stored with its
                // selection flag; a selected chart "Sales" becomes ("Sales", true).
                ExportSettings.Charts.Add(chart.UniqueName, new Tuple<string, bool>(chart.Name, chart.IsSelected));
            }
        }

        void UpdateWorkbookNamedRanges() {
            // Workbook-scoped names are created before worksheet-scoped ones. A name that already
            // exists is left as it is, even if its address has changed.
            using (var names = ExcelContext.Instance.Report.Names) {
                // Create the named ranges on the workbook and/or worksheet capturing the
                // workbook and/or worksheet scoped ranges that do not exist yet.

                RangesPage.CellReferences.Where(r => r.IsWorksheetScopedRange == false).ForEach(r => {
                    if (!names.Contains(r.Name)) {
                        var addressMode = GetAddressMode(r.Value);
                        names.Add(r.Name, ExcelContext.Instance.Application.GetRange(r.Value), addressMode);
                    }
                });

                RangesPage.CellReferences.Where(r => r.IsWorksheetScopedRange).ForEach(r => {
                    if (!names.Contains(r.Name)) {
                        var addressMode = GetAddressMode(r.Value);
                        names.Add(r.Name, ExcelContext.Instance.Application.GetRange(r.Value), addressMode);
                    }
                });
            }
        }

        /// <summary>
        /// Parses the reference only to get its address mode; the sheet name and location are
        /// thrown away.
        /// </summary>
        AddressMode GetAddressMode(string reference) {
            ExcelReference.ParseString(reference, out var shortSheetName, out var location, out var addressMode);
            return addressMode;
        }

        ObservableCollection<PageViewModel> myPages;
        PageViewModel myCurrentPage;
    }
}
