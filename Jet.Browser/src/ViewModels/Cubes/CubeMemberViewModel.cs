using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using TalbeTia;
using Telrirex.Data;
using Telrirex.Data.Cubes;
using Telrirex.Data.Shared;
using Telrirex.Drilldown;
using Telrirex.Framework;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Browser.ViewModels.Cubes
{
    [Obfuscation(Exclude = true)]
    internal class CubeMemberViewModel : FieldViewModel, ISelectableItem
    {
        private DrilldownCommand myDrilldownCommand;
        private bool myIsSelected;
        
        /// <summary>
        /// Override DisplayName to use the parent's base implementation.
        /// </summary>
        public override string DisplayName
        {
            get { return Field.DisplayName; }
        }

        /// <summary>
        /// Report the member's MemberType.
        /// </summary>
        public MemberType MemberType 
        { 
            // CubeMember is Field cast with "as", so these getters throw NullReferenceException if
            // the field is not a CubeMemberInfo.
            get { return CubeMember.MemberType; }
        }

        public HierarchyType HierarchyType
        {
            get { return CubeMember.HierarchyType; }
        }

        /// <summary>
        /// Hide the drilldown command.
        /// </summary>
        public new string DrilldownCaption
        {
            get { return StringResources.DrilldownMenuCaption.Replace('&', '_'); }
        }

        /// <summary>
        /// Hide the drilldown command.
        /// </summary>
        public new string DrilldownHotKey
        {
            get { return StringResources.BrowserDrillDownHotKeyCaption; }
        }

        /// <summary>
        /// Hide the drilldown command.
        /// </summary>
        public new string DrilldownInputGestureText
        {
            get { return StringResources.DrilldownInputGestureCaption; }
        }

        /// <summary>
        /// Hide the drilldown command.
        /// </summary>
        public new DrilldownCommand DrilldownCommand
        {
            // Created once and never executable, so the drilldown menu entry stays disabled for
            // levels and hierarchies.
            get { return myDrilldownCommand ?? (myDrilldownCommand = new DrilldownCommand(() => { }, arg => false)); }
        }

        /// <summary>
        /// IsLevel indicates that can be filtered on, this returns whether this member is a level.
        /// </summary>
        public new bool IsLevel
        {
            // Only levels can be filtered on, which lets the view offer the filter command for
            // them alone.
            get { return CubeMember.MemberType == MemberType.Level; }
        }

        /// <summary>
        /// Cast the underlying member to a CubeMemberInfo for easier handling.
        /// </summary>
        private CubeMemberInfo CubeMember
        {
            get { return Field as CubeMemberInfo; }
        }

        #region Constructors
        public CubeMemberViewModel(string dataSourceName, string companyName, string tableName, string tableDropCaption, CubeMemberInfo cubeMember) 
            : base(dataSourceName, companyName, tableName, tableDropCaption, cubeMember, false)
        { }
        #endregion Constructors

        #region Public methods
        protected override ObservableCollection<ValueViewModel> GetValues()
        {
            // The busy flag is cleared in finally, so a failing lookup still ends the busy state.
            OnIsBusy(true);
            try
            {
                // Measures are single valued.
                if (CubeMember.MemberType == MemberType.Measure)
                {
                    // A measure yields a single evaluated value rather than a list of members.
                    return GetMeasureValues();
                }
                else if (CubeMember is CubeLevelInfo)
                {
                    // Hierarchies and other members that are neither measures nor levels get an
                    // empty list, and ValuesLoaded is left unset for them.
                    return GetLevelValues();
                }

                // Return empty collection if it is a member and not a valid level.
                return new ObservableCollection<ValueViewModel>();
            }
            finally
            {
                OnIsBusy(false);
            }
        }

        /// <summary>
        /// Raises the change only when the value differs.
        /// </summary>
        public bool IsSelected
        {
            get { return myIsSelected; }
            set
            {
                if (value != myIsSelected)
                {
                    myIsSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        /// <summary>
        /// Position in the cube's flattened AllItems order, assigned by
        /// CubeViewModel.SetFieldIndexes.
        /// </summary>
        public int Index
        {
            get;
            set;
        }
        #endregion Public methods
        #region Private methods

        /// <summary>
        /// Get the members of the level.
        /// </summary>
        /// <returns>The members of the level.</returns>
        private ObservableCollection<ValueViewModel> GetLevelValues()
        {
            // Get the cube's database.
            CubeDataSource source = DataSourceManager.Instance.OpenDataSource(DataSourceName) as CubeDataSource;
            try
            {
                // This cast only succeeds because GetValues checks the member is a CubeLevelInfo
                // before calling this method.
                CubeLevelInfo level = (CubeLevelInfo)CubeMember;

                // Query the cube's level.
                IEnumerable<KeyValuePair<string, string>> measures = source.GetLevelMembers(level, JetSettings.Instance.LookupValueLimit);

                // Construct the valuemodel list:
                List<ValueViewModel> queryValues = new List<ValueViewModel>();

                // Loop through the values.
                measures.ForEach(keyValue => queryValues.Add(new ValueViewModel(keyValue.Value, DataSourceName, CompanyName, TableName, Name, false)));

                // Set only after every member has been wrapped, so a failed query leaves the
                // values unloaded and they can be fetched again.
                ValuesLoaded = true;
                return new ObservableCollection<ValueViewModel>(queryValues);
            }
            finally
            {
                // Close the database.
                source.Close();
            }
        }

        /// <summary>
        /// Evaluate the measure in order to get its 'value'.
        /// </summary>
        /// <returns>The value of the measure.</returns>
        private ObservableCollection<ValueViewModel> GetMeasureValues()
        {
            // Get the cube's database.
            IJetDataSource source = DataSourceManager.Instance.OpenDataSource(DataSourceName);
            try
            {
                QueryInfo query = new QueryInfo(QueryTypes.Lookup, TableName, Name);
                // Both limits come from the shared lookup settings, the same as level lookups, so
                // a measure evaluation stays within the configured bounds.
                query.Limit = JetSettings.Instance.LookupValueLimit;
                query.ScanLimit = JetSettings.Instance.LookupScanLimit;

                // Ensure that the query is marked as a smart lookup.
                query.SmartLookup = true;

                // Replaced by the query result below; a failed query never reaches the value list.
                object measureValue = new object();

                // A BelroTiaException is passed on to the caller, and the outer finally closes
                // the source once.
                try
                {
                    // Evaluate the measure.
                    measureValue = source.ExecuteQuery(query);
                }
                catch (BelroTiaException)
                {
                    // Pass the error on; the outer finally closes the connection.
                    throw;
                }

                // Construct the valuemodel list:
                List<ValueViewModel> queryValues = new List<ValueViewModel>();
                // Exactly one value entry is produced per measure.
                queryValues.Add(new ValueViewModel(measureValue, DataSourceName, CompanyName, TableName, Name, false));

                ValuesLoaded = true;
                return new ObservableCollection<ValueViewModel>(queryValues);
            }
            finally
            {
                // Close the database.
                source.Close();
            }
        }

        #endregion Private methods
    }
}
