using TalbeTia.UI.Windows;
using Telrirex.Setup.BootstrapperLibrary.Models;
using Telrirex.Setup.BootstrapperLibrary.Resources;
using Telrirex.Setup.BootstrapperLibrary.ViewModels;
using Telrirex.Setup.BootstrapperLibrary.Views;
using GartaDex;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Telrirex.Setup.BootstrapperLibrary
{
    /// <summary>
    /// The class which encapsulates the bootstrapper app's view and data.
    /// </summary>
    internal class TelrirexBootstrapperApplication : BootstrapperApplication
    {
        #region Public Static Properties

        /// <summary>
        /// Gets the view window for the custom bootstrapper.
        /// </summary>
        public static BootstrapperWindow View { get; private set; }

        /// <summary>
        /// Gets the dispatcher object for the thread running the UI.
        /// </summary>
        public static Dispatcher Dispatcher { get; private set; }

        #endregion

        #region Private Properties 

        /// <summary>
        /// Gets or sets the information about the current bundle being installed.
        /// </summary>
        private Bundle Bundle { get; set; }

        /// <summary>
        /// Gets or sets the result of the overall bundle installation.
        /// </summary>
        private ActionResult ActionResult { get; set; }

        /// <summary>
        /// Gets or sets the view model for the bootstrapper.
        /// </summary>
        private BootstrapperViewModel ViewModel { get; set; }

        /// <summary>
        /// Gets or sets the value indicating how a related bundle was detected on the current machine.
        /// </summary>
        private RelatedOperation RelatedOperation { get; set; }

        private bool ExceptionOccurred { get; set; }

        #endregion

        #region Message Box Properties

        /// <summary>
        /// Gets the caption for all messages displayed during setup.
        /// </summary>
        public static string MessageBoxTitle { get; } = string.Format(BootstrapperResources.SetupCaption, "Telrirex");

        #endregion

        #region BootstrapperApplication Overrides

        protected override void Run()
        {
            // Adds TLS 1.1 and 1.2 to the protocols already enabled rather than replacing them, so
            // HTTPS package downloads can negotiate them.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // Resources are looked up by UI culture, so it is made to follow the user's regional
            // culture.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

            // The semaphore is named after the process, so a second copy of this installer finds
            // it already created and is turned away. The semaphore is released when the using
            // block ends, after the UI loop stops.
            using (new Semaphore(0, 1, Process.GetCurrentProcess().ProcessName, out var created))
            {
                // Uninstall may run even while another instance holds the semaphore. All other
                // actions only show a warning and quit.
                if (created || (!created && Command.Action == LaunchAction.Uninstall))
                {
                    // Load the bundle's data and detect it's current state
                    Dispatcher = Dispatcher.CurrentDispatcher;
                    Bundle = LoadBundle();
                    DetectCurrentState();

                    // Run the UI thread
                    Dispatcher.Run();
                }
                else
                {
                    TelrirexMessageBox.Show(BootstrapperResources.InstallerAlreadyRunningMessage, View, TelrirexDialogIcon.Warning, null, null, MessageBoxTitle, TelrirexDialogButtons.OK);
                }
            }

            // The exit code is whatever ActionResult holds when the loop ends. That is set by the
            // cancel dialog or by ApplyCompleted, or left at its default when nothing was applied.
            Engine.Quit((int)ActionResult);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Loads the data for the current bundle and converts it into a model object for use by the ViewModel for the UI.
        /// </summary>
        private Bundle LoadBundle()
        {
            // Elements in the data file live in this namespace. A lookup without it returns null
            // and the next steps throw.
            XNamespace bundleApplicationDataNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

            var bundleDirectory = Path.GetDirectoryName(typeof(TelrirexBootstrapperApplication).Assembly.Location);
            // The application data file is expected beside this assembly.
            var applicationDataPath = Path.Combine(bundleDirectory, "BootstrapperApplicationData.xml");

            using (var reader = new StreamReader(applicationDataPath))
            {
                var xml = reader.ReadToEnd();
                var xDocument = XDocument.Parse(xml);
                var bundleApplicationData = xDocument.Element(bundleApplicationDataNamespace + "BootstrapperApplicationData");

                var tag = Engine.StringVariables["WixBundleTag"];
                // Version throws if the engine's version string is not in dotted numeric form.
                var version = new Version(Engine.StringVariables["WixBundleVersion"]);
                // PlanFutureState is handed to the model so that planning can be started from
                // outside this class.
                var result = new Bundle(tag, version, PlanFutureState);

                // Packages that are prerequisites of the managed host are left out. Events for
                // their ids then find no matching package.
                var mbaPrereqs = bundleApplicationData.Descendants(bundleApplicationDataNamespace + "WixMbaPrereqInformation").Select(x => x.Attribute("PackageId").Value);
                var packages = bundleApplicationData.Descendants(bundleApplicationDataNamespace + "WixPackageProperties")
                                                    .Select(element => new Package(element.Attribute("Package").Value))
                                                    .Where(p => !mbaPrereqs.Contains(p.Id))
                                                    .ToList();
                result.Packages.AddRange(packages);

                return result;
            }
        }

        /// <summary>
        /// Performs an analysis on the current machine to determine the current install state.
        /// </summary>
        private void DetectCurrentState()
        {
            // Handlers are attached before Detect so that no callback is missed. DetectCompleted
            // detaches them again.
            DetectRelatedBundle += RelatedBundleDetected;
            DetectRelatedMsiPackage += RelatedMsiPackageDetected;
            DetectPackageComplete += DetectPackageCompleted;
            DetectComplete += DetectCompleted;
            Engine.Detect();
        }

        /// <summary>
        /// Plans out what actions the installer should take on the current state.
        /// </summary>
        private void PlanFutureState(LaunchAction action)
        {
            // These handlers are detached in PlanCompleted. Planning a second time therefore does
            // not run each handler twice.
            PlanRelatedBundle += SetBundlePlannedState;
            PlanPackageBegin += SetPackagePlannedState;
            PlanComplete += PlanCompleted;
            Engine.Plan(action);
        }

        /// <summary>
        /// Applies the changes for the planned future state.
        /// </summary>
        private void ApplyChanges()
        {
            // Apply raises these events. ApplyCompleted removes only ResolveSource, ApplyComplete
            // and Error.
            Progress += ProgressReported;
            ExecuteFilesInUse += HandleExecuteFilesInUse;
            ExecutePackageBegin += BeginPackageExecution;
            ExecutePackageComplete += PackageExecutionCompleted;
            ResolveSource += HandleResolveSource;
            ApplyComplete += ApplyCompleted;
            Error += TelrirexBootstrapperApplication_Error;
            // No parent window handle is passed to the engine.
            Engine.Apply(IntPtr.Zero);
        }

        /// <summary>
        /// A helper method for determining if the installation is running in silent mode or not.
        /// </summary>
        private bool IsInteractive()
        {
            // Quiet and None display modes count as silent.
            return Command.Display == Display.Full || Command.Display == Display.Passive;
        }

        #endregion

        #region Detection Event Handlers

        /// <summary>
        /// When a related bundle is detected, update the managed state to accurately reflect it's current state.
        /// </summary>
        private void RelatedBundleDetected(object sender, DetectRelatedBundleEventArgs e)
        {
            // When the engine reports no relation, the bundle tag and version decide it. For an
            // Enterprise bundle against a TelrirexFinancials bundle of equal version, the result
            // is Downgrade. For Enterprise, or an equal tag, with version 2.1 against 2.0 or equal
            // versions, the result is MajorUpgrade. Anything else, such as 1.9 against 2.0, is
            // Downgrade. Only the last related bundle detected is kept.
            RelatedOperation = e.Operation;
            if (RelatedOperation == RelatedOperation.None)
            {
                if (Bundle.Tag == "Enterprise" && e.BundleTag == "TelrirexFinancials" && Bundle.Version.CompareTo(e.Version) == 0)
                    RelatedOperation = RelatedOperation.Downgrade;
                else if ((Bundle.Tag == "Enterprise" || Bundle.Tag == e.BundleTag) && Bundle.Version.CompareTo(e.Version) >= 0)
                    RelatedOperation = RelatedOperation.MajorUpgrade;
                else
                    RelatedOperation = RelatedOperation.Downgrade;
            }
        }

        /// <summary>
        /// When a related MSI package is detected, update the corresponding package's managed state to accurately reflect it's current state.
        /// </summary>
        private void RelatedMsiPackageDetected(object sender, DetectRelatedMsiPackageEventArgs e)
        {
            // Related packages whose ids are not in the bundle list are ignored.
            var package = Bundle.Packages.FirstOrDefault(p => p.Id == e.PackageId);
            if (package != null)
                package.RelatedOperation = e.Operation;
        }

        /// <summary>
        /// When a detection event is complete for a specific package, update the corresponding managed state to accurately reflect it's current state.
        /// </summary>
        private void DetectPackageCompleted(object sender, DetectPackageCompleteEventArgs e)
        {
            var package = Bundle.Packages.FirstOrDefault(p => p.Id == e.PackageId);
            if (package != null)
            {
                package.State = e.State;
                // An installed package is requested as Present by default, so planning keeps it
                // unless the user changes the request.
                if (package.State == Microsoft.Tools.WindowsInstallerXml.Bootstrapper.PackageState.Present)
                    package.RequestedState = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState.Present;
            }
        }

        /// <summary>
        /// When the overall detection of the machine's current state is complete, create and show the bootstrap UI.
        /// </summary>
        private void DetectCompleted(object sender, DetectCompleteEventArgs e)
        {
            //Detach the event handlers which are no longer needed
            DetectRelatedBundle -= RelatedBundleDetected;
            DetectRelatedMsiPackage -= RelatedMsiPackageDetected;
            DetectPackageComplete -= DetectPackageCompleted;
            DetectComplete -= DetectCompleted;

            // The culture is set again here because this handler may run on a different thread
            // than Run, as the Dispatcher.Invoke calls below imply.
            Thread.CurrentThread.CurrentUICulture = CultureInfo.CurrentCulture;

            //Create the main view model based on the detected state of the machine
            try
            {
                Engine.StringVariables["RunContextMenuText"] = string.Format(BootstrapperResources.RunContextMenuTextV2, "Telrirex");
                Engine.StringVariables["ExcelTrustCenterDescription"] = string.Format(BootstrapperResources.ExcelTrustCenterDescription, "Telrirex");
                // Enterprise bundles get their own view model type. All others share the base one.
                ViewModel = Bundle.Tag == "Enterprise" ? new EnterpriseBootstrapperViewModel(Bundle, Engine, Command.Action, RelatedOperation) : new BootstrapperViewModel(Bundle, Engine, Command.Action, RelatedOperation);
            }
            catch (Exception exc)
            {
                // On failure a message is shown only when interactive, and the UI loop is asked to
                // stop.
                if (IsInteractive())
                    TelrirexMessageBox.Show(ExceptionExtensions.GetLogMessage(exc, false), View, TelrirexDialogIcon.Warning, null, null, MessageBoxTitle, TelrirexDialogButtons.OK);

                Dispatcher.InvokeShutdown();
                return;
            }


            //If interactive, show the workflow stages to the user.
            if (IsInteractive())
            {
                // The window is created on the dispatcher thread, because WPF objects may only be
                // used from the thread that created them.
                Dispatcher.Invoke((Action)(() =>
                {
                    View = new BootstrapperWindow
                    {
                        DataContext = ViewModel
                    };
                    View.Show();
                }));
            }

            //Otherwise, raise the launch bundle event and shut down once complete
            else
            {
                Dispatcher.Invoke((Action)(() =>
                {
                    // Silent runs act only for repair and uninstall. Any other silent action shuts
                    // down without applying changes.
                    if (Command.Action == LaunchAction.Repair || Command.Action == LaunchAction.Uninstall)
                        ViewModel.LaunchCommand.Execute(null);
                    Dispatcher.InvokeShutdown();
                }));
            }
        }

        #endregion

        #region Plan Event Handlers

        /// <summary>
        /// Sets the planned state for the related bundle when the current bundle upgrades it.
        /// </summary>
        private void SetBundlePlannedState(object sender, PlanRelatedBundleEventArgs e)
        {
            // On a major upgrade the older related bundle is planned for removal. Otherwise the
            // engine's planned state stays.
            if (RelatedOperation == RelatedOperation.MajorUpgrade)
            {
                e.State = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState.Absent;
            }
        }

        /// <summary>
        /// Sets the planned state for each package during the planning phase.
        /// </summary>
        private void SetPackagePlannedState(object sender, PlanPackageBeginEventArgs e)
        {
            // Prerequisite packages keep the engine's planned state. Ids not in the bundle list
            // are planned as None.
            var package = Bundle.Packages.FirstOrDefault(p => p.Id == e.PackageId);
            if (package != null)
            {
                if (!ViewModel.IsPrerequisite(package))
                    e.State = package.RequestedState;
            }
            else
            {
                e.State = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RequestState.None;
            }
        }

        /// <summary>
        /// When planning is complete, detach the event handlers which are no longer necessary, and then apply the changes.
        /// </summary>
        private void PlanCompleted(object sender, PlanCompleteEventArgs e)
        {
            //Detach the event handlers which are no longer needed
            PlanRelatedBundle -= SetBundlePlannedState;
            PlanPackageBegin -= SetPackagePlannedState;
            PlanComplete -= PlanCompleted;

            //Apply the changes
            ApplyChanges();
        }

        #endregion

        #region Installation Event Handlers

        /// <summary>
        /// If an error occurs during the installation, we need to show the details to the user
        /// Because of some strange behavior with the OpenJrePluginBundle and a problem with the MBA not showing the message details for the exception,
        /// we're providing the message ourselves
        /// </summary>
        private void TelrirexBootstrapperApplication_Error(object sender, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.ErrorEventArgs e)
        {
            // Setting this flag stops later per-package completion updates and forces the final
            // result to Failure.
            ExceptionOccurred = true;
            var package = Bundle.Packages.FirstOrDefault(p => p.Id == e.PackageId);
            // Invoke blocks the engine thread until the message is dismissed. A dialog appears
            // only for a package that has a matching component.
            Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
            {
                if (package != null)
                {
                    var component = ViewModel.FindPackageComponent(e.PackageId);
                    if (component != null)
                    {
                        var message = string.Format(BootstrapperResources.PackageExecutionErrorMessage, component.DisplayName, Environment.NewLine, e.ErrorMessage);
                        TelrirexMessageBox.Show(message, View, TelrirexDialogIcon.Warning, null, null, MessageBoxTitle, TelrirexDialogButtons.OK);
                    }
                }

            }));
        }

        /// <summary>
        /// When installation progress is reported, update the corresponding view model state.
        /// </summary>
        private void ProgressReported(object sender, ProgressEventArgs e)
        {
            //Update the progress bar
            ViewModel.UpdateProgress(e.ProgressPercentage, e.OverallPercentage);

            //If the user selected to cancel, set the result appropriately
            if (ViewModel.CancelRequested)
            {
                // Invoke runs synchronously, so the user's answer replaces Suspend before this
                // handler returns.
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Suspend;
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    var message = string.Format(BootstrapperResources.CancelMessage, Environment.NewLine);
                    var result = TelrirexMessageBox.Show(message, View, TelrirexDialogIcon.Question, null, null, MessageBoxTitle, TelrirexDialogButtons.YesNo);
                    if (result == TelrirexDialogResult.Yes)
                    {
                        e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel;
                        ActionResult = ActionResult.UserExit;
                    }
                    else
                    {
                        e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Continue;
                    }
                    // The request is cleared so the next progress event does not ask again.
                    ViewModel.CancelRequested = false;
                }));
            }
        }

        /// <summary>
        /// If executing a package results in files being in use on the machine, show a message to the user
        /// </summary>
        private void HandleExecuteFilesInUse(object sender, ExecuteFilesInUseEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                var fileName = string.Empty;
                // The file name stays empty unless more than two entries are reported.
                if (e.Files.Count > 2)
                    fileName = e.Files[1];
                TelrirexMessageBox.Show(string.Format(BootstrapperResources.FilesInUseMessage, fileName), View, TelrirexDialogIcon.Warning, null, null, MessageBoxTitle, TelrirexDialogButtons.OK);
                // The execution is aborted after any files-in-use report.
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Abort;
            });
        }

        /// <summary>
        /// If the source path cannot be resolved, first try to perform a lookup on the user's machine for the files
        /// </summary>
        private void HandleResolveSource(object sender, ResolveSourceEventArgs e)
        {
            //Try to get the source from cache
            if (File.Exists(e.LocalSource))
                return;

            //If it's not available, try to download it from the remote source
            if (!string.IsNullOrEmpty(e.DownloadSource))
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Download;

            //If the package cannot be resolved by any means, show a file browser dialog to the user
            else
            {
                // If the user cancels the dialog, the result is left unchanged.
                Dispatcher.Invoke(DispatcherPriority.Normal, (Action)(() =>
                {
                    ViewModel.UpdateInstallationProgressMessage(string.Format(BootstrapperResources.UnableToLocateInstallerMessageV2, "Telrirex Reports"));
                    var fileDialog = new OpenFileDialog
                    {
                        Title = string.Format(BootstrapperResources.SelectJetSetupCaptionV2, "Telrirex"),
                        Filter = string.Format(BootstrapperResources.SetupCaption, "Telrirex") + "|*.exe"
                    };
                    if (fileDialog.ShowDialog(View) == true)
                    {
                        // The chosen file becomes the local source, and Retry makes the engine try
                        // to resolve it again.
                        Engine.SetLocalSource(e.PackageOrContainerId, e.PayloadId, fileDialog.FileName);
                        e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Retry;
                    }
                }));
            }
        }

        /// <summary>
        /// Before a package begins execution, verify whether it's supposed to run or not.
        /// </summary>
        private void BeginPackageExecution(object sender, ExecutePackageBeginEventArgs e)
        {
            // Packages the plan marks as not to execute are answered with Cancel, and the view is
            // not told about them.
            if (e.ShouldExecute)
                ViewModel.PackageExecuting(e.PackageId);
            else
                e.Result = Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Result.Cancel;
        }

        /// <summary>
        /// After a package has finished execution, update the corresponding view model state
        /// </summary>
        private void PackageExecutionCompleted(object sender, ExecutePackageCompleteEventArgs e)
        {
            // After an error, per-package completion is no longer shown.
            if (!ExceptionOccurred)
                ViewModel.PackageSetupCompleted(Dispatcher, e.PackageId);
        }

        /// <summary>
        /// Once all installation processes are complete, detach the event handlers which are no longer necessary, calculate the final return code, and update the view
        /// </summary>
        private void ApplyCompleted(object sender, ApplyCompleteEventArgs e)
        {
            //Detach the event handlers which are no longer needed
            ResolveSource -= HandleResolveSource;
            ApplyComplete -= ApplyCompleted;
            Error -= TelrirexBootstrapperApplication_Error;

            //Calculate the final return value               
            switch ((int)ActionResult)
            {
                //If the final status was a user cancellation, keep it
                case (int)Microsoft.Deployment.WindowsInstaller.ActionResult.UserExit:
                    // A user cancel is kept even if the engine reports a failing status.
                    break;
                default:
                    //If the operation completed successfully, return success
                    if (e.Status >= 0 && !ExceptionOccurred)
                        ActionResult = Microsoft.Deployment.WindowsInstaller.ActionResult.Success;

                    //Otherwise, a failure occurred.
                    else
                        ActionResult = Microsoft.Deployment.WindowsInstaller.ActionResult.Failure;

                    break;
            }

            // The view is told the final result, which is also the exit code passed to
            // Engine.Quit.
            ViewModel.SetupCompleted(ActionResult);
        }

        #endregion
    }
}
