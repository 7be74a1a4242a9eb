/*
 * Runs an eight-page report wizard: the constructor builds the step view models in a fixed order,
 * and the current page and its index decide which step is active. A single move command takes a
 * Direction parameter. Its CanExecute check also enables or disables later pages. Each page change
 * calls Update, which pushes the data source, company, table and field choices from the first two
 * steps into the later steps. Leaving the data source page while report items exist goes through
 * HandleWizardReset, which may undo the change or clear the items. Next on the last page builds a
 * ReportInfo from every step, hands it to the wizard and raises ReportCreated.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;

using TalbeTia.UI;
using TalbeTia.UI.ViewModels;
using TalbeTia.UI.Windows;
using Telrirex.Data;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.ReportWizard.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class ReportWizardViewModel : ViewModelBase
    {
        private ObservableCollection<PageViewModel> myPages;
        private PageViewModel myCurrentPage;
        private Command myMoveCommand;
        private string myActionCaption;
        private bool myShowPrevious;

        /// <summary>
        /// Static, so every instance shares it. HandleWizardReset passes it to the warning message
        /// box.
        /// </summary>
        public static IntPtr WindowHandle { get; set; }

        /// <summary>
        /// Created on first access, so the constructor can fill it before any other member touches
        /// it.
        /// </summary>
        public ObservableCollection<PageViewModel> Pages => myPages ?? (myPages = new ObservableCollection<PageViewModel>());

        public PageViewModel CurrentPage
        {
            get => myCurrentPage;
            set
            {
                if (myCurrentPage != value)
                {
                    // These three values describe the page being left, so they must be read before
                    // myCurrentPage is replaced.
                    var oldHasDataSourceStep = myCurrentPage is DataSourceStepViewModel;
                    var hasFieldsStep = myCurrentPage is FieldsStepViewModel;
                    var hasReportItems = HasReportItems();

                    if (hasFieldsStep)
                    {
                        // Field choices are stored each time the fields page is left, so the
                        // values there can later be compared or restored.
                        FieldsStep.StoreValues();
                    }

                    myCurrentPage = value;
                    // IndexOf gives -1 if the new page is not in Pages, and MoveStep and Update
                    // then treat it as coming before the first page.
                    CurrentIndex = Pages.IndexOf(myCurrentPage);
                    OnPropertyChanged(nameof(CurrentPage));

                    // Leaving the data source page with fields, filters, groups, sorts or totals
                    // already chosen goes to the reset prompt. Without any of these, the new data
                    // source values are stored and the wizard just moves on.
                    if (oldHasDataSourceStep)
                    {
                        if (hasReportItems)
                        {
                            HandleWizardReset();
                        }
                        else
                        {
                            DataSourceStep.StoreValues();
                            Update();
                        }
                    }
                    else
                    {
                        Update();
                    }

                    // Both flags depend on which page is current, so they are raised after every
                    // switch even though their own inputs did not change.
                    OnPropertyChanged(nameof(ShowError));
                    OnPropertyChanged(nameof(ShowInformationMessage));
                }
            }
        }

        public string ActionCaption
        {
            get => myActionCaption;
            set
            {
                if (myActionCaption != value)
                {
                    myActionCaption = value;
                    OnPropertyChanged(nameof(ActionCaption));
                }
            }
        }

        public bool ShowPrevious
        {
            get => myShowPrevious;
            set
            {
                if (myShowPrevious != value)
                {
                    myShowPrevious = value;
                    OnPropertyChanged(nameof(ShowPrevious));
                }
            }
        }

        /// <summary>
        /// The command parameter must be a Direction value. Anything else makes the cast in
        /// MoveStep and CanMoveStep throw.
        /// </summary>
        public Command MoveCommand => myMoveCommand ?? (myMoveCommand = new Command(MoveStep, CanMoveStep));

        public bool ShowError
        {
            // On the review page this is true in both cases: either the information message shows,
            // or the item limit has been reached. The setter ignores any value, so the result is
            // always computed.
            get => CurrentPage.ErrorIsVisible || ShowInformationMessage || CurrentPage is ReviewAndFinishStepViewModel && !CanAddItem();
            set { }
        }

        /// <summary>
        /// Shown on the review page only while CanAddItem still allows more items.
        /// </summary>
        public bool ShowInformationMessage => CurrentPage is ReviewAndFinishStepViewModel && CanAddItem();
        private int CurrentIndex { get; set; }
        private DataSourceStepViewModel DataSourceStep { get; }
        private FieldsStepViewModel FieldsStep { get; }
        private FiltersStepViewModel FiltersStep { get; }
        private GroupsStepViewModel GroupsStep { get; }
        private SortsStepViewModel SortsStep { get; }
        private TotalsStepViewModel TotalsStep { get; }
        private FormatsStepViewModel FormatsStep { get; }
        private ReviewAndFinishStepViewModel FinishStep { get; }

        /// <summary>
        /// Open data sources are closed first, so the wizard starts with no open connections. Steps
        /// that get CanAddItem can check the item limit. The null checks in CanAddItem let it run
        /// before all step properties have been assigned.
        /// </summary>
        public ReportWizardViewModel()
        {
            DataSourceManager.Instance.CloseAll();

            DataSourceStep = new DataSourceStepViewModel(CanAddItem);
            FieldsStep = new FieldsStepViewModel();
            FiltersStep = new FiltersStepViewModel(CanAddItem);
            GroupsStep = new GroupsStepViewModel(CanAddItem);
            SortsStep = new SortsStepViewModel(CanAddItem);
            TotalsStep = new TotalsStepViewModel();
            FormatsStep = new FormatsStepViewModel();
            FinishStep = new ReviewAndFinishStepViewModel();

            // This array order is the page order. MoveStep, CanMoveStep's Skip(2) and the Finish
            // caption on the last index all depend on it.
            Pages.AddRange(new StepViewModel[]
                {
                    DataSourceStep, FieldsStep, FiltersStep,
                    GroupsStep, SortsStep, TotalsStep,
                    FormatsStep, FinishStep
                }
            );

            // myCurrentPage is still null here, so the setter takes the plain Update path: the
            // Next caption is set and Previous is hidden.
            CurrentPage = DataSourceStep;

            // Handlers are attached after the first page switch, so events raised during it are
            // not forwarded.
            foreach (var p in Pages)
            {
                p.PropertyChanged += Page_PropertyChanged;
            }

            // Every page after the data source page starts disabled. CanMoveStep enables them
            // again once a table and fields are chosen.
            Pages.Skip(1).ForEach(s => s.IsEnabled = false);
        }

        /// <summary>
        /// Previous stops at the first page. Next advances until the last index and then creates
        /// the report. With eight pages, Next at index 7 calls CreateReport instead of moving.
        /// </summary>
        private void MoveStep(object param)
        {
            switch ((Direction)param)
            {
                case Direction.Previous:
                {
                    if (CurrentIndex > 0)
                    {
                        CurrentPage = Pages[CurrentIndex - 1];
                    }

                    break;
                }
                case Direction.Next:
                {
                    if (CurrentIndex < Pages.Count - 1)
                    {
                        CurrentPage = Pages[CurrentIndex + 1];
                    }
                    else if (CurrentIndex == Pages.Count - 1)
                    {
                        CreateReport();
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Besides its answer, the Next check sets IsEnabled on later pages. Page availability
        /// therefore follows each time the command is queried.
        /// </summary>
        private bool CanMoveStep(object param)
        {
            switch ((Direction) param)
            {
                case Direction.Previous:
                {
                    return CurrentIndex > 0;
                }
                case Direction.Next:
                {
                    // This holds for any valid index, so Finish stays enabled on the last page.
                    var canMove = CurrentIndex < Pages.Count;

                    if (CurrentPage is DataSourceStepViewModel)
                    {
                        canMove = canMove && SchemaSelected();

                        FieldsStep.IsEnabled = canMove;
                        // Pages from the filters page onward stay disabled until at least one
                        // field is selected. This also applies while the fields page itself is
                        // enabled.
                        Pages.Skip(2).ForEach(s => { s.IsEnabled = FieldsStep.SelectedFields.Any() && FieldsStep.IsEnabled; });
                    }
                    else if (CurrentPage is FieldsStepViewModel)
                    {
                        canMove = canMove && FieldsStep.SelectedFields.Any();
                        Pages.Skip(2).ForEach(s => s.IsEnabled = canMove);
                    }

                    return canMove;
                }
                default:
                {
                    return false;
                }
            }
        }

        private bool SchemaSelected()
        {
            // With unchanged values, the stored previous selection is checked, and already
            // selected fields can stand in for a missing table. After a change, the new selection
            // must be complete, with a table.
            if (!DataSourceStep.ValuesChanged())
            {
                // Return false if we don't have any previous data source info.
                if (DataSourceStep.PreviousDataSourceInfo is null)
                {
                    return false;
                }
                // Return false if the previous data source does support companies and no company is selected.
                if (DataSourceStep.PreviousDataSourceInfo.SupportsCompanies && string.IsNullOrEmpty(DataSourceStep.PreviousCompany))
                {
                    return false;
                }

                // Return false when no table is selected and no fields are selected.
                return DataSourceStep.Table != null || FieldsStep.SelectedFields.Count > 0;
            }
            else
            {
                // Return false if we don't have any current data source info.
                if (DataSourceStep.DataSourceInfo is null)
                {
                    return false;
                }

                // Return false if the newly selected data source does support companies and no company is selected.
                if (DataSourceStep.DataSourceInfo.SupportsCompanies && string.IsNullOrEmpty(DataSourceStep.Company))
                {
                    return false;
                }

                // Return false when no table is selected.
                if (DataSourceStep.Table is null)
                {
                    return false;
                }
            }

            return true;
        }

        private void CreateReport()
        {
            // Groups keep their ValidItems order, and selected fields are ordered by Position, not
            // by selection order.
            var reportWizard = new Wizard(ExcelContext.Instance.Report);

            var reportInfo = new ReportInfo(DataSourceStep.Table.DropCaption, FieldsStep.SelectedFields.OrderBy(f => f.Position).Select(f => f.Field).ToArray());

            foreach (var ctl in GroupsStep.ValidItems)
            {
                reportInfo.AddGroup(ctl.SelectedField.Field);
            }

            // Only string filters are passed on; other filter item types in ValidItems are
            // skipped.
            foreach (var filter in FiltersStep.ValidItems.OfType<StringFilterViewModel>())
            {
                reportInfo.AddFilter(new ReportFilter(filter.SelectedField.DropCaption, filter.FilterValue, filter.IsReportOption));
            }

            // A sort on a field that already has a filter marks that filter as the sort field.
            // Otherwise a sort-only filter entry is added. For example, a filter and a sort on the
            // same drop caption become one entry.
            foreach (var sort in SortsStep.ValidItems.OfType<SortViewModel>())
            {
                var filter = reportInfo.GetFilter(sort.SelectedField.DropCaption);
                if (filter != null)
                {
                    filter.IsSortField = true;
                    filter.SortType = sort.SelectedSortDirection.Value;
                }
                else
                {
                    reportInfo.AddFilter(new ReportFilter(sort.SelectedField.DropCaption, sort.SelectedSortDirection.Value));
                }
            }

            // Totals come from the total flag on each selected field, not from the totals page's
            // own list.
            foreach (var f in FieldsStep.SelectedFields.Where(f => f.IsTotallingField))
            {
                reportInfo.AddTotal(f.Field);
            }

            // Set data source temporarily to the wizard selection when it does not match the current default data source.
            if (JetDataSourceSettings.DataSources.Default.Name != DataSourceStep.DataSourceInfo.Name)
            {
                reportInfo.SetDataSource(DataSourceStep.DataSourceInfo.Name);
            }

            // Set the company temporarily to the wizard selection when it does not match the current default company.
            if (DataSourceStep.SupportsCompanies && DataSourceStep.Company != DataSourceStep.DataSourceInfo.DefaultCompany)
            {
                reportInfo.Company = DataSourceStep.Company;
            }

            // Format choices and the table's field cache need are copied just before creation,
            // after all items have been added.
            reportInfo.ExcelFormating = FormatsStep.IsAddExcelFormattingChecked;
            reportInfo.OutlineGroups = FormatsStep.IsOutlineGroupsChecked;
            reportInfo.UseFieldCache = DataSourceStep.Table.FieldCacheRequired;

            try
            {
                // ReportCreated and bringing the window forward happen only when creation does not
                // throw. Otherwise the error is shown and the wizard stays open.
                reportWizard.CreateReport(reportInfo);
                ReportCreated?.Invoke(this, EventArgs.Empty);

                // Bring the Excel window to the front after the report is created, so that the report results are visible.
                WinApi.SetForegroundWindow(ExcelContext.Instance.Handle);
            }
            catch (Exception ex)
            {
                ErrorHandler.ShowError(ex);
            }
        }

        private void Update()
        {
            // The button reads Finish only on the last index, matching MoveStep, which creates the
            // report there.
            ActionCaption = CurrentIndex == Pages.Count - 1 ? StringResources.FinishCaption : StringResources.NextCaption;
            ShowPrevious = !(CurrentPage is DataSourceStepViewModel);

            // The filters page is offered every available field. The groups and sorts pages are
            // offered only the selected fields.
            if (CurrentPage is ReportFilterItemsViewModelBase itemsViewModel)
            {
                if (CurrentPage is FiltersStepViewModel)
                {
                    itemsViewModel.Refresh(DataSourceStep.DataSourceInfo.Name, DataSourceStep.Company, DataSourceStep.Table,
                        FieldsStep.AvailableFields.Select(f => new FieldViewModel(f.Field)));
                }
                else
                {
                    itemsViewModel.Refresh(DataSourceStep.DataSourceInfo.Name, DataSourceStep.Company, DataSourceStep.Table,
                        FieldsStep.SelectedFields.Select(f => new FieldViewModel(f.Field)));
                }
            }

            if (CurrentPage is DataSourceStepViewModel)
            {
                // Already on the first page, the limit message appears when the data source and
                // company choices alone leave no room for more items.
                DataSourceStep.ErrorText = !CanAddItem() ? StringResources.MaximumFilterCountReachedMessage : string.Empty;
            }
            else if (CurrentPage is FieldsStepViewModel)
            {
                // The fields page gets the current data source, company and table each time it is
                // shown, so it lists fields of the latest choice.
                FieldsStep.DataSourceInfo = DataSourceStep.DataSourceInfo;
                FieldsStep.Company = DataSourceStep.Company;
                FieldsStep.Table = DataSourceStep.Table;
            }
            else if (CurrentPage is TotalsStepViewModel)
            {
                TotalsStep.Refresh(DataSourceStep.DataSourceInfo.Name, DataSourceStep.Company, DataSourceStep.Table, FieldsStep.SelectedFields);
            }
            else if (CurrentPage is FormatsStepViewModel)
            {
                // Outline grouping can only be switched on when at least one valid group exists.
                FormatsStep.IsOutlineGroupsEnabled = GroupsStep.ValidItems.Any();
            }
            else if (CurrentPage is ReviewAndFinishStepViewModel)
            {
                // Every items page is refreshed again before the summary is built, so the review
                // reflects the current fields even if a page was never opened.
                FiltersStep.Refresh(DataSourceStep.DataSourceInfo.Name, DataSourceStep.Company, DataSourceStep.Table,
                                    FieldsStep.AvailableFields.Select(f => new FieldViewModel(f.Field)));
                GroupsStep.Refresh(DataSourceStep.DataSourceInfo.Name, DataSourceStep.Company, DataSourceStep.Table,
                                   FieldsStep.SelectedFields.Select(f => new FieldViewModel(f.Field)));
                SortsStep.Refresh(DataSourceStep.DataSourceInfo.Name, DataSourceStep.Company, DataSourceStep.Table,
                                  FieldsStep.SelectedFields.Select(f => new FieldViewModel(f.Field)));
                TotalsStep.Refresh(DataSourceStep.DataSourceInfo.Name, DataSourceStep.Company, DataSourceStep.Table, FieldsStep.SelectedFields);
                FinishStep.Update(DataSourceStep.DataSourceInfo, DataSourceStep.Company, DataSourceStep.Table.DisplayName,
                                  FieldsStep.SelectedFields, FiltersStep.ValidItems.Cast<StringFilterViewModel>(),
                                  GroupsStep.ValidItems, SortsStep.ValidItems);
            }
        }

        private bool HasReportItems()
        {
            // True as soon as any step holds a selection. A selected total counts even when no
            // other item exists.
            return FieldsStep.SelectedFields.Any() ||
                   FiltersStep.ValidItems.Any() ||
                   GroupsStep.ValidItems.Any() ||
                   SortsStep.ValidItems.Any() ||
                   TotalsStep.NumericFields.Any(f => f.IsSelected);
        }

        private void ClearReportItems()
        {
            // Clears everything chosen after the data source. The data source page itself keeps
            // its values.
            FieldsStep.SelectedFields.Clear();
            FieldsStep.SelectAll = false;
            FiltersStep.Items.Clear();
            GroupsStep.Items.Clear();
            SortsStep.Items.Clear();
            TotalsStep.NumericFields.Clear();
            FormatsStep.ClearOptions();
        }

        /// <summary>
        /// Returns a boolean value based on whether filter addition criteria are met
        /// </summary>
        /// <returns>true - if filter count is less than our max filters allowed; otherwise false</returns>
        private bool CanAddItem()
        {
            // Counts how many filter-like entries the report will need. Example: non-default data
            // source 1, default company 0, three filters, two groups, and sorts on A (already a
            // filter), B, and one with no field give 1+0+3+2+1+1 = 8. That is below 10, so another
            // item may be added.
            var count = 0;

            // Add one to the count if the newly selected data source does not match the current default data source object.
            if (DataSourceStep?.DataSourceInfo != JetDataSourceSettings.DataSources.Default)
            {
                count++;
            }

            // Add one to the count if the newly selected company does not match the current default company.
            if (DataSourceStep?.Company != JetDataSourceSettings.DataSources.Default?.DefaultCompany)
            {
                count++;
            }

            // Count any added report filters.
            count += FiltersStep?.Items.Count() ?? 0;

            // Count any added grouping filters.
            count += GroupsStep?.Items.Count() ?? 0;

            // Count any sorts that have not been added as filters.
            if (FiltersStep != null && SortsStep != null)
            {
                // A sort whose field already appears among the filters is merged into that filter
                // in CreateReport, so it adds nothing. Sorts without a field are counted
                // separately.
                count += SortsStep.Items.Count(p => p.SelectedField != null && FiltersStep.Items.All(p2 => p2.SelectedField?.Field.Name != p.SelectedField?.Field.Name));
                count += SortsStep.Items.Count(i => i.SelectedField == null);
            }

            return count < 10;
        }

        private void HandleWizardReset()
        {
            // When the data source values have not changed since they were stored, the move simply
            // continues with a refresh.
            if (DataSourceStep.ValuesChanged())
            {
                if (JetMessageBoxNoHeader.Show(StringResources.ReportWizardDataSourceChangeWarningMessage, WindowHandle) == JetDialogResult.Ok)
                {
                    // Delay the move to avoid moving to the data source page while moving to the fields page.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Assigning the backing field skips the CurrentPage setter, so its store
                        // and reset logic does not run again. The page change is announced by hand
                        // after Update.
                        myCurrentPage = DataSourceStep;
                        CurrentIndex = Pages.IndexOf(DataSourceStep);
                        // On OK, the stored data source and field values come back and the wizard
                        // returns to the data source page.
                        DataSourceStep.RestoreValues();
                        FieldsStep.RestoreValues();
                        Update();
                        OnPropertyChanged(nameof(CurrentPage));
                    }));
                }
                else
                {
                    // Delay the move to avoid moving to the data source page while moving to the fields page.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Otherwise the new data source is kept: its values and the field values
                        // are stored, all report items are cleared, and the wizard lands on the
                        // fields page.
                        myCurrentPage = FieldsStep;
                        CurrentIndex = Pages.IndexOf(FieldsStep);
                        DataSourceStep.StoreValues();
                        FieldsStep.StoreValues();
                        ClearReportItems();
                        Update();
                        OnPropertyChanged(nameof(CurrentPage));
                    }));
                }
            }
            else
            {
                Update();
            }
        }

        private void Page_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any page's error visibility feeds the wizard-wide ShowError, so only this property
            // is forwarded.
            if (e.PropertyName == nameof(PageViewModel.ErrorIsVisible))
            {
                OnPropertyChanged(nameof(ShowError));
                OnPropertyChanged(nameof(ShowInformationMessage));
            }
        }

        /// <summary>
        /// Raised only after CreateReport finishes without an exception.
        /// </summary>
        public event EventHandler ReportCreated;
    }
}
