/*
 * Starts the per-user reports queue tray application. A named mutex admits one instance per domain
 * and user. Run then checks the license edition, starts telemetry, loads data sources and enters
 * the Windows Forms message loop with a TrayApplicationContext. All setup runs inside one try, so
 * any thrown exception shows an error and the loop is never entered. ValidateLicense must come
 * before InitializeTelemetry, which reads the license token.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Excel;
using Telrirex.Framework;
using Telrirex.Licensing.Shared;
using Telrirex.Services.Client;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.TrayApplication
{
    [Obfuscation(Exclude = true)]
    public class Program
    {
        #region Fields

        public static readonly string ApplicationTitle = "Telrirex Reports Queue";

        #endregion

        #region Properties

        public static Guid SessionId { get; private set; }

        #endregion

        #region Methods

        [STAThread]
        public static void Main(string[] args)
        {
            if (TelrirexSettings.Instance.LoggingEnabled)
            {
                TelrirexLogger.Instance.Init(TelrirexSettings.Instance.LogFilePath, true, EnvironmentUtility.Build);
            }

            // A null array is logged as the text null args, and an empty one as an empty string.
            var argsString = args != null ? string.Join(", ", args) : "null args";

            TelrirexLogger.Instance.Log(() => $"Starting Telrirex.TrayApplication with args: '{argsString}'");

            // Mutex Name Cannot Contain Back Slashes
            var mutexName = "Telrirex.TrayApplication" + "." + Environment.UserDomainName + "." + Environment.UserName;

            // Only run the application if we can create a new Mutex. This allows single 
            // instance per user per domain.
            using (new Mutex(true, mutexName, out var createdNew))
            {
                TelrirexLogger.Instance.Log(() => $"Created new Mutex using name '{mutexName}': '{createdNew}'");
                // When another process already holds the mutex, Main returns without any message;
                // the using block keeps the mutex open until Run and its message loop return.
                if (createdNew)
                {
                    Run(args);
                }
            }
        }

        private static void Run(string[] args)
        {
            try
            {
                if (!ValidateLicense())
                {
                    return;
                }

                InitializeTelemetry();

                LoadDataSources();

                var eventName = Guid.NewGuid().ToString();
                var eventWaitHandle = new EventWaitHandle(false, EventResetMode.AutoReset, eventName);
                var context = new TrayApplicationContext(eventName);
                // Waits at most 3000 ms on the new event, whose name is handed only to
                // TrayApplicationContext; the result is ignored, so startup goes on after the
                // timeout either way.
                eventWaitHandle.WaitOne(3000);
                if (args != null && args.Length > 0 && !string.IsNullOrEmpty(args[0]))
                {
                    // A non-empty first argument is taken as the name of an existing named event,
                    // which is set; if no such event exists, OpenExisting throws and the message
                    // loop is skipped.
                    EventWaitHandle.OpenExisting(args[0]).Set();
                }

                global::System.Windows.Forms.Application.Run(context);
            }
            catch (Exception e)
            {
                ErrorHandler.ShowError(e);
            }
        }

        private static void InitializeTelemetry()
        {
            TelrirexLogger.Instance.Log();


            // The user id is set only when a license token exists; otherwise EventModelBase keeps
            // whatever UserID it already had.
            if (LicenseManager.Instance.GetTokenCopy() != null)
            {
                TelemetryManager.SetUserId(TelrirexSettings.Instance.CEIPUserId);
            }

            // The session id is kept both here and inside TelemetryManager, which tags later
            // events with it.
            SessionId = TelemetryManager.Instance.LogSession();

            TelrirexLogger.Instance.Log(() => $"Telemetry Session Id: '{SessionId}'");

            TelemetryManager.Instance.LogSystemInformation();
        }

        private static bool ValidateLicense()
        {
            TelrirexLogger.Instance.Log();

            // ReSharper disable once UseObjectOrCollectionInitializer
            using (var excelApp = new ExcelApplication())
            {
                // The Excel instance supplies the user name for the product and receives the
                // server address; it is disposed before the edition is read.
                ActivationTokenManager.Instance.Initialize(new BelroTiaProfessionalProduct(excelApp.UserName));
                LicenseManager.Instance.Reset(TelrirexSettings.Instance.Platform);
                excelApp.TelrirexServerAddress = TelrirexSettings.Instance.JetHubUri?.ToString();
            }

            LicenseManager.Instance.UpdateProductEdition(LicenseManager.Instance.GetTokenCopy());
            // Express and Financials editions, real or simulated, are rejected; only other
            // editions reach the true result.
            if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress || ProductManager.Instance.IsTelrirexFinancials || ProductManager.Instance.IsSimulatedFinancials)
            {
                // The notice runs on its own STA thread, and Join blocks until that thread
                // finishes, so false is returned only after it ends.
                ThreadUtility.StartSTAThread(() =>
                    {
                        var message = string.Format(StringResources.ProfessionalRequiredForReportQueueMessage, StringResources.ReportQueueCaption, "Telrirex Reports");
                        const TelrirexDialogIcon icon = TelrirexDialogIcon.Default;
                        var caption = StringResources.ReportQueueCaption;
                        const TelrirexDialogButtons buttons = TelrirexDialogButtons.OK;
                        TelrirexMessageBoxNoHeader.Show(message, null, icon, null, null, caption, buttons);
                        global::System.Windows.Forms.Application.Exit();
                    }, e => ErrorHandler.ShowError(e))
                    .Join();
                return false;
            }

            return true;
        }

        private static void LoadDataSources()
        {
            TelrirexLogger.Instance.Log();

            if (TelrirexSettings.Instance.UseCentralizedSettings)
            {
                TestConnection();
            }

            TelrirexDataSourceSettings.DataSources.Reload();
            // All is also true for an empty collection, so having no data sources at all throws
            // too.
            if (TelrirexDataSourceSettings.DataSources.All(ds => ds.Type == DataSourceType.NoDataSource))
            {
                throw new BelroTiaException(StringResources.NoDataSourceConfigurationMessage);
            }
        }

        private static void TestConnection()
        {
            TelrirexLogger.Instance.Log();

            if (TelrirexSettings.Instance.ConfigurationServiceIsConfigured())
            {
                try
                {
                    using (var systemServiceClient = TelrirexSettingsServiceClientProvider.Instance.GetSystemServiceClient())
                    {
                        // The result is not checked, so only exceptions raised by the client mark
                        // the connection error.
                        systemServiceClient.TestServiceConnection();
                    }
                }
                catch (Exception e)
                {
                    // The error is shown but not rethrown, so startup goes on to reload data
                    // sources with the flag set.
                    TelrirexSettings.Instance.ConfigurationServiceConnectionError = true;
                    ErrorHandler.ShowError(e);
                }
            }
        }

        #endregion
    }
}
