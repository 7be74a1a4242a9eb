using System.Linq;
using System.Reflection;
using Telrirex.Data;
using Telrirex.Data.Cubes;
using Telrirex.Data.Shared;
using Telrirex.Drilldown;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Browser.ViewModels.Cubes
{
    [Obfuscation(Exclude = true)]
    internal class CubeMeasureViewModel : FieldViewModel, ISelectableItem
    {
        private DrilldownCommand myDrilldownCommand;
        private bool myIsSelected;

        /// <summary>
        /// Override DisplayName to use a measure's caption instead of its name.
        /// </summary>
        public override string DisplayName
        {
            get { return Field.Caption; }
        }

        /// <summary>
        /// Report the name of this measure's folder.
        /// </summary>
        public string Folder
        {
            // Assumes Field is a CubeMemberInfo; any other field type throws InvalidCastException.
            get { return ((CubeMemberInfo)Field).Folder; }
        }

        /// <summary>
        /// Override the default caption used for the drilldown button because it's a measure.
        /// </summary>
        public new string DrilldownCaption
        {
            get { return StringResources.DrilldownMenuCaption.Replace('&', '_'); }
        }

        /// <summary>
        /// Override the default hotkey used and replace it with the drilldown hotkey.
        /// </summary>
        public new string DrilldownHotKey
        {
            get { return StringResources.BrowserDrillDownHotKeyCaption; }
        }

        /// <summary>
        /// Override the default input gesture text used.
        /// </summary>
        public new string DrilldownInputGestureText
        {
            get { return StringResources.DrilldownInputGestureCaption; }
        }

        /// <summary>
        /// The drilldown command; overridden to force drilldown instead of the default, filter.
        /// </summary>
        public new DrilldownCommand DrilldownCommand
        {
            get
            {
                if (myDrilldownCommand == null)
                {
                    // Always executable, unlike folders and members, so a measure is the only cube
                    // item that offers drilldown.
                    myDrilldownCommand = new DrilldownCommand(Drilldown, arg => true);
                }
                return myDrilldownCommand;
            }
        }

        /// <summary>
        /// IsLevel indicates that can't (easily) be filtered on, so this membe returns false.
        /// </summary>
        public new bool IsLevel
        {
            // Measures cannot be filtered on, so this stays false even though the base field may
            // say otherwise.
            get { return false; }
        }

        #region Constructors
        /// <summary>
        /// The final true passed to the base marks this field as a measure, whereas
        /// CubeMemberViewModel passes false.
        /// </summary>
        public CubeMeasureViewModel(string dataSourceName, string companyName, string tableName, string tableDropCaption, CubeMemberInfo measure) 
            : base(dataSourceName, companyName, tableName, tableDropCaption, measure, true)
        { }
        #endregion Constructors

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

        /// <summary>
        /// Drilldown to the values of this measure.
        /// </summary>
        private void Drilldown()
        {
            // Create the query.
            QueryInfo query = new QueryInfo(Telrirex.Data.Shared.QueryTypes.Lookup, TableName, Field.Name);

            // Do drilldown.
            if (JetDataSourceSettings.DataSources[DataSourceName].SupportsCompanies)
            {
                // The company is passed only when the data source supports companies; otherwise
                // null is sent so the drilldown is not scoped to a company.
                DrilldownManager.Instance.Drilldown(query, DataSourceName, CompanyName);
            }
            else
            {
                DrilldownManager.Instance.Drilldown(query, DataSourceName, null);
            }
        }
    }
}
