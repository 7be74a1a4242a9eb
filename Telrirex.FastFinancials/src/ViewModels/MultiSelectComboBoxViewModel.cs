/*
 * Models one entry of a multi-select combo box, plus the flags enum naming which account field an
 * entry stands for. Caption, IsSelected and IsEnabled can change and call the base class's
 * OnPropertyChanged when they do; Type and Tooltip are fixed once the constructor runs.
 */
using GartaDex;

namespace Telrirex.FastFinancials.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class MultiSelectComboItemViewModel : ViewModelBase {
        private string myCaption;
        private bool myIsSelected;
        private bool myIsEnabled;

        public string Caption {
            get => myCaption;
            set {
                // The equality check means assigning the same caption twice calls
                // OnPropertyChanged only once.
                if (myCaption != value) {
                    myCaption = value;
                    OnPropertyChanged("Caption");
                }
            }
        }

        public bool IsSelected {
            get => myIsSelected;
            set {
                if (myIsSelected != value) {
                    myIsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsEnabled {
            get => myIsEnabled;
            set {
                if (myIsEnabled != value) {
                    myIsEnabled = value;
                    OnPropertyChanged("IsEnabled");
                }
            }
        }

        public AccountFieldType Type { get; }
        public string Tooltip { get; }

        /// <summary>
        /// Values go through the property setters, so a non-null caption or a true isEnabled or
        /// isSelected calls OnPropertyChanged here.
        /// </summary>
        public MultiSelectComboItemViewModel(string caption, bool isEnabled, AccountFieldType type, bool isSelected = false, string tooltip = null) {
            Caption = caption;
            IsEnabled = isEnabled;
            Type = type;
            IsSelected = isSelected;
            // A null tooltip becomes empty, so Tooltip is never null.
            Tooltip = tooltip ?? string.Empty;
        }
    }

    /// <summary>
    /// Each member is a separate bit, so fields combine: Name | Amount gives 0x06.
    /// </summary>
    [System.Flags]
    internal enum AccountFieldType
    {
        No             = 0x01,
        Name           = 0x02,
        Amount         = 0x04,
        Budget         = 0x08,
        VarianceAmount = 0x10,
        VariancePercent= 0x20
    }
}
