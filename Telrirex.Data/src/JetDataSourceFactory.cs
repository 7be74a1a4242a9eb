/*
 * Builds the concrete data source object for a DataSourceInfo. It picks the class from the info's
 * runtime type and, for ADO infos, from the provider named in the connection string.
 * CreateDataSource is the single entry point, and CreateNav and CreateAdo handle the two branches
 * that need more than a constructor call. Navision C/FRONT sources share static state: a list of
 * client directories currently hosted in process, guarded by NavLock. CreateNav adds to that list
 * and the Disposing handler removes from it, so only one source at a time loads a given directory
 * in process.
 */
using System;
using System.Collections.Generic;
using Telrirex.Data.Ado;
using Telrirex.Data.Shared;
using Telrirex.Data.Cubes;
using Telrirex.Data.Nav;
using GartaDex;
using Telrirex.Data.CloudConnector;
using Telrirex.Data.Shared.Ado;
using Telrirex.Data.Shared.Cubes;
using Telrirex.Data.Shared.Nav;
using Telrirex.Data.SynapseWithFandSC;
using Telrirex.Data.Shared.SynapseWithFandSC;
using Telrirex.Data.Shared.CloudConnector;

#pragma warning disable 1591
namespace Telrirex.Data
{
    internal class JetDataSourceFactory
    {
        #region Properties
        /// <summary>
        /// Client directories that currently have an in-process NavCFrontDataSource; an entry lives
        /// from CreateNav until that source raises Disposing. It is read and changed only under
        /// NavLock.
        /// </summary>
        private static List<string> InProcessNavClients { get; set; }

        private static object NavLock { get; set; }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// Runs once before any static member is used, so the list and the lock exist before the
        /// first CreateNav call.
        /// </summary>
        static JetDataSourceFactory()
        {
            InProcessNavClients = new List<string>();
            NavLock = new object();
        }
        #endregion Constructors

        #region Methods
        public static IJetDataSource CreateDataSource(DataSourceInfo info, bool enableLogging = false, string logFilePath = null)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // NoDataSource is returned before the edition checks below, so an empty source can be
            // created in any edition.
            if (info.Type == DataSourceType.NoDataSource)
            {
                return new NoDataSource((NoDataSourceInfo)info);
            }

            // Both edition checks run before type dispatch, so a disallowed info throws
            // InvalidOperationException before any source is constructed.
            if (ProductManager.Instance.EditionType == EditionType.Express && !info.IsNavDataSource && !info.IsGpDataSource)
            {
                throw new InvalidOperationException("You can only create Navision or GP data sources in BelroTia Express.");
            }
            if (ProductManager.Instance.IsTelrirexFinancials && info.Type != DataSourceType.BusinessCentralWebServicesCloud)
            {
                throw new InvalidOperationException("You can only create Business Central Cloud Web Service data sources in BelroTia Financials.");
            }

            // The type tests run in this order and the first match wins, so an info matching
            // several of these types goes to the earliest branch.
            if (info is SynapseWithFandSCDataSourceInfo synapseDI)
            {
                return new SynapseWithFandSCDataSource(synapseDI);
            }
            if (info is NavCFrontDataSourceInfo navCFrontInfo)
            {
                return CreateNav(navCFrontInfo, enableLogging, logFilePath);
            }
            if (info is GpDataSourceInfo gpInfo)
            {
                return new GpDataSource(gpInfo);
            }
            if (info is WarehouseDataSourceInfo warehouseInfo)
            {
                return new WarehouseDataSource(warehouseInfo);
            }
            if (info is CubeDataSourceInfo cubeInfo)
            {
                return new CubeDataSource(cubeInfo);
            }
            if (info is NavWebServiceDataSourceInfo navWebServiceInfo)
            {
                return new NavWebServiceDataSource(navWebServiceInfo);
            }
            if (info is NavSqlDataSourceInfo navSqlInfo)
            {
                return new NavSqlDataSource(navSqlInfo);
            }
            if (info is NavRemoteServiceDataSourceInfo navRemoteServiceInfo)
            {
                return new NavRemoteServiceDataSource(navRemoteServiceInfo);
            }
            if (info is GpRemoteServiceDataSourceInfo gpRemoteServiceInfo)
            {
                return new GpRemoteServiceDataSource(gpRemoteServiceInfo);
            }
            if (info is WarehouseRemoteServiceDataSourceInfo warehouseRemoteServiceInfo)
            {
                return new WarehouseRemoteServiceDataSource(warehouseRemoteServiceInfo);
            }
            if (info is CloudConnectorDataSourceInfo cloudConnectorInfo)
            {
                return new CloudConnectorDataSource(cloudConnectorInfo);
            }

            // Anything not matched above must be an AdoDataSourceInfo; otherwise this cast throws
            // InvalidCastException.
            return CreateAdo((AdoDataSourceInfo)info);
        }

        /// <summary>
        /// A 64-bit process always gets NavDataSourceClient. A 32-bit process gets the in-process
        /// NavCFrontDataSource only when no live in-process source holds an equivalent client
        /// directory. For example, opening directory A twice in a 32-bit process gives an
        /// in-process source and then a NavDataSourceClient; once the first is disposed, the next
        /// open runs in process again.
        /// </summary>
        private static INavDataSource CreateNav(NavCFrontDataSourceInfo navInfo, bool enableLogging, string logFilePath)
        {
            // The check and the Add must happen under one lock, or two threads could both see the
            // directory absent and both load it in process.
            lock (NavLock)
            {
                if (ContainsInProcessNavClient(navInfo.ClientDirectory) || IntPtr.Size == 8)
                {
                    return new NavDataSourceClient(navInfo, enableLogging, logFilePath);
                }
                else
                {
                    InProcessNavClients.Add(navInfo.ClientDirectory);
                    NavCFrontDataSource result = new NavCFrontDataSource(navInfo, true);
                    // This subscription ties the list entry's lifetime to this source's disposal.
                    result.Disposing += DataSource_Disposing;
                    return result;
                }
            }
        }

        /// <summary>
        /// Compares entries with IsEquivalentTo rather than string equality. Callers must hold
        /// NavLock, because the list is read without a lock here.
        /// </summary>
        private static bool ContainsInProcessNavClient(string clientDirectory)
        {
            int index = InProcessNavClients.FindIndex(
                delegate(string inProcessClient)
                {
                    return inProcessClient.IsEquivalentTo(clientDirectory);
                });

            return index >= 0;
        }

        /// <summary>
        /// Parses the stored connection string and picks the ADO class from its provider type. Any
        /// provider outside the seven handled cases throws InvalidConnectionStringException.
        /// </summary>
        private static AdoDataSource CreateAdo(AdoDataSourceInfo adoInfo)
        {
            AdoConnectionString connStr = new AdoConnectionString(adoInfo.AdoConnectionString);
            
            switch (connStr.ProviderType)
            {
                case DataProviders.Access:
                    return new AccessDataSource(adoInfo);
                case DataProviders.Odbc:
                    return new OdbcDataSource(adoInfo);
                case DataProviders.Sql:
                    return new SqlDataSource(adoInfo);
                case DataProviders.Ole:
                    return new OleDataSource(adoInfo);
                case DataProviders.FoxPro:
                    return new FoxProDataSource(adoInfo);
                case DataProviders.Oracle:
                    return new OracleDataSource(adoInfo);
                case DataProviders.DB2:
                    return new DB2DataSource(adoInfo);
                default:
                    throw new InvalidConnectionStringException(null);
            }
        }

        private static void DataSource_Disposing(object sender, System.EventArgs e)
        {
            // A sender that is not a NavCFrontDataSource is ignored.
            NavCFrontDataSource dataSource = sender as NavCFrontDataSource;

            if (dataSource != null)
            {
                // Detaching means a second Disposing raised by the same source does not run the
                // removal again.
                dataSource.Disposing -= DataSource_Disposing;
                
                // Remove the in process client from the list of in process clients so that a later open of this
                // client directory may run in process again.

                string clientDirectory = dataSource.CFrontInfo.ClientDirectory;

                // This removal happens under NavLock.
                lock (NavLock)
                {
                    // RemoveAll drops every equivalent entry, not just the first.
                    InProcessNavClients.RemoveAll(
                        delegate(string inProcessClient)
                        {
                            return inProcessClient.IsEquivalentTo(clientDirectory);
                        });
                }
            }
        }
        #endregion Methods
    }
}
#pragma warning restore 1591
