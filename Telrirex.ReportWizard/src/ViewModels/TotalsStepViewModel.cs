/*
 * Totals step of the wizard. Refresh records the data source, company and table, then reloads
 * NumericFields with those given fields that the data source schema reports as numeric. The schema
 * check runs on a thread-pool thread through Task.Run and collects into a local list.
 * NumericFields is cleared before the await and filled after it, never from inside the background
 * work.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Telrirex.Data;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class TotalsStepViewModel : StepViewModel
    {
        #region Private Properties
        private TableViewModel Table { get; set; }
        private string DataSourceName { get; set; }
        private string CompanyName { get; set; }
        #endregion

        #region Public Properties
        private ObservableCollection<FieldViewModel> myNumericFields;
        public ObservableCollection<FieldViewModel> NumericFields
        {
            get
            {
                
                // Created on first read, so NumericFields is never null.
                return myNumericFields ?? (myNumericFields = new ObservableCollection<FieldViewModel>());
            }
        }
        #endregion

        #region Constructors
        public TotalsStepViewModel()
            : base(StringResources.TotalCaption, "", StringResources.TotalPageCaption, StringResources.TotalPageMessage)
        {
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The stored source, company and table are replaced together when any of them differs. The
        /// table test compares names, so a new TableViewModel with the same name does not replace
        /// the stored one. Fields are reloaded on every call, whether anything changed or not.
        /// </summary>
        public void Refresh(string dataSourceName, string company, TableViewModel table, IEnumerable<FieldViewModel> fields) 
        {
            if (DataSourceName != dataSourceName || CompanyName != company || Table.Name != table.Name)
            {
                DataSourceName = dataSourceName;
                CompanyName = company;
                Table = table;
            }
            // The load reads the stored Table, which is why the assignments above come first.
            LoadFieldsAsync(dataSourceName, company, fields);
        }
        #endregion

        #region Private Methods
        private async Task LoadFieldsAsync(string dataSourceName, string company, IEnumerable<FieldViewModel> fields)
        {
            // Cleared before the background work starts, so the view shows an empty list until the
            // load finishes.
            NumericFields.Clear();
            var numericFields = new List<FieldViewModel>();
            await Task.Run(() =>
            {
                // A company is opened only for sources that support companies; otherwise the
                // company argument is ignored.
                var dataSource = DataSourceManager.Instance.OpenDataSource(dataSourceName, false);
                if (dataSource.Info.SupportsCompanies)
                {
                    dataSource.OpenCompany(company);
                }
                var table = dataSource.Schema.Tables[Table.Name];
                // Each field is looked up by name in the schema table and kept only if
                // FieldIsNumeric accepts it, in the same order as the input.
                numericFields.AddRange(
                    fields.Where(@field => dataSource.Schema.FieldIsNumeric(table.Fields[@field.Name])));
            });

            NumericFields.AddRange(numericFields);
        }
        #endregion
    }
}
