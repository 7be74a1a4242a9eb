/*
 * Holds one thread's report-run state: the configured data sources and those opened so far, the
 * function cache, the record-key stack used by calculated fields, picture results and sheet
 * summaries, and the culture and literal sets used to translate formulas. A thread calls Begin to
 * create the context and publish it through Instance, and must Dispose it before calling Begin
 * again. OpenDataSource lazily creates and caches sources and routes their calculated fields to
 * CalcFormulaHandler, which reads Instance back to reach RecordStack and CalcFormulaSheets.
 * Formula translation tries the queued literal sets in order and drops the ones that fail.
 */
using System;
using System.Linq;
using System.Globalization;
using OfficeOpenXml;
using System.Collections.Generic;

using Telrirex.DynamicWebServices;
using Telrirex.Excel;
using Telrirex.Functions;
using Telrirex.Data;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using PririNor.Engine;
using PririNor.Models;
using GartaDex;
using Telrirex.Excel.Shared;
using Telrirex.Services.Shared;
using Telrirex.Services.Shared.Models;
using PririNor.EPPlus;


namespace PririNor
{
    internal class ExecutionContext : IDisposable
    {
        #region Fields

        /// <summary>
        /// Thread-static, so each thread sees its own context. Begin refuses to run while this is
        /// set, and Dispose(true) clears it.
        /// </summary>
        [ThreadStatic]
        private static ExecutionContext myInstance;

        /// <summary>
        /// Keyed case-insensitively under the current culture. The constructor uses Add, so two
        /// sources whose names differ only by case throw ArgumentException.
        /// </summary>
        private readonly Dictionary<string, DataSourceInfo> myDataSources = new Dictionary<string, DataSourceInfo>(StringComparer.CurrentCultureIgnoreCase);
        /// <summary>
        /// Holds the same entries as myDataSources, minus those of the one type the constructor
        /// skips.
        /// </summary>
        private readonly Dictionary<string, DataSourceInfo> mySupportedDataSources = new Dictionary<string, DataSourceInfo>(StringComparer.CurrentCultureIgnoreCase);
        private readonly Dictionary<TelrirexFunction, object> myCache = new Dictionary<TelrirexFunction, object>();
        private readonly ReportManager myReportManager = new ReportManager();
        /// <summary>
        /// CalcFormulaHandler pushes and pops this around each calculated-field evaluation, so the
        /// top entry is the record currently being calculated.
        /// </summary>
        private readonly Stack<RecordKey> myRecordStack = new Stack<RecordKey>();

        /// <summary>
        /// Static but not thread-static. Every construction of a context replaces this dictionary,
        /// and CalcFormulaSheets returns it from any instance.
        /// </summary>
        private static Dictionary<string, ExcelWorksheet> myCalcFormulaSheets;

    #endregion

    #region Properties

        /// <summary>
        /// Null until Begin runs on the current thread, and null again after Dispose.
        /// </summary>
        public static ExecutionContext Instance
        {
            get { return myInstance; }
        }

        public Dictionary<TelrirexFunction, object> Cache
        {
            get { return myCache; }
        }

        public Dictionary<string, SheetSummary> SheetSummaries { get; } = new Dictionary<string, SheetSummary>();

        public Dictionary<Tuple<string, int, int>, PictureInfo> PictureResults { get; }

        /// <summary>
        /// associates a worksheet name with a set of cell reference tuples
        /// </summary>
        public Dictionary<string, ISet<Tuple<int, int>>> JetFunctions { get; }

        public bool ExpansionComplete { get; set; }

        /// <summary>
        /// CalcFormulaHandler sets this to null just before throwing on an Excel error result.
        /// </summary>
        public object LastResult { get; set; }

        public TelrirexFunction LastFunction { get; set; }

        public string DefaultDataSourceName { get; }

        public string DefaultCompany { get; }

        public IReadOnlyDictionary<string, DataSourceInfo> DataSources
        {
            get { return myDataSources; }
        }

        /// <summary>
        /// Cache of sources created by OpenDataSource, using the same case-insensitive lookup as
        /// DataSources. Dispose closes the open ones and empties it.
        /// </summary>
        private Dictionary<string, ITelrirexDataSource> OpenDataSources { get; } = new Dictionary<string, ITelrirexDataSource>(StringComparer.CurrentCultureIgnoreCase);

        public IBudgetDataSource BudgetDataSource { get; }

        public IReadOnlyDictionary<string, DataSourceInfo> SupportedDataSources
        {
            get { return mySupportedDataSources; }
        }

        public TelemetryManager TelemetryManager { get; }

        public ReportManager ReportManager { get { return myReportManager; } }

        public Stack<RecordKey> RecordStack
        {
            get { return myRecordStack; }
        }

        public Dictionary<string, ExcelWorksheet> CalcFormulaSheets 
        {
            get { return myCalcFormulaSheets; }
        }

        public ExcelPackage ExcelPackage { get; }

        public bool PerformingLookup { get; }

        public List<SharedPivotCacheDefinition> PivotCacheDefinitions { get; set; } = new List<SharedPivotCacheDefinition>();

        public bool RefreshPivotTables { get; }

        public CultureInfo Culture { get; }

        public string SqlServerConnectionString { get; }

        /// <summary>
        /// Ordered literal sets for formula translation. ConvertToInvariant may dequeue failing
        /// sets from the head, but it never leaves fewer than one entry.
        /// </summary>
        public Queue<FunctionLiterals> LiteralsQueue { get; private set; }

        private FunctionConverter FunctionConverter { get; }


        #endregion

        #region Constructors

        private ExecutionContext(ReportModel report, ExcelPackage excelPackage, DataSourceInfo[] dataSources, string defaultDataSourceName, string defaultCompany, int hubCultureLcid, IBudgetDataSource budgetDataSource, Guid sessionId, bool ceipEnabled, TelemetryManager telemetryManager, bool performingLookup, bool refreshPivotTables, string sqlServerConnectionString, int defaultCultureID)
        {
            myCalcFormulaSheets = new Dictionary<string, ExcelWorksheet>();

            // A supplied TelemetryManager is used as is; otherwise one is built from sessionId and
            // ceipEnabled.
            TelemetryManager = telemetryManager ?? new TelemetryManager(sessionId, ceipEnabled);

            PictureResults = new Dictionary<Tuple<string, int, int>, PictureInfo>();
            
            JetFunctions = new Dictionary<string, ISet<Tuple<int, int>>>();

            foreach (DataSourceInfo dataSource in dataSources)
            {
                myDataSources.Add(dataSource.Name, dataSource);
                // Every source goes into DataSources, but this one type is left out of
                // SupportedDataSources, and OpenDataSource also refuses to open it.
                if (dataSource.Type != DataSourceType.Navision)
                    mySupportedDataSources.Add(dataSource.Name, dataSource);
            }

            BudgetDataSource = budgetDataSource;
            DefaultDataSourceName = defaultDataSourceName;
            DefaultCompany = defaultCompany;
            ExcelPackage = excelPackage;

            if (report != null)
                ReportManager.RegisterReport(report);

            PerformingLookup = performingLookup;

            RefreshPivotTables = refreshPivotTables;

            // Reads literals and LCIDs from the workbook properties, so ExcelPackage must already
            // be assigned when this runs.
            GetEmbeddedLiterals(defaultCultureID, out FunctionLiterals embeddedLiterals, out int? embeddedLcid, out int? cultureLcid);

            FunctionConverter = new FunctionConverter(true, embeddedLiterals, embeddedLcid);
            // With no embedded literals, the converter's fallback queue is used directly.
            // Otherwise the queue holds only the embedded set.
            LiteralsQueue = embeddedLiterals == null ? FunctionConverter.ParsingFallbackLiterals : new Queue<FunctionLiterals>(new[] { embeddedLiterals });
            // An embedded culture LCID wins when usable; otherwise defaultCultureID is used if
            // nonzero, else the LCID passed to Begin. Example: nothing embedded, defaultCultureID
            // 0 and Begin's default 1033 give CultureInfo(1033).
            Culture = GetCultureInfo(cultureLcid, defaultCultureID != 0 ? defaultCultureID : hubCultureLcid);
            SqlServerConnectionString = sqlServerConnectionString;
        }

        #endregion

        #region Init Methods

        /// <summary>
        /// Validates the arguments and creates this thread's context. The default source is found
        /// with IsEquivalentTo. A company is required exactly when that source supports companies,
        /// and a given company is written onto that source's DataSourceInfo.
        /// </summary>
        public static ExecutionContext Begin(ReportModel report, ExcelPackage excelPackage, DataSourceInfo[] dataSources, string defaultDataSourceName, string defaultCompany, IBudgetDataSource budgetDataSource = null, Guid sessionId = default(Guid), bool ceipEnabled = false,  TelemetryManager telemetryManager = null, bool performingLookup = false, bool refreshPivotTables = true, int cultureLcid = 1033, string sqlServerConnectionString = "", int defaultCultureID = 0)
        {
            if (myInstance != null)
                throw new InvalidOperationException("Only one ExecutionContext can exist in a particular thread at a time.");

            if (excelPackage == null)
                throw new ArgumentNullException(nameof(excelPackage));
            if (dataSources == null)
                throw new ArgumentNullException(nameof(dataSources));
            if (string.IsNullOrEmpty(defaultDataSourceName))
                throw new ArgumentNullException(nameof(defaultDataSourceName));

            DataSourceInfo dataSource = Array.Find(dataSources, d => d.Name.IsEquivalentTo(defaultDataSourceName));
            if (dataSource == null)
                throw new ArgumentException("The specified default data source, '" + defaultDataSourceName + "', does not exist.");

            if (!string.IsNullOrEmpty(defaultCompany))
            {
                if (!dataSource.SupportsCompanies)
                    throw new CompaniesNotSupportedException();

                // This changes the caller's DataSourceInfo object, and Dispose does not undo it.
                dataSource.DefaultCompany = defaultCompany;
            }
            else if (dataSource.SupportsCompanies)
                throw new ArgumentNullException(nameof(defaultCompany));
            return myInstance = new ExecutionContext(report, excelPackage, dataSources, defaultDataSourceName, defaultCompany, cultureLcid, budgetDataSource, sessionId, ceipEnabled, telemetryManager, performingLookup, refreshPivotTables, sqlServerConnectionString, defaultCultureID);
        }

        /// <summary>
        /// Overload without a report. When no company is given, it borrows the matching source's
        /// DefaultCompany before the company checks run, and it always refreshes pivot tables.
        /// </summary>
        public static ExecutionContext Begin(ExcelPackage excelPackage, DataSourceInfo[] dataSources, string defaultDataSourceName, string defaultCompany, IBudgetDataSource budgetDataSource = null, Guid sessionId = default(Guid), bool ceipEnabled = false, TelemetryManager telemetryManager = null, bool performingLookup = false, int cultureLcid = 1033, string sqlServerConnectionString = "", int defaultCultureID = 0)
        {
            if (string.IsNullOrEmpty(defaultCompany))
                defaultCompany = dataSources.FirstOrDefault(d => d.Name.IsEquivalentTo(defaultDataSourceName))?.DefaultCompany;

            return Begin(null, excelPackage, dataSources, defaultDataSourceName, defaultCompany, budgetDataSource, sessionId, ceipEnabled, telemetryManager, performingLookup, true, cultureLcid, sqlServerConnectionString, defaultCultureID);
        }

        #endregion

        /// <summary>
        /// Tries the literal set at the head of LiteralsQueue. If conversion throws, continue jumps
        /// to the loop test, which dequeues that set and retries while more than one remains.
        /// Example: with sets A, B and C, where A throws and B succeeds, A is removed for good and
        /// later calls start at B. If every set fails, the last set stays queued and the formula
        /// comes back unchanged; a null dequeued entry also ends the loop.
        /// </summary>
        public string ConvertToInvariant(string formula)
        {
            string result;
            do
            {
                try
                {
                    FunctionConverter.Literals = LiteralsQueue.Peek();
                    result = FunctionConverter.Convert(formula);
                }
                catch
                {
                    continue;
                }
                return result;
            }
            while (LiteralsQueue.Count > 1 && LiteralsQueue.Dequeue() != null);

            return formula;
        }


    #region Methods

        /// <summary>
        /// The predicate returns true for an empty candidate or one matching an existing worksheet
        /// name under IsEquivalentTo. It reads Instance rather than this.
        /// </summary>
        public string GetSheetName(string name)
        {
            return ExcelUtility.GetValidSheetName(name, n => string.IsNullOrEmpty(n) || Instance.ExcelPackage.Workbook.Worksheets.Any(ws => ws.Name.IsEquivalentTo(n)));
        }

        /// <summary>
        /// Unlike ConvertToInvariant, this uses only the head literal set and never falls back or
        /// dequeues.
        /// </summary>
        public bool TryConvertNpFormulaToInvariant(string formula, string tableName, out string convertedFormula)
        {
            FunctionConverter.Literals = LiteralsQueue.Peek();

            return FunctionConverter.TryConvertNpFormulaToInvariant(formula, tableName, out convertedFormula);
        }

        /// <summary>
        /// Returns an open source, using DefaultDataSourceName when the name is empty. A cached
        /// entry that was disposed elsewhere is dropped and rebuilt. New sources send calculated
        /// fields to CalcFormulaHandler.EvaluateCalcFormula and are cached before opening. If
        /// opening fails, whether the source is new or cached, it is removed, disposed and the
        /// exception rethrown.
        /// </summary>
        public ITelrirexDataSource OpenDataSource(string name)
        {
            if (string.IsNullOrEmpty(name))
                name = DefaultDataSourceName;

            if (!DataSources.ContainsKey(name))
                throw new InvalidDataSourceException(name);

            if (OpenDataSources.ContainsKey(name) && OpenDataSources[name].Disposed)
                OpenDataSources.Remove(name);
            ITelrirexDataSource dataSource;
            if (OpenDataSources.TryGetValue(name, out ITelrirexDataSource telrirexDataSource))
            {
                dataSource = telrirexDataSource;
            }
            else
            {
                DataSourceInfo info = DataSources[name];

                // This type stays listed in DataSources but cannot be opened here.
                if (info.Type == DataSourceType.Navision)
                    throw new NavCFrontDataSourceNotSupportedException();

                dataSource = TelrirexDataSourceFactory.CreateDataSource(info);

                dataSource.CalcFieldDelegate = CalcFormulaHandler.EvaluateCalcFormula;

                // The flag is set only when both the source and its Info have the web-service
                // types tested here.
                if((dataSource as NavWebServiceDataSource)?.Info is NavWebServiceDataSourceInfo ni)
                    ni.IsJetHubDataSource = true;

                OpenDataSources.Add(name, dataSource);
            }
            try
            {
                // A cached source that was closed is reopened here.
                if (dataSource.State == DataSourceState.Closed)
                    dataSource.Open();

                return dataSource;
            }
            catch
            {
                OpenDataSources.Remove(name);
                dataSource.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Covers every cached source, whether open or closed.
        /// </summary>
        public void OpenLocalDataSources()
        {
            foreach (var item in OpenDataSources)
                item.Value.OpenLocalDataSource();
        }

        public void CancelQuery()
        {
            foreach (var dataSource in OpenDataSources.Values)
                dataSource.CancelQuery();
        }

        /// <summary>
        /// Falls back to defaultCultureLcid when no LCID is given or it is one of the listed
        /// values. Example: 3072 gives CultureInfo(defaultCultureLcid), while 1031 gives
        /// CultureInfo(1031).
        /// </summary>
        private CultureInfo GetCultureInfo(int? cultureLcid, int defaultCultureLcid)
        {
            if (cultureLcid == null || (cultureLcid == 0 || cultureLcid == 1024 || cultureLcid == 2048 || cultureLcid == 3072 || cultureLcid == 4096))
                return new CultureInfo(defaultCultureLcid);
            else
                return new CultureInfo((int)cultureLcid);
        }

        /// <summary>
        /// Parses a tab-separated workbook custom property. It holds a FunctionLiterals record,
        /// whose Load call advances index past it, then a translation LCID and an optional culture
        /// LCID, where -1 means unset. An absent or empty property leaves all three outputs null.
        /// </summary>
        private void GetEmbeddedLiterals(int defaultCultureID, out FunctionLiterals embeddedLiterals, out int? embeddedLcid, out int? cultureLcid)
        {
            embeddedLiterals = null;
            embeddedLcid = null;
            cultureLcid = null;
            string workbookFunctionLiterals = Convert.ToString(ExcelPackage.Workbook.Properties.GetCustomPropertyValue("Telrirex Reports Function Literals"));
            if (!string.IsNullOrEmpty(workbookFunctionLiterals))
            {
                int index = 0;
                string[] lclLiterals = workbookFunctionLiterals.Split("\t");

                embeddedLiterals = FunctionLiterals.Load(ref index, lclLiterals);

                int translationLCID;
                // The translation token is read without a bounds check, so it must follow the
                // literals. The culture token is read only if present.
                if (int.TryParse(lclLiterals[index++], out translationLCID) && translationLCID != -1)
                    embeddedLcid = translationLCID;

                int cultureLCID;
                if (index < lclLiterals.Length && int.TryParse(lclLiterals[index], out cultureLCID) && cultureLCID != -1)
                    cultureLcid = cultureLCID;

                // A nonzero defaultCultureID replaces 4096 in either LCID, and any 4096 still left
                // throws. Example: trailing tokens 4096 and 1031 with defaultCultureID 1033 give
                // embeddedLcid 1033 and cultureLcid 1031; with defaultCultureID 0 they throw.
                if (defaultCultureID != 0)
                {
                    if (embeddedLcid == 4096)
                    {
                        embeddedLcid = defaultCultureID;
                    }

                    if (cultureLcid == 4096)
                    {
                        cultureLcid = defaultCultureID;
                    }
                }

                if (embeddedLcid == 4096 || cultureLcid == 4096)
                    throw new Exception(Shared.Resources.StringResources.InvalidCultureIDFound);
            }
        }

        #endregion

        #region IDisposable Members

        private bool Disposed { get; set; }


        /// <summary>
        /// The Disposed flag makes repeated calls do nothing.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path closes sources, clears the dictionaries, resets
        /// WebServiceManager and clears Instance. The finalizer path only marks the context
        /// disposed.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            if (!this.Disposed)
            {
                if (disposing)
                {
                    foreach (var dataSource in this.OpenDataSources.Values)
                    {
                        // Sources that are already closed or disposed are not closed here, but
                        // they are still removed from the cache below.
                        if (dataSource != null && !dataSource.Disposed && dataSource.State == DataSourceState.Open)
                        {
                            dataSource.CloseLocalDataSource();
                            dataSource.Close();
                            dataSource.Dispose();
                        }
                    }
                    this.OpenDataSources.Clear();
                    myDataSources.Clear();
                    mySupportedDataSources.Clear();
                    WebServiceManager.Instance.Reset();
                    // Clearing the thread-static slot is what allows Begin to run again on this
                    // thread.
                    myInstance = null;
                }
                this.Disposed = true;
            }
        }

        ~ExecutionContext()
        {
            this.Dispose(false);
        }
        #endregion
    }
}
