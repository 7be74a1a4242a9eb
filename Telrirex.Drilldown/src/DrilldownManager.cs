/*
 * Opens drilldowns for spreadsheet functions. Drilldown looks up the data source settings by name,
 * builds a new data source and turns the query into a drilldown copy through
 * QueryInfoToDrilldownConverter. It then picks a path by data source kind: NAV and Business
 * Central sources show a grid, open a text file or start a client program with an argument string;
 * ADO kinds get query strings shown as grid tabs; cubes get a grid tab. Every grid path shares one
 * DrilldownWindow: the first call creates it, later calls add tabs, and closing it clears the
 * field. NAV clients can also ask for a form number, which is read from the settings service.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;

using Telrirex.Data;
using Telrirex.Data.Ado;
using Telrirex.Data.Cubes;
using Telrirex.Data.Nav;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Nav;
using Telrirex.Drilldown.ViewModels;
using Telrirex.Drilldown.Views;
using Telrirex.Framework;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;
using TalbeTia;
using TalbeTia.UI;
using Telrirex.Services.Client;
using System.Xml.Linq;
using System.Xml;

namespace Telrirex.Drilldown
{
    /// <summary>
    /// Represents a singleton class that manages the drilldown operations.
    /// </summary>
    internal class DrilldownManager
    {
        #region Private Constants

        /// <summary>
        /// Program started from the client directory by the public NavDrilldown with a built URL,
        /// and by the private NavDrilldown when the data source type is Navision.
        /// </summary>
        private const string FinHLinkName = "FinHLink.exe";
        /// <summary>
        /// Started instead of FinHLink for NAV-family sources whose drilldown type is neither Grid
        /// nor OpenTextFile and whose type is not Navision.
        /// </summary>
        private const string RoleTailoredClientName = "Microsoft.Dynamics.Nav.Client.exe";

        #endregion

        #region Private Static Field(s)

        /// <summary>
        /// Created on the first read of Instance and reused after that.
        /// </summary>
        private static DrilldownManager myInstance;

        #endregion

        #region Public Static Properties

        public static DrilldownManager Instance
        {
            get
            {
                return myInstance ?? (myInstance = new DrilldownManager());
            }
        }
        #endregion

        #region Private Instance Properties

        /// <summary>
        /// The single open grid window, or null when none is open. ShowGridDrilldownWindow sets it
        /// and DrilldownWindow_Closed clears it, so the first grid drilldown creates a window and
        /// later ones add tabs to it.
        /// </summary>
        private Views.DrilldownWindow DrilldownWindow { get; set; }

        #endregion

        #region Constructors

        private DrilldownManager()
        {
        }

        #endregion


        #region Public Instance Methods

        /// <summary>
        /// Drilldowns the specified query to the specified JetDataSource in the specified Company.
        /// </summary>
        /// <param name="query">The query info.</param>
        /// <param name="dataSourceName">The name of the JetDataSource.</param>
        /// <param name="companyName">The name of the Company.</param>
        public void Drilldown(QueryInfo query, string dataSourceName, string companyName)
        {
            if (query == null)
            {
                throw new ArgumentNullException("query");
            }

            JetLogger.Instance.Log((Exception)null);

            Telrirex.Framework.ProgressManager.Instance.EndProgress(false);

            var dataSourceInfo = JetDataSourceSettings.DataSources[dataSourceName];
            var dataSource = JetDataSourceFactory.CreateDataSource(dataSourceInfo, false);

            // Only a NavDataSourceClient gets the form-request handler; other data sources pass
            // through unchanged.
            AttachDrilldownFormHandler(dataSource);

            // Convert works on a clone, so the caller's QueryInfo is not changed. The copy then
            // takes its Limit from LookupScanLimit and has ScanLimit set to 0.
            query = QueryInfoToDrilldownConverter.Convert(query, dataSource);
            query.Limit = JetSettings.Instance.LookupScanLimit;
            query.ScanLimit = 0;

            // The NAV and Business Central flags are tested before Type, so they take priority.
            // CloudConnector uses the same UniversalDrilldown path as Universal. A type that
            // matches no branch returns without doing anything.
            if (dataSource.Info.IsNavDataSource || dataSource.Info.IsBusinessCentralDataSource)
            {
                NavDrilldown((INavDataSource)dataSource, companyName, query);
            }
            else if (dataSource.Info.Type == DataSourceType.Universal || dataSource.Info.Type == DataSourceType.GreatPlains || dataSource.Info.Type == DataSourceType.OleDb || dataSource.Info.Type == DataSourceType.Warehouse)
            {
                UniversalDrilldown(query, (AdoDataSource)dataSource, companyName);
            }
            else if (dataSource.Info.Type == DataSourceType.GreatPlainsRemoteDataService || dataSource.Info.Type == DataSourceType.WarehouseRemoteDataService)
            {
                UniversalRemoteDrilldown(query, (AdoDataSource)dataSource, companyName);
            }
            else if (dataSource.Info.Type == DataSourceType.Cube)
            {
                CubeDrilldown(query, (CubeDataSource)dataSource, companyName);
            }
            else if (dataSource.Info.Type == DataSourceType.CloudConnector)
            {
                UniversalDrilldown(query, (AdoDataSource)dataSource, companyName);
            }
        }

        /// <summary>
        /// Drilldowns to the specified form in the client.
        /// </summary>
        /// <param name="info">The NavCFrontDataSourceInfo.</param>
        /// <param name="form">The form number.</param>
        public void NavDrilldown(NavCFrontDataSourceInfo info, int form)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // The URL built from the data source info and form number is passed as FinHLink's
            // arguments.
            var drilldownUrl = NavCFrontDrilldownUrlBuilder.BuildDrilldownUrl(info, form);

            NavClientDrilldown(info, FinHLinkName, drilldownUrl);
        }

        /// <summary>
        ///  Validates whether the specified function can be drilled down.
        /// </summary>
        /// <param name="function">The JetFunction that represents the function.</param>
        /// <returns>True if the function can be drilled down, false otherwise.</returns>
        public bool FunctionValidForDrilldown(JetFunction function)
        {
            // Rules are checked in order and the first match returns false: null function; Calc
            // queries except for BudgetGLFunction; Percent queries; NFFunction without a Key;
            // GpGLFunction in the Core or Express edition; BudgetGLFunction without a budgeting
            // licence. For example, an unlicensed BudgetGLFunction with a Calc query passes the
            // second test and fails the last.
            if (function == null)
            {
                return false;
            }
            else if (function.QueryInfo.QueryType == QueryTypes.Calc && !(function is BudgetGLFunction))
            {
                return false;
            }
            else if (function.QueryInfo.QueryType == QueryTypes.Percent)
            {
                return false;
            }
            else if (function is NFFunction && function.QueryInfo.Key == null)
            {
                return false;
            }
            else if (function is GpGLFunction &&
                     (ProductManager.Instance.EditionType == EditionType.Core || ProductManager.Instance.EditionType == EditionType.Express))
            {
                return false;
            }
            else if (function is BudgetGLFunction && !ProductManager.Instance.IsBudgetingLicensed)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets a value that indicates whether the function is a multi company function.
        /// </summary>
        /// <param name="function">The function.</param>
        /// <returns>True if the function is a multi company function, false otherwise.</returns>
        public bool IsMultiCompanyFunction(JetFunction function)
        {
            var dataSourceInfo = JetDataSourceSettings.DataSources[function.DataSourceName];

            // With no company name, or a data source that does not support companies, the function
            // is treated as single-company.
            if (string.IsNullOrEmpty(function.CompanyName) || !dataSourceInfo.SupportsCompanies)
            {
                return false;
            }

            var dataSource = DataSourceManager.Instance.OpenDataSource(dataSourceInfo.Name, false);

            // If the name exactly equals one listed company, it names a single company and the
            // result is false.
            foreach (var companyName in dataSource.GetCompanies())
            {
                if (function.CompanyName == companyName)
                {
                    return false;
                }
            }

            // Otherwise the name is passed to GetCompanies, and the function counts as
            // multi-company only when more than one company is returned.
            return dataSource.GetCompanies(function.CompanyName).Length > 1;
        }

        /// <summary>
        /// Updates the owner of the GridDrilldownWindow.
        /// </summary>
        public void UpdateGridDrilldownWindowOwner()
        {
            if (DrilldownWindow != null)
            {
                DrilldownWindow.UpdateOwner();
            }
        }

        /// <summary>
        /// Closes the GridDrilldownWindow.
        /// </summary>
        public void CloseGridDrilldownWindow()
        {
            if (DrilldownWindow != null)
            {
                // Close is run through the window's Dispatcher so it executes on the thread that
                // owns the window, as WPF requires, whichever thread calls this method.
                DrilldownWindow.Dispatcher.Invoke(DrilldownWindow.Close);
            }
        }
        #endregion

        #region Private Instance Methods

        private string GetQueryString(INavDataSource dataSource, QueryInfo query, string companyName)
        {
            // The caller sets ResultTypes.Text first, so ExecuteQuery returns a string here.
            string queryString = dataSource.ExecuteQuery(query) as string;

            if (string.IsNullOrEmpty(queryString))
            {
                var navSchema = dataSource.Schema as NavDataSourceSchema;

                if (navSchema != null)
                {
                    // For FullRecord queries the record key's table is used, otherwise
                    // query.Table; its caption goes into the error. With a schema that is not a
                    // NavDataSourceSchema, an empty result is returned as is.
                    string queryTable = query.QueryType == QueryTypes.FullRecord ? query.Key.Table : query.Table;

                    throw new BelroTiaException(string.Format(StringResources.DrilldownFormNotFoundMessage, navSchema.Tables[queryTable].Caption));
                }
            }

            return queryString;
        }

        private void UniversalRemoteDrilldown(QueryInfo query, AdoDataSource dataSource, string companyName)
        {
            // The query strings feed either a new window view model or extra tabs on the open
            // window.
            var queryString = GenerateAdoQueryInfos(query, dataSource, companyName);

            if (DrilldownWindow == null)
            {
                var windowViewModel = new DrilldownWindowViewModel(query, dataSource, companyName, queryString);
                ShowGridDrilldownWindow(windowViewModel);
            }
            else
            {
                DrilldownWindow.AddTabs(query, dataSource, companyName, queryString);
            }
        }

        private void UniversalDrilldown(QueryInfo query, AdoDataSource dataSource, string companyName)
        {
            var queryString = GenerateAdoQueryInfos(query, dataSource, companyName);

            if (DrilldownWindow == null)
            {
                var windowViewModel = new DrilldownWindowViewModel(query, dataSource, companyName, queryString);
                ShowGridDrilldownWindow(windowViewModel);
            }
            else
            {
                DrilldownWindow.AddTabs(query, dataSource, companyName, queryString);
            }
        }

        private void NavDrilldown(INavDataSource dataSource, string companyName, QueryInfo query)
        {
            var info = dataSource.Info;

            // Grid drilldowns use the data source as passed in. Every other drilldown type reopens
            // the source through DataSourceManager and opens the company before querying; info
            // still refers to the original source's Info.
            if (info.DrilldownType == NavDrilldownType.Grid)
            {
                NavGridDrilldown(query, dataSource, companyName);
            }
            else
            {
                dataSource = (INavDataSource)DataSourceManager.Instance.OpenDataSource(info.Name, false);
                dataSource.OpenCompany(companyName);


                // The Text result type makes ExecuteQuery return a path or an argument string
                // instead of rows.
                query.ResultType = ResultTypes.Text;
                var queryString = GetQueryString(dataSource, query, companyName);

                if (info.DrilldownType == NavDrilldownType.OpenTextFile)
                {
                    // The text result is passed to Process.Start as a path, so the shell opens it
                    // with the program associated with it.
                    Process.Start(queryString);
                }
                else
                {
                    var drilldownProgram = (dataSource.Info.Type == GartaDex.DataSourceType.Navision) ? FinHLinkName : RoleTailoredClientName;
                    NavClientDrilldown(info, drilldownProgram, queryString);
                }
            }
        }

        private void NavClientDrilldown(NavDataSourceInfoBase info, string program, string queryString)
        {
            // The program must exist in ClientDirectory. If it does not, a BelroTiaException
            // reports the program name and the parent of ClientDirectory.
            string fileName = Path.Combine(info.ClientDirectory, program);

            if (File.Exists(fileName))
            {
                var process = new Process();

                process.StartInfo.FileName = fileName;
                // The query string or URL is passed unchanged as the whole argument string.
                process.StartInfo.Arguments = queryString;
                process.Start();
            }
            else
            {
                throw new BelroTiaException(string.Format(StringResources.DrilldownFailedFinHLinkNotFoundMessage, program, Path.GetDirectoryName(info.ClientDirectory)));
            }
        }

        private void NavGridDrilldown(QueryInfo query, INavDataSource dataSource, string companyName)
        {
            // A filter whose field or value begins with "=" is rejected for grid drilldowns. For
            // example, the value "=X" throws before any view model is built.
            foreach (var filter in query.StringFilters)
            {
                if (filter.Field.StartsWith("=") || filter.Value.StartsWith("="))
                {
                    throw new BelroTiaException(string.Format(StringResources.CalcFilterNotAllowedWithGridDrilldownMessage, Environment.NewLine));
                }
            }

            var viewModel = new NavGridDrilldownViewModel(query, dataSource, companyName);

            if (DrilldownWindow == null)
            {
                var windowViewModel = new DrilldownWindowViewModel(viewModel);
                ShowGridDrilldownWindow(windowViewModel);
            }
            else
            {
                DrilldownWindow.AddTab(viewModel);
            }
        }

        private void CubeDrilldown(QueryInfo query, CubeDataSource cubeDataSource, string companyName)
        {
            var viewModel = new CubeGridDrilldownViewModel(query, cubeDataSource, companyName);

            if (DrilldownWindow == null)
            {
                var windowViewModel = new DrilldownWindowViewModel(viewModel);
                ShowGridDrilldownWindow(windowViewModel);
            }
            else
            {
                DrilldownWindow.AddTab(viewModel);
            }
        }

        private void ShowGridDrilldownWindow(DrilldownWindowViewModel windowViewModel)
        {
            // The window is created, hooked to Closed and shown inside the delegate given to
            // StartUIThread, so the window and its Dispatcher belong to that thread. Closed is
            // hooked before Show.
            ThreadUtility.StartUIThread(() =>
                {
                    this.DrilldownWindow = new DrilldownWindow(windowViewModel);
                    this.DrilldownWindow.Closed += this.DrilldownWindow_Closed;
                    this.DrilldownWindow.Show();
                    return true;
                }
            );
        }

        private AdoQueryStringInfo[] GenerateAdoQueryInfos(QueryInfo queryInfo, AdoDataSource dataSource, string companyName)
        {
            // The source is opened here and closed in finally, so a failing OpenCompany or
            // ExecuteQuery still closes it. Setting ResultType changes the converted copy of the
            // query.
            dataSource.Open();

            try
            {
                dataSource.OpenCompany(companyName);
                queryInfo.ResultType = ResultTypes.QueryString;

                var queryResult = dataSource.ExecuteQuery(queryInfo);

                var result = queryResult as AdoQueryStringInfo[];
                // ExecuteQuery may return an array or a single string. A string is wrapped in a
                // one-element array, named with the key's table if Key is set, else query.Table.
                // For example, string "X" with Key null and Table "T" gives one entry of ("X",
                // "T").
                if (!(queryResult is AdoQueryStringInfo[]))
                {
                    result = new AdoQueryStringInfo[1] { new AdoQueryStringInfo(queryResult as string, queryInfo.Key?.Table ?? queryInfo.Table) };
                }

                return result;
            }
            finally
            {
                dataSource.Close();
            }
        }

        private bool TryParseDrilldownFormId(string formId, out int form)
        {
            form = 0;

            if (!string.IsNullOrEmpty(formId))
            {
                // Finds "Form" followed by digits anywhere in the id. "Form21" gives 21; "Page5"
                // or an empty id returns false with form 0.
                var match = Regex.Match(formId, "Form(?<" + "Form" + ">[\\d]+)");

                if (match.Success)
                {
                    // TryParse still fails if the digits overflow an int, returning false with
                    // form 0.
                    return int.TryParse(match.Groups["Form"].Value, out form);
                }
            }

            return false;
        }

        private void AttachDrilldownFormHandler(IJetDataSource dataSource)
        {
            // Drilldown creates a new data source on every call, so the handler is attached to
            // each new NavDataSourceClient instance.
            var client = dataSource as NavDataSourceClient;

            if (client != null)
            {
                client.CentralizedDrilldownFormRequested += this.NavDataSourceClient_CentralizedDrilldownFormRequested;
            }
        }
        #endregion

        #region Event Handlers

        private void DrilldownWindow_Closed(object sender, EventArgs e)
        {
            // Unhooks the handler, shuts down the dispatcher of the window's thread, then clears
            // the field so the next grid drilldown builds a new window.
            this.DrilldownWindow.Closed -= this.DrilldownWindow_Closed;
            this.DrilldownWindow.Dispatcher.InvokeShutdown();
            this.DrilldownWindow = null;
        }

        private void NavDataSourceClient_CentralizedDrilldownFormRequested(object sender, DrilldownFormRequestedEventArgs e)
        {
            INavDataSource dataSource = sender as INavDataSource;

            // If the sender is not an INavDataSource or has no Id, e is left unchanged.
            if (dataSource != null && dataSource.Info.Id != null)
            {
                using (var client = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
                {
                    // Table details are read by data source Id and e.TableId. A null result leaves
                    // FormId unchanged.
                    XElement table = client.ReadSingleTableDetails((int)dataSource.Info.Id, e.TableId);

                    if (table != null)
                    {
                        var xmlDocument = new XmlDocument();
                        // The XElement is loaded into an XmlDocument because
                        // NavTableDetails.LoadXml takes its DocumentElement.
                        xmlDocument.Load(table.CreateReader());

                        var tableDetails = NavTableDetails.LoadXml(xmlDocument.DocumentElement);

                        int form;
                        // The drilldown form id is tried first and the lookup form id only if that
                        // fails. If neither parses, FormId keeps its previous value.
                        if (TryParseDrilldownFormId(tableDetails.DrilldownFormId, out form) || TryParseDrilldownFormId(tableDetails.LookupFormId, out form))
                        {
                            e.FormId = form;
                        }
                    }
                }
            }
        }
        #endregion
    }
}
