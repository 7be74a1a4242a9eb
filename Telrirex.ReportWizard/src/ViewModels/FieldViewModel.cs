using TalbeTia.UI;
using Telrirex.Data;
using GartaDex;

namespace Telrirex.ReportWizard.ViewModels
{
    /// <summary>
    /// One field of the chosen table. Two view models of the same field are equal, so the steps
    /// can compare the field lists they are handed with the ones they hold.
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class FieldViewModel : ViewModelBase, ISelectableSchemaObject, IOrderedSchemaObject
    {
        private bool myIsSelected;
        private bool myIsTotallingField;
        private int myPosition;

        public FieldViewModel(FieldInfo field)
        {
            Field = field;
        }

        public FieldInfo Field { get; }

        public string Name => Field.Name;

        public string DisplayName => Field.DisplayName;

        public string DropCaption => Field.ToString();

        public System.Collections.ObjectModel.ObservableCollection<ISelectableSchemaObject> Children => null;

        public bool IsSelected
        {
            get { return myIsSelected; }
            set
            {
                if (myIsSelected != value)
                {
                    myIsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Whether the report totals this field.
        /// </summary>
        public bool IsTotallingField
        {
            get { return myIsTotallingField; }
            set
            {
                if (myIsTotallingField != value)
                {
                    myIsTotallingField = value;
                    OnPropertyChanged("IsTotallingField");
                }
            }
        }

        /// <summary>
        /// The field's 1-based column in the report.
        /// </summary>
        public int Position
        {
            get { return myPosition; }
            set
            {
                if (myPosition != value)
                {
                    myPosition = value;
                    OnPropertyChanged("Position");
                }
            }
        }

        public override bool Equals(object obj) => obj is FieldViewModel other && Equals(Field, other.Field);

        public override int GetHashCode() => Field?.GetHashCode() ?? 0;
    }
}
