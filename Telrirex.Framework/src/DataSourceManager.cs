/*
 * Keeps one shared registry of data sources, keyed by case-insensitive name, and creates each
 * source on its first request. Callers open a source by name: the name is mapped to the default
 * source when needed, looked up or created through GetDataSource, then opened under a single lock.
 * Login and certificate failures can prompt the user on a separate STA thread and then retry the
 * open by calling OpenDataSource again. Any failure that escapes the named open disposes and
 * removes that entry before it is rethrown. CloseAll, Reset and ClearQueryFilterCaches sweep every
 * registered source under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Controls;
using Telrirex.Data;
using Telrirex.Data.Shared;
using Telrirex.Data.Shared.Nav;
using Telrirex.Framework.ViewModels;
using Telrirex.Framework.Views;
using Telrirex.Services.Client.Clients;
using GartaDex;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using Telrirex.Data.Nav;
using Telrirex.Services.Shared.Models;
using GartaDex.Resources;

namespace Telrirex.Framework
{
    #region Class Begin

    /// <summary>
    /// A class instance of which owns the active data sources for the whole application
    /// </summary>
    internal class DataSourceManager : IJetDataSourceManager
    {
        #region Private Variables

        /// <summary>
        /// Created by Instance on first access and never replaced afterwards.
        /// </summary>
        private static DataSourceManager myInstance = null;

        #endregion

        #region Constructors

        private DataSourceManager()
        {
            // Shared by the open, close, reset and cache-clearing methods. A C# lock is reentrant,
            // so the retry calls to OpenDataSource made while this lock is held do not deadlock.
            SynchLock = new object();
            // Keys compare case-insensitively under the current culture, so "Sales" and "SALES"
            // resolve to one entry.
            ActiveDataSources = new LargeDictionary<string, IJetDataSource>(StringComparer.CurrentCultureIgnoreCase);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns the singleton instance of the class
        /// </summary>
        public static DataSourceManager Instance
        {
            get
            {
                if (myInstance == null)
                {
                    myInstance = new DataSourceManager();
                }

                return myInstance;
            }
        }

        /// <summary>
        /// Checked before any login or certificate dialog is shown. It is write-only from outside,
        /// so each caller decides whether UI prompting is allowed in its context.
        /// </summary>
        public AllowPromptingDelegate AllowPrompting { private get; set; }
        public bool KeepConnectionsOpen { get; set; }

        #endregion

        #region Private Properties

        private LargeDictionary<string, IJetDataSource> ActiveDataSources { get; set; }
        private object SynchLock { get; set; }

        #endregion

        #region Public Methods

        public IJetDataSource OpenDataSource(string name, bool preloadingDataSourceSchema = false)
        {
            lock (SynchLock)
            {
                try
                {
                    // An empty name, or one that matches the default source's SQL database name or
                    // web-service name (ignoring case), is replaced by the default's configured
                    // name. For example, passing the default's database name "Finance" opens the
                    // entry registered under the default source's name.
                    if (string.IsNullOrEmpty(name) ||
                        (JetDataSourceSettings.DataSources.Default is NavSqlDataSourceInfo navSqlDataSourceInfo &&
                         navSqlDataSourceInfo.Database.Value.Equals(name, StringComparison.OrdinalIgnoreCase)) ||
                        (JetDataSourceSettings.DataSources.Default is NavWebServiceDataSourceInfo
                             navWebServiceDataSourceInfo &&
                         navWebServiceDataSourceInfo.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    {
                        name = JetDataSourceSettings.DataSources.Default.Name;
                    }

                    // Unknown names are rejected before GetDataSource, so nothing is created for
                    // them. The catch below then removes an entry only if one is already
                    // registered under that name.
                    if (!JetDataSourceSettings.DataSources.Exists(name))
                    {
                        throw new BelroTiaException(string.Format(GartaDex.Resources.StringResources.InvalidDataSourceMessage, name));
                    }

                    // The source returned here may still be closed; the call below opens it.
                    IJetDataSource dataSource = GetDataSource(name, preloadingDataSourceSchema);
                    OpenDataSource(dataSource);
                    return dataSource;
                }
                catch (Exception ex)
                {
                    // Each failure is reported, and then the entry is disposed and removed, so the
                    // next call builds a fresh source instead of reusing one that failed to open.
                    // The bare throw keeps the original stack.
                    ErrorHandler.Handle(ex);
                    RemoveDataSource(name);
                    throw;
                }
            }
        }

        
        /// <summary>
        /// Opens a source only when it is in the Closed state; sources in any other state are left
        /// untouched. Login and certificate failures are recovered by prompting the user and then
        /// calling this method again.
        /// </summary>
        public void OpenDataSource(IJetDataSource dataSource)
        {
            if (dataSource == null)
            {
                throw new ArgumentNullException("dataSource");
            }

            lock (SynchLock)
            {
                if (dataSource.State == DataSourceState.Closed)
                {
                    JetLogger.Instance.Log(() => "Data Source: " + dataSource.Info.Name);

                    try
                    {
                        // The OR adds TLS 1.2 and 1.3 to the protocols already enabled for the
                        // whole process, rather than replacing them.
                        ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 |
                                                                SecurityProtocolType.Tls13;
                        dataSource.Open();
                    }
                    catch (NavLoginFailedException ex)
                    {
                        JetLogger.Instance.Log(ex);

                        DataSourceInfo info = dataSource.Info;
                        NavCFrontDataSourceInfo navInfo = info as NavCFrontDataSourceInfo;

                        // A prompt is shown only for a source that does not use Windows
                        // authentication, and only when AllowPrompting is set and returns true. In
                        // every other case the login exception propagates unchanged.
                        if (navInfo != null && !navInfo.WindowsAuthentication && AllowPrompting != null && AllowPrompting())
                        {
                            bool? isLoggedIn = null;

                            // WPF windows need an STA thread, so the login dialog runs on its own
                            // thread. Join blocks this caller until the dialog closes, with the
                            // lock still held, and only then is isLoggedIn read.
                            ThreadUtility.StartSTAThread(
                                () =>
                                {
                                    LoginWindow loginWindow = LoginWindow.Create(navInfo.Name,
                                        (string) navInfo.UserId, (string) navInfo.Password);

                                    isLoggedIn = loginWindow.ShowDialog();

                                    if (isLoggedIn.HasValue && isLoggedIn.Value)
                                    {
                                        // Entered credentials go into the Temp fields; the
                                        // configured UserId and Password are not changed.
                                        navInfo.TempUserId = loginWindow.UserId;
                                        navInfo.TempPassword = loginWindow.Password;
                                    }
                                },                                
                                exception =>
                                {
                                    throw exception;
                                })
                                .Join();

                            // A confirmed dialog retries the open with the temporary credentials.
                            // A cancelled or closed dialog (false or null) rethrows the original
                            // login failure. A retry that fails again can prompt again.
                            if (isLoggedIn.HasValue && isLoggedIn.Value)
                            {
                                OpenDataSource(dataSource);
                            }
                            else
                            {
                                throw;
                            }
                        }
                        else
                        {
                            throw;
                        }
                    }
                    catch (RemoteDataServiceCertificateValidationException ex)
                    {
                        // Unlike the login path, AllowPrompting is called without a null check
                        // here. When it returns false, the exception is rethrown.
                        if (AllowPrompting())
                        {
                            HandleCertificateValidationException(dataSource, ex);
                        }
                        else
                        {
                            throw;
                        }
                    }

                }
                 
            }
        }

        /// <summary>
        /// Matches by DataSourceInfo equality rather than by name and skips disposed entries. It
        /// returns the first match in dictionary enumeration order.
        /// </summary>
        public bool TryFindDataSource(DataSourceInfo info, out IJetDataSource found)
        {
            found = null;
            
            foreach (IJetDataSource dataSource in ActiveDataSources.Values)
            {
                if (dataSource.Info.Equals(info) && dataSource.Disposed == false)
                {
                    found = dataSource;
                    return true;
                }
            }

            return false;
        }

        public void CloseAll()
        {           
            JetLogger.Instance.Log((Func<object>) null);

            lock (SynchLock)
            {
                // Only sources that are not null, not disposed and open are closed. Their entries
                // stay registered, so later lookups by name find the same instances.
                foreach (IJetDataSource dataSource in ActiveDataSources.Select(dataSourceEntry => dataSourceEntry.Value))
                {
                    if (dataSource != null && !dataSource.Disposed && dataSource.State == DataSourceState.Open)
                    {
                        JetLogger.Instance.Log(() => "Closing data source: " + dataSource.Info.Name);

                        // The local flag is cleared and the local data source closed before the
                        // main connection is closed.
                        dataSource.Info.IsLocalDatasource = false;
                        dataSource.CloseLocalDataSource();
                        dataSource.Close();
                    }
                }
            }
        }

        public void Reset()
        {
            lock (SynchLock)
            {
                // Disposes every entry that is not already disposed, then empties the registry, so
                // the next request by name creates a new source through the factory.
                foreach (IJetDataSource dataSource in ActiveDataSources.Values)
                {
                    JetLogger.Instance.Log(() => "Disposing of data source: " + dataSource.Info.Name);

                    if (!dataSource.Disposed)
                    {
                        dataSource.Dispose();
                    }
                }

                ActiveDataSources.Clear();
            }
        }

        public void ClearQueryFilterCaches()
        {
            JetLogger.Instance.Log((Func<object>) null);

            lock (SynchLock)
            {
                foreach (IJetDataSource dataSource in ActiveDataSources.Values)
                {
                    dataSource.ClearQueryFilterCache();
                }
            }
        }

        /// <summary>
        /// Asks every registered entry, whatever its state, to open its local data source.
        /// </summary>
        public void OpenLocalDataSources()
        {
            foreach (KeyValuePair<string, IJetDataSource> pair in ActiveDataSources)
            {
                pair.Value.OpenLocalDataSource();
            }
        }

        /// <summary>
        /// Reports whether any registered web-service source has flagged a changed user account.
        /// The loop does not stop at the first hit: it clears every flag it finds, so a second call
        /// returns false until some flag is set again.
        /// </summary>
        public bool HasNavWebServicesUserBeenUpdated()
        {
            bool hasUpdatedNavWebServicesUser = false;

            foreach (KeyValuePair<string, IJetDataSource> pair in ActiveDataSources)
            {
                NavWebServiceDataSourceInfo navWebServiceDataSourceInfo = pair.Value.Info as NavWebServiceDataSourceInfo;

                if (navWebServiceDataSourceInfo != null && navWebServiceDataSourceInfo.Microsoft365UserAccountIdChanged)
                {
                    hasUpdatedNavWebServicesUser = true;
                    navWebServiceDataSourceInfo.Microsoft365UserAccountIdChanged = false;
                }
            }

            return hasUpdatedNavWebServicesUser;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The factory passed to TryAdd builds the source from the named settings entry and hooks
        /// progress reporting. When centralized settings are on, it also hooks centralized
        /// table-detail requests for INavDataSource sources.
        /// </summary>
        private IJetDataSource GetDataSource(string name, bool preloadingDataSourceSchema = false)
        {            
            IJetDataSource dataSource;

            // A disposed entry is removed first, so the TryAdd below finds no entry under this
            // name and its factory runs.
            if (ActiveDataSources.ContainsKey(name) && ActiveDataSources[name].Disposed)
            {
                ActiveDataSources.Remove(name);
            }
            return ActiveDataSources.TryAdd(name, () =>
            {
                JetLogger.Instance.Log(() => "Creating data source: " + name);

                dataSource =
                    JetDataSourceFactory.CreateDataSource(JetDataSourceSettings.DataSources[name],
                        JetSettings.Instance.LoggingEnabled,
                        JetSettings.Instance.LogFilePath);

                dataSource.QueryProgressReported += DataSource_QueryProgressReported;

                dataSource.Info.PreloadingDataSourceSchema = preloadingDataSourceSchema;

                if (JetSettings.Instance.UseCentralizedSettings)
                {
                    if (dataSource is INavDataSource navDataSource)
                    {
                        navDataSource.CentralizedTableDetailsRequested += NavDataSource_TableDetailsRequested;
                    }
                }

                return dataSource;
            });
        }

        /// <summary>
        /// Disposes the named entry and detaches its table-details handler. A name with no entry is
        /// ignored.
        /// </summary>
        private void RemoveDataSource(string name)
        {
            if (ActiveDataSources.ContainsKey(name))
            {   
                JetLogger.Instance.Log(() => "Data Source: " + name);

                IDisposable dataSource = ActiveDataSources[name];
                ActiveDataSources.Remove(name);
                dataSource.Dispose();

                if (dataSource is INavDataSource navDataSource)
                {
                    navDataSource.CentralizedTableDetailsRequested -= NavDataSource_TableDetailsRequested;
                }
            }
        }

        /// <summary>
        /// Sources without remote info, and certificates without a thumbprint, rethrow immediately.
        /// The dialog is shown only for a thumbprint that has no session decision yet. A stored
        /// false rethrows; a stored true, an Always choice or no decision at all falls through to
        /// another OpenDataSource attempt.
        /// </summary>
        private void HandleCertificateValidationException(IJetDataSource dataSource,
            RemoteDataServiceCertificateValidationException ex)
        {
            if (!(dataSource.Info is IRemoteDataSourceInfo dataSourceInfo) || ex.Certificate == null ||
                ex.Certificate.Thumbprint == null)
            {
                throw ex;
            }

            if (!dataSourceInfo.TemporaryCertificates.ContainsKey(ex.Certificate.Thumbprint) && AllowPrompting != null && AllowPrompting())
            {
                ShowCertificateErrorWindow(ex.Certificate, ex.GetJetErrorMessage(), dataSourceInfo);
            }

            if (dataSourceInfo.TemporaryCertificates.ContainsKey(ex.Certificate.Thumbprint) &&
                dataSourceInfo.TemporaryCertificates[ex.Certificate.Thumbprint] == false)
            {
                throw ex;
            }

            OpenDataSource(dataSource);
        }

        private void ShowCertificateErrorWindow(X509Certificate2 certificate, string message, IRemoteDataSourceInfo dataSourceInfo)
        {
            // The view model is created on the calling thread, so its CertificateAcceptance can be
            // read here after Join returns.
            CertificateErrorViewModel viewModel = new CertificateErrorViewModel(certificate, message);

            ThreadUtility.StartSTAThread(() =>
            {
                CertificateErrorWindow certificateErrorWindow = new CertificateErrorWindow()
                {
                    DataContext = viewModel
                };

                WindowInteropHelper helper = new WindowInteropHelper(certificateErrorWindow);
                // Making the process main window the owner keeps the dialog in front of that
                // window, even though the dialog runs on a separate thread.
                helper.Owner = Process.GetCurrentProcess().MainWindowHandle;

                // Any application-wide override cursor is cleared while the dialog is open. The
                // finally block restores it even if ShowDialog throws.
                Cursor originalCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = null;

                try
                {
                    certificateErrorWindow.ShowDialog();
                }
                finally
                {
                    Mouse.OverrideCursor = originalCursor;
                }
            }, ex => { throw ex; })
            .Join();

            if (dataSourceInfo != null && certificate != null && certificate.Thumbprint != null)
            {
                // Never and Session record a decision for this session, keyed by thumbprint.
                // Always stores the thumbprint on the source info and leaves the session map
                // untouched. Any other value records nothing.
                switch (viewModel.CertificateAcceptance)
                {
                    case CertificateAcceptance.Never:
                        dataSourceInfo.TemporaryCertificates[certificate.Thumbprint] = false;
                        break;
                    case CertificateAcceptance.Session:
                        dataSourceInfo.TemporaryCertificates[certificate.Thumbprint] = true;
                        break;
                    case CertificateAcceptance.Always:
                        dataSourceInfo.AllowedCertificateThumbprint = viewModel.Certificate.Thumbprint;
                        break;
                }

                ServicePoint servicePoint =
                    ServicePointManager.FindServicePoint(new Uri(
                        string.Format("https://{0}:{1}", dataSourceInfo.Server.Value, dataSourceInfo.Port.Value)));

                servicePoint.MaxIdleTime = 0;
            }
        }

        #endregion

        #region Event Handlers

        private void DataSource_QueryProgressReported(object sender, QueryProgressReportedEventArgs e)
        {
            // Maps each query progress kind one-to-one onto a progress type; kinds not listed here
            // are ignored.
            switch (e.QueryProgressType)
            {
                case QueryProgressType.SqlQuery:
                    ProgressManager.Instance.WriteProgress(ProgressType.SqlQuery, e.Message);
                    break;

                case QueryProgressType.CurrentKey:
                    ProgressManager.Instance.WriteProgress(ProgressType.CurrentKey, e.Message);
                    break;

                case QueryProgressType.RecordsMatched:
                    ProgressManager.Instance.WriteProgress(ProgressType.RecordsMatched, e.Message);
                    break;

                case QueryProgressType.RecordsScanned:
                    ProgressManager.Instance.WriteProgress(ProgressType.RecordsScanned, e.Message);
                    break;
            }
        }

        private void NavDataSource_TableDetailsRequested(object sender, LoadCentralizedTableDetailsEventArgs e)
        {
            if (sender is INavDataSource dataSource)
            {
                // Only sources with a stored Id fetch table details from the settings service.
                // Otherwise e.TableDetailsRoot is left as it was.
                if (dataSource.Info.Id.HasValue)
                {
                    using (DataSourceServiceClient client = JetSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
                    {
                        e.TableDetailsRoot = client.ReadSingleTableDetails(dataSource.Info.Id.Value, e.TableId);
                    }
                }
            }
        }

        #endregion
    }

    #endregion
}
