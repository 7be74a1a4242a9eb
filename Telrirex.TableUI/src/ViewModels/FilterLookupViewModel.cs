namespace Telrirex.TableUI.ViewModels
{
    using System.Reflection;
    using System;
    using Common;
    using Common.UI.ViewModels;
    using Data;
    using Data.Nav;
    using Data.Shared;
    using Framework;
    using Shared;

    /// <summary>
    /// Provides view logic for filter values.
    /// </summary>
    [Obfuscation(Exclude=true)]
    internal class FilterLookupViewModel : ViewModelBase, IFilterValueLookupViewModel
    {
        private ReportFieldViewModel myReportField;
        private StringCollection myAvailableValues;
        private string mySelectedValue;
        private ITelrirexDataSource myDataSource;

        /// <summary>
        /// Gets or sets the report field.
        /// </summary>
        /// <value>The report field.</value>
        public ReportFieldViewModel ReportField
        {
            get
            {
                return myReportField;
            }
            set
            {
                // Changing the field clears the cached values so they are queried again for the
                // new field. The dependent flags are announced because they all derive from the
                // field.
                if (myReportField == null || !myReportField.Equals(value))
                {
                    myAvailableValues = null;
                    myReportField = value;
                    this.NotifyPropertyChanged(this, () => ReportField);
                    this.NotifyPropertyChanged(this, () => IsDateField);
                    this.NotifyPropertyChanged(this, () => IsLookupEnabled);
                    this.NotifyPropertyChanged(this, () => IsFlowFilterField);
                    this.NotifyPropertyChanged(this, () => AvailableValues);
                }
            }
        }

        /// <summary>
        /// Gets the available values.
        /// </summary>
        /// <value>The available values.</value>
        /// <returns>Available values for the given report field.</returns>
        public StringCollection AvailableValues
        {
            get
            {
                // Date fields use a date picker and never query the database. A lookup that finds
                // nothing returns an empty collection, which stays cached; it is not null.
                if (myAvailableValues == null && !IsDateField)
                {
                    myAvailableValues = GetAvailableValues();
                }
                return myAvailableValues;
            }
        }

        /// <summary>
        /// Gets or sets the selected value.
        /// </summary>
        /// <value>The selected value.</value>
        /// <returns>The selected value.</returns>
        public string SelectedValue
        {
            get
            {
                return mySelectedValue;
            }
            set
            {
                if (mySelectedValue != value)
                {
                    mySelectedValue = value;
                    // An empty selection is stored as two single quotes, so an explicit empty
                    // value is kept distinct from an unset null.
                    if (mySelectedValue == string.Empty)
                    {
                        mySelectedValue = "''";
                    }
                    this.NotifyPropertyChanged(this, () => SelectedValue);
                }
            }
        }

        /// <summary>
        /// Sets the selected date.
        /// </summary>
        public DateTime? SelectedDate
        {
            set
            {
                if (value != null)
                {
                    // The date is formatted with the current culture's short date pattern. A null
                    // date leaves the previous value in place.
                    SelectedValue = value.Value.ToShortDateString();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is lookup enabled.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is lookup enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsLookupEnabled
        {
            get
            {
                // Flow filter fields disable the lookup unless they are date fields.
                return (ReportField != null && (IsDateField || !IsFlowFilterField));
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is flow filter field.
        /// </summary>
        /// <value><c>true</c> if this instance is flow filter field; otherwise, <c>false</c>.</value>
        public bool IsFlowFilterField
        {
            get
            {
                var navFieldInfo = ReportField?.DataSourceField as NavFieldInfo;
                return navFieldInfo != null && navFieldInfo.Class == NavFieldClass.FlowFilter;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is date field.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is date field; otherwise, <c>false</c>.
        /// </value>
        public bool IsDateField
        {
            get
            {
                // Reading this opens or fetches the data source lazily, so even a binding to this
                // flag can reach the database.
                return ReportField != null && DataSource.Schema.FieldIsDate(ReportField.DataSourceField);
            }
            set
            {
                // Dummy setter for Datagrid column templates. 
            }
        }

        private ITelrirexDataSource DataSource
        {
            get
            {
                // The data source is resolved once per instance and then reused.
                return myDataSource ?? (myDataSource = GetDataSource());
            }
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterLookupViewModel"/> class.
        /// </summary>
        /// <param name="field">The field.</param>
        public FilterLookupViewModel(ReportFieldViewModel field)
        {
            ReportField = field;
        }

        /// <summary>
        /// Gets the available values.
        /// </summary>
        /// <returns></returns>
        private StringCollection GetAvailableValues()
        {
            using (new WpfWaitCursor())
            {
                // The source is opened only when it is closed, so a source in any other state is
                // queried as it is.
                if (DataSource.State == DataSourceState.Closed)
                {
                    DataSource.Open();
                }
                return QueryForValues();
            }
        }

        private StringCollection QueryForValues()
        {
            QueryInfo query = GetLookupQuery();
            return ExecuteLookupQuery(query);
        }

        private QueryInfo GetLookupQuery()
        {
            string tableId = ReportField.Table.TableId;
            string fieldId = ReportField.FieldId;
            // A Group query returns distinct values, bounded by the configured value and scan
            // limits.
            var query = new QueryInfo(QueryTypes.Distinct, tableId, fieldId)
                            {
                                Limit = TelrirexSettings.Instance.LookupValueLimit,
                                ScanLimit = TelrirexSettings.Instance.LookupScanLimit
                            };
            AddDateTableLookupFilters(query);
            query.SmartLookup = true;
            return query;
        }

        private void AddDateTableLookupFilters(QueryInfo query)
        {
            var tableInfo = ReportField.Table.DataSourceTable as NavTableInfo;
            // Pre-populate query filters for the date table.
            if (tableInfo != null && tableInfo.Number == 2000000007)
            {
                var dateFromLastYear = DateUtility.DateToString(DateTime.Today.AddYears(-1), null);
                var dateFromNextYear = DateUtility.DateToString(DateTime.Today.AddYears(1), null);
                var dateRange = DateUtility.BuildDateFilter(dateFromLastYear, dateFromNextYear);

                // The filter is keyed by field id "2" of that table.
                query.StringFilters.Add("2", dateRange);
            }
        }

        private StringCollection ExecuteLookupQuery(QueryInfo query)
        {
            var values = new StringCollection();
            var results = DataSource.ExecuteQuery(query) as object[,];
            if (results != null)
            {
                // Only the first column of each result row is used.
                for (int i = 0; i < results.GetLength(0); i++)
                {
                    object value = results[i, 0];
                    values.Add(Common.UI.ViewModels.FilterLookupViewModel.ValueToString(value));
                }
            }
            return values;
        }

        private ITelrirexDataSource GetDataSource()
        {
            return DataSourceManager.Instance.OpenDataSource(TelrirexDataSourceSettings.DataSources.Default.Name, false);
        }

        /// <summary>
        /// Compares this instance with another object for equality
        /// </summary>
        /// <param name="obj">The object to compare.</param>
        /// <returns>True if this instance is the same as another object</returns>
        public override bool Equals(object obj)
        {
            // Equality requires the exact runtime type, so subclasses never equal this class.
            if ((obj == null) || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (FilterLookupViewModel) obj; 
            // Two lookups that both have no field are equal whatever values they hold.
            if (ReportField == null && other.ReportField == null)
            {
                return true;
            }
            if (ReportField == null ^ other.ReportField == null)
            {
                return false;
            }
            // Otherwise both the field and the selected value must match. GetHashCode combines the
            // same two members so that it stays consistent.
            return ReportField != null && ReportField.Equals(other.ReportField) && (SelectedValue == other.SelectedValue);
        }

        /// <summary>
        /// Returns the hashcode for the object
        /// </summary>
        /// <returns>A hashcode for the object</returns>
        public override int GetHashCode()
        {
            return 0 ^ ((ReportField == null) ? 0 : ReportField.GetHashCode()) ^
                ((SelectedValue == null) ? 0 : SelectedValue.GetHashCode());
        }

        /// <summary>
        /// Returns a string representation of the filter value
        /// </summary>
        /// <returns>The filter value</returns>
        public override string ToString()
        {
            return SelectedValue ?? String.Empty;
        }
    }
}
