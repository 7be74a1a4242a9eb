/*
 * Manages the named-range page of the Word export settings, where the user lists cell references.
 * Construction gathers the report's sheet names and the active workbook's existing names with
 * their addresses. It then rebuilds a row for each saved name still present in the report, warning
 * about and dropping the ones that are gone. Each row receives the shared name-to-address map, the
 * sheet list and callbacks for removal and messaging, so edits flow back here for validation. Row
 * property changes are observed through the collection and refresh the page's validation error
 * text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using TalbeTia.UI.Windows;
using Telrirex.Excel;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.WordExport.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class RangesViewModel : ConfigureWordPageViewModel
    {
        #region Fields

        private ObservantCollection<CellReferenceViewModel> myCellReferences;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// <para>Constructor</para>
        /// </summary>
        /// <param name="exportSettings"></param>
        public RangesViewModel(DataExportSettings exportSettings)
            : base(StringResources.RangesCaption, string.Empty, StringResources.WordExportRangePageSubheaderV2, exportSettings)
        {
            // These run in order so the sheet names and the named-range map are already filled
            // when the saved rows are built and handed these collections.
            this.AddWorksheetNames();
            this.AddNamedRanges();
            this.AddNamedRangesToCellReferences();

            // The Add command can always execute.
            this.AddCommand = new Command(this.AddItem, _ => true);

            // Raised so the grid's visibility reflects any rows restored from saved settings.
            this.OnPropertyChanged(nameof(this.IsCellReferenceGridVisible));
        }

        #endregion Constructor

        #region Command Properties

        public ICommand AddCommand { get; }

        #endregion Command Properties

        #region Properties

        public ObservantCollection<CellReferenceViewModel> CellReferences
        {
            get
            {
                // The item-changed handler is attached once, when the collection is first created,
                // so rows added later raise it.
                if (this.myCellReferences == null)
                {
                    this.myCellReferences = new ObservantCollection<CellReferenceViewModel>();
                    this.myCellReferences.ItemPropertyChanged += this.CellReferences_ItemPropertyChanged;
                }

                return this.myCellReferences;
            }
        }

        public bool IsCellReferenceGridVisible => this.CellReferences.Any();

        private List<string> WorksheetNames { get; } = new List<string>();
        /// <summary>
        /// Maps each existing workbook name to its address, keyed case-insensitively; Add throws if
        /// two names differ only by case.
        /// </summary>
        private Dictionary<string, string> NamedRanges { get; } = new Dictionary<string, string>(System.StringComparer.InvariantCultureIgnoreCase);

        #endregion Properties

        #region Methods

        public override void ValidatePage()
        {
            // Clearing IsNew on every row first makes their errors count, because the other checks
            // ignore errors on rows still marked new.
            this.CellReferences.ForEach(c =>
            {
                c.IsNew = false;
                c.Validate();
            });

            this.ValidationErrorText = this.CellReferences.Any(r => r.HasError) ? StringResources.NavigationPageGenericValidationErrorMessage : null;
            
            this.OnPropertyChanged(nameof(this.Name));
        }

        private void AddItem()
        {
            // New rows get UpdateMessaging as their change callback, while rows restored from
            // settings get ToggleUpdateMessage, which only refreshes the info text without
            // revalidating.
            this.CellReferences.Add(new CellReferenceViewModel(this.NamedRanges, this.RemoveItem, this.UpdateMessaging, this.WorksheetNames));
            this.OnPropertyChanged(nameof(this.IsCellReferenceGridVisible));
            this.UpdateMessaging();
        }

        private void RemoveItem(CellReferenceViewModel referenceToRemove)
        {
            // The guard makes a repeated remove request for the same row a no-op, but messaging is
            // refreshed either way.
            if (this.CellReferences.Contains(referenceToRemove))
            {
                this.CellReferences.Remove(referenceToRemove);
            }

            this.UpdateMessaging();
        }

        private void UpdateMessaging()
        {
            this.ErrorText = this.CellReferences.Any(r => r.IsIndicatorVisible) ? StringResources.ExcelNamedRangesWillBeCreatedOnSaveMessage : string.Empty;

            // A snapshot of all rows is passed to each row, so every name is checked against the
            // full current set.
            var references = this.CellReferences.ToList();
            this.CellReferences.ForEach(c =>
            {
                c.ValidateName(references);
                c.ValidateValue();
            });
            
            // Errors on rows still marked new are ignored, so a freshly added row does not flag
            // the page until ValidatePage runs.
            this.ValidationErrorText = this.CellReferences.Any(r => !r.IsNew && r.HasError) ? StringResources.NavigationPageGenericValidationErrorMessage : null;

            this.OnPropertyChanged(nameof(this.IsCellReferenceGridVisible));
        }
        
        private void ToggleUpdateMessage()
        {
            this.ErrorText = this.CellReferences.Any(r => r.IsIndicatorVisible) ? StringResources.ExcelNamedRangesWillBeCreatedOnSaveMessage : string.Empty;
        }
        
        private void AddWorksheetNames()
        {
            // The sheet collection and each sheet wrapper are disposed as they are read; only the
            // names are kept.
            using (var sheets = ExcelContext.Instance.Report.ReportSheets)
            {
                foreach (var sheet in sheets)
                {
                    using (sheet)
                    {
                        this.WorksheetNames.Add(sheet.Name);
                    }
                }
            }
        }
        
        private void AddNamedRanges()
        {
            // Names come from the application's active workbook, while saved rows are checked
            // against the report's Names in AddNamedRangesToCellReferences.
            using (var validationWorkbook = ExcelContext.Instance.Application.ActiveWorkbook)
            {
                using (var namedRanges = validationWorkbook.Names)
                {
                    foreach (var namedRange in namedRanges)
                    {
                        using (namedRange)
                        {
                            using (var range = namedRange.Range)
                            {
                                // Names whose Range is null are skipped and so never enter the
                                // map.
                                if (range != null)
                                {
                                    this.NamedRanges.Add(namedRange.Name, range.GetAddress(namedRange.AddressMode, true));
                                }
                            }
                        }
                    }
                }
            }
        }
        
        private void AddNamedRangesToCellReferences()
        {
            var missingNamedRanges = new List<string>();
            
            using (var namedRanges = ExcelContext.Instance.Report.Names)
            {
                // Saved names missing from the report are collected and removed after the loop, so
                // the enumerated collection is not changed while it is being enumerated.
                foreach (var name in this.ExportSettings.NamedRangeNames)
                {
                    if (namedRanges.Contains(name))
                    {
                        this.CellReferences.Add(new CellReferenceViewModel(this.NamedRanges, name, this.RemoveItem, this.ToggleUpdateMessage, this.WorksheetNames));
                    }
                    else
                    {
                        missingNamedRanges.Add(name);
                    }
                }
            }

            // Two or more missing names show the plural warning, exactly one shows the singular,
            // and none shows nothing; for example, two stale names give the plural message and
            // both are then removed from the settings.
            if (missingNamedRanges.Count > 1)
            {
                TelrirexMessageBoxNoHeader.Show(StringResources.WordExportNamedRangesRemovedMessage, ExcelContext.Instance.Handle, TelrirexDialogIcon.Warning);
            }
            else if (missingNamedRanges.Any())
            {
                TelrirexMessageBoxNoHeader.Show(StringResources.WordExportNamedRangeRemovedMessage, ExcelContext.Instance.Handle, TelrirexDialogIcon.Warning);
            }

            foreach (var missingNamedRange in missingNamedRanges)
            {
                this.ExportSettings.NamedRangeNames.Remove(missingNamedRange);
            }
        }
        
        private void CellReferences_ItemPropertyChanged(object sender, ItemPropertyChangedEventArgs<CellReferenceViewModel> e)
        {
            // Only Name and Value changes recheck the changed row; any other property change still
            // refreshes the page's validation text below.
            switch (e.PropertyName)
            {
                case "Name":
                    e.Item.ValidateName(this.CellReferences.ToList());
                    break;
                case "Value":
                    e.Item.ValidateValue();
                    break;
            }

            // Unlike UpdateMessaging, which clears the text to null, this sets it to an empty
            // string when no counted row has an error.
            this.ValidationErrorText = this.CellReferences.All(c => c.IsNew || !c.HasError) ? string.Empty : StringResources.NavigationPageGenericValidationErrorMessage;
        }

        #endregion Methods
    }
}
