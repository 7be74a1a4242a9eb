using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.WordExport.ViewModels
{
    /// <summary>
    /// One row of the ranges page: a named range (Name, "Sheet1!Name" for a worksheet-scoped one)
    /// and the cells it covers (Value, e.g. "Sheet1!$A$1:$C$3"). A name the workbook lacks is
    /// created on save, which the row's indicator shows.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class CellReferenceViewModel : ViewModelBase
    {
        private const string NamePattern = @"^[A-Za-z_\\][A-Za-z0-9_.\\]*$";

        private readonly Dictionary<string, string> myNamedRanges;
        private readonly List<string> myWorksheetNames;
        private readonly Action myChanged;
        private string myName;
        private string myValue;
        private string myNameError;
        private string myValueError;
        private List<CellReferenceViewModel> myReferences = new List<CellReferenceViewModel>();

        /// <summary>
        /// A new, empty row; its errors count only once it is edited or the page is validated.
        /// </summary>
        public CellReferenceViewModel(Dictionary<string, string> namedRanges, Action<CellReferenceViewModel> remove, Action changed, List<string> worksheetNames)
        {
            myNamedRanges = namedRanges;
            myWorksheetNames = worksheetNames;
            myChanged = changed;
            RemoveCommand = new Command(() => remove(this));
            IsNew = true;
        }

        /// <summary>
        /// A row restored from the saved settings, showing the cells the workbook name covers.
        /// </summary>
        public CellReferenceViewModel(Dictionary<string, string> namedRanges, string name, Action<CellReferenceViewModel> remove, Action changed, List<string> worksheetNames)
            : this(namedRanges, remove, changed, worksheetNames)
        {
            myName = name;
            myValue = namedRanges.TryGetValue(name, out var address) ? address : null;
            IsNew = false;
        }

        public ICommand RemoveCommand { get; }

        public bool IsNew { get; set; }

        public string Name
        {
            get { return myName; }
            set
            {
                if (myName != value)
                {
                    myName = value;
                    IsNew = false;
                    OnPropertyChanged("Name");
                    OnPropertyChanged("IsIndicatorVisible");
                    myChanged?.Invoke();
                }
            }
        }

        public string Value
        {
            get { return myValue; }
            set
            {
                if (myValue != value)
                {
                    myValue = value;
                    IsNew = false;
                    OnPropertyChanged("Value");
                    myChanged?.Invoke();
                }
            }
        }

        public string NameError
        {
            get { return myNameError; }
            private set
            {
                myNameError = value;
                OnPropertyChanged("NameError");
                OnPropertyChanged("HasError");
            }
        }

        public string ValueError
        {
            get { return myValueError; }
            private set
            {
                myValueError = value;
                OnPropertyChanged("ValueError");
                OnPropertyChanged("HasError");
            }
        }

        public bool HasError => !string.IsNullOrEmpty(NameError) || !string.IsNullOrEmpty(ValueError);

        /// <summary>
        /// "Sheet1!Name" is scoped to Sheet1; a plain name to the workbook.
        /// </summary>
        public bool IsWorksheetScopedRange => Name != null && Name.Contains("!");

        /// <summary>
        /// Shown while the workbook has no name of this row's name, so saving will create one.
        /// </summary>
        public bool IsIndicatorVisible => !string.IsNullOrWhiteSpace(Name) && !myNamedRanges.ContainsKey(Name);

        public void Validate()
        {
            ValidateName(myReferences);
            ValidateValue();
        }

        /// <summary>
        /// A name is required, must be a valid Excel name (not a cell address) on a sheet of the
        /// report when scoped, and may appear in one row only (ignoring case).
        /// </summary>
        public void ValidateName(List<CellReferenceViewModel> references)
        {
            myReferences = references;
            if (string.IsNullOrWhiteSpace(Name))
            {
                NameError = StringResources.NameCannotBeBlankMessage;
                return;
            }

            string name = Name;
            if (IsWorksheetScopedRange)
            {
                int separator = Name.LastIndexOf('!');
                name = Name.Substring(separator + 1);
                if (!IsWorksheetName(Name.Substring(0, separator)))
                {
                    NameError = StringResources.InvalidLocationMessage;
                    return;
                }
            }

            if (!Regex.IsMatch(name, NamePattern) || ExcelReference.IsReference(name))
            {
                NameError = string.Format(StringResources.ValueCaptionValidationInvalidCharacter, name);
                return;
            }

            NameError = references.Any(r => r != this && string.Equals(r.Name, Name, StringComparison.OrdinalIgnoreCase)) ? StringResources.NameMustBeUniqueMessage : null;
        }

        /// <summary>
        /// The value must be a cell or range address on a sheet of the report, with or without a
        /// leading "=".
        /// </summary>
        public void ValidateValue()
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                ValueError = StringResources.EnterExcelRangeValueCaption;
                return;
            }

            bool isAddress = ExcelReference.ParseString(Value.Trim().TrimStart('='), out var sheetName, out var location, out var addressMode);
            ValueError = isAddress && IsWorksheetName(sheetName) ? null : StringResources.InvalidLocationMessage;
        }

        /// <summary>
        /// An external address names the workbook first: "[Book1.xlsx]Sheet1".
        /// </summary>
        private bool IsWorksheetName(string sheetName)
        {
            string sheet = sheetName.Trim('\'');
            return myWorksheetNames.Contains(sheet.Substring(sheet.IndexOf(']') + 1), StringComparer.OrdinalIgnoreCase);
        }
    }
}
