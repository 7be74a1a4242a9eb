namespace Telrirex.TableUI.ViewModels
{
    using System;
    using System.Reflection;
    using System.Collections.Generic;
    using System.Linq;
    using Common.UI.ViewModels;


    /// <summary>
    /// Provides field lookup logic
    /// </summary>
    [Obfuscation(Exclude=true)]
    internal class FieldLookupViewModel : ViewModelBase, ICloneable, ISchemaObjectLookupViewModel
    {
        private ReportFieldViewModel mySelectedField;
        private List<ReportFieldViewModel> myAvailableFields;

        /// <summary>
        /// Gets or sets the selected field.
        /// </summary>
        /// <value>The selected field.</value>
        public ISchemaObjectViewModel SelectedObject
        {
            get
            {
                // The first available field is selected lazily, so a lookup with fields never
                // reports a null selection. An empty list still returns null.
                if (mySelectedField == null && myAvailableFields.Count > 0)
                {
                    // This assignment raises no change notification or SelectedFieldChanged, so
                    // listeners are not told about the default pick.
                    mySelectedField = myAvailableFields[0];
                }
                return mySelectedField;
            }
            set
            {
                // Reading SelectedObject first forces the default selection. With no available
                // fields the setter does nothing, and setting the current field again raises no
                // events.
                if (AvailableObjects.Any() && !SelectedObject.Equals(value))
                {
                    // A value that is not a ReportFieldViewModel becomes null here, and that null
                    // is still announced.
                    mySelectedField = value as ReportFieldViewModel;
                    this.NotifyPropertyChanged(this, () => SelectedObject);
                    OnSelectedFieldChanged(new SelectedFieldChangedEventArgs(mySelectedField));
                }
            }
        }

        /// <summary>
        /// Gets the id of the selected field.
        /// </summary>
        public string SelectedFieldId
        {
            get
            {
                if (SelectedObject == null)
                {
                    return String.Empty;
                }
                // The cast assumes every selectable object is a ReportFieldViewModel, which the
                // AvailableObjects setter ensures.
                return ((ReportFieldViewModel)SelectedObject).FieldId;
            }
        }

        /// <summary>
        /// Gets the available fields for lookup
        /// </summary>
        /// <value>The available fields.</value>
        public IEnumerable<ISchemaObjectViewModel> AvailableObjects
        {
            get
            {
                return myAvailableFields;
            }
            set
            {
                // The incoming sequence must hold ReportFieldViewModel items; otherwise objects is
                // null and the List constructor throws.
                var objects = value as IEnumerable<ReportFieldViewModel>;
                if (!ReferenceEquals(myAvailableFields, value))
                {
                    // The fields are copied into a new list, so later changes to the caller's
                    // collection do not reach the lookup. The current selection is kept even if it
                    // is missing from the new list.
                    myAvailableFields = new List<ReportFieldViewModel>(objects);
                    this.NotifyPropertyChanged(this, () => AvailableObjects);
                }
            }
        }

        /// <summary>
        /// Occurs when [selected field changed].
        /// </summary>
        public event EventHandler<SelectedFieldChangedEventArgs> SelectedFieldChanged;

        /// <summary>
        /// Called when [selected field changed].
        /// </summary>
        /// <param name="e">The <see cref="SelectedFieldChangedEventArgs"/> instance containing the event data.</param>
        protected virtual void OnSelectedFieldChanged(SelectedFieldChangedEventArgs e)
        {
            if (SelectedFieldChanged != null)
            {
                SelectedFieldChanged(this, e);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldLookupViewModel"/> class.
        /// </summary>
        /// <param name="availableFields">The available fields.</param>
        public FieldLookupViewModel(IEnumerable<ReportFieldViewModel> availableFields)
        {
            AvailableObjects = availableFields;
        }

        /// <summary>
        /// Updates the available fields.
        /// </summary>
        /// <param name="availableFields">The available fields.</param>
        public void UpdateAvailableFields(IEnumerable<ReportFieldViewModel> availableFields)
        {
            AvailableObjects = availableFields;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // Each field is cloned, so the copy shares no field instances with this lookup.
            return new FieldLookupViewModel(AvailableObjects.Cast<ReportFieldViewModel>().Select(lookupField => lookupField.Clone() as ReportFieldViewModel))
                       {
                           // The selected field is cloned separately from the available fields, so
                           // it may not be reference-equal to any item in the cloned list. Setting
                           // it through the property still raises SelectedFieldChanged on the new
                           // instance.
                           SelectedObject = SelectedObject == null ? null : ((ReportFieldViewModel)SelectedObject).Clone() as ReportFieldViewModel
                       };
        }
    }
}
