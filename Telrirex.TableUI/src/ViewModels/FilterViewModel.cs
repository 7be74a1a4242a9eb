namespace Telrirex.TableUI.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using Common.UI.ViewModels;

    /// <summary>
    /// Encapsulates a filter item.
    /// </summary>
    [Obfuscation(Exclude=true)]
    internal class FilterViewModel : ViewModelBase, ICloneable, IDisposable, IFilterViewModel
    {
        private FilterLookupViewModel myFilterValue1;
        private FilterLookupViewModel myFilterValue2;
        private FilterOperator myOperator;
        private bool myIsReportOption;

        /// <summary>
        /// Gets the filter field lookup.
        /// </summary>
        public ISchemaObjectLookupViewModel FilterFieldLookup { get; private set; }

        /// <summary>
        /// Gets or sets the filter value1.
        /// </summary>
        /// <value>The filter value1.</value>
        public IFilterValueLookupViewModel FilterValue1
        {
            get
            {
                // The value lookups are created lazily from the current field selection, and so
                // they force the default field pick.
                return myFilterValue1 ?? (myFilterValue1 = new FilterLookupViewModel((ReportFieldViewModel)FilterFieldLookup.SelectedObject));
            }
            set
            {
                // Equality compares by field and value, so assigning an equal lookup keeps the
                // existing instance.
                if (!FilterValue1.Equals(value))
                {
                    // Only FilterLookupViewModel is accepted; any other implementation throws an
                    // InvalidCastException.
                    myFilterValue1 = (FilterLookupViewModel)value;
                    this.NotifyPropertyChanged(this, () => FilterValue1);
                }
            }
        }

        /// <summary>
        /// Gets or sets the filter value2.
        /// </summary>
        /// <value>The filter value2.</value>
        public IFilterValueLookupViewModel FilterValue2
        {
            get
            {
                return myFilterValue2 ?? (myFilterValue2 = new FilterLookupViewModel((ReportFieldViewModel)FilterFieldLookup.SelectedObject));
            }
            set
            {
                if (!(FilterValue2.Equals(value)))
                {
                    myFilterValue2 = (FilterLookupViewModel)value;
                    this.NotifyPropertyChanged(this, () => FilterValue2);
                }
            }
        }

        /// <summary>
        /// Gets or sets the operator.
        /// </summary>
        /// <value>The operator.</value>
        public FilterOperator Operator
        {
            get
            {
                return myOperator;
            }
            set
            {
                if (!(Operator.Equals(value)))
                {
                    myOperator = value;
                    this.NotifyPropertyChanged(this, () => Operator);
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is a defined report option.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is report option; otherwise, <c>false</c>.
        /// </value>
        public bool IsReportOption
        {
            get
            {
                return myIsReportOption;
            }
            set
            {
                if (myIsReportOption != value)
                {
                    myIsReportOption = value;
                    this.NotifyPropertyChanged(this, () => IsReportOption);
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterViewModel"/> class.
        /// </summary>
        /// <param name="filterFields">The filter fields.</param>
        public FilterViewModel(IEnumerable<ReportFieldViewModel> filterFields)
        {
            // The handler keeps both value lookups in step with the chosen field. Dispose detaches
            // it.
            FilterFieldLookup = new FieldLookupViewModel(filterFields);
            ((FieldLookupViewModel) FilterFieldLookup).SelectedFieldChanged += FilterFieldLookup_SelectedFieldChanged;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FilterViewModel"/> class.
        /// </summary>
        /// <param name="fieldLookup">The filter fields.</param>
        public FilterViewModel(FieldLookupViewModel fieldLookup)
        {
            FilterFieldLookup = fieldLookup;
            ((FieldLookupViewModel)FilterFieldLookup).SelectedFieldChanged += FilterFieldLookup_SelectedFieldChanged;
        }

        /// <summary>
        /// Reloads the filter fields.
        /// </summary>
        /// <param name="filterFields">The filter fields.</param>
        public void ReloadFilterFields(IEnumerable<ReportFieldViewModel> filterFields)
        {
            ((FieldLookupViewModel) FilterFieldLookup).UpdateAvailableFields(filterFields);
            this.NotifyPropertyChanged(this, () => FilterFieldLookup);
        }

        /// <summary>
        /// Changing the field rebuilds each value's available list, because the ReportField setter
        /// clears its cache.
        /// </summary>
        private void FilterFieldLookup_SelectedFieldChanged(object sender, SelectedFieldChangedEventArgs e)
        {
            ((FilterLookupViewModel)FilterValue1).ReportField = e.SelectedField;
            ((FilterLookupViewModel)FilterValue2).ReportField = e.SelectedField;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public object Clone()
        {
            // The values are copied into new lookups, so the clone shares no FilterValue lookup
            // with this filter. IsReportOption is not copied.
            return new FilterViewModel(((FieldLookupViewModel)FilterFieldLookup).Clone() as FieldLookupViewModel)
                       {
                           // Assigning the values reads the clone's lazy defaults first, which
                           // builds value lookups for the cloned selection.
                           FilterValue1 = new FilterLookupViewModel(((FilterLookupViewModel)FilterValue1).ReportField) { SelectedValue = FilterValue1.SelectedValue },
                           FilterValue2 = new FilterLookupViewModel(((FilterLookupViewModel)FilterValue2).ReportField) { SelectedValue = FilterValue2.SelectedValue },
                           Operator = Operator
                       };
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            ((FieldLookupViewModel) FilterFieldLookup).SelectedFieldChanged -= FilterFieldLookup_SelectedFieldChanged;
        }
    }
}
