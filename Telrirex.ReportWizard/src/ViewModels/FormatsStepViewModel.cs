/*
 * Holds the format options chosen in a wizard step: an Excel formatting switch and an
 * outline-groups switch that can stay checked only while it is enabled. Disabling outline groups
 * also unchecks it, and ClearOptions returns all three flags to false.
 */
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class FormatsStepViewModel : StepViewModel
    {
        #region Fields
        bool myIsAddExcelFormattingChecked;
        bool myIsOutlineGroupsChecked;
        bool myIsOutlineGroupsEnabled;
        #endregion Fields

        #region Public Properties
        public bool IsAddExcelFormattingChecked
        {
            get { return myIsAddExcelFormattingChecked; }
            set
            {
                if(myIsAddExcelFormattingChecked != value)
                {
                    myIsAddExcelFormattingChecked = value;
                    OnPropertyChanged(nameof(IsAddExcelFormattingChecked));
                }
            }
        }
        public bool IsOutlineGroupsChecked
        {
            get { return myIsOutlineGroupsChecked; }
            set
            {
                if(myIsOutlineGroupsChecked != value)
                {
                    myIsOutlineGroupsChecked = value;
                    OnPropertyChanged(nameof(IsOutlineGroupsChecked));
                }
            }
        }
        public bool IsOutlineGroupsEnabled
        {
            get { return myIsOutlineGroupsEnabled; }
            set
            {
                if(myIsOutlineGroupsEnabled != value)
                {
                    myIsOutlineGroupsEnabled = value;
                    OnPropertyChanged(nameof(IsOutlineGroupsEnabled));
                    // Turning the option off forces the check off too, so a disabled option never
                    // stays checked. For example, enabled and checked, then disabled, leaves both
                    // false and raises two notifications. Enabling leaves the check as it is.
                    if(!myIsOutlineGroupsEnabled)
                    {
                        IsOutlineGroupsChecked = false;
                    }
                }
            }
        }
        #endregion Public Properties

        #region Methods
        /// <summary>
        /// Resets every option to false; setters whose flag is already false raise no notification.
        /// </summary>
        public void ClearOptions()
        {
            IsAddExcelFormattingChecked = false;
            IsOutlineGroupsChecked = false;
            IsOutlineGroupsEnabled = false;
        }
        #endregion Methods

        #region C'Tors
        /// <summary>
        /// The step is given an empty tooltip.
        /// </summary>
        public FormatsStepViewModel()
            : base(StringResources.FormatCaption, "", StringResources.FormatPageCaption, StringResources.FormatPageMessage)
        {
        }
        #endregion C'Tors
    }
}
