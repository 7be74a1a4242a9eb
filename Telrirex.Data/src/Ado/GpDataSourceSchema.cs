/*
 * Extends the SQL schema with GP values that are loaded lazily, once, and then cached. Each
 * property uses its own lock with a double null check: the first reader raises a "Requested"
 * event, a subscriber (the company data source) fills the event args, and the result is stored for
 * later reads. If a handler throws, nothing is stored and the next read tries again. If no handler
 * is attached, the year properties cache 0. AccountSegmentCount is the exception: it is worked out
 * from column names in table GL00105 instead of an event.
 */
using System;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using GartaDex;

namespace Telrirex.Data.Ado
{
    /// <summary>
    /// Extends the <see cref="SqlDataSourceSchema"/> class to include information related to the Microsoft GP
    /// product.
    /// </summary>
    internal class GpDataSourceSchema : SqlDataSourceSchema
    {
        #region GpDataSourceSchema ...

        /// <summary>
        /// Passes false for both the case-sensitive and no-lock-hint settings.
        /// </summary>
        public GpDataSourceSchema()
            : this(false, false)
        {
        }

        public GpDataSourceSchema(bool caseSensitive, bool useNoLockHint)
            : base(caseSensitive, useNoLockHint)
        {
            
        }

        /// <summary>
        /// Reading this triggers the FirstOpenYear load. With FirstOpenYear 2020, 2019 is a history
        /// year and 2020 is not.
        /// </summary>
        public bool IsHistoryYear(int year)
        {
            return year < FirstOpenYear;
        }

        #endregion
        #region Lazy Loaded Schema Values ...

        /// <summary>
        /// Null means not loaded yet; once set, it is never reset in this class.
        /// </summary>
        private GpAccountDictionary myAccounts = null; // protected by AccountsLock
        private object AccountsLock { get; } = new object();
        public GpAccountDictionary Accounts
        {
            get {
                // The outer check skips locking once the value is loaded. The inner check stops a
                // thread that was waiting on the lock from raising the event a second time.
                if (myAccounts == null)
                {
                    lock (AccountsLock)
                    {
                        if (myAccounts == null)
                        {
                            var buildeventargs = new ItemsRequestedEventArgs<GpAccountDictionary>();
                            // The handler runs while the lock is held, so other readers wait for
                            // its database query to finish.
                            OnAccountsRequested(buildeventargs);
                            myAccounts = buildeventargs.Items;
                        }
                    }
                }

                return myAccounts;
            }
        }

        /// <summary>
        /// Nullable so that "not loaded" can be told apart from a loaded year of 0.
        /// </summary>
        private int? myFirstOpenYear = null; // protected by FirstOpenYearLock
        private object FirstOpenYearLock { get; } = new object();
        public int FirstOpenYear
        {
            get {
                if (myFirstOpenYear == null)
                {
                    lock (FirstOpenYearLock)
                    {
                        if (myFirstOpenYear == null)
                        {
                            var buildeventargs = new YearRequestedEventArgs();
                            OnFirstOpenYearRequested(buildeventargs);
                            // With no subscriber, Year keeps its default of 0, and that 0 is
                            // cached.
                            myFirstOpenYear = buildeventargs.Year;
                        }
                    }
                }

                return myFirstOpenYear.Value;
            }
        }

        private int? myCurrentYear = null; // protected by CurrentYearLock

        private object CurrentYearLock { get; } = new object();
        public int CurrentYear
        {
            get {
                if (myCurrentYear == null)
                {
                    lock (CurrentYearLock)
                    {
                        if (myCurrentYear == null)
                        {
                            var buildeventargs = new YearRequestedEventArgs();
                            OnCurrentYearRequested(buildeventargs);
                            myCurrentYear = buildeventargs.Year;
                        }
                    }
                }

                return myCurrentYear.Value;
            }
        }

        private StringCollection myCurrentBudgetIds = null; // protected by CurrentBudgetIdsLock

        private object CurrentBudgetIdsLock { get; } = new object();
        public StringCollection CurrentBudgetIds
        {
            get {
                if (myCurrentBudgetIds == null)
                {
                    lock (CurrentBudgetIdsLock)
                    {
                        if (myCurrentBudgetIds == null)
                        {
                            var buildeventargs = new ItemsRequestedEventArgs<StringCollection>();
                            OnCurrentBudgetIdsRequested(buildeventargs);
                            myCurrentBudgetIds = buildeventargs.Items;
                        }
                    }
                }

                return myCurrentBudgetIds;
            }
        }

        private GpBudgetCollection myBudgets = null; // protected by BudgetsLock

        private object BudgetsLock { get; } = new object();
        public GpBudgetCollection Budgets
        {
            get {
                if (myBudgets == null)
                {
                    lock (BudgetsLock)
                    {
                        if (myBudgets == null)
                        {
                            var buildeventargs = new ItemsRequestedEventArgs<GpBudgetCollection>();
                            OnBudgetsRequested(buildeventargs);
                            myBudgets = buildeventargs.Items;
                        }
                    }
                }

                return myBudgets;
            }
        }

        private int? myAccountSegmentCount = null; // protected by AccountSegmentCountLock

        private object AccountSegmentCountLock { get; } = new object();
        public int AccountSegmentCount
        {
            get {
                if (myAccountSegmentCount == null)
                {
                    lock (AccountSegmentCountLock)
                    {
                        if (myAccountSegmentCount == null)
                        {
                            TableInfo gl00105 = Tables["GL00105"];

                            // Scans from 10 down, so the first match is the highest segment
                            // number. If ACTNUMBR_1 to ACTNUMBR_4 exist, the count is 4; segments
                            // above 10 are never checked.
                            for (int i = 10; i > 0; i--)
                            {
                                FieldInfo dim;
                                if (gl00105.Fields.TryGetSchemaObject(String.Format("ACTNUMBR_{0}", i), out dim))
                                {
                                    myAccountSegmentCount = i;
                                    break;
                                }
                            }

                            // When no ACTNUMBR_n field exists, the count falls back to 1.
                            if (myAccountSegmentCount == null)
                            {
                                myAccountSegmentCount = 1;
                            }
                        }
                    }
                }

                return myAccountSegmentCount.Value;
            }
        }

        private GpYearDefinitionCollection myFiscalYears = null; // protected by FiscalYearsLock

        private object FiscalYearsLock { get; } = new object();
        public GpYearDefinitionCollection FiscalYears
        {
            get {
                if (myFiscalYears == null)
                {
                    lock (FiscalYearsLock)
                    {
                        if (myFiscalYears == null)
                        {
                            var buildeventargs = new ItemsRequestedEventArgs<GpYearDefinitionCollection>();
                            OnFiscalYearsRequested(buildeventargs);
                            myFiscalYears = buildeventargs.Items;
                        }
                    }
                }

                return myFiscalYears;
            }
        }

        #endregion
        #region Schema Requested Event Firers ...

        /// <summary>
        /// The null-conditional Invoke does nothing when no handler is attached. The On methods are
        /// virtual so subclasses can step in before or instead of raising the event.
        /// </summary>
        public event EventHandler<ItemsRequestedEventArgs<GpAccountDictionary>> AccountsRequested;
        protected virtual void OnAccountsRequested(ItemsRequestedEventArgs<GpAccountDictionary> e)
        {
            AccountsRequested?.Invoke(this, e);
        }

        public event EventHandler<YearRequestedEventArgs> FirstOpenYearRequested;
        protected virtual void OnFirstOpenYearRequested(YearRequestedEventArgs e)
        {
            FirstOpenYearRequested?.Invoke(this, e);
        }

        public event EventHandler<ItemsRequestedEventArgs<StringCollection>> CurrentBudgetIdsRequested;
        protected virtual void OnCurrentBudgetIdsRequested(ItemsRequestedEventArgs<StringCollection> e)
        {
            CurrentBudgetIdsRequested?.Invoke(this, e);
        }

        public event EventHandler<ItemsRequestedEventArgs<GpBudgetCollection>> BudgetsRequested;
        protected virtual void OnBudgetsRequested(ItemsRequestedEventArgs<GpBudgetCollection> e)
        {
            BudgetsRequested?.Invoke(this, e);
        }

        public event EventHandler<YearRequestedEventArgs> CurrentYearRequested;
        protected virtual void OnCurrentYearRequested(YearRequestedEventArgs e)
        {
            CurrentYearRequested?.Invoke(this, e);
        }

        public event EventHandler<ItemsRequestedEventArgs<GpYearDefinitionCollection>> FiscalYearsRequested;
        protected virtual void OnFiscalYearsRequested(ItemsRequestedEventArgs<GpYearDefinitionCollection> e)
        {
            FiscalYearsRequested?.Invoke(this, e);
        }

        #endregion
    }

    /// <summary>
    /// Carries a year from an event handler back to the schema property that raised the event.
    /// </summary>
    internal class YearRequestedEventArgs : EventArgs
    {
        public int Year { get; set; }
    }
}
