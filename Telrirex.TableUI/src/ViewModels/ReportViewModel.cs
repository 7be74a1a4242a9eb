/*
 * Backs a table report builder: it holds the chosen primary table, its linked tables and filters,
 * and an ordered list of report columns, and it converts between these view models and a
 * TableReportInfo template in both directions. The list-changed handler set up in the constructor
 * makes each added column's header unique, attaches a rename listener and hands the column the
 * shared list. Rename events then rewrite structured references inside formula columns.
 * GenerateTemplate walks the primary table filters, the columns and the link chains to build a
 * template. The template constructor rebuilds the view models in the order table, filters, link
 * filters, fields, because link columns are looked up among link tables that must already exist.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq.Expressions;
using TalbeTia.UI.ViewModels;
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Excel;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Services.Shared.Models;

namespace Telrirex.TableUI.ViewModels
{
   [System.Reflection.Obfuscation(Exclude = true)]
  class ReportViewModel : ViewModelBase, IDataErrorInfo, ILookupViewModel
  {
    private ReportTableViewModel myPrimaryTable;
    private IFilterableViewModel mySelectedItem;
    private IColumnViewModel mySelectedField;
    /// <summary>
    /// Built lazily by the DataSourceTables getter; setting it to null makes GetTables run again on
    /// the next read.
    /// </summary>
    private ObservableCollection<TableInfo> myDataSourceTables;
    /// <summary>
    /// Filled from the product edition on the first read of FavoritesEnabled and then kept for the
    /// life of the object.
    /// </summary>
    private bool? myFavoritesEnabled;
    private string myTemplateFilePath;
    private bool myLookupInProgress;

    public IJetDataSource DataSource { get; private set; }

    public ReportTableViewModel PrimaryTable
    {
      get
      {
        return myPrimaryTable;
      }
      set
      {
        // Captured before assignment so that ReportFields is re-announced only when a table
        // appears from nothing or is cleared, not when one table replaces another.
        bool wasNull = myPrimaryTable == null;
        if (myPrimaryTable != value)
        {
          myPrimaryTable = value;
          NotifyPropertyChanged(this, () => PrimaryTable);
          NotifyPropertyChanged(this, () => HasPrimaryTable);
          if (wasNull || value == null)
          {
            NotifyPropertyChanged(this, () => ReportFields);
          }
        }
      }
    }

    public IFilterableViewModel SelectedItem
    {
      get
      {
        return mySelectedItem;
      }
      set
      {
        // The selection flags below are computed from SelectedItem and SelectedField, so each one
        // is re-raised whenever either selection changes.
        if (mySelectedItem != value)
        {
          mySelectedItem = value;
          NotifyPropertyChanged(this, () => SelectedItem);
          NotifyPropertyChanged(this, () => TableIsSelected);
          NotifyPropertyChanged(this, () => FieldIsSelected);
          NotifyPropertyChanged(this, () => FormulaFieldIsSelected);
        }
      }
    }

    public ObservableCollection<TableInfo> DataSourceTables
    {
      get
      {
        // The list is rebuilt on the first read after a favorites or table-list-filter change,
        // because both of those clear the backing field.
        return myDataSourceTables ?? (myDataSourceTables = GetTables());
      }
      private set
      {
        myDataSourceTables = value;
      }
    }

    public ObservableCollection<IColumnViewModel> ReportFields { get; private set; }

    public IColumnViewModel SelectedField
    {
      get
      {
        return mySelectedField;
      }
      set
      {
        if (mySelectedField != value)
        {
          mySelectedField = value;
          NotifyPropertyChanged(this, () => SelectedField);
          NotifyPropertyChanged(this, () => TableIsSelected);
          NotifyPropertyChanged(this, () => FieldIsSelected);
          NotifyPropertyChanged(this, () => FormulaFieldIsSelected);
        }
      }
    }

    public bool HasPrimaryTable
    {
      get
      {
        return PrimaryTable != null;
      }
    }

    public bool HasValidFormulaFields
    {
      get
      {
        // Non-formula columns map to null and pass, so an empty list gives true, and a single
        // formula column with HasFormula false makes the result false.
        return ReportFields.Select(@field => @field as FormulaFieldViewModel).All(formulaField => formulaField == null || formulaField.HasFormula);
      }
    }

    public bool HasFormulaFields
    {
      get
      {
        return ReportFields.Any(@field => @field is FormulaFieldViewModel);
      }
    }

    public bool HeadersAreUnique
    {
      get
      {
        int fieldCount = ReportFields.Count;
        // Headers are compared ignoring case in the current culture, so "Amount" and "amount"
        // count once and make the result false.
        int uniqueCount = ReportFields.Select(@field => @field.Header).Distinct(StringComparer.CurrentCultureIgnoreCase).Count();
        return fieldCount == uniqueCount;
      }
    }

    public Command GenerateReportCommand { get; private set; }

    public TableReportLayout Layout { get; private set; }

    public bool DisplayFavorites
    {
      // The value is stored on the data source info as a SettingValue<bool> and cast to and from
      // bool on each read and write.
      get { return (bool)DataSource.Info.DisplayFavorites; }
      set
      {
        if (DataSource.Info.DisplayFavorites != (SettingValue<bool>)value)
        {
          DataSource.Info.DisplayFavorites = (SettingValue<bool>)value;
          // Clearing the cache makes the next DataSourceTables read rebuild the list with the new
          // favorites setting, and the open primary table and each report field column reload
          // their own field lists with that setting.
          myDataSourceTables = null;
          PrimaryTable?.ReloadFields((bool)DataSource.Info.DisplayFavorites);
          ReportFields?.OfType<ReportFieldViewModel>().ForEach(@field =>
          {
            @field.ReloadFields((bool)DataSource.Info.DisplayFavorites);
          });
          NotifyPropertyChanged(this, () => DisplayFavorites);
          NotifyPropertyChanged(this, () => DataSourceTables);
        }
      }
    }

    public bool FavoritesEnabled
    {
      get
      {
        if (!myFavoritesEnabled.HasValue)
        {
          // Favorites are off in both the real and the simulated express modes; the answer is
          // cached, so a mode change after the first read is not seen here.
          myFavoritesEnabled = !ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress;
        }
        return myFavoritesEnabled.Value;
      }
    }

    public bool IsExpress
    {
      get
      {
        return ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress;
      }
    }

    public bool TableIsSelected
    {
      get
      {
        return SelectedItem is ReportTableViewModel;
      }
    }

    public bool FieldIsSelected
    {
      get
      {
        // True for any selected item, a table as well as a field.
        return SelectedItem != null;
      }
    }

    public bool FormulaFieldIsSelected
    {
      get
      {
        return SelectedField is FormulaFieldViewModel;
      }
    }

    public string FormulasNotAllowedMessage { get; } = string.Format(StringResources.TableBuilderAddFormulaExpressToolTipV2, "BelroTia");

    public TableReportInfo ReportTemplate { get; set; }

    public string TemplateFilePath
    {
      get { return myTemplateFilePath; }
      set
      {
        if (myTemplateFilePath != value)
        {
          myTemplateFilePath = value;
          NotifyPropertyChanged(this, () => TemplateFilePath);
          NotifyPropertyChanged(this, () => Title);
        }
      }
    }

    public string Title
    {
      get
      {
        // For example, a template path ending in Sales.xlsx gives "Sales - " followed by the
        // window caption; with no path, only the caption is shown.
        return !string.IsNullOrEmpty(TemplateFilePath) ? Path.GetFileNameWithoutExtension(TemplateFilePath) + " - " + StringResources.TableBuilderWindowCaption : StringResources.TableBuilderWindowCaption;
      }
    }

    public bool IsLookupInProgress
    {
      get
      {
        return myLookupInProgress;
      }
      set
      {
        if (myLookupInProgress != value)
        {
          myLookupInProgress = value;
          NotifyPropertyChanged(this, () => IsLookupInProgress);
        }
      }
    }

    public TableListFilter CurrentTableListFilter
    {
      get
      {
        return DataSource.Info.TableListFilter.Value;
      }
      set
      {
        // The change is written to the data source info, and the cached table list is cleared so
        // the next read applies the new filter.
        if (DataSource.Info.TableListFilter.Value != value)
        {
          DataSource.Info.TableListFilter.Value = value;
          NotifyPropertyChanged(this, () => CurrentTableListFilter);
          DataSourceTables = null;
          NotifyPropertyChanged(this, () => DataSourceTables);
        }
      }
    }

    public bool IsUniversal
    {
      get
      {
        // False when there is no data source; otherwise true only for the listed data source types
        // and for sources flagged by IsGpDataSource.
        return DataSource != null
          && (DataSource.Info.Type == DataSourceType.Navision
            || DataSource.Info.Type == DataSourceType.NavisionSql
            || DataSource.Info.IsGpDataSource
            || DataSource.Info.Type == DataSourceType.Universal);
      }
    }

    public ReportViewModel(IJetDataSource dataSource)
    {
      DataSource = dataSource;
      ReportFields = new ObservableCollection<IColumnViewModel>();
      // The command can always run; each run builds a new template and stores the resulting layout
      // in Layout.
      GenerateReportCommand = new Command(GenerateReport, o => true);
      // Only the first item of an Add or Remove event is read, which matches the single-item Add
      // and Remove calls in this class. Other actions only raise the list and formula-validity
      // notices.
      ReportFields.CollectionChanged += (sender, e) =>
      {
        NotifyPropertyChanged(this, () => ReportFields);
        if (e.Action == NotifyCollectionChangedAction.Add)
        {
          IColumnViewModel fieldAddded = e.NewItems[0] as IColumnViewModel;
          // A newly added column becomes the selected field, so each addition moves the selection
          // to it.
          SelectedField = fieldAddded;
          if (fieldAddded is ReportFieldViewModel reportField)
          {
            // The owning table is notified that IsReportField may have changed, so table views can
            // refresh the marks on columns already in the report.
            NotifyPropertyChanged(reportField.Table, () => reportField.Table.IsReportField);
          }

          // The header is made unique before the field is linked to the shared list and before its
          // rename listener is attached, so the suffix does not rewrite formulas that refer to the
          // original. For example, adding a second "Amount" gives it the header "Amount_1".
          fieldAddded.Header = GetUniqueHeader(fieldAddded);
          if (fieldAddded is INotifyPropertyChanged fieldNotifier)
          {
            fieldNotifier.PropertyChanged += Field_PropertyChanged;
          }
          // Every added column receives a reference to this same list.
          fieldAddded.Columns = ReportFields;
        }
        else if(e.Action == NotifyCollectionChangedAction.Remove)
        {
          IColumnViewModel removedField = e.OldItems[0] as IColumnViewModel;
          if (removedField is INotifyPropertyChanged fieldNotifier)
          {
            // Detaching here stops later header changes on a removed column from rewriting
            // formulas in this report.
            fieldNotifier.PropertyChanged -= Field_PropertyChanged;
          }

          if (removedField is ReportFieldViewModel removedReportField)
          {
            NotifyPropertyChanged(removedReportField.Table, () => removedReportField.Table.IsReportField);
          }

          // When the last column goes, the selection falls back to the primary table, which may
          // itself be null.
          if (ReportFields.Count == 0)
          {
            SelectedField = null;
            SelectedItem = PrimaryTable;
          }
        }
        NotifyPropertyChanged(this, () => HasValidFormulaFields);
      };
    }

    public ReportViewModel(IJetDataSource dataSource, TableReportInfo reportInfo, string templatePath) : this(dataSource)
    {
      // Favorites are turned off while loading, so the table and field view models built here are
      // created with favorites off. Restoring the value in the finally block goes through the
      // setter, which reloads fields with the saved setting even if a lookup throws.
      bool oldFavorites = DisplayFavorites;
      DisplayFavorites = false;
      try
      {
        // The order matters: link tables must be in place before PopulateReportFields looks up
        // link and link-sum columns by table name.
        var tableInfo = FindTable(reportInfo.Table);
        PrimaryTable = new ReportTableViewModel(DataSource.Schema, tableInfo, IsReportField, DisplayFavorites);
        PopulateFilters(reportInfo);
        PopulateLinkFilters(reportInfo);
        PopulateReportFields(reportInfo);
        ReportTemplate = reportInfo;
        TemplateFilePath = templatePath;
      }
      finally
      {
        DisplayFavorites = oldFavorites;
      }
    }

    /// <summary>
    /// Handles events from every column in the list. A header change that carries old and new
    /// string values rewrites every other formula column. For example, renaming "Qty" to "Quantity"
    /// turns "[@[Qty]]*2" into "[@[Quantity]]*2". The sender is skipped, so a formula column that
    /// is renamed keeps its own formula. Events without old and new values only refresh
    /// HeadersAreUnique.
    /// </summary>
    void Field_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == "HasFormula")
      {
        NotifyPropertyChanged(this, () => HasValidFormulaFields);
      }
      else if (e.PropertyName == "Header")
      {
        NotifyPropertyChanged(this, () => HeadersAreUnique);
        if (e is DetailedPropertyChangedEventArgs detailedEventArgs)
        {
          ReportFields.OfType<FormulaFieldViewModel>().ForEach(ff =>
          {
            if(detailedEventArgs.OldValue is string && detailedEventArgs.NewValue is string
              && ff.Formula != null && !ff.Equals(sender))
            {
              string oldHeader = Convert.ToString(detailedEventArgs.OldValue);
              // Both headers pass through ExcelApplication.EscapeTableColumnHeader so that they
              // match the text written inside the reference brackets.
              oldHeader = ExcelApplication.EscapeTableColumnHeader(oldHeader);
              string newHeader = Convert.ToString(detailedEventArgs.NewValue);
              newHeader = ExcelApplication.EscapeTableColumnHeader(newHeader);
              // This is a plain text replace, so only references written exactly in the
              // [@[header]] form change.
              ff.Formula = ff.Formula.Replace("[@[" + oldHeader + "]]", "[@[" + newHeader + "]]");
            }
          });
        }
      }
    }

    /// <summary>
    /// Only a column that is in the list is removed. Its header is reset after removal, when the
    /// Remove handler has already detached the rename listener, so the reset does not rewrite any
    /// formulas.
    /// </summary>
    public void RemoveField(IColumnViewModel fieldViewModel)
    {
      if (ReportFields.Contains(fieldViewModel))
      {
        ReportFields.Remove(fieldViewModel);
        fieldViewModel.ResetHeader();
      }
    }

    public bool IsReportField(ReportFieldViewModel fieldViewModel)
    {
      // Matching uses Equals, so any instance that compares equal to a report column also counts.
      return ReportFields.OfType<ReportFieldViewModel>().FirstOrDefault(field => field.Equals(fieldViewModel)) != null;
    }

    /// <summary>
    /// Returns null when no primary table is chosen; otherwise it fills a new TableReportInfo with
    /// the primary filters, then the columns in list order, then the link chains.
    /// </summary>
    public TableReportInfo GenerateTemplate()
    {
      if (PrimaryTable != null)
      {
        TableReportInfo tableReport = new TableReportInfo(PrimaryTable.TableId);
        AddPrimaryTableFilters(tableReport);
        AddReportFields(tableReport);
        AddLinks(tableReport);

        return tableReport;
      }
      return null;
    }

    public string Error { get; set; }

    /// <summary>
    /// Only HasPrimaryTable and ReportFields are validated. The field message appears only once a
    /// table is chosen, so an empty form shows just the table message.
    /// </summary>
    public string this[string columnName]
    {
      get
      {
        if (columnName == "HasPrimaryTable")
        {
          if (!HasPrimaryTable)
          {
            return StringResources.SelectATableMessage;
          }
        }
        else if (columnName == "ReportFields")
        {
          if (ReportFields.Count == 0 && HasPrimaryTable)
          {
            return StringResources.SelectAFieldMessage;
          }
        }
        return null;
      }
    }

    private ObservableCollection<TableInfo> GetTables()
    {
      var tables = new List<TableInfo>();

      // Express modes ignore the favorites setting and list every table; otherwise only favorite
      // tables pass while favorites are displayed.
      var schemaTables = DataSource.Schema.Tables.Where(t => ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress || !DisplayFavorites || t.IsFavorite);
      schemaTables = FilterTableDictionary(schemaTables);
      //For GP encrypted dictionaries the dictionary needs to be sorted by the GP name after displaying favorites
      if (this.DataSource.Info.IsGpDataSource)
        schemaTables = schemaTables.OrderBy(o => o.DisplayName);

      if ((bool)DataSource.Info.DisplayEmptyTables)
      {
        tables.AddRange(schemaTables);
      }
      else
      {
        // Tables with an unknown record count are kept; only tables known to have zero records are
        // hidden.
        tables.AddRange(schemaTables.Where(t => !t.RecordCount.HasValue || t.RecordCount.Value != 0));
      }

      return new ObservableCollection<TableInfo>(tables);
    }

    private IEnumerable<TableInfo> FilterTableDictionary(IEnumerable<TableInfo> tables)
    {
      // The Views filter keeps only tables whose IsView is true, and any value other than
      // TablesAndViews or Views keeps only tables whose IsView is false.
      return CurrentTableListFilter switch
      {
        TableListFilter.TablesAndViews => tables,
        _ => tables.Where(t => t.IsView == (CurrentTableListFilter == TableListFilter.Views)),
      };
    }

    private void GenerateReport(object parameter)
    {
      TableReportInfo report = GenerateTemplate();
      Layout = new TableReportLayout(report);
    }

    private void AddLinks(TableReportInfo tableReport)
    {
      // Each top-level link table becomes one LinkFilterInfo, and the chain of LinkTable
      // references below it is stored as nested links. A chain A, B, C gives A with nested B, and
      // B with nested C. Each nested link copies IsInclusive from the link above it, so the whole
      // chain uses the top link's setting.
      PrimaryTable.LinkTables.ForEach(linkTable =>
      {
        LinkFilterInfo link = new LinkFilterInfo
        {
          IsInclusive = linkTable.Links.IsInclusive
        };
        AddLink(linkTable, link);

        var nestedLinkTable = linkTable.LinkTable;
        var lastLink = link;
        while (nestedLinkTable != null)
        {
          var lastNestedLink = new LinkFilterInfo();
          AddLink(nestedLinkTable, lastNestedLink);
          lastNestedLink.IsInclusive = lastLink.IsInclusive;
          lastLink.NestedLinks.Add(lastNestedLink);

          lastLink = lastNestedLink;
          nestedLinkTable = nestedLinkTable.LinkTable;
        }

        tableReport.LinkFilters.Add(link);
      });
    }

    private void AddLink(ReportLinkTableViewModel linkTable, LinkFilterInfo linkFilter)
    {
      // Filter rows are added first and then the key pairs, each pair stored as the primary
      // lookup's field id with the link lookup's field id.
      linkFilter.LinkTable = linkTable.TableId;

      //Add any link filters
      linkTable.Filters.FilterItems.ForEach(filter =>
      {
        AddStringFilter(linkFilter.StringFilters, filter);
      });

      linkTable.Links.FilterItems.ForEach(filter =>
      {
        linkFilter.Links.Add(filter.PrimaryFieldLookup.SelectedFieldId, filter.LinkFieldLookup.SelectedFieldId);
      });
    }

    private void AddReportFields(TableReportInfo tableReport)
    {
      // The more specific column types are tested before ReportFieldViewModel, and a column that
      // matches none of the cases adds a null entry.
      ReportFields.ForEach(field =>
      {
        TableReportField fieldInfo = null;
        if (field is ReportLinkSumFieldViewModel)
        {
          ReportLinkSumFieldViewModel linkSumField = field as ReportLinkSumFieldViewModel;
          // Link-sum and flow columns carry their own filters inside a SpecialFieldInfo named by
          // the column's Id as text.
          fieldInfo = new TableReportField(CreateLinkSumField(linkSumField), linkSumField.Header, TableReportFieldTypes.LinkSum, linkSumField.Table.TableId);
        }
        else if (field is ReportLinkFieldViewModel)
        {
          ReportLinkFieldViewModel linkField = field as ReportLinkFieldViewModel;
          fieldInfo = new TableReportField(new SpecialFieldInfo(linkField.Id.ToString(), linkField.FieldId, SpecialFieldType.Field, false), linkField.Header, TableReportFieldTypes.LinkField, linkField.Table.TableId);
        }
        else if (field is ReportFlowFieldViewModel)
        {
          ReportFlowFieldViewModel flowField = field as ReportFlowFieldViewModel;
          fieldInfo = new TableReportField(CreateFlowField(flowField), flowField.Header, TableReportFieldTypes.FlowField, flowField.Table.TableId);
        }
        else if (field is ReportFieldViewModel)
        {
          ReportFieldViewModel reportField = field as ReportFieldViewModel;
          fieldInfo = new TableReportField(reportField.FieldId, reportField.Header, TableReportFieldTypes.Normal, reportField.Table.TableId);
        }
        else if (field is FormulaFieldViewModel)
        {
          FormulaFieldViewModel formulaField = field as FormulaFieldViewModel;
          // Formula columns store the formula text in place of a field and carry no table id.
          fieldInfo = new TableReportField(formulaField.Formula, formulaField.Header, TableReportFieldTypes.FormulaField);
        }
        tableReport.Fields.Add(fieldInfo);
      });
    }

    private void AddPrimaryTableFilters(TableReportInfo tableReport)
    {
      PrimaryTable.Filters.FilterItems.ForEach(filter =>
      {
        AddStringFilter(tableReport.StringFilters, filter);
      });
    }

    private SpecialFieldInfo CreateFlowField(ReportFlowFieldViewModel field)
    {
      SpecialFieldInfo flowField = new SpecialFieldInfo(field.Id.ToString(), field.FieldId, SpecialFieldType.FlowField, false);
      field.Filters.FilterItems.ForEach(filter =>
      {
        AddStringFilter(flowField.Filters, filter);
      });
      return flowField;
    }

    private SpecialFieldInfo CreateLinkSumField(ReportLinkSumFieldViewModel field)
    {
      SpecialFieldInfo linkSumField = new SpecialFieldInfo(field.Id.ToString(), field.FieldId, SpecialFieldType.LinkSum, false);
      field.Filters.FilterItems.ForEach(filter =>
      {
        AddStringFilter(linkSumField.Filters, filter);
      });
      return linkSumField;
    }

    private void AddStringFilter(StringFilterCollection reportFilters, FilterViewModel filter)
    {
      // Filter rows with no chosen field are skipped. Equals rows use only the first value, and
      // every other operator is written as a range of the two values.
      if (filter.FilterFieldLookup.SelectedObject != null)
      {
        string filterValue = filter.Operator == FilterOperator.Equals ? GetEqualsFilter(filter.FilterValue1.ToString()) : GetBetweenFilter(filter.FilterValue1.ToString(), filter.FilterValue2.ToString());
        // The selected object is cast to ReportFieldViewModel to get its data source field, and
        // the schema decides whether the value is marked as a date.
        bool dateField = DataSource.Schema.FieldIsDate(((ReportFieldViewModel)filter.FilterFieldLookup.SelectedObject).DataSourceField);
        reportFilters.Add(((FieldLookupViewModel)filter.FilterFieldLookup).SelectedFieldId, filterValue, filter.IsReportOption, dateField);
      }
    }

    /// <summary>
    /// An empty value becomes "*". The literal two-quote string is passed through Quote with a
    /// double-quote character and prefixed with "=". Any other text is returned unchanged.
    /// </summary>
    private string GetEqualsFilter(string filter)
    {
      if (string.IsNullOrEmpty(filter))
        return "*";
      if (filter.Equals("''"))
        return "=" + filter.Quote("\"");

      return filter;
    }

    private string GetBetweenFilter(string filter1, string filter2)
    {
      // Both ends empty gives "*"; otherwise the ends are joined by "..". For example, "1" and
      // "10" give "1..10", and an empty first end gives "..10".
      if (string.IsNullOrEmpty(filter1) && string.IsNullOrEmpty(filter2))
        return "*";

      return filter1 + ".." + filter2;
    }

    /// <summary>
    /// The flag is true while the header clashes with another column. Suffixes count up from 1 on
    /// the original header, so with "Amount" and "Amount_1" taken, a new "Amount" becomes
    /// "Amount_2". The column itself is left out of every comparison, so it can already be in the
    /// list.
    /// </summary>
    private string GetUniqueHeader(IColumnViewModel addedField)
    {
      bool isUnique = !IsHeaderUnique(addedField);

      string header = addedField.Header;
      int headerCounter = 1;
      while (isUnique)
      {
        header = addedField.Header + "_" + headerCounter;
        isUnique = !IsHeaderUnique(addedField, header);
        headerCounter++;
      }
      return header;
    }

    private bool IsHeaderUnique(IColumnViewModel column)
    {
      return IsHeaderUnique(column, column.Header);
    }

    private bool IsHeaderUnique(IColumnViewModel column, string header)
    {
      // A header counts as unique when no other column, judged by Equals, has a header that
      // IsEquivalentTo reports as the same.
      return ReportFields.FirstOrDefault(f => f.Header.IsEquivalentTo(header) && !f.Equals(column)) == null;
    }

    /// <summary>
    /// Each template entry becomes a column of the matching type and is added to the list, which
    /// runs the Add handler: the column is selected, its header is made unique and its rename
    /// listener is attached. The saved header is set before the add, so it is kept unless it
    /// clashes.
    /// </summary>
    private void PopulateReportFields(TableReportInfo reportInfo)
    {
      foreach (TableReportField r in reportInfo.Fields)
      {
        IColumnViewModel viewModel = null;
        switch (r.Type)
        {
          case TableReportFieldTypes.Normal:
            FieldInfo field = FindField(PrimaryTable, r.Field as string);
            viewModel = new ReportFieldViewModel(PrimaryTable, field);
            break;
          case TableReportFieldTypes.FlowField:
            viewModel = PopulateFlowField(r);
            break;
          case TableReportFieldTypes.LinkField:
            // The link table is found by name among the top-level link tables and their nested
            // chains; GetLinkTable returns null when nothing matches.
            ReportLinkTableViewModel linkTable = GetLinkTable(PrimaryTable.LinkTables, r.Table);
            SpecialFieldInfo linkInfo = (SpecialFieldInfo)r.Field;
            FieldInfo linkField = FindField(linkTable, linkInfo.Name);
            viewModel = new ReportLinkFieldViewModel(linkTable, linkField, linkInfo.Id);
            break;
          case TableReportFieldTypes.LinkSum:
            viewModel = PopulateLinkSumField(r);
            break;
          case TableReportFieldTypes.FormulaField:
            viewModel = new FormulaFieldViewModel();
            ((FormulaFieldViewModel)viewModel).Formula = r.Field as string;
            break;
        }

        Debug.Assert(viewModel != null);
        viewModel.Header = r.Header;
        ReportFields.Add(viewModel);
      }
    }

    private IColumnViewModel PopulateLinkSumField(TableReportField reportField)
    {
      ReportLinkTableViewModel linkTable = GetLinkTable(PrimaryTable.LinkTables, reportField.Table);
      SpecialFieldInfo linkInfo = (SpecialFieldInfo)reportField.Field;
      FieldInfo linkField = FindField(linkTable, linkInfo.Name);
      IColumnViewModel viewModel = new ReportLinkSumFieldViewModel(linkTable, linkField, linkInfo.Id);
      // Link-sum filters choose among the link table's AllFields, while flow field filters below
      // choose among the primary table's SpecialFields.
      foreach (StringFilterPair filter in linkInfo.Filters)
      {
        FilterViewModel filterViewModel = ConvertFilterToViewModel(filter, linkTable, linkTable.AllFields);
        ((ReportLinkSumFieldViewModel)viewModel).Filters.FilterItems.Add(filterViewModel);
      }
      return viewModel;
    }

    private IColumnViewModel PopulateFlowField(TableReportField reportField)
    {
      SpecialFieldInfo flowInfo = (SpecialFieldInfo)reportField.Field;
      FieldInfo field = FindField(PrimaryTable, flowInfo.Name);
      IColumnViewModel viewModel = new ReportFlowFieldViewModel(PrimaryTable, field, DisplayFavorites, flowInfo.Id);
      foreach (StringFilterPair filter in flowInfo.Filters)
      {
        FilterViewModel filterViewModel = ConvertFilterToViewModel(filter, PrimaryTable, PrimaryTable.SpecialFields);
        ((ReportFlowFieldViewModel)viewModel).Filters.FilterItems.Add(filterViewModel);
      }
      return viewModel;
    }

    private void PopulateLinkFilters(TableReportInfo reportInfo)
    {
      foreach(LinkFilterInfo linkFilter in reportInfo.LinkFilters)
      {
        // Each top-level link filter hangs off the primary table; nesting is handled inside the
        // recursive overload.
        PopulateLinkFilters(linkFilter, PrimaryTable, false);
      }
    }

    private void PopulateFilters(TableReportInfo reportInfo)
    {
      foreach (StringFilterPair filter in reportInfo.StringFilters)
      {
        FilterViewModel filterViewModel = ConvertFilterToViewModel(filter, PrimaryTable, PrimaryTable.AllFields);
        PrimaryTable.Filters.FilterItems.Add(filterViewModel);
      }
    }

    /// <summary>
    /// Searches depth first, checking each top-level link table and then its chain of nested
    /// LinkTable references, and returns the first match or null.
    /// </summary>
    private ReportLinkTableViewModel GetLinkTable(IEnumerable<ReportLinkTableViewModel> linkTables, string tableName)
    {
      foreach (var linkTable in linkTables)
      {
        if (TableMatches(linkTable, tableName))
        {
          return linkTable;
        }
        if (linkTable.LinkTable != null)
        {
          var nestedLink = GetLinkTable(new[] { linkTable.LinkTable }, tableName);
          if (nestedLink != null)
            return nestedLink;
        }
      }
      return null;
    }   

    private bool TableMatches(ReportTableViewModel table, string tableName)
    {
      if (table != null)
      {
        // Both sides are resolved through the schema and compared with Equals; an unknown name
        // throws from FindTable instead of returning false.
        TableInfo tableInfo = FindTable(table.TableId);
        TableInfo possibleMatch = FindTable(tableName);
        if (tableInfo.Equals(possibleMatch))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Rebuilds one link table and then, recursively, the first nested link below it, which matches
    /// the single-chain form that AddLinks writes. A nested call sets the new table as the
    /// LinkTable of the table passed in, which must then be a ReportLinkTableViewModel; a top-level
    /// call adds it to LinkTables.
    /// </summary>
    private void PopulateLinkFilters(LinkFilterInfo linkFilter, ReportTableViewModel primaryTable, bool isNested)
    {
      TableInfo linkTableInfo = FindTable(linkFilter.LinkTable);
      ReportLinkTableViewModel linkTableViewModel = new ReportLinkTableViewModel(DataSource.Schema, linkTableInfo, primaryTable, IsReportField, DisplayFavorites);

      foreach (StringFilterPair linkKey in linkFilter.Links)
      {
        // AddLink stores the primary lookup's id as the pair's Field and the link lookup's id as
        // its Value, so loading puts them back into the same lookups, with Field found on the link
        // table and Value on the table above it.
        LinkViewModel link = new LinkViewModel(linkTableViewModel.LinkFields, primaryTable.LinkFields);
        FieldInfo linkTableField = FindField(linkTableInfo, linkKey.Field);
        FieldInfo primaryTableField = FindField(primaryTable, linkKey.Value);

        ReportLinkFieldViewModel linkTableFieldViewModel = new ReportLinkFieldViewModel(linkTableViewModel, linkTableField);
        ReportLinkFieldViewModel primaryTableFieldViewModel = new ReportLinkFieldViewModel(primaryTable, primaryTableField);

        link.PrimaryFieldLookup.SelectedObject = linkTableFieldViewModel;
        link.LinkFieldLookup.SelectedObject = primaryTableFieldViewModel;
        linkTableViewModel.Links.FilterItems.Add(link);
      }

      foreach (StringFilterPair linkFilterValue in linkFilter.StringFilters)
      {
        FilterViewModel filter = ConvertFilterToViewModel(linkFilterValue, linkTableViewModel, linkTableViewModel.AllFields);
        linkTableViewModel.Filters.FilterItems.Add(filter);
      }

      var nestedFilter = linkFilter.NestedLinks.FirstOrDefault();
      if (nestedFilter != null)
      {
        PopulateLinkFilters(nestedFilter, linkTableViewModel, true);
      }
      linkTableViewModel.Links.IsInclusive = linkFilter.IsInclusive;
      if (isNested)
      {
        ((ReportLinkTableViewModel)primaryTable).LinkTable = linkTableViewModel;
      }
      else
      {
        primaryTable.LinkTables.Add(linkTableViewModel);
      }
    }

    /// <summary>
    /// A value containing a range token becomes a Between filter with its two ends; anything else
    /// becomes an Equals filter holding the raw text. A "*" written for an empty Equals filter
    /// therefore comes back as the text "*".
    /// </summary>
    private FilterViewModel ConvertFilterToViewModel(StringFilterPair filter, ReportTableViewModel table, IEnumerable<ReportFieldViewModel> availableFilterFields)
    {
      FilterViewModel filterViewModel = new FilterViewModel(availableFilterFields);
      FieldInfo field = FindField(table, filter.Field);
      filterViewModel.FilterFieldLookup.SelectedObject = new ReportFieldViewModel(table, field);
      filterViewModel.IsReportOption = filter.IsReportOption;
      string value1;
      string value2;

      if (TryGetBetweenFilter(filter.Value, out value1, out value2))
      {
        filterViewModel.Operator = FilterOperator.Between;
        filterViewModel.FilterValue1.SelectedValue = value1;
        filterViewModel.FilterValue2.SelectedValue = value2;
      }
      else
      {
        filterViewModel.Operator = FilterOperator.Equals;
        filterViewModel.FilterValue1.SelectedValue = filter.Value;
      }

      return filterViewModel;
    }

    /// <summary>
    /// Token values before a range token form the first end and later values form the second; range
    /// tokens themselves are never appended. Without a range token, both out values stay empty and
    /// the method returns false.
    /// </summary>
    private bool TryGetBetweenFilter(string filterValue, out string value1, out string value2)
    {
      FilterTokenizer tokenizer = new FilterTokenizer(filterValue);
      bool isBetween = false;

      value1 = string.Empty;
      value2 = string.Empty;

      StringBuilder filterBuilder = new StringBuilder();
      StringBuilder filter2Builder = new StringBuilder();

      while (tokenizer.MoveNext())
      {
        if (tokenizer.Token.TokenType == FilterTokenType.Range)
        {
          value1 = filterBuilder.ToString();
          isBetween = true;
          continue;
        }
        if (!isBetween)
        {
          filterBuilder.Append(tokenizer.Token.Value);
        }
        else
        {
          filter2Builder.Append(tokenizer.Token.Value);
        }
      }

      if (isBetween)
      {
        value2 = filter2Builder.ToString();
      }

      return isBetween;
    }

    /// <summary>
    /// The table's own fields are tried first. For data sources that implement INavDataSource, the
    /// schema's dimensions are tried next, and a name found in neither place throws
    /// InvalidFieldException.
    /// </summary>
    private FieldInfo FindField(TableInfo table, string field)
    {
      if (table.Fields.TryGetSchemaObject(field, out FieldInfo fieldInfo))
      {
        return fieldInfo;
      }

      if (DataSource is INavDataSource && ((NavDataSourceSchema)DataSource.Schema).Dimensions.TryGetValue(field, out NavFieldInfo navDimension))
      {
        return navDimension;
      }
      throw new InvalidFieldException(field);
    }

    private FieldInfo FindField(ReportTableViewModel table, string field)
    {
      return FindField(table.DataSourceTable, field);
    }

    private TableInfo FindTable(string table)
    {
      // An unknown table name throws InvalidTableException rather than returning null, so loading
      // a template stops at the first missing table.
      if (!DataSource.Schema.Tables.TryGetSchemaObject(table, out TableInfo tableInfo))
      {
        throw new InvalidTableException(table);
      }

      return tableInfo;
    }
  }
}
