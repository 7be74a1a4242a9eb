/*
 * Runs the table builder dialog. The window binds a ReportViewModel as its DataContext and routes
 * field adds, removals and filter-list picks into that model's ReportFields. It also tracks which
 * expander panel the user last clicked. Report templates are written to and read from XML files.
 * IsDirty compares the last saved or loaded template with one generated fresh from the model, and
 * the close, open and save paths all use it to decide whether to prompt and whether to veto.
 * Closing calls PromptWhenClosing first, then generates the report if OK was pressed and nothing
 * vetoed the close, and passes that outcome back through DialogResult.
 */
namespace Telrirex.TableUI.Views
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Documents;
    using System.Windows.Input;
    using System.Windows.Interop;
    using TalbeTia;
    using TalbeTia.UI;
    using TalbeTia.UI.Controls;
    using TalbeTia.UI.Extensions;
    using TalbeTia.UI.Windows;
    using Telrirex.Framework;
    using GartaDex;
    using GartaDex.Resources;
    using Telrirex.Telemetry.Models;
    using Telrirex.TableUI.ViewModels;
    using Microsoft.Win32;
    using System.Xml;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal partial class MainWindow : JetWindow
    {
        /// <summary>
        /// Attached flag that marks the expander the user is working in. It is registered without
        /// metadata, so its default is false; Element_GotFocus clears it on all seven expanders and
        /// then sets it on one.
        /// </summary>
        public static readonly DependencyProperty IsActiveControlProperty =
            DependencyProperty.RegisterAttached("IsActiveControl", typeof(bool), typeof(MainWindow));

        public MainWindow()
        {
            _loadStart = DateTime.Now;

            // This must come before InitializeComponent so that an Application object exists when
            // the XAML and its resources are loaded.
            this.EnsureApplicationResources();

            AssemblyLoader.Load();

            InitializeComponent();

            // Every mouse press anywhere in the window tunnels to Element_GotFocus before child
            // controls see it, which is how the active expander follows the user's clicks.
            this.AddHandler(Mouse.PreviewMouseDownEvent, new RoutedEventHandler(this.Element_GotFocus));

            // Each filter box drives one list. FilterMatches decides whether each item stays
            // visible, and GetExactMatch returns the item whose whole name equals the typed text.
            this.FieldListFilterControl.List = this.FieldSelection.FieldsListView;
            this.SpecialFieldListFilterControl.List = this.SpecialFieldSelection.SpecialFieldsListView;

            this.FieldListFilterControl.FilterMatches = this.FieldMatchesFilter;
            this.FieldListFilterControl.GetExactMatch = this.GetExactFieldMatch;

            this.SpecialFieldListFilterControl.FilterMatches = this.SpecialFieldFilterMatches;
            this.SpecialFieldListFilterControl.GetExactMatch = this.GetExactSpecialFieldMatch;

            // Only OK_Click sets this to true, so closing by Escape, by Cancel or from the title
            // bar ends with DialogResult false.
            this.RunReport = false;
            
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            // Giving the window a native owner lets CenterOwner place it over
            // ExcelContext.Instance.Handle and keeps it above that window.
            WindowInteropHelper windowInteropHelper = new WindowInteropHelper(this);
            windowInteropHelper.Owner = ExcelContext.Instance.Handle;
        }
        
        public static void SetIsActiveControl(DependencyObject element, bool value)
        {
            element.SetValue(MainWindow.IsActiveControlProperty, value);
        }

        public static bool GetIsActiveControl(DependencyObject element)
        {
            return (bool)element.GetValue(MainWindow.IsActiveControlProperty);
        }

        /// <summary>
        /// A new Application registers itself as Application.Current, so the instance does not need
        /// to be stored. OnExplicitShutdown stops the closing of this window from shutting that
        /// Application down.
        /// </summary>
        private void EnsureApplicationResources()
        {
            if (Application.Current == null)
            {
                // create the Application object
                new Application { ShutdownMode = ShutdownMode.OnExplicitShutdown };
            }
        }

        /// <summary>
        /// An expanded panel gets a star share of the space and a collapsed one gets Auto, which
        /// fits its header. With both panels expanded, links gets 1.5 parts for every 1 part
        /// filters gets. The links row is left alone while its expander is hidden.
        /// </summary>
        private void SetVisibleLinksAndFiltersHeights()
        {
            if (this.LinksExpander != null && this.LinksExpander.Visibility == Visibility.Visible)
            {
                this.LinksRow.Height = this.LinksExpander.IsExpanded ? new GridLength(1.5, GridUnitType.Star) : new GridLength(1.0, GridUnitType.Auto);
            }

            if (this.FiltersExpander != null)
            {
                this.FiltersRow.Height = this.FiltersExpander.IsExpanded ? new GridLength(1.0, GridUnitType.Star) : new GridLength(1.0, GridUnitType.Auto);
            }
        }

        private Expander ActiveExpander { get; set; }

        private bool CancelClose { get; set; }

        private bool RunReport { get; set; }

        /// <summary>
        /// There is never anything to save until a primary table is chosen. After that, a report
        /// with no ReportTemplate yet (never saved or loaded) always counts as changed.
        /// </summary>
        private bool IsDirty
        {
            get
            {
                var rvm = this.DataContext as ReportViewModel;
                return rvm != null && rvm.HasPrimaryTable && (rvm.ReportTemplate == null || !rvm.ReportTemplate.Equals(rvm.GenerateTemplate()));
            }
        }

        private DateTime _loadStart { get; set; }
        private Stopwatch _stopwatch { get; set; }

        private bool FieldMatchesFilter(object item)
        {
            ReportFieldViewModel field = item as ReportFieldViewModel;
            // The match is a case-insensitive substring test, done by upper-casing both sides. For
            // example, "cust" keeps "Customer Name". An empty filter keeps every field, and items
            // that are not ReportFieldViewModel are always kept.
            return field == null || field.DisplayName.ToUpper().Contains(this.FieldListFilterControl.FilterValue.ToUpper());
        }

        private object GetExactFieldMatch()
        {
            // Matches the whole name, ignoring case. If several fields share that name the first
            // one wins, and null is returned when none matches.
            return this.FieldSelection.FieldsListView.Items.Cast<ReportFieldViewModel>().Where(item => item.DisplayName.ToUpper() == this.FieldListFilterControl.FilterValue.ToUpper()).FirstOrDefault();
        }

        /// <summary>
        /// Same test as FieldMatchesFilter, but it reads the special-fields filter box.
        /// </summary>
        private bool SpecialFieldFilterMatches(object item)
        {
            ReportFieldViewModel field = item as ReportFieldViewModel;
            return field == null || field.DisplayName.ToUpper().Contains(this.SpecialFieldListFilterControl.FilterValue.ToUpper());
        }

        private object GetExactSpecialFieldMatch()
        {
            return this.SpecialFieldSelection.SpecialFieldsListView.Items.Cast<ReportFieldViewModel>().Where(item => item.DisplayName.ToUpper() == this.SpecialFieldListFilterControl.FilterValue.ToUpper()).FirstOrDefault();
        }

        private void PromptWhenClosing()
        {
            // Reset on every attempt so that a veto from an earlier close attempt does not block
            // this one.
            this.CancelClose = false;
            
            this.PromptForTemplateSaveOnClose();
        }

        private void PromptForTemplateSaveOnClose()
        {
            // When nothing has changed, no prompt appears, CancelClose stays false and RunReport
            // keeps whatever OK or Cancel set.
            if (this.IsDirty)
            {
                var result = this.PromptForTemplateSave(JetDialogButtons.YesNoCancel);

                switch (result)
                {
                    case JetDialogResult.Yes:
                        bool? saveResult;
                        this.SaveTemplate(out saveResult);
                        // false means the user dismissed the Save As dialog or the write failed,
                        // so the close is vetoed. null means the file was written to its existing
                        // path without a dialog, and the close goes ahead.
                        if (saveResult == false)
                        {
                            this.CancelClose = true;
                            this.RunReport = false;
                        }
                        break;
                    case JetDialogResult.Cancel:
                        this.CancelClose = true;
                        this.RunReport = false;
                        break;
                    // No, or an edition where PromptForTemplateSave answers No without asking,
                    // lets the close go ahead without saving.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Returns whether an open may continue. The prompt has no Cancel button, so the user can
        /// only save or discard.
        /// </summary>
        private bool PromptForTemplateSaveOnOpen()
        {
            if (this.IsDirty)
            {
                var result = this.PromptForTemplateSave(JetDialogButtons.YesNo);

                if (result == JetDialogResult.Yes)
                {
                    bool? saveResult;
                    this.SaveTemplate(out saveResult);
                    // The open goes ahead unless the save reports false. A declined prompt, or
                    // no changes at all, falls through to true.
                    return saveResult != false;
                }
            }
            return true;
        }

        private JetDialogResult PromptForTemplateSave(JetDialogButtons buttons)
        {
            // Editions that cannot save templates answer No without showing a dialog, so callers
            // treat the changes as discarded.
            if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress || ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials)
            {
                return JetDialogResult.No;
            }

            ReportViewModel report = (ReportViewModel)this.DataContext;

            string message = StringResources.TableBuilderTemplateSaveMessage;
            // A report that already has a file gets the resave wording with the file name without
            // its extension; for example, "Sales.xml" gives "Sales".
            if (!String.IsNullOrEmpty(report.TemplateFilePath))
            {
                message = string.Format(StringResources.TableBuilderTemplateResaveMessage, Path.GetFileNameWithoutExtension(report.TemplateFilePath));
            }

            return JetMessageBoxNoHeader.Show(message, this, JetDialogIcon.Warning, buttons: buttons);
        }

        private void SaveAsTemplate()
        {
            bool? saveResult;
            this.SaveAsTemplate(out saveResult);
        }

        /// <summary>
        /// saveResult stays null when no report is bound, and is false when the dialog is
        /// dismissed. Once a file is chosen, SaveTemplate runs with a non-empty path, so it takes
        /// its direct-write branch and does not come back here. The new path is kept on the report
        /// even if that write then fails.
        /// </summary>
        private void SaveAsTemplate(out bool? saveResult)
        {
            saveResult = null;
            ReportViewModel report = this.DataContext as ReportViewModel;
            if (report != null)
            {
                // AddExtension with DefaultExt appends ".xml" when the user types a name without
                // an extension.
                var sfd = new SaveFileDialog { AddExtension = true, CreatePrompt = false, DefaultExt = ".xml", Filter = StringResources.ReportTemplateFileFilter, Title = StringResources.SaveTemplateDialogCaption, ValidateNames = true };

                if (!String.IsNullOrEmpty(report.TemplateFilePath))
                {
                    sfd.InitialDirectory = Path.GetDirectoryName(report.TemplateFilePath);
                    sfd.FileName = Path.GetFileName(report.TemplateFilePath);
                }
                else
                {
                    // With no earlier file, the dialog starts in its default folder and suggests
                    // the default template caption as the name.
                    sfd.FileName = StringResources.TableBuilderDefaultTemplateCaption;
                }

                saveResult = sfd.ShowDialog(this);

                if (saveResult.HasValue && saveResult.Value)
                {
                    report.TemplateFilePath = sfd.FileName;
                    this.SaveTemplate(out saveResult);
                }
            }
        }

        private void SaveTemplate()
        {
            bool? saveResult;
            this.SaveTemplate(out saveResult);
        }

        /// <summary>
        /// When the report already has a path, the template is written directly; saveResult stays
        /// null on success and becomes false only if the report is still dirty afterwards. Without
        /// a path, the choice of file goes to SaveAsTemplate, which comes back here once a path is
        /// set.
        /// </summary>
        private void SaveTemplate(out bool? saveResult)
        {
            saveResult = null;
            ReportViewModel report = this.DataContext as ReportViewModel;
            if (report != null)
            {
                if (!String.IsNullOrEmpty(report.TemplateFilePath))
                {
                    WriteTemplate(report);
                    if (this.IsDirty)
                    {
                        saveResult = false;
                    }
                }
                else
                {
                    this.SaveAsTemplate(out saveResult);
                }
            }
        }

        /// <summary>
        /// Shows a wait cursor for the write, and the finally block always restores it. Only
        /// BelroTiaException, IOException and UnauthorizedAccessException are shown to the user;
        /// any other exception passes to the caller.
        /// </summary>
        private static void WriteTemplate(ReportViewModel report)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                // ReportTemplate is replaced only after the file is written, so IsDirty stays true
                // if the write throws.
                var template = report.GenerateTemplate();

                // XmlTextWriter creates the file or overwrites it. The using block closes the file
                // before ReportTemplate is updated.
                using (var xmlWriter = new XmlTextWriter(report.TemplateFilePath, Encoding.UTF8))
                {
                    template.WriteXml(xmlWriter);
                }

                report.ReportTemplate = template;
            }
            catch (BelroTiaException ex)
            {
                ErrorHandler.ShowError(ex);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                ErrorHandler.ShowError(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private bool CanOpen()
        {
            // Same condition as CanSave: a report must be bound and the edition must not be
            // Express, Financials or a simulated form of either.
            return this.DataContext is ReportViewModel && !ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress && !ProductManager.Instance.IsTelrirexFinancials && !ProductManager.Instance.IsSimulatedFinancials;
        }

        private void OpenReportTemplate()
        {
            // The save prompt comes before the file dialog, so pending changes can be kept.
            // Cancelling the file dialog afterwards leaves the current report bound.
            if (!this.PromptForTemplateSaveOnOpen())
            {
                return;
            }

            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Multiselect = false;
            ofd.Title = StringResources.OpenFileDialogCaption;
            ofd.Filter = StringResources.ReportTemplateFileFilter;
            ofd.CheckFileExists = true;

            bool? result = ofd.ShowDialog();

            if (result.HasValue && result.Value)
            {
                string filename = ofd.FileName;

                this.LoadTemplate(filename);
            }
        }

        /// <summary>
        /// Reads the template and builds a new ReportViewModel over the default data source.
        /// DataContext is assigned last, so any exception thrown earlier leaves the previous report
        /// in place.
        /// </summary>
        private void LoadTemplate(string filename)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            try
            {
                var reportInfo = TableReportInfo.LoadXml(XmlReader.Create(filename));
                var reportVM = new ReportViewModel(DataSourceManager.Instance.OpenDataSource(JetDataSourceSettings.DataSources.Default.Name, false), reportInfo, filename);
                if (reportVM.IsExpress)
                { 
                    // Express rejects a template that has any non-inclusive link filter or any
                    // formula field.
                    if (reportVM.ReportTemplate.LinkFilters.Any(lf => !lf.IsInclusive))
                    {
                        throw new ExpressDoesNotSupportLinkEqualsException(filename);
                    }
                    if (reportVM.HasFormulaFields)
                    {
                        throw new ExpressDoesNotSupportFormulaFieldsException(filename);
                    }
                }
                this.DataContext = reportVM;
            }
            catch (BelroTiaException ex)
            {
                ErrorHandler.ShowError(ex);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private bool CanSave()
        {
            return this.DataContext is ReportViewModel && !ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress && !ProductManager.Instance.IsTelrirexFinancials && !ProductManager.Instance.IsSimulatedFinancials;
        }

        /// <summary>
        /// Timing starts at Loaded, so the telemetry measures how long the window was shown, not
        /// how long it took to build. EnsureHandle creates the native window if it does not exist
        /// yet, so the style update has a handle to act on.
        /// </summary>
        private void TableUIWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _stopwatch = new Stopwatch();
            _stopwatch.Start();

            WinApi.UpdateWindowStyle(new WindowInteropHelper(this).EnsureHandle(), true, false, true, false);
        }

        private void TableUIWindow_Closing(object sender, CancelEventArgs e)
        {
            // The prompt must run first because it sets both CancelClose and RunReport, and a veto
            // also clears RunReport so no report is generated.
            this.PromptWhenClosing();

            e.Cancel = this.CancelClose;

            if (this.RunReport)
            {
                if(this.DataContext is ReportViewModel)
                {
                    (this.DataContext as ReportViewModel).GenerateReportCommand.Execute(null);
                }
            }

            // DialogResult carries RunReport to the caller, so it is true only after OK with no
            // veto.
            this.DialogResult = this.RunReport;

        }

        private void TableUIWindow_Closed(object sender, EventArgs e)
        {
            _stopwatch.Stop();
            // The last argument is true whenever the dialog did not end with DialogResult true,
            // whether it was false or null.
            ExcelAddInTelemetryManager.Instance.Log(new WindowEvent("TableBuilder", _stopwatch.Elapsed.TotalSeconds, this.DialogResult != true));
        }

        private void TableUIWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                JetHelpManager.ShowHelp(JetHelpTopics.TableBuilder);
            }

            // Control must be the only modifier held; Ctrl+Shift+S, for example, does not match.
            // Ctrl+O is marked handled so the focused control does not also act on it.
            if (e.KeyboardDevice.Modifiers == ModifierKeys.Control)
            {
                switch (e.Key)
                {
                    case Key.O:
                        if (this.CanOpen())
                        {
                            this.OpenReportTemplate();
                            e.Handled = true;
                        }
                        break;
                    case Key.S:
                        if (this.CanSave())
                        {
                            this.SaveTemplate();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        private void TableUIWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape goes through the normal close path, so the unsaved-changes prompt still runs
            // and RunReport keeps its value.
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        private void FieldSelectionControl_FieldAdded(object sender, FieldRoutedEventArgs e)
        {
            var reportVm = this.DataContext as ReportViewModel;
            // Adding a field that is already in the report does nothing, but the event is still
            // marked handled.
            if (reportVm != null && !reportVm.ReportFields.Contains(e.Field))
            {
                var filterable = e.Field as IFilterableViewModel;
                if (filterable != null)
                { 
                    // A filterable field becomes the selected item before it joins the report.
                    reportVm.SelectedItem = filterable;
                }
                reportVm.ReportFields.Add(e.Field);
                // Only picks from the main field list clear the filter text and put focus back in
                // the box, ready for the next name.
                if (sender == this.FieldSelection)
                {
                    this.FieldListFilterControl.FilterValue = string.Empty;
                    this.FieldListFilterControl.FilterTextBox.Focus();
                }
            }
            e.Handled = true;
        }

        private void FieldSelectionControl_FieldRemoved(object sender, FieldRoutedEventArgs e)
        {
            var reportVm = this.DataContext as ReportViewModel;
            // Fields not in the report are ignored, and the event is marked handled either way.
            if (reportVm != null && reportVm.ReportFields.Contains(e.Field))
            {
                reportVm.RemoveField(e.Field);
            }
            e.Handled = true;
        }

        private void Element_GotFocus(object sender, RoutedEventArgs e)
        {
            // The expander is looked up from the mouse position, not from the source of the event.
            // This runs on PreviewMouseDown rather than GotFocus to avoid resetting the active expander while the window is loading.

            var expander = this.GetElementContainingPoint<Expander>(Mouse.GetPosition(this));
            var reportVm = this.DataContext as ReportViewModel;
            // Skipped while a lookup is running and when the click lands in the expander that is
            // already active.
            if (reportVm != null && !reportVm.IsLookupInProgress && expander != null && expander != this.ActiveExpander)
            {
                // clear out all other IsActiveControl attached properties
                SetIsActiveControl(this.ReportLayoutExpander, false);
                // Clearing all seven expanders before setting one leaves exactly one of them
                // flagged.
                SetIsActiveControl(this.ReportLayoutMessageExpander, false);
                SetIsActiveControl(this.TablesExpander, false);
                SetIsActiveControl(this.FieldsExpander, false);
                SetIsActiveControl(this.SpecialFieldsExpander, false);
                SetIsActiveControl(this.FiltersExpander, false);
                SetIsActiveControl(this.LinksExpander, false);

                SetIsActiveControl(expander, true);

                if (expander == this.ReportLayoutExpander)
                {
                    // Pushes the layout's selection into SelectedItem first. Setting SelectedItem
                    // to null and then back makes listeners see a change even though the final
                    // value is the same.
                    this.ReportLayout_GotFocus(sender, e);
                    IColumnViewModel col = this.ReportLayout.SelectedItem;
                    this.ReportLayout.SelectedItem = null;
                    this.ReportLayout.SelectedItem = col;
                }

                if (expander == this.TablesExpander)
                {
                    // The same null-and-restore step makes the table selection notify again.
                    ReportTableViewModel tbl = this.TableSelection.SelectedTable;
                    this.TableSelection.SelectedTable = null;
                    this.TableSelection.SelectedTable = tbl;
                }

                this.ActiveExpander = expander;
            }
        }

        private void ReportLayoutControl_SelectionChanged(object sender, FieldRoutedEventArgs e)
        {
            var reportVm = this.DataContext as ReportViewModel;
            if (reportVm != null)
            {
                // A field that is not IFilterableViewModel clears SelectedItem to null.
                reportVm.SelectedItem = e.Field as IFilterableViewModel;
            }
        }

        private void ReportLayout_GotFocus(object sender, RoutedEventArgs e)
        {
            var reportVm = this.DataContext as ReportViewModel;
            if (reportVm != null)
            {
                // Reads the selection from the control inside ReportLayoutExpander, not from the
                // sender.
                var reportLayoutControl = this.ReportLayoutExpander.Content as ReportLayoutControl;
                if (reportLayoutControl != null)
                {
                    reportVm.SelectedItem = reportLayoutControl.SelectedItem as IFilterableViewModel;
                }
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // RunReport must be set before Close, because TableUIWindow_Closing reads it.
            this.RunReport = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.RunReport = false;
            this.Close();
        }

        /// <summary>
        /// Fields and special fields share one area, so expanding one collapses the other. Setting
        /// IsExpanded to false raises SpecialFieldsExpander's Collapsed event.
        /// </summary>
        private void Fields_Expanded(object sender, RoutedEventArgs e)
        {
            this.FieldsRow.Height = new GridLength(1.0, GridUnitType.Star);
            this.SpecialFieldsRow.Height = new GridLength(1.0, GridUnitType.Auto);
            if (this.SpecialFieldsExpander != null)
            {
                this.SpecialFieldsExpander.IsExpanded = false;
            }
        }

        private void Fields_Collapsed(object sender, RoutedEventArgs e)
        {
            // With fields collapsed to their header, the special-fields row takes the star share.
            this.FieldsRow.Height = new GridLength(1.0, GridUnitType.Auto);
            this.SpecialFieldsRow.Height = new GridLength(1.0, GridUnitType.Star);
        }

        private void SpecialFields_Expanded(object sender, RoutedEventArgs e)
        {
            // This raises Fields_Collapsed, which swaps the row heights.
            this.FieldsExpander.IsExpanded = false;
        }

        private void FiltersExpander_Expanded(object sender, RoutedEventArgs e)
        {
            // When the links panel is showing, the two panels share the space through
            // SetVisibleLinksAndFiltersHeights; otherwise filters takes all the star space.
            if (this.LinksExpander != null && (this.LinksExpander.IsExpanded || this.LinksExpander.IsVisible))
            {
                this.SetVisibleLinksAndFiltersHeights();
            }
            else
            {
                this.FiltersRow.Height = new GridLength(1.0, GridUnitType.Star);
                this.LinksRow.Height = new GridLength(1.0, GridUnitType.Auto);
            }
        }

        private void FiltersExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.FiltersRow.Height = new GridLength(1.0, GridUnitType.Auto);
        }

        private void LinksExpander_Expanded(object sender, RoutedEventArgs e)
        {
            this.SetVisibleLinksAndFiltersHeights();
        }

        private void LinksExpander_Collapsed(object sender, RoutedEventArgs e)
        {
            this.LinksRow.Height = new GridLength(1.0, GridUnitType.Auto);
        }

        private void LinksExpander_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing the links panel always expands it. Hiding it gives its space back to
            // filters.
            if (this.LinksExpander.IsVisible)
            {
                this.LinksExpander.IsExpanded = true;
                this.SetVisibleLinksAndFiltersHeights();
            }
            else
            {
                this.FiltersRow.Height = new GridLength(1.0, GridUnitType.Star);
                this.LinksRow.Height = new GridLength(1.0, GridUnitType.Auto);
            }
        }

        private void FieldListFilterControl_ItemSelected(object sender, ItemRoutedEventArgs e)
        {
            ReportViewModel reportViewModel = this.DataContext as ReportViewModel;
            if (reportViewModel != null)
            {
                // Toggles the list's selected field: a field already in the report is removed and
                // any other field is added. The filter is then cleared.
                ReportFieldViewModel item = this.FieldSelection.FieldsListView.SelectedItem as ReportFieldViewModel;
                if (reportViewModel.ReportFields.Contains(item))
                {
                    reportViewModel.ReportFields.Remove(item);
                }
                else
                {
                    reportViewModel.ReportFields.Add(item);
                }

                this.FieldListFilterControl.FilterValue = string.Empty;
            }  
        }

        private void SpecialFieldListFilterControl_ItemSelected(object sender, ItemRoutedEventArgs e)
        {
            var reportViewModel = this.DataContext as ReportViewModel;
            if (reportViewModel != null)
            {
                // Adds the special-fields list's current selection to the report.
                var item = this.SpecialFieldSelection.SpecialFieldsListView.SelectedItem as ReportFieldViewModel;
                reportViewModel.ReportFields.Add(item);
            }
        }

        private void ResourcesHyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            try
            {
                // Chooses between two fixed links depending on the type of the default data
                // source.
                System.Diagnostics.Process.Start(new ProcessStartInfo(JetDataSourceSettings.DataSources.Default.Type == Shared.DataSourceType.GreatPlains ? "https://go.vendor.example/express-gp" : "https://go.vendor.example/express-nav"));
            }
            catch(Exception)
            {

            }
        }

        private void AddFormulaButton_Click(object sender, RoutedEventArgs e)
        {
            ReportViewModel report = this.DataContext as ReportViewModel;
            if (report != null)
            { 
                // The new formula field starts with the default formula caption as its header and
                // is given the report's field list as its Columns.
                FormulaFieldViewModel newFormula = new FormulaFieldViewModel
                {
                    Header = StringResources.TableBuilderFormulaHeaderCaption,
                    Columns = report.ReportFields
                };
                report.ReportFields.Add(newFormula);
            }
        }

        private void SaveMenuItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The menu commands use the same edition checks as the keyboard shortcuts.
            e.CanExecute = this.CanSave();
            e.Handled = true;
        }

        private void SaveMenuItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each menu action logs a click event before it does its work.
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("TableBuilder_SaveTemplate"));

            this.SaveTemplate();
        }

        private void SaveAsMenuItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("TableBuilder_SaveAsTemplate"));

            this.SaveAsTemplate();
        }

        private void OpenMenuItem_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.CanOpen();
            e.Handled = true;
        }

        private void OpenMenuItem_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("TableBuilder_OpenTemplate"));

            this.OpenReportTemplate();
        }

        private void FilterItemsControl_OnFilterAdded(object sender, RoutedEventArgs e)
        {
            // The control can hold either filters or links. Each conditional call runs only when
            // DataContext is of that view-model type.
            var filters = sender as FilterItemsControl;
            if (filters == null)
            {
                return;
            }

            (filters.DataContext as FilterItemsViewModel<FilterViewModel>)?.AddCommand.Execute(null);
            (filters.DataContext as LinkItemsViewModel<LinkViewModel>)?.AddCommand.Execute(null);
        }
    }
}
