/*
 * Holds the review page summary: data source name, company, table, string filters, and one row per
 * field flagged as total, group or sort field. Update rebuilds all of it from the wizard's current
 * choices. Fields must be rebuilt first, because UpdateFields clears the rows that groups and
 * sorts then mark or append to.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;

using Telrirex.Data.Shared;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class ReviewAndFinishStepViewModel : StepViewModel
    {
        private string myDataSourceText;
        private string myFieldsText;
        private string myCompanyText;
        private string myTableText;
        private bool mySupportsCompanies;
        private bool myHasFilters;

        /// <summary>
        /// Both collections are created once in the constructor, then cleared and refilled on each
        /// Update rather than replaced.
        /// </summary>
        public ObservableCollection<StringFilterViewModel> Filters { get; private set; }
        public ObservableCollection<FinishFieldViewModel> Fields { get; private set; }

        public string DataSourceText
        {
            get => myDataSourceText;
            set
            {
                if (myDataSourceText != value)
                {
                    myDataSourceText = value;
                    OnPropertyChanged(nameof(DataSourceText));
                }
            }
        }

        public string CompanyText
        {
            get => myCompanyText;
            set
            {
                if (myCompanyText != value)
                {
                    myCompanyText = value;
                    OnPropertyChanged(nameof(CompanyText));
                }
            }
        }

        public string TableText
        {
            get => myTableText;
            set
            {
                if (myTableText != value)
                {
                    myTableText = value;
                    OnPropertyChanged(nameof(TableText));
                }
            }
        }

        public string FieldsText
        {
            get => myFieldsText;
            set
            {
                if (myFieldsText != value)
                {
                    myFieldsText = value;
                    OnPropertyChanged(nameof(FieldsText));
                }
            }
        }

        public bool SupportsCompanies
        {
            get => mySupportsCompanies;
            set
            {
                if (mySupportsCompanies != value)
                {
                    mySupportsCompanies = value;
                    OnPropertyChanged(nameof(SupportsCompanies));
                }
            }
        }

        /// <summary>
        /// Always true for this page.
        /// </summary>
        public bool ShowInformationMessage => true;

        public bool HasFilters
        {
            get => myHasFilters;
            private set
            {
                if (myHasFilters != value)
                {
                    myHasFilters = value;
                    OnPropertyChanged(nameof(HasFilters));
                }
            }
        }

        public ReviewAndFinishStepViewModel() : base(StringResources.ReviewAndFinishCaption, string.Empty,
                                                     StringResources.ReviewAndFinishCaption, StringResources.ReviewAndFinishPageMessageV2)
        {
            Filters = new ObservableCollection<StringFilterViewModel>();
            Fields = new ObservableCollection<FinishFieldViewModel>();
        }

        public void Update(DataSourceInfo dataSource, string company, string table, IEnumerable<FieldViewModel> selectedFields,
                           IEnumerable<StringFilterViewModel> filters, IEnumerable<ReportFilterItemViewModelBase> groups,
                           IEnumerable<ReportFilterItemViewModelBase> sorts)
        {
            // dataSource is dereferenced here and in UpdateCompanyText, so it must not be null.
            DataSourceText = dataSource.Name;
            UpdateCompanyText(dataSource, company);
            TableText = table;

            // Groups and sorts look up rows by caption, so the field rows must exist before they
            // run.
            UpdateFields(selectedFields);
            UpdateGroups(groups);
            UpdateSorts(sorts);

            // Add the filters
            Filters.Clear();
            // HasFilters follows the refilled collection, so an empty filter list hides the filter
            // section.
            Filters.AddRange(filters);
            HasFilters = Filters.Count > 0;
        }

        /// <summary>
        /// Rows are matched by display name, and the first match wins. For example, with rows Name
        /// and Amount, a sort on Amount flags the Amount row, while a sort on Date appends a new
        /// row flagged only as a sort field.
        /// </summary>
        private void UpdateSorts(IEnumerable<ReportFilterItemViewModelBase> sorts)
        {
            foreach (var selectedFieldDisplayName in sorts.Select(sort => sort.SelectedField.DisplayName))
            {
                var field = Fields.FirstOrDefault(f => f.Caption == selectedFieldDisplayName);
                if (field is null)
                {
                    field = new FinishFieldViewModel(selectedFieldDisplayName) { IsSortField = true };
                    Fields.Add(field);
                }
                else
                {
                    field.IsSortField = true;
                }
            }
        }

        private void UpdateGroups(IEnumerable<ReportFilterItemViewModelBase> groups)
        {
            // Same matching as for sorts. A group on a field that is not selected still gets its
            // own row.
            foreach (var selectedFieldDisplayName in groups.Select(group => group.SelectedField.DisplayName))
            {
                var field = Fields.FirstOrDefault(f => f.Caption == selectedFieldDisplayName);
                if (field is null)
                {
                    field = new FinishFieldViewModel(selectedFieldDisplayName) { IsGroupField = true };
                    Fields.Add(field);
                }
                else
                {
                    field.IsGroupField = true;
                }
            }
        }

        private void UpdateFields(IEnumerable<FieldViewModel> selectedFields)
        {
            // Rows are rebuilt in the order of the selected fields, and each carries only its
            // total flag until groups and sorts are applied.
            Fields.Clear();
            foreach (var fieldViewModel in selectedFields)
            {
                var field = new FinishFieldViewModel(fieldViewModel.DisplayName) { IsTotalField = fieldViewModel.IsTotallingField };
                Fields.Add(field);
            }
        }

        private void UpdateCompanyText(DataSourceInfo dataSource, string company)
        {
            // A company is shown only for data sources that support companies. Otherwise the text
            // is cleared, so a company from an earlier choice does not remain.
            if (dataSource.SupportsCompanies)
            {
                CompanyText = company;
                SupportsCompanies = true;
            }
            else
            {
                CompanyText = null;
                SupportsCompanies = false;
            }
        }
    }
}
