/*
 * Starts Excel with the add-in enabled and records setup steps through the logger, which is
 * initialized only when the /l switch was passed. Main parses the arguments and then runs
 * LaunchExcel. LaunchExcel clears the disabled add-in entry, activates the add-in from the
 * executable's folder, creates Excel through COM, and may show the usage-statistics consent
 * dialog. It then makes Excel visible and loads the add-ins. Any exception is shown through
 * ErrorHandler, and the logger is closed in every case. Whether the dialog appears depends on
 * local settings and, when reachable, on the configuration service, whose recorded opt-in takes
 * precedence.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Office.Interop.Excel;
using TalbeTia;
using TalbeTia.UI;
using Telrirex.Excel;
using GartaDex;
using Telrirex.Framework;
using Telrirex.Framework.Views;
using Telrirex.Licensing.Shared;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Activation;

namespace Telrirex.Application
{
    class ApplicationProgram
    {
        [STAThread]
        public static void Main(string[] args)
        {
            CommandLineArguments commandLineArgs = new CommandLineArguments(args);

            // Init runs only when /l was present, but the Log and Close calls below still run when
            // it was not.
            if (commandLineArgs.IsLoggingEnabled)
            {
                JetLogger.Instance.Init(commandLineArgs.LogFilePath, commandLineArgs.IsLoggingEnabled, EnvironmentUtility.Build);
            }

            JetLogger.Instance.Log();

            try
            {
                LaunchExcel();
            }
            catch (Exception ex)
            {
                ErrorHandler.ShowError(ex);
            }
            finally
            {
                JetLogger.Instance.Close();
            }
        }

        static void LaunchExcel()
        {
            JetLogger.Instance.Log();

            // The disabled entry is keyed by the running Office major version and is cleared
            // before the add-in is activated again.
            ExcelUtility.RemoveDisabledJetAddIn(ExcelApplication.OfficeMajorVersion);

            EnableJetAddIn();

            // The add-in is activated before this instance is created, and Excel is made visible
            // only after the consent step below.
            Microsoft.Office.Interop.Excel.Application officeApp = (Microsoft.Office.Interop.Excel.Application)System.Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("00024500-0000-0000-C000-000000000046")));

            ExcelApplication excelApp = new ExcelApplication(officeApp);

            if (ShouldShowCEIPWindow())
            {
                ShowCEIPWindow(excelApp);
            }
            
            JetLogger.Instance.Log(() => "Load Excel AddIns.");

            // Excel becomes visible before LoadAddins runs, and only after any modal consent
            // dialog has closed.
            officeApp.Visible = true;

			excelApp.LoadAddins();
        }

        static void ShowCEIPWindow(ExcelApplication application)
        {
            // Edition setup may fail; it is swallowed here, so the dialog still appears with
            // whatever edition LicenseManager already holds.
            try
            {
                ActivationTokenManager.Instance.Initialize(new BelroTiaProfessionalProduct(String.Empty));
                ActivationToken token = ActivationTokenManager.Instance.GetActivationToken();
                LicenseManager.Instance.UpdateProductEdition(token);
            }
            catch
            {
                //do not take down the app if the product edition isn't setup properly
            }

            CustomerExperienceImprovementProgramWindow window = new CustomerExperienceImprovementProgramWindow(true, JetSettingsServiceClientProvider.Instance);

            WindowInteropHelper helper = new WindowInteropHelper(window);

            // Owner is set to Excel's window handle, so the modal dialog is parented to Excel
            // rather than free-floating.
            helper.Owner = application.Handle;

            window.ShowDialog();
        }

        /// <summary>
        /// Returns true only when the agreement has not been shown. If the service holds an opt-in,
        /// that value is copied into local settings, marked shown, saved and false is returned. If
        /// the service has none but the local settings say shown, the local choice is pushed to the
        /// service and false is returned.
        /// </summary>
        static bool ShouldShowCEIPWindow()
        {
            SystemServiceClient client;

            if (TryGetSystemServiceClient(out client))
            {
                using (client)
                {
                    CeipInfo info = client.GetCeipInfo();

                    if (info.OptIn.HasValue)
                    {
                        JetSettings.Instance.SendUsageStatistics = info.OptIn.Value;
                        JetSettings.Instance.CEIPAgreementHasBeenShown = true;
                        // Telemetry is disabled for this save, so copying the service's choice
                        // locally is not itself reported.
                        JetSettings.Instance.Save(sendToTelemetry: false);
                        return false;
                    }

                    if (JetSettings.Instance.CEIPAgreementHasBeenShown)
                    {
                        //the user has already seen the window before this version of the config service was installed. this should not occur frequently
                        client.SetCeipInfo(new CeipInfo(JetSettings.Instance.CEIPUserId, JetSettings.Instance.SendUsageStatistics));
                    }

                    return !JetSettings.Instance.CEIPAgreementHasBeenShown;
                }
            }

            return !JetSettings.Instance.CEIPAgreementHasBeenShown;
        }

        /// <summary>
        /// Yields a client only when the configuration service is configured and a test connection
        /// succeeds. A failure sets ConfigurationServiceConnectionError, is logged, and leaves
        /// client null. The caller owns and disposes the returned client.
        /// </summary>
        static bool TryGetSystemServiceClient(out SystemServiceClient client)
		{
            JetLogger.Instance.Log();

			if (JetSettings.Instance.ConfigurationServiceIsConfigured())
			{
                try
                {
                    client = JetSettingsServiceClientProvider.Instance.GetSystemServiceClient();
                    client.TestServiceConnection(false);
                }
                catch (Exception ex)
                {
                    JetSettings.Instance.ConfigurationServiceConnectionError = true;
                    JetLogger.Instance.Log(ex);
                    client = null;
                    return false;
                }
                return true;
            }

            client = null;
            return false;
        }

        static void EnableJetAddIn()
        {
            JetLogger.Instance.Log();

            //get the current Jet installation path
            string jetAddInPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            JetLogger.Instance.Log(() => "AddIn Path: " + jetAddInPath + ".");

            //enable Jet for Reports on Microsoft Excel
            JetAddInActivator.Activate(jetAddInPath);
        }
    }
}
