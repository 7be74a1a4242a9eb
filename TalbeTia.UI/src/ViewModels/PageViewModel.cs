using System.ComponentModel;
using System.Reflection;
using GartaDex;

namespace TalbeTia.UI.ViewModels
{
    /// <summary>
    /// One page of a paged window (PageNavigationControl): its name and tooltip in the page list,
    /// its header and sub-header, and its validation state. A page shows its error while
    /// ValidationErrorText is set.
    /// </summary>
    [Obfuscation(Exclude = true)]
    public abstract class PageViewModel : ViewModelBase, IDataErrorInfo
    {
        private bool myIsEnabled = true;
        private bool myIsValidationStylingEnabled;
        private string myValidationErrorText;

        protected PageViewModel(string name, string toolTip, string header, string subHeader)
        {
            Name = name;
            ToolTip = toolTip;
            Header = header;
            SubHeader = subHeader;
        }

        public string Name { get; }

        public string ToolTip { get; }

        public string Header { get; }

        public string SubHeader { get; }

        public virtual bool IsEnabled
        {
            get => myIsEnabled;
            set
            {
                if (myIsEnabled != value)
                {
                    myIsEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// The resource key of the ribbon shown with this page; empty for none.
        /// </summary>
        public virtual string RibbonTemplateName => string.Empty;

        /// <summary>
        /// Whether field errors are drawn; PageNavigationControl turns it on for the pages that
        /// are not open.
        /// </summary>
        public bool IsValidationStylingEnabled
        {
            get => myIsValidationStylingEnabled;
            set
            {
                if (myIsValidationStylingEnabled != value)
                {
                    myIsValidationStylingEnabled = value;
                    OnPropertyChanged();
                }
            }
        }

        public string ValidationErrorText
        {
            get => myValidationErrorText;
            set
            {
                if (myValidationErrorText != value)
                {
                    myValidationErrorText = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(ErrorIsVisible));
                }
            }
        }

        public bool ErrorIsVisible => !string.IsNullOrEmpty(ValidationErrorText);

        public virtual string Error => string.Empty;

        public virtual string this[string propertyName] => string.Empty;

        /// <summary>
        /// Checks the whole page; a page with rules sets ValidationErrorText here.
        /// </summary>
        public virtual void ValidatePage()
        {
        }
    }
}
