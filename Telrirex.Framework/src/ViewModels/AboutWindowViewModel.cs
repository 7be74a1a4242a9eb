using TalbeTia;
using TalbeTia.UI.Windows;
using GartaDex;
using GartaDex.Resources;
using Telrirex.Telemetry.Models;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;

namespace Telrirex.Framework.ViewModels
{
    /// <summary>
    /// The ViewModel for the 'About' Window.
    /// </summary>
    /// <remarks>
    /// This Window is very simple and has virtually no behavior other than 
    /// informational messages and launching processes and browser windows.
    /// </remarks>
    internal class AboutWindowViewModel
    {
        /// <summary>
        /// Gets the license edition.
        /// </summary>
        /// <value>
        /// The license edition.
        /// </value>
        public string Edition { get; private set; }
        /// <summary>
        /// Gets the caption describing whether this instance is 32 or 64 bit.
        /// </summary>
        /// <value>
        /// The bitness caption.
        /// </value>
        private string myBitness;
        /// <summary>
        /// The caption is chosen once per instance and cached, since the process bitness cannot
        /// change while the add-in runs.
        /// </summary>
        public string Bitness
        {
            get
            {
                if (myBitness == null)
                {
                    // IntPtr.Size is 8 in a 64-bit process and 4 in a 32-bit one, so this reports
                    // the bitness of the host process, not of the operating system.
                    myBitness = IntPtr.Size == 8 ? StringResources.SixtyFourBitCaption : StringResources.ThirtyTwoBitCaption;
                }
                return myBitness;
            }
        }
        /// <summary>
        /// Gets the notification shown when a License is currently simulated for 'Express' mode.
        /// </summary>
        /// <value>
        /// The simulation message, or an empty string when no license is simulated.
        /// </value>
        public string ExpressModeNotification
        {
            get
            {
                // Either simulated mode produces the notice; with neither, the empty string lets
                // the view show nothing.
                return ProductManager.Instance.IsSimulatedExpress || ProductManager.Instance.IsSimulatedFinancials ? 
                    string.Format(StringResources.SimulationModeMessage, ProductManager.Instance.Edition) 
                    : string.Empty;
            }
        }
        /// <summary>
        /// Gets the about message.
        /// </summary>
        /// <value>
        /// The about message.
        /// </value>
        public string AboutMessage
        {
            get
            {
                return string.Format(StringResources.AboutBelroTiaDescriptionMessage, Edition);
            }
        }
        /// <summary>
        /// Gets the copyright message.
        /// </summary>
        /// <value>
        /// The copyright.
        /// </value>
        public string Copyright { get; } = String.Format(StringResources.BelroTiaCopyrightMessageV2, DateTime.Now.Year, "Example Software Corp.");
        /// <summary>
        /// Gets the window title.
        /// </summary>
        /// <value>
        /// The title.
        /// </value>
        public string Title
        {
            get
            {
                return String.Format(StringResources.AboutTip, Edition);
            }
        }
        /// <summary>
        /// Gets the System Info command.
        /// </summary>
        /// <value>
        /// The System Info command.
        /// </value>
        public RelayCommandBase SystemInfoCommand { get; private set; }
        /// <summary>
        /// Gets the Open Link command.
        /// </summary>
        /// <value>
        /// The Open Link command.
        /// </value>
        public RelayCommandBase OpenLinkCommand { get; private set; }
        /// <summary>
        /// Gets the Display eula command.
        /// </summary>
        /// <value>
        /// The Show Eula command.
        /// </value>
        public RelayCommandBase DisplayEulaCommand { get; private set; }
        /// <summary>
        /// Created lazily on first binding and reused afterwards; the predicate always allows
        /// execution.
        /// </summary>
        private Command myCopyBuildNumberCommand;
        /// <summary>
        /// Gets the Copy Build Number command.
        /// </summary>
        /// <value>
        /// The Copy Build Number command.
        /// </value>
        public Command CopyBuildNumberCommand
        {
            get
            {
                if (myCopyBuildNumberCommand == null)
                {
                    myCopyBuildNumberCommand = new Command(() => Clipboard.SetText(EnvironmentUtility.Build),
                        p => true);
                }
                return myCopyBuildNumberCommand;
            }
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="AboutWindowViewModel"/> class.
        /// </summary>
        public AboutWindowViewModel()
        {
            // Edition is read once here, so Title and AboutMessage keep this value even if the
            // product edition changes while the window is open.
            Edition = ProductManager.Instance.Edition;
            SystemInfoCommand = new Command(DisplaySystemInfo);
            OpenLinkCommand = new Command(OpenLink);
            DisplayEulaCommand = new Command(DisplayEula);
        }
        /// <summary>
        /// Displays the system info.
        /// </summary>
        private void DisplaySystemInfo()
        {
            var telemetryManager = ExcelAddInTelemetryManager.Instance;
            telemetryManager.Log(new ClickEvent("About_SystemInfo", false), false);
            var proc = new Process();
            // The path comes from the registry and may be null when the tool is not registered;
            // Process.Start then throws InvalidOperationException, which is handled below.
            proc.StartInfo.FileName = this.GetSystemInfoPath();
            try
            {
                proc.Start();
            }
            catch (ObjectDisposedException ex)
            {
                // Every failure to launch is logged and reported to the user through one message
                // box instead of propagating out of the command.
                this.HandleSystemInfoError(ex);
            }
            catch (Win32Exception ex)
            {
                this.HandleSystemInfoError(ex);
            }
            catch (InvalidOperationException ex)
            {
                this.HandleSystemInfoError(ex);
            }
        }

        /// <summary>
        /// Opens a link in the default browser.
        /// </summary>
        /// <param name="url">The url to open.</param>
        private void OpenLink(object url)
        {
            var telemetryManager = ExcelAddInTelemetryManager.Instance;
            telemetryManager.Log(new ClickEvent("About_TelrirexWebsite", false), false);
            // Non-string command parameters are ignored without opening anything.
            if (url is string)
            {
                try
                {
                    // A Win32Exception from a missing or failing browser association is swallowed,
                    // so a failed launch leaves the dialog open with no message.
                    Process.Start(new ProcessStartInfo(url as string));
                }
                catch (Win32Exception)
                {
                }
            }
        }

        private void DisplayEula(object owner)
        {
            var telemetryManager = ExcelAddInTelemetryManager.Instance;
            telemetryManager.Log(new ClickEvent("About_EULA", false), false);
            OpenLink("https://go.example/eula-rev-August2022");
        }
        /// <summary>
        /// Searches through the registry to get the path where the system information tool is installed.
        /// </summary>
        /// <returns>
        /// Path where the system information tool is installed.
        /// </returns>
        private string GetSystemInfoPath()
        {
            // The key is opened read-only and may be absent, so every access below is
            // null-conditional.
            RegistryKey key = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Shared Tools\\MSInfo");
            try
            {
                return key?.GetValue("Path")?.ToString();
            }
            finally
            {
                // Closing in finally releases the registry handle even when reading the value
                // throws.
                if (key != null)
                    key.Close();
            }
        }

        private void HandleSystemInfoError(Exception ex)
        {
            TelrirexLogger.Instance.Log(ex);
            TelrirexMessageBoxNoHeader.Show(StringResources.CannotDisplaySysInfoMessage, ExcelContext.Instance.Handle, TelrirexDialogIcon.Error);
        }
    }
}
