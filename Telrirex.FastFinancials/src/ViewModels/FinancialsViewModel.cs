using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using TalbeTia;
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Excel.Shared.Interfaces;
using Telrirex.Excel.Shared.Models;
using Telrirex.Functions;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Snippets;
using Telrirex.Telemetry.Models;
using Telrirex.Telemetry;
using Telrirex.Excel.Shared;
using FieldInfo = Telrirex.Data.FieldInfo;

namespace Telrirex.FastFinancials.ViewModels
{
    /// <summary>
    /// ViewModel for <see cref="Views.FinancialsWindow"/>.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class FinancialsViewModel : ViewModelBase
    {
        #region Fields
        private bool myAreAccountsLoaded;
        private ObservableCollection<AccountViewModel> myAccounts;
        private ObservableCollection<MultiSelectComboItemViewModel> myAccountFields;
        private string myInformation;
        private bool myShowWaitSpinner;
        private string myComboBoxCaption;
        private bool myIncludeColumnHeaders;
        private MultiSelectComboItemViewModel myAccountNumberColumn;
        private MultiSelectComboItemViewModel myNameColumn;
        private MultiSelectComboItemViewModel myAmountColumn;
        private MultiSelectComboItemViewModel myBudgetColumn;
        private MultiSelectComboItemViewModel myVarianceColumn;
        private MultiSelectComboItemViewModel myVariancePercentColumn;
        #endregion Fields

        #region Properties

        /// <summary>
        /// Gets the collection of accounts.
        /// </summary>
        public ObservableCollection<AccountViewModel> Accounts => myAccounts ?? (myAccounts = new ObservableCollection<AccountViewModel>());

        /// <summary>
        /// Gets the accounts the user has selected.
        /// </summary>
        public IEnumerable<AccountViewModel> SelectedAccounts => Accounts.Where(a => a.IsSelected);

        /// <summary>
        /// Gets and sets if the accounts are loaded from the datasource.
        /// </summary>
        public bool AreAccountsLoaded
        {
            get { return myAreAccountsLoaded; }
            set
            {
                if (myAreAccountsLoaded != value)
                {
                    myAreAccountsLoaded = value;
                    OnPropertyChanged(nameof(AreAccountsLoaded));
                }
            }
        }

        /// <summary>
        /// Gets and sets the information message shown to the user.
        /// </summary>
        public string Information
        {
            get { return myInformation; }
            set
            {
                if (myInformation != value)
                {
                    myInformation = value;
                    OnPropertyChanged(nameof(Information));
                }
            }
        }

        /// <summary>
        /// Gets and sets if the wait spinner should be shown.
        /// </summary>
        public bool ShowWaitSpinner
        {
            get { return myShowWaitSpinner; }
            set
            {
                if (myShowWaitSpinner != value)
                {
                    myShowWaitSpinner = value;
                    OnPropertyChanged(nameof(ShowWaitSpinner));
                }
            }
        }

        /// <summary>
        /// Gets the values for the account check boxes.
        /// </summary>
        public ObservableCollection<MultiSelectComboItemViewModel> AccountFields => myAccountFields ?? (myAccountFields = CreateAccountFieldComboBoxItems());

        /// <summary>
        /// Gets and sets the combo box caption.
        /// </summary>
        public string ComboBoxCaption
        {
            get { return myComboBoxCaption ?? string.Empty; }
            set
            {
                if (myComboBoxCaption != value)
                {
                    myComboBoxCaption = value;
                    OnPropertyChanged(nameof(ComboBoxCaption));
                }
            }
        }

        /// <summary>
        /// Get the account fields that the user has selected.
        /// </summary>
        public List<MultiSelectComboItemViewModel> SelectedAccountFields
        {
            get
            {
                List<MultiSelectComboItemViewModel> selectedAccountFields = new List<MultiSelectComboItemViewModel>();

                foreach (MultiSelectComboItemViewModel item in AccountFields)
                {
                    // The account number column is always included, even though it is neither
                    // selected nor enabled. This keeps the snippet's first column the account
                    // number, which CreateSnippetAccountElements always writes at column 0.
                    if (item == AccountNumberColumn || item.IsSelected && item.IsEnabled)
                    {
                        selectedAccountFields.Add(item);
                    }
                }
                return selectedAccountFields;
            }
        }

        /// <summary>
        /// Gets and sets whether the column are headed by their name in the snippet.
        /// </summary>
        public bool IncludeColumnHeaders
        {
            get { return this.myIncludeColumnHeaders; }
            set
            {
                if (myIncludeColumnHeaders != value)
                {
                    this.myIncludeColumnHeaders = value;
                    this.OnPropertyChanged("IncludeColumnHeaders");

                    List<EventModelBase> logEventList = new List<EventModelBase>();
                    ClickEvent clickEvent = new ClickEvent("FastFinancials_IncludeColumnHeaders", false);
                    logEventList.Add(clickEvent);
                    logEventList.Add(new DetailEvent(clickEvent, "IncludeColumnHeaders_IsSelected", $"{myIncludeColumnHeaders}"));

                    ExcelAddInTelemetryManager.Instance.Log(logEventList, false);
                }
            }
        }

        /// <summary>
        /// Gets the variance percent column.
        /// </summary>
        public MultiSelectComboItemViewModel VariancePercentColumn => myVariancePercentColumn ?? (myVariancePercentColumn = new MultiSelectComboItemViewModel(StringResources.VariancePercentCaption, false, AccountFieldType.VariancePercent, false, StringResources.FastFinancialsVarianceTooltip));

        /// <summary>
        /// Gets the variance column.
        /// </summary>
        public MultiSelectComboItemViewModel VarianceColumn => myVarianceColumn ?? (myVarianceColumn = new MultiSelectComboItemViewModel(StringResources.VarianceCaption, false, AccountFieldType.VarianceAmount, false, StringResources.FastFinancialsVarianceTooltip));

        /// <summary>
        /// Gets the budget column.
        /// </summary>
        public MultiSelectComboItemViewModel BudgetColumn => myBudgetColumn ?? (myBudgetColumn = new MultiSelectComboItemViewModel(StringResources.BudgetCaption, true, AccountFieldType.Budget, false, null));

        /// <summary>
        /// Gets the amount column.
        /// </summary>
        public MultiSelectComboItemViewModel AmountColumn => myAmountColumn ?? (myAmountColumn = new MultiSelectComboItemViewModel(StringResources.AmountCaption, true, AccountFieldType.Amount, false, null));

        /// <summary>
        /// Gets the name column.
        /// </summary>
        public MultiSelectComboItemViewModel NameColumn => myNameColumn ?? (myNameColumn = new MultiSelectComboItemViewModel(StringResources.NameCaption, true, AccountFieldType.Name, false, null));

        /// <summary>
        /// Gets the account number column.
        /// </summary>
        public MultiSelectComboItemViewModel AccountNumberColumn => myAccountNumberColumn ?? (myAccountNumberColumn = new MultiSelectComboItemViewModel(StringResources.AccountNumberCaption, false, AccountFieldType.No, true, StringResources.FastFinancialsAccountNumberTooltip));

        /// <summary>
        /// Gets and sets if telemetry should be logged.
        /// </summary>
        private bool TelemetryOverride { get; set; }

        /// <summary>
        /// Gets and sets the default company.
        /// </summary>
        private string DefaultCompany { get; set; }

        /// <summary>
        /// Gets the dimension value table caption.
        /// </summary>
        private string DimensionValueTableName { get; set; } = "349";

        /// <summary>
        /// Gets the dimension code field caption.
        /// </summary>
        private string CodeFieldName { get; set; } = "2";

        /// <summary>
        /// Gets the shortcut dimension number field caption.
        /// </summary>
        private string GlobalDimNoFieldName { get; set; } = "9";

        /// <summary>
        /// Gets the company table caption.
        /// </summary>
        private string CompanyTableName { get; set; } = "Company";

        /// <summary>
        /// Gets the company name field caption.
        /// </summary>
        private string CompanyNameFieldName { get; set; } = "Name";

        /// <summary>
        /// Gets the GL Budget Name table caption.
        /// </summary>
        private string GLBudgetNameTableName { get; set; } = "95";

        /// <summary>
        /// Gets the GL Budget Name field caption.
        /// </summary>
        private string BudgetNameFieldName { get; set; } = "1";

        /// <summary>
        /// The action to invoke when FinancialsWindow is done loading.
        /// </summary>
        private Action FinancialsWindowLoaded { get; }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="financialsWindowLoaded">Action to perform when the financials window is done loading.</param>
        public FinancialsViewModel(Action financialsWindowLoaded)
        {
            // The callback is required because the load always invokes it when it finishes.
            if (financialsWindowLoaded == null)
            {
                throw new ArgumentNullException(nameof(financialsWindowLoaded));
            }

            Information = StringResources.AccountsLoadingMessage;
            ShowWaitSpinner = true;
            FinancialsWindowLoaded = financialsWindowLoaded;
        }
        #endregion Constructors

        /// <summary>
        /// Populates the Accounts collection with information from the data source.
        /// </summary>
        /// <param name="cancellationToken">The cancellation token to stop long running tasks.</param>
        /// <returns>A task representing the populating of information.</returns>
        public async Task PopulateAccounts(CancellationToken cancellationToken)
        {
            var accounts = new List<AccountViewModel>();
            var areAccountsLoaded = false;
            var errorMessage = string.Empty;

            await Task.Run(() =>
            {
                IJetDataSource dataSource = null;

                void checkCancellation()
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        throw new CancellationException();
                    }
                }

                try
                {
                    // Everything in this block runs on a worker thread. Cancellation is checked
                    // after each slow step, and a requested cancellation ends the load through
                    // CancellationException.
                    dataSource = DataSourceManager.Instance.OpenDataSource(JetDataSourceSettings.DataSources.Default.Name, false);
                    checkCancellation();

                    dataSource.Open();
                    checkCancellation();

                    dataSource.OpenCompany();
                    checkCancellation();

                    accounts = QueryAccounts(dataSource, checkCancellation);
                    checkCancellation();

                    // DefaultCompany and the schema captions are set only after the accounts query
                    // succeeds. On failure they keep their defaults.
                    DefaultCompany = dataSource.CurrentCompany;

                    GetSchemaNames(dataSource);

                    areAccountsLoaded = true;
                }
                catch (CancellationException)
                {
                    JetLogger.Instance.Log(() => "User requested cancellation.");
                }
                catch (Exception exception)
                {
                    JetLogger.Instance.Log(exception);

                    // The message template receives a line break and the data source error text.
                    errorMessage = string.Format(StringResources.AccountsLoadingErrorMessage, Environment.NewLine, exception.GetJetErrorMessage());
                }
                finally
                {
                    // The data source is closed on success, failure and cancellation, but only
                    // when it reached the open state.
                    if (dataSource != null && dataSource.State == DataSourceState.Open)
                    {
                        dataSource.Close();
                    }

                    // This runs on the worker thread, and the loaded callback is invoked there as
                    // well, on every outcome.
                    ShowWaitSpinner = false;
                    FinancialsWindowLoaded();
                }
            });

            // The collected accounts are applied after the await, back on the calling context. A
            // failed or cancelled load adds nothing, leaves AreAccountsLoaded false and shows the
            // error text, which is empty on cancellation.
            Accounts.AddRange(accounts);
            AreAccountsLoaded = areAccountsLoaded;
            Information = errorMessage;
        }

        /// <summary>
        /// Creates a snippet based on settings selected by the user.
        /// </summary>
        /// <returns>The created snippet.</returns>
        public Snippet CreateSnippet()
        {
            Snippet snippet = new Snippet();

            //These values are the reference ids of the database options.
            int startDateId, endDateId, dim1Id, dim2Id, companyId, budgetId;
            CreateSnippetOptions(snippet, out startDateId, out endDateId, out dim1Id, out dim2Id, out companyId, out budgetId);

            //These values are the reference ids of the date range names.
            int amountStartDateId, amountEndDateId, budgetStartDateId, budgetEndDateId;
            bool shouldWriteDates;
            CreateSnippetDates(snippet, startDateId, endDateId, out amountStartDateId, out amountEndDateId, out budgetStartDateId, out budgetEndDateId, out shouldWriteDates);

            List<AccountViewModel> accounts = SelectedAccounts.ToList();

            //If the user wants to include headers with their columns add that applicable column name to the header row.
            if (IncludeColumnHeaders)
            {
                int columnNumber = 0;

                //If we are writing dates to the snippet offset the header row for each row reserved.
                int headerOffset = shouldWriteDates ? 3 : 0;
  
                foreach (MultiSelectComboItemViewModel accountFieldType in SelectedAccountFields)
                {
                    // Headers are placed in the same order as SelectedAccountFields, which is the
                    // order the account elements use for their column indexes.
                    LayoutElementInfo item = new LayoutElementInfo(accountFieldType.Caption, new Location(0, columnNumber++, headerOffset));
                    item.Format.Bold = true;
                    snippet.LayoutElements.Add(item);
                }
            }

            //Iterate through the selected accounts and create a row for each one.
            for (int i = 0; i < accounts.Count; i++)
            {
                AccountViewModel account = accounts[i];
            
                //If the user wants to include headers we need to shift the rows down a row.
                int rowOffset = IncludeColumnHeaders ? i + 1 : i;

                //If the user wants to display the date range we need to shift the account rows down to make room.
                if (shouldWriteDates)
                {
                    rowOffset += 3;
                }

                CreateSnippetAccountElements(snippet, account, rowOffset, amountStartDateId, amountEndDateId, budgetStartDateId, budgetEndDateId, dim1Id, dim2Id, companyId, budgetId);
            }

            snippet.FitColumns = true;
            snippet.LockWorksheet = true;

            //Log to Telemetry.
            List<EventModelBase> logEventList = new List<EventModelBase>();
            ClickEvent clickEvent = new ClickEvent("FastFinancials_CreateSnippet", false);
            logEventList.Add(clickEvent);
            logEventList.Add(new DetailEvent(clickEvent, "CreateSnippet_Columns", string.Join(",", SelectedAccountFields.Select(f => f.Type).ToArray())));
            logEventList.Add(new DetailEvent(clickEvent, "CreateSnippet_NumberOfSelectedAccounts", accounts.Count.ToString()));
            ExcelAddInTelemetryManager.Instance.Log(logEventList, false);

            return snippet;
        }

        /// <summary>
        /// Runs when the account selection changes.
        /// </summary>
        public void OnSelectionChanged()
        {
            OnPropertyChanged(nameof(SelectedAccounts));
        }

        /// <summary>
        /// Sets the combobox caption.
        /// </summary>
        public void SetComboBoxCaption()
        {
            ComboBoxCaption = string.Join(", ", SelectedAccountFields.Select(f => f.Caption).ToArray());
        }

        /// <summary>
        /// Queries the data source for accounts.
        /// </summary>
        /// <param name="dataSource">The data source to query.</param>
        /// <param name="checkCancellation">Cancellation token.</param>
        /// <returns>List of accounts.</returns>
        private List<AccountViewModel> QueryAccounts(IJetDataSource dataSource, Action checkCancellation)
        {
            List<AccountViewModel> accounts = new List<AccountViewModel>();
            const string gl00015 = "15";
            const string w1Number = "1";
            const string w1Name = "2";
            const string w1Amount = "36";
            const string w1Budget = "37";
            const string w1AccountType = "4";
            const string w1Indentation = "19";

            //Create a query and gather the fields to query.
            QueryInfo query = new QueryInfo(QueryTypes.Records, gl00015);
            query.Fields.Add(w1Number);
            query.Fields.Add(w1Name);
            query.Fields.Add(w1Amount);
            query.Fields.Add(w1Budget);
            query.Fields.Add(w1AccountType);
            query.Fields.Add(w1Indentation);

            TableInfo table = dataSource.Schema.Tables[gl00015];

            checkCancellation();
            NavFieldInfo accountTypeField = (NavFieldInfo)table.Fields[w1AccountType];
            checkCancellation();

            HashSet<int> balancelessAccountTypes = GetBalancelessAccountTypes(accountTypeField);
            checkCancellation();

            // Only accounts of the Posting type are non-bold. Every other type is shown bold as a
            // heading or total.
            int postingAccountTypeIndex = accountTypeField.GetOptionIndex("Posting");
            checkCancellation();

            checkCancellation();
            // A result that is not a two-dimensional array yields an empty account list.
            if (dataSource.ExecuteQuery(query) is object[,] results)
            {
                for (int i = 0; i < results.GetLength(0); i++)
                {
                    // Result columns follow the order the fields were added to the query: 0
                    // number, 1 name, 2 amount, 3 budget, 4 account type, 5 indentation.
                    int accountTypeIndex = accountTypeField.GetOptionIndex(Convert.ToString(results[i, 4]));

                    AccountViewModel accountViewModel = new AccountViewModel
                    {
                        Number = Convert.ToString(results[i, 0]),
                        Name = Convert.ToString(results[i, 1]),
                        Amount = Convert.ToDouble(results[i, 2]),
                        Budget = Convert.ToDouble(results[i, 3]),
                        HasBalance = !balancelessAccountTypes.Contains(accountTypeIndex),
                        IndentLevel = Convert.ToInt32(results[i, 5]),
                        IsBold = accountTypeIndex != postingAccountTypeIndex
                    };

                    // The balance and budget for each account are cached so that GL formulas with
                    // these same arguments can use the queried value instead of a new query.
                    NavGLFunction amountFunction = new NavGLFunction(new object[] {TagResources.Balance, accountViewModel.Number, "*", "*", null, "*", "*", null, null, null, null, "*"});
                    NavGLFunction budgetFunction = new NavGLFunction(new object[] {TagResources.Budget, accountViewModel.Number, "*", "*", null, "*", "*", null, null, null, "*", "*"});
                    FunctionCache.CacheResult(amountFunction, accountViewModel.Amount, false);
                    FunctionCache.CacheResult(budgetFunction, accountViewModel.Budget, false);

                    accounts.Add(accountViewModel);
                }
            }

            return accounts;
        }

        /// <summary>
        /// Gets the captions from the schema. The captions may be localized if the data source is localized. The captions are needed for NavLookup.
        /// </summary>
        /// <param name="dataSource">The data source to query.</param>
        private void GetSchemaNames(IJetDataSource dataSource)
        {
            // The captions replace the default ids so the NL lookups use the names the data source
            // shows, which may be localized.
            TableInfo gl00349 = dataSource.Schema.Tables["349"];
            FieldInfo w1349Code = gl00349.Fields["2"];
            FieldInfo w1349GlobalDimNo = gl00349.Fields["9"];
            DimensionValueTableName = gl00349.Caption;
            CodeFieldName = w1349Code.Caption;
            GlobalDimNoFieldName = w1349GlobalDimNo.Caption;

            TableInfo gl000Company = dataSource.Schema.Tables["Company"];
            FieldInfo wlname = gl000Company.Fields["Name"];
            CompanyTableName = gl000Company.Caption;
            CompanyNameFieldName = wlname.Caption;

            TableInfo wl95 = dataSource.Schema.Tables["95"];
            FieldInfo wlName95 = wl95.Fields["1"];
            GLBudgetNameTableName = wl95.Caption;
            BudgetNameFieldName = wlName95.Caption;
        }

        /// <summary>
        /// Gets the balance-less account types.
        /// </summary>
        /// <param name="accountTypeField">The account type field.</param>
        /// <returns>The balance-less account types collection.</returns>
        private HashSet<int> GetBalancelessAccountTypes(NavFieldInfo accountTypeField)
        {
            // Headings cannot have a balance.
            return new HashSet<int>
            {
                accountTypeField.GetOptionIndex("Heading"),
                accountTypeField.GetOptionIndex("Begin-Total")
            };
        }

        /// <summary>
        /// Create account field combobox items.
        /// </summary>
        /// <returns>The list of account field combobox items.</returns>
        private ObservableCollection<MultiSelectComboItemViewModel> CreateAccountFieldComboBoxItems()
        {
            ObservableCollection<MultiSelectComboItemViewModel> result = new ObservableCollection<MultiSelectComboItemViewModel>
            {
                AccountNumberColumn,
                NameColumn,
                AmountColumn,
                BudgetColumn,
                VarianceColumn,
                VariancePercentColumn
            };

            foreach (MultiSelectComboItemViewModel account in result)
            {
                // Every column item is watched so that selection changes refresh the variance
                // availability, the caption and the logging.
                account.PropertyChanged += AccountFields_PropertyChanged;
            }

            return result;
        }

        /// <summary>
        /// Creates account elements based on what the user has selected.
        /// </summary>
        /// <param name="snippet">The snippet to write to.</param>
        /// <param name="account">The account to write to the snippet.</param>
        /// <param name="row">The row to write the account to.</param>
        /// <param name="amountStartDateId">The id representing the amount date's start date.</param>
        /// <param name="amountEndDateId">The id representing the amount date's end date.</param>
        /// <param name="budgetStartDateId">The id representing the budget date's start date.</param>
        /// <param name="budgetEndDateId">The id representing the budget date's end date.</param>
        /// <param name="dim1Id">The id representing dimension 1.</param>
        /// <param name="dim2Id">The id representing dimension 2.</param>
        /// <param name="companyId">The id representing the company name.</param>
        /// <param name="budgetId">The id representing the budget name.</param>
        private void CreateSnippetAccountElements(Snippet snippet, AccountViewModel account, int row, int amountStartDateId, int amountEndDateId, int budgetStartDateId, int budgetEndDateId, int dim1Id, int dim2Id, int companyId, int budgetId)
        {
            Location accountLocation = new Location(0, 0, row);
            int amountVarianceRow = row;
            
            //We want the account number to always display.
            LayoutElementInfo accountElement = new LayoutElementInfo($"=\"{account.Number}\"", accountLocation);
            accountElement.Format.Bold = account.IsBold;
            snippet.LayoutElements.Add(accountElement);

            //Store the column indexs for each type.
            Location amountLocation = new Location(0, SelectedAccountFields.IndexOf(AmountColumn), amountVarianceRow);
            Location budgetLocation = new Location(0, SelectedAccountFields.IndexOf(BudgetColumn), amountVarianceRow);

            if (NameColumn.IsSelected)
            {
                LayoutElementInfo nameElement = new LayoutElementInfo(account.Name, new Location(0, SelectedAccountFields.IndexOf(NameColumn), amountVarianceRow));
                nameElement.Format.Indent = account.IndentLevel;
                nameElement.Format.Bold = account.IsBold;
                snippet.LayoutElements.Add(nameElement);
            }

            // Heading and Begin-Total accounts carry no balance, so only their number and name are
            // written.
            if (account.HasBalance)
            {
                if (AmountColumn.IsSelected || BudgetColumn.IsSelected)
                {
                    //Account doesn't really matter for these functions because it will never change. Just caching in case other functions or snippets want to use it.
                    int accountReferenceId = snippet.ReferenceCache.Add(new Reference(accountLocation, AddressMode.Relative));

                    if (AmountColumn.IsSelected)
                    {
                        int[] amountValues = {accountReferenceId, amountStartDateId, amountEndDateId, dim1Id, dim2Id, companyId};
                        // The braces are doubled so string.Format keeps {0} to {5} as
                        // placeholders. They are later filled from amountValues in order: account,
                        // start date, end date, dimension 1, dimension 2, company.
                        LayoutElementInfo amountElement = new LayoutElementInfo($"=GL(\"{TagResources.Balance}\",{{0}},{{1}},{{2}},,{{3}},{{4}},,,,,{{5}})", amountLocation, amountValues) { Format = {NumberFormat = NumberFormats.Number} };
                        amountElement.Format.Bold = account.IsBold;
                        snippet.LayoutElements.Add(amountElement);
                    }

                    if (BudgetColumn.IsSelected)
                    {
                        int[] budgetValues = {accountReferenceId, budgetStartDateId, budgetEndDateId, dim1Id, dim2Id, budgetId, companyId};

                        if (!AmountColumn.IsSelected)
                        {
                            // When the amount column is not selected, the budget formula reuses
                            // the amount date range ids. For example, a budget-only snippet reads
                            // the same start and end dates as the amount would.
                            budgetValues = new[] {accountReferenceId, amountStartDateId, amountEndDateId, dim1Id, dim2Id, budgetId, companyId};
                        }

                        LayoutElementInfo budgetElement = new LayoutElementInfo($"=GL(\"{TagResources.Budget}\",{{0}},{{1}},{{2}},,{{3}},{{4}},,,,{{5}},{{6}})", budgetLocation, budgetValues) { Format = {NumberFormat = NumberFormats.Number} };
                        budgetElement.Format.Bold = account.IsBold;
                        snippet.LayoutElements.Add(budgetElement);
                    }
                }

                //Add amount and budget variance function and percent as we hit the rows. Means we can calculate the math in the same place.
                if (VarianceColumn.IsSelected || VariancePercentColumn.IsSelected)
                {
                    // The variance formulas reference the amount and budget cells in this row.
                    // Variance can only be selected while both of those columns are, so both
                    // locations are valid here.
                    int[] varianceValues = {snippet.ReferenceCache.Add(new Reference(amountLocation)), snippet.ReferenceCache.Add(new Reference(budgetLocation)) };

                    if (VarianceColumn.IsSelected)
                    {
                        LayoutElementInfo varianceElement = new LayoutElementInfo("={0}-{1}", new Location(0, SelectedAccountFields.IndexOf(VarianceColumn), amountVarianceRow), varianceValues) { Format = { NumberFormat = NumberFormats.Number}};
                        varianceElement.Format.Bold = account.IsBold;
                        snippet.LayoutElements.Add(varianceElement);
                    }

                    if (VariancePercentColumn.IsSelected)
                    {
                        // Guards against division by zero. With a budget of 0 the percentage shows
                        // 0. With amount 120 and budget 100 it shows (120-100)/100 = 20%.
                        LayoutElementInfo variancePercentElement = new LayoutElementInfo("=IF({1}=0,0,({0}-{1})/{1})", new Location(0, SelectedAccountFields.IndexOf(VariancePercentColumn), amountVarianceRow), varianceValues) { Format = { NumberFormat = NumberFormats.Percent } };
                        variancePercentElement.Format.Bold = account.IsBold;
                        snippet.LayoutElements.Add(variancePercentElement);
                    }
                }
            }
        }

        /// <summary>
        /// Creates the options gird in the appropriate snippet.
        /// </summary>
        /// <param name="snippet">The snippet that contains the options grid.</param>
        /// <param name="startDateId">The id representing the start date.</param>
        /// <param name="endDateId">The id representing the end date.</param>
        /// <param name="dim1Id">The id representing dimension 1.</param>
        /// <param name="dim2Id">The id representing dimension 2.</param>
        /// <param name="companyId">The id representing the company name.</param>
        /// <param name="budgetId">The id representing the budget name.</param>
        private void CreateSnippetOptions(Snippet snippet, out int startDateId, out int endDateId, out int dim1Id, out int dim2Id, out int companyId, out int budgetId)
        {
            //Database options
            string companyFilterName = NamedLocation.ScrubName(StringResources.CompanyFilterCaption);
            string dimension1Name = string.Format(StringResources.GlobalDimCaption, 1);
            string dimension2Name = string.Format(StringResources.GlobalDimCaption, 2);
            //Date options
            string startDateName = NamedLocation.ScrubName(StringResources.StartDateCaption);
            string endDateName = NamedLocation.ScrubName(StringResources.EndDateCaption);
            //These are the scrubbed versions of the above names.
            string dimension1ScrubbedName = NamedLocation.ScrubName(dimension1Name);
            string dimension2ScrubbedName = NamedLocation.ScrubName(dimension2Name);
            string budgetScrubbedName = NamedLocation.ScrubName(StringResources.BudgetCaption);

            List<string> requiredNames = new List<string> { startDateName, endDateName, dimension1ScrubbedName, dimension2ScrubbedName, companyFilterName, budgetScrubbedName };

            // The option grid and its workbook names are created only when one or more of the six
            // names is missing. Otherwise the existing names are reused through the reference
            // cache below.
            if (!WorkbookContainsNames(requiredNames))
            {
                // Builds NL function for each option based on local caption names from the schema
                string dimension1NameDisplay = !ProductManager.Instance.IsTelrirexFinancials && !ProductManager.Instance.IsSimulatedFinancials
                    ? $"=NL(\"{TagResources.Lookup}\",\"{DimensionValueTableName}\",\"{CodeFieldName}\",\"{GlobalDimNoFieldName}\",\"1\",\"{TagResources.CompanyEquals}\",{companyFilterName})"
                    : null;
                string dimension2NameDisplay = !ProductManager.Instance.IsTelrirexFinancials && !ProductManager.Instance.IsSimulatedFinancials
                    ? $"=NL(\"{TagResources.Lookup}\",\"{DimensionValueTableName}\",\"{CodeFieldName}\",\"{GlobalDimNoFieldName}\",\"2\",\"{TagResources.CompanyEquals}\",{companyFilterName})"
                    : null;
                string companyNameDisplay = !ProductManager.Instance.IsTelrirexFinancials && !ProductManager.Instance.IsSimulatedFinancials
                    ? $"=NL(\"{TagResources.Lookup}\",\"{CompanyTableName}\",\"{CompanyNameFieldName}\")"
                    : null;
                string budgetNameDisplay = !ProductManager.Instance.IsTelrirexFinancials && !ProductManager.Instance.IsSimulatedFinancials
                    ? $"=NL(\"{TagResources.Lookup}\",\"{GLBudgetNameTableName}\",\"{BudgetNameFieldName}\",\"{TagResources.CompanyEquals}\",{companyFilterName})"
                    : null;

                // Database Options.
                snippet.OptionsGridIndex = 1;
                snippet.Options.Add(new OptionSnippet(StringResources.StartDateCaption, "*", startDateName, null));
                snippet.Options.Add(new OptionSnippet(StringResources.EndDateCaption, "*", endDateName, null));
                snippet.Options.Add(new OptionSnippet(dimension1Name, "*", dimension1ScrubbedName, dimension1NameDisplay));
                snippet.Options.Add(new OptionSnippet(dimension2Name, "*", dimension2ScrubbedName, dimension2NameDisplay));
                snippet.Options.Add(new OptionSnippet(StringResources.CompanyCaption, DefaultCompany, companyFilterName, companyNameDisplay));
                snippet.Options.Add(new OptionSnippet(StringResources.BudgetCaption, "*", budgetScrubbedName, budgetNameDisplay));

                //Creates the named locations based on the database options above. They must have the same offset as database options named range.
                snippet.NamedLocations.Add(new NamedLocation { Name = startDateName, Location = new Location(1, 2, 1), AddressMode = AddressMode.Options });
                snippet.NamedLocations.Add(new NamedLocation { Name = endDateName, Location = new Location(1, 2, 2), AddressMode = AddressMode.Options });
                snippet.NamedLocations.Add(new NamedLocation { Name = dimension1ScrubbedName, Location = new Location(1, 2, 3), AddressMode = AddressMode.Options });
                snippet.NamedLocations.Add(new NamedLocation { Name = dimension2ScrubbedName, Location = new Location(1, 2, 4), AddressMode = AddressMode.Options });
                snippet.NamedLocations.Add(new NamedLocation { Name = companyFilterName, Location = new Location(1, 2, 5), AddressMode = AddressMode.Options });
                snippet.NamedLocations.Add(new NamedLocation { Name = budgetScrubbedName, Location = new Location(1, 2, 6), AddressMode = AddressMode.Options });
            }

            //Initializes the option reference cache indexes.
            startDateId = snippet.ReferenceCache.Add(new Reference(startDateName));
            endDateId = snippet.ReferenceCache.Add(new Reference(endDateName));
            dim1Id = snippet.ReferenceCache.Add(new Reference(dimension1ScrubbedName));
            dim2Id = snippet.ReferenceCache.Add(new Reference(dimension2ScrubbedName));
            companyId = snippet.ReferenceCache.Add(new Reference(companyFilterName));
            budgetId = snippet.ReferenceCache.Add(new Reference(budgetScrubbedName));
        }

        /// <summary>
        /// Creates the dates in the appropriate snippet.
        /// </summary>
        /// <param name="snippet">The snippet that contains the dates.</param>
        /// <param name="startDateId">The id representing the amount's start date.</param>
        /// <param name="endDateId">The id representing the amount's end date.</param>
        /// <param name="amountStartDateReferenceId">The id representing the amount date's start date.</param>
        /// <param name="amountEndDateReferenceId">The id representing the amount date's end date.</param>
        /// <param name="budgetStartDateReferenceId">The id representing the budget date's start date.</param>
        /// <param name="budgetEndDateReferenceId">The id representing the budget date's end date.</param>
        /// <param name="shouldWriteDates">Out bool representing if we should write anything containing dates.</param>
        private void CreateSnippetDates(Snippet snippet, int startDateId, int endDateId, out int amountStartDateReferenceId, out int amountEndDateReferenceId, out int budgetStartDateReferenceId, out int budgetEndDateReferenceId, out bool shouldWriteDates)
        {
            string amountStartDateScrubbedName = NamedLocation.ScrubName(StringResources.AmountStartDateCaption);
            string amountEndDateScrubbedName = NamedLocation.ScrubName(StringResources.AmountEndDateCaption);
            string budgetStartDateScrubbedName = NamedLocation.ScrubName(StringResources.BudgetStartDateCaption);
            string budgetEndDateScrubbedName = NamedLocation.ScrubName(StringResources.BudgetEndDateCaption);

            //Create reference ids so we can use them in the amount and budget functions later.
            amountStartDateReferenceId = snippet.ReferenceCache.Add(new Reference(amountStartDateScrubbedName));
            amountEndDateReferenceId = snippet.ReferenceCache.Add(new Reference(amountEndDateScrubbedName));
            budgetStartDateReferenceId = snippet.ReferenceCache.Add(new Reference(budgetStartDateScrubbedName));
            budgetEndDateReferenceId = snippet.ReferenceCache.Add(new Reference(budgetEndDateScrubbedName));

            //If dates already exist do not write them or their header.
            shouldWriteDates = !WorksheetContainsName(amountStartDateScrubbedName);

            if (shouldWriteDates)
            {
                //If the user selected the name column in combobox shift column over for positioning, otherwise do not shift column over.
                int column = NameColumn.IsSelected ? 2 : 1;

                //Create headers for the date range.
                LayoutElementInfo startDateHeader = new LayoutElementInfo(StringResources.StartDateCaption, new Location(0, column - 1, 0)) { Format = { Bold = true } };
                snippet.LayoutElements.Add(startDateHeader);

                //Evaluates the option date through NP unless running the financials product.
                string startDateDisplay = !ProductManager.Instance.IsTelrirexFinancials && !ProductManager.Instance.IsSimulatedFinancials
                        ? $"=NP(\"{TagResources.Eval}\",\"={{0}}\")"
                        : "={0}";

                LayoutElementInfo startDateElement = new LayoutElementInfo(startDateDisplay, new Location(0, column, 0), new[] { startDateId });
                snippet.LayoutElements.Add(startDateElement);

                LayoutElementInfo endDateHeader = new LayoutElementInfo(StringResources.EndDateCaption, new Location(0, column - 1, 1)) { Format = { Bold = true } };
                snippet.LayoutElements.Add(endDateHeader);

                // The end date uses the same display template as the start date, filled with the
                // end date id.
                LayoutElementInfo endDateElement = new LayoutElementInfo(startDateDisplay, new Location(0, column, 1), new[] { endDateId });
                snippet.LayoutElements.Add(endDateElement);

                // These names are sheet-local R1C1 offsets. The amount dates point at the cells
                // themselves and the budget dates one column left of them.
                snippet.NamedLocations.Add(new NamedLocation() { AddressMode = AddressMode.R1C1Style, Name = amountStartDateScrubbedName, Location = new Location(0, 0, 0), IsSheetLocal = true });
                snippet.NamedLocations.Add(new NamedLocation() { AddressMode = AddressMode.R1C1Style, Name = amountEndDateScrubbedName, Location = new Location(0, 0, 1), IsSheetLocal = true });
                snippet.NamedLocations.Add(new NamedLocation() { AddressMode = AddressMode.R1C1Style, Name = budgetStartDateScrubbedName, Location = new Location(0, -1, 0), IsSheetLocal = true });
                snippet.NamedLocations.Add(new NamedLocation() { AddressMode = AddressMode.R1C1Style, Name = budgetEndDateScrubbedName, Location = new Location(0, -1, 1), IsSheetLocal = true });
            }
        }

        /// <summary>
        /// Determines if the active worksheet contains a specified name.
        /// </summary>
        /// <param name="name">The name to search for.</param>
        /// <returns>A <see cref="bool"/> that is true if the names collection contains the specified name; otherwise, false.</returns>
        private bool WorksheetContainsName(string name)
        {
            using (IJetWorksheet activeWorksheet = ExcelContext.Instance.Application.ActiveWorksheet)
            {
                using (IJetNamedRangeCollection names = activeWorksheet.Names)
                {
                    return names.Contains(name, activeWorksheet.Name);
                }
            }
        }

        /// <summary>
        /// Returns if the active workbook contains all named ranges.
        /// </summary>
        /// <param name="namedRanges">List of <see cref="NamedLocation.Name"/> to check.</param>
        /// <returns>If the workbook contains all the named ranges.</returns>
        private bool WorkbookContainsNames(List<string> namedRanges)
        {
            if (namedRanges == null)
            {
                throw new ArgumentNullException(nameof(namedRanges));
            }

            using (IJetNamedRangeCollection names = ExcelContext.Instance.Report.Names)
            {
                return namedRanges.TrueForAll(n => names.Contains(n, null));
            }
        }

        #region EventHandlers

        /// <summary>
        /// Handles the account field's property changed event.
        /// </summary>
        /// <param name="sender">Source object of the event.</param>
        /// <param name="e">Event args.</param>
        private void AccountFields_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The selected account numbers must be captured before anything below clears the
            // selection, or there is nothing to restore at the end of the handler.
            List<string> selectedAccountIndexes = SelectedAccounts.Select(a => a.Number).ToList();
            MultiSelectComboItemViewModel item = sender as MultiSelectComboItemViewModel;
            
            if (e.PropertyName == "IsSelected")
            {
                // Variance and variance percent compare amount with budget, so they are only
                // enabled while both the amount and budget columns are selected.
                VarianceColumn.IsEnabled = VariancePercentColumn.IsEnabled = AmountColumn.IsSelected && BudgetColumn.IsSelected;

                //Prevents the accounts list from going into a weird state when ticking the check boxes.
                Accounts.ForEach(i => i.IsSelected = false);
                OnSelectionChanged();

                if (!TelemetryOverride)
                {
                    List<EventModelBase> logEventList = new List<EventModelBase>();
                    ClickEvent clickEvent = new ClickEvent("FastFinancials_ColumnsSelected", false);
                    logEventList.Add(clickEvent);

                    if (item != null)
                    {
                        logEventList.Add(new DetailEvent(clickEvent, $"ColumnsSelected_{item.Type}_IsSelected", $"{item.IsSelected}"));
                    }

                    ExcelAddInTelemetryManager.Instance.Log(logEventList, false);
                }
            }

            if (e.PropertyName == "IsEnabled")
            {
                if (item == VarianceColumn || item == VariancePercentColumn)
                {
                    // Unticking a variance column here raises IsSelected again and re-enters this
                    // handler. The override keeps that forced change from being logged as a user
                    // click in telemetry.
                    TelemetryOverride = true;

                    // When a variance column becomes disabled while it is ticked, it is unticked
                    // so SelectedAccountFields and the snippet stay consistent.
                    if (VarianceColumn != null && !VarianceColumn.IsEnabled && VarianceColumn.IsSelected)
                    {
                        VarianceColumn.IsSelected = false;
                    }

                    if (VariancePercentColumn != null && !VariancePercentColumn.IsEnabled && VariancePercentColumn.IsSelected)
                    {
                        VariancePercentColumn.IsSelected = false;
                    }

                    // The override is reset only after both forced changes, so later clicks by the
                    // user are logged again.
                    TelemetryOverride = false;
                }
            }

            //Update the accounts selected.
            if (selectedAccountIndexes.Any())
            {
                // Restores the account selection captured at the start of this handler, which the
                // reset above cleared. Matching is by account number, so if two accounts share a
                // number, both are reselected.
                Accounts.Join(selectedAccountIndexes, a => a.Number, sa => sa, (a, sa) => a).ForEach(a => { a.IsSelected = true; });
            }

            SetComboBoxCaption();
        }
        #endregion EventHandlers
    }
}
