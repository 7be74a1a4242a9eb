/*
 * Holds a field caption together with three flags that independently mark it as a sort, group or
 * total field.
 */
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    internal class FinishFieldViewModel : ViewModelBase
    {
        #region Fields
        /// <summary>
        /// All three flags start false, and setting one never changes another.
        /// </summary>
        bool myIsSortField;
        bool myIsGroupField;
        bool myIsTotalField;
        #endregion Fields

        #region Public Properties
        /// <summary>
        /// Like the other flag setters, this raises PropertyChanged only on a real change, so
        /// repeated assignments of the same value notify nobody.
        /// </summary>
        public bool IsSortField
        {
            get { return myIsSortField; }
            set
            {
                if(myIsSortField != value)
                {
                    myIsSortField = value;
                    OnPropertyChanged(nameof(IsSortField));
                }
            }
        }
        public bool IsGroupField
        {
            get { return myIsGroupField; }
            set
            {
                if(myIsGroupField != value)
                {
                    myIsGroupField = value;
                    OnPropertyChanged(nameof(IsGroupField));
                }
            }
        }
        public bool IsTotalField
        {
            get { return myIsTotalField; }
            set
            {
                if(myIsTotalField != value)
                {
                    myIsTotalField = value;
                    OnPropertyChanged(nameof(IsTotalField));
                }
            }
        }
        /// <summary>
        /// Set once in the constructor and never changed afterwards, so it raises no change
        /// notification.
        /// </summary>
        public string Caption { get; private set; }
        #endregion Public Properties

        #region C'Tors
        public FinishFieldViewModel(string caption)
        {
            Caption = caption;
        }
        #endregion C'Tors
    }
}
