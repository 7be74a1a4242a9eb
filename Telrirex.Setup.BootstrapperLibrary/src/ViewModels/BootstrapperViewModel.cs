namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    using TalbeTia.UI.Windows;
    using Telrirex.Setup.BootstrapperLibrary.Models;
    using Telrirex.Setup.BootstrapperLibrary.Resources;
    using GartaDex;
    using Microsoft.Deployment.WindowsInstaller;
    using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;

    /// <summary>
    /// Represents the entry point of the bootstrapper.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class BootstrapperViewModel : PropertyNotifyBase
    {
        private const string JetProgramFolder = "BelroTia";
        private const string JetExecutable = "BelroTia.exe";
        private const string BelroTiaLnk = "BelroTia.lnk";

        private PageViewModelBase myCurrentPage;
        private ICommand myPreviousCommand;
        private ICommand myNextCommand;
        private ICommand myLaunchCommand;
        private ICommand myRetryCommand;
        private RelayCommand myCancelCommand;
        private BitmapImage myBannerImage;

        /// <summary>
        /// The the event raised when it's time to close the bootstrapper.
        /// </summary>
        public event EventHandler ActionCompleted;

        /// <summary>
        /// Gets the current page being viewed by the user.
        /// </summary>
        public PageViewModelBase CurrentPage
        {
            get
            {
                if (myCurrentPage == null)
                {
                    // Pages must be populated by the constructor before the first binding reads
                    // CurrentPage.
                    if (!Pages.Any())
                    {
                        throw new InvalidOperationException("No pages have been added.");
                    }

                    myCurrentPage = Pages[0];
                    // The first page has nothing before it, so its Previous button is hidden.
                    myCurrentPage.IsPreviousVisible = false;
                }

                return myCurrentPage;
            }

            protected set
            {
                if (myCurrentPage != value)
                {
                    myCurrentPage = value;
                    OnPropertyChanged(nameof(CurrentPage));
                }
            }
        }

        /// <summary>
        /// Gets a command that moves to the next page.
        /// </summary>
        public ICommand NextCommand
        {
            get
            {
                if (myNextCommand == null)
                {
                    myNextCommand = new RelayCommand(
                        o =>
                        {
                            try
                            {
                                // The wait cursor covers any message box or work done in
                                // TryMoveNextPage. The finally block always restores it, even on
                                // an exception.
                                Mouse.OverrideCursor = Cursors.Wait;
                                int nextPageIndex;
                                // The page only changes when the current page approves the move.
                                // Otherwise the user stays where they are.
                                if (TryMoveNextPage(out nextPageIndex))
                                {
                                    CurrentPage = Pages[nextPageIndex];
                                }
                            }
                            finally
                            {
                                Mouse.OverrideCursor = null;
                            }
                        },
                        o => CurrentPage != null && CurrentPage.IsNextEnabled);
                }

                return myNextCommand;
            }
        }

        /// <summary>
        /// Gets a command that moves to the previous page.
        /// </summary>
        public ICommand PreviousCommand
        {
            get
            {
                if (myPreviousCommand == null)
                {
                    // Relies on the current page not being first, since index 0 minus 1 would be
                    // out of range. The first page hides Previous for this reason.
                    myPreviousCommand = new RelayCommand(_ => CurrentPage = Pages[PreviousPageIndex()]);
                }

                return myPreviousCommand;
            }
        }

        /// <summary>
        /// Gets a command that launches the user into the setup process for the selected action.
        /// </summary>
        public ICommand LaunchCommand
        {
            get
            {
                if (myLaunchCommand == null)
                {
                    myLaunchCommand = new RelayCommand(ExecuteLaunchCommand);
                }

                return myLaunchCommand;
            }
        }

        public ICommand RetryCommand
        {
            get
            {
                if (myRetryCommand == null)
                {
                    myRetryCommand = new RelayCommand(RetryRunningApplications);
                }

                return myRetryCommand;
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                // Closing the window goes through the normal close path rather than cancelling the
                // engine directly.
                return myCancelCommand ?? (myCancelCommand = new RelayCommand(_ => ((Window)JetBootstrapperApplication.View).Close(), _ => true));
            }
        }

        /// <summary>
        /// Gets or sets a flag that indicates whether the user has requested the bundle to cancel.
        /// </summary>
        public bool CancelRequested { get; set; }

        /// <summary>
        /// Gets a value indicating whether this is a Jet Financials installer.
        /// </summary>
        public bool IsJetFinancialsInstaller => Bundle.Tag == "JetFinancials";

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title => IsJetFinancialsInstaller
            ? string.Format(BootstrapperResources.SetupCaption, "BelroTia Financials")
            : string.Format(BootstrapperResources.SetupCaption, "Jet");

        /// <summary>
        /// Gets the banner image.
        /// </summary>
        public BitmapImage BannerImage => myBannerImage ?? (myBannerImage = new BitmapImage(new Uri(BannerImagePath)));

        /// <summary>
        /// Gets the bootstrapper engine.
        /// </summary>
        protected Engine Engine { get; private set; }

        /// <summary>
        /// Gets the bundle.
        /// </summary>
        protected Bundle Bundle { get; }

        /// <summary>
        /// Gets or sets the requested launch action.
        /// </summary>
        protected LaunchAction LaunchAction { get; set; }

        /// <summary>
        /// Gets the page that tracks installation progress.
        /// </summary>
        protected InstallationProgressViewModel InstallationProgressPage { get; private set; }

        /// <summary>
        /// Gets the page that allows the user to select the launch action.
        /// </summary>
        protected LaunchActionsViewModel LaunchActionPage { get; private set; }

        /// <summary>
        /// Gets the page that alerts the user that a restart is required.
        /// </summary>
        protected RestartRequiredViewModel RestartRequiredPage { get; private set; }

        /// <summary>
        /// Gets the page that contains running applications that an install/upgrade/modify will
        /// benefit from being closed.
        /// </summary>
        protected RunningApplicationsViewModel RunningApplicationsPage { get; private set; }

        /// <summary>
        /// Gets the edition of Jet to install or toggle on SQL operations for.
        /// </summary>
        protected virtual string ProductionEdition { get; } = "Jet Basics";

        /// <summary>
        /// Gets a value indicating whether the Jet installer is running in one-click mode.
        /// </summary>
        protected bool IsOneClickInstall { get; }

        /// <summary>
        /// Gets the requested action.
        /// </summary>
        protected RelatedOperation RelatedBundleOperation { get; }

        /// <summary>
        /// Gets the collection of components to be updated.
        /// </summary>
        protected List<Component> Components { get; } = new List<Component>();

        /// <summary>
        /// Gets the collection of pages that belong to the installation.
        /// </summary>
        protected List<PageViewModelBase> Pages { get; } = new List<PageViewModelBase>();

        private string BannerImagePath =>
            "pack://Application:,,,/Jet.Setup.BootstrapperLibrary;Component/Views/Images/BelroTiaBanner.png";

        /// <summary>
        /// Initializes a new instance of the <see cref="BootstrapperViewModel"/> class.
        /// </summary>
        /// <param name="bundle">The bundle.</param>
        /// <param name="engine">The engine.</param>
        /// <param name="launchAction">The requested action.</param>
        public BootstrapperViewModel(
            Bundle bundle,
            Engine engine,
            LaunchAction launchAction,
            RelatedOperation relatedOperation)
        {
            if (bundle == null)
            {
                throw new ArgumentNullException(nameof(bundle));
            }

            if (engine == null)
            {
                throw new ArgumentNullException(nameof(engine));
            }

            Bundle = bundle;
            Engine = engine;
            LaunchAction = launchAction;
            RelatedBundleOperation = relatedOperation;

            // Prerequisite groups are picked out by package Id prefix. Only the first
            // "ASP.NET_Core" package is passed.
            AddComponents(
                bundle.Packages,
                bundle.Packages.Where(p => p.Id.StartsWith("ADOMD.NET_")).ToList(),
                bundle.Packages.FirstOrDefault(p => p.Id.StartsWith("ASP.NET_Core")),
                bundle.Packages.Where(p => p.Id.StartsWith("SQLNCLI_")).ToList());

            // The one-click flag is read once here and then reset to "false" in the engine, so it
            // does not carry into later engine use of the variable.
            IsOneClickInstall = Convert.ToBoolean(Engine.StringVariables["OneClickInstall"]);
            Engine.StringVariables["OneClickInstall"] = "false";

            // Page instances must exist before the checks below add them to Pages. AddComponents
            // may already have created them on failure, and this call replaces them.
            CreatePages(false);

            // Conditional pages are appended in a fixed order ahead of the action pages: restart
            // warning first, then running applications.
            if (EnvironmentUtility.MachineHasPendingReboot())
            {
                Pages.Add(RestartRequiredPage);
            }

            if (RunningApplicationsPage.HasRunningApplications)
            {
                Pages.Add(RunningApplicationsPage);
            }

            // A downgrade is never performed. The progress page is shown already in the Complete
            // state.
            if (RelatedBundleOperation == RelatedOperation.Downgrade)
            {
                InstallationProgressPage.State = InstallationState.Complete;
                Pages.Add(InstallationProgressPage);
            }
            else
            {
                if (IsOneClickInstall)
                {
                    AddOneClickInstallPages();
                }
                else
                {
                    AddStandardInstallPages();
                }
            }
        }

        /// <summary>
        /// Determines whether the specified copage is a prerequisite of another.
        /// </summary>
        /// <param name="package">The package to check</param>
        /// <returns>A value indicating whether the package is a prerequisite.</returns>
        public bool IsPrerequisite(Package package)
        {
            // A package counts as a prerequisite only for components that are requested Present.
            return Components.Any(c => c.RequestedState == RequestState.Present && c.Prerequisites.Contains(package));
        }

        public Component FindPackageComponent(string packageId)
        {
            return Components.FirstOrDefault(c => c.Package.Id == packageId);
        }

        /// <summary>
        /// Updates the UI to indicate that execution has commenced.
        /// </summary>
        /// <param name="packageId">The ID of the package being executed.</param>
        public void PackageExecuting(string packageId)
        {
            // The message depends on the action chosen on the launch-action page, not on the
            // original command line.
            InstallationProgressPage.PackageProgressMessage = GetProgressMessage(LaunchAction, packageId);
        }

        /// <summary>
        /// Updates the UI to indicate that a package has completed setup.
        /// </summary>
        /// <param name="dispatcher">The dispatcher</param>
        /// <param name="packageId">The ID of the package that completed setup.</param>
        public void PackageSetupCompleted(Dispatcher dispatcher, string packageId)
        {
            InstallationProgressPage.PackageProgress = 100;
            InstallationProgressPage.PackageProgressMessage = string.Empty;
            CompletePackageSetup(dispatcher, packageId);
        }

        /// <summary>
        /// Updates the progress of execution.
        /// </summary>
        /// <param name="packageProgress">The progress of the current package.</param>
        /// <param name="overallProgress">The progress of the entire bundle setup operation.</param>
        public void UpdateProgress(int packageProgress, int overallProgress)
        {
            InstallationProgressPage.PackageProgress = packageProgress;
            InstallationProgressPage.OverallProgress = overallProgress;
        }

        /// <summary>
        /// Updates the UI to indicate that setup has completed.
        /// </summary>
        public void SetupCompleted(ActionResult result)
        {
            if (result == ActionResult.Success)
            {
                if (LaunchAction == LaunchAction.Install || LaunchAction == LaunchAction.Modify)
                {
                    var webComponent = Components.FirstOrDefault(c => c.Name.Equals("JetWebPortal"));
                    // Defaults to false when no "JetWebPortal" component exists.
                    InstallationProgressPage.WebComponentInstalled = webComponent?.WasInstalled ?? false;
                }

                InstallationProgressPage.State = InstallationState.Complete;
            }
            else if (result == ActionResult.UserExit)
            {
                InstallationProgressPage.State = InstallationState.Canceled;
            }
            else
            {
                InstallationProgressPage.State = InstallationState.Failed;
            }

            // Raised for every outcome, so listeners see success, cancel and failure alike.
            OnActionCompleted();
        }

        /// <summary>
        /// Attempts to finish the current setup.
        /// </summary>
        /// <returns>A value indicating whether the wizard should close.</returns>
        public bool TryFinishSetup()
        {
            // The return value tells the caller whether the window may close. InProgress only
            // flags cancellation and keeps the window open until the engine finishes.
            switch (InstallationProgressPage.State)
            {
                case InstallationState.InProgress:
                    CancelRequested = true;
                    break;
                case InstallationState.Pending:
                    var result = JetMessageBox.Show(
                        string.Format(BootstrapperResources.CancelMessage, Environment.NewLine),
                        JetBootstrapperApplication.View,
                        JetDialogIcon.Warning,
                        null,
                        null,
                        JetBootstrapperApplication.MessageBoxTitle,
                        JetDialogButtons.YesNo);

                    if (result == JetDialogResult.Yes)
                    {
                        return true;
                    }

                    break;
                case InstallationState.Failed:
                case InstallationState.Canceled:
                case InstallationState.UpToDate:
                case InstallationState.OneClickUnsupported:
                case InstallationState.ExcelNotInstalled:
                    // Already in terminal state; close.
                    return true;
                case InstallationState.Complete:
                    // Finishing a completed setup may start the application before the window
                    // closes.
                    LaunchPostSetup();
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Updates the UI to indicate that setup has failed.
        /// </summary>
        public void SetupFailed(bool excelNotInstalled = false)
        {
            InstallationProgressPage.IsPreviousVisible = false;
            // This state moves the wizard straight to the progress page regardless of the page
            // order.
            InstallationProgressPage.State = excelNotInstalled ? InstallationState.ExcelNotInstalled : InstallationState.Failed;
            CurrentPage = InstallationProgressPage;
        }

        /// <summary>
        /// Updates the UI with a new progress message.
        /// </summary>
        /// <param name="message"></param>
        public void UpdateInstallationProgressMessage(string message)
        {
            InstallationProgressPage.PackageProgressMessage = message;
        }

        /// <summary>
        /// Adds all components to be updated during setup the specified packages.
        /// </summary>
        /// <param name="packages">The complete list of packages available.</param>
        protected virtual void AddComponents(
            List<Package> packages,
            List<Package> adomdPrerequisites,
            Package dotnetcorePrerequisite,
            List<Package> sqlncliPrerequisites)
        {
            // An add-in package already Present on the machine is reused as-is, with no
            // prerequisites.
            var excelAddIn = packages.FirstOrDefault(p => p.Id.StartsWith("JetExcelAddIn")
                && p.State == PackageState.Present);

            if (excelAddIn != null)
            {
                Components.Add(new Component(excelAddIn.Id, "Jet Excel Add-In", new[] { excelAddIn }, null));
            }
            else if (TryCreateExcelAddInComponent(packages, adomdPrerequisites, out var component))
            {
                Components.Add(component);
            }
            else if (!(this is EnterpriseBootstrapperViewModel))
            {
                // The pages must exist before SetupFailed uses the progress page. This runs while
                // the constructor is still executing, before it calls CreatePages itself.
                CreatePages(false);
                SetupFailed(true);
            }
        }

        /// <summary>
        /// Creates the necessary pages containing information about the installation.
        /// </summary>
        /// <param name="allowModify">A value indicating whether to allow the user
        /// to change the launch action.</param>
        protected virtual void CreatePages(bool allowModify)
        {
            // The launch action is passed as a delegate so the page always reads the current
            // action, which can change on the launch-action page.
            InstallationProgressPage = new InstallationProgressViewModel(
                RelatedBundleOperation,
                () => LaunchAction,
                IsExcelAddinInstalling,
                Engine.StringVariables,
                IsJetFinancialsInstaller);

            InstallationProgressPage.IsNextVisible = false;
            LaunchActionPage = new LaunchActionsViewModel(allowModify);
            RunningApplicationsPage = new RunningApplicationsViewModel();
            RestartRequiredPage = new RestartRequiredViewModel();
        }

        /// <summary>
        /// Adds the remaining pages to <see cref="Pages"/>.
        /// </summary>
        protected virtual void AddPages()
        {
            Pages.Add(InstallationProgressPage);
        }

        /// <summary>
        /// Trys to move to the next page index.
        /// </summary>
        /// <param name="nextPageIndex">The next page index.</param>
        /// <returns>A value indicating whether the operation succeeded.</returns>
        protected virtual bool TryMoveNextPage(out int nextPageIndex)
        {
            // Computed before the checks. The caller uses it only when true is returned.
            nextPageIndex = Pages.IndexOf(CurrentPage) + 1;
            if (CurrentPage == RestartRequiredPage)
            {
                var result = JetMessageBox.Show(
                    BootstrapperResources.SkipRestartMessage,
                    JetBootstrapperApplication.View,
                    JetDialogIcon.Warning,
                    null,
                    null,
                    JetBootstrapperApplication.MessageBoxTitle,
                    JetDialogButtons.YesNo);

                // The next page is only reached if the user agrees to skip the restart.
                return result == JetDialogResult.Yes;
            }
            else if (CurrentPage == RunningApplicationsPage)
            {
                return true;
            }
            else if (CurrentPage == LaunchActionPage)
            {
                // The user's chosen action is captured here and used later by
                // ExecuteLaunchCommand.
                LaunchAction = LaunchActionPage.Action;
                return true;
            }

            // Any other page blocks forward movement unless a subclass overrides this method.
            return false;
        }

        /// <summary>
        /// Returns the index of the previous page to go to.
        /// </summary>
        /// <returns>The index of the previous page to show.</returns>
        protected virtual int PreviousPageIndex()
        {
            return Pages.IndexOf(CurrentPage) - 1;
        }

        /// <summary>
        /// Determines whether setup can launch.
        /// </summary>
        /// <returns></returns>
        protected virtual bool PreInstall()
        {
            var excelAddinComponent = Components.FirstOrDefault(c => c.Name.StartsWith("JetExcelAddIn"));
            if (excelAddinComponent == null && LaunchAction == LaunchAction.Install)
            {
                JetMessageBox.Show(
                    BootstrapperResources.ExcelNotInstalledMessage,
                    JetBootstrapperApplication.View,
                    JetDialogIcon.Error,
                    null,
                    null,
                    JetBootstrapperApplication.MessageBoxTitle,
                    JetDialogButtons.OK);

                SetupFailed();
                return false;
            }

            // Requesting the add-in Present is what drives its installation on Install and Modify.
            if (excelAddinComponent != null)
            {
                excelAddinComponent.RequestedState = RequestState.Present;
            }

            return true;
        }

        /// <summary>
        /// Runs the steps necessary after a package has been successfully updated.
        /// </summary>
        /// <param name="dispatcher">The dispatcher</param>
        /// <param name="packageId">The ID of the package that completed setup.</param>
        protected virtual void CompletePackageSetup(Dispatcher dispatcher, string packageId)
        {
        }

        /// <summary>
        /// Gets the string to display to the user to indicate what is being modified.
        /// </summary>
        /// <param name="action">The launch action.</param>
        /// <param name="packageId">The package ID.</param>
        /// <returns>The progress message.</returns>
        protected virtual string GetProgressMessage(LaunchAction action, string packageId)
        {
            // Only specific package Id prefixes get a message. Everything else returns an empty
            // string, which clears the text.
            switch (action)
            {
                case LaunchAction.Install:
                    if (packageId.StartsWith("JetExcelAddIn"))
                    {
                        return string.Format(BootstrapperResources.InstallingCaption, "Jet Excel Add-In");
                    }
                    else if (packageId.StartsWith("ADOMD.NET"))
                    {
                        return BootstrapperResources.InstallingAdomdPrerequisiteMessage;
                    }
                    else if (packageId.StartsWith("VstoRedist"))
                    {
                        return BootstrapperResources.InstallingVstoPrerequisiteMessage;
                    }
                    else if (packageId.StartsWith("SQLNCLI"))
                    {
                        return BootstrapperResources.InstallingSqlNativeClientPrerequisiteMessage;
                    }

                    break;
                case LaunchAction.Repair:
                    if (packageId.StartsWith("JetExcelAddIn"))
                    {
                        return string.Format(BootstrapperResources.RepairingCaption, "Jet Excel Add-In");
                    }

                    break;
                case LaunchAction.Uninstall:
                    if (packageId.StartsWith("JetExcelAddIn"))
                    {
                        return string.Format(BootstrapperResources.RemovingCaption, "Jet Excel Add-In");
                    }

                    break;
            }

            return string.Empty;
        }

        /// <summary>
        /// Raises the <see cref="ActionCompleted"/> event
        /// </summary>
        protected void OnActionCompleted()
        {
            ActionCompleted?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Adds the appropriate pages required for a one-click install of an upgrade.
        /// </summary>
        private void AddOneClickInstallPages()
        {
            // If the Excel add-in is installed, mark the wizard as up to date.
            if (Components.Any(c => c.Name.StartsWith("JetExcelAddIn") && c.State == PackageState.Present))
            {
                // The state is set, not returned, so the server-component check below can still
                // override it.
                InstallationProgressPage.State = InstallationState.UpToDate;
            }

            // Alert the user that One-Click Install is no longer a supported feature when
            // upgrading server components.
            string[] serverPackages = new[] { "PrinoRio", "JetWebPortal" };
            // A server upgrade wins over UpToDate because it is assigned last.
            if (Components.Any(c => serverPackages.Contains(c.Name) && c.IsUpgrade))
            {
                InstallationProgressPage.State = InstallationState.OneClickUnsupported;
            }

            Pages.Add(InstallationProgressPage);
        }

        /// <summary>
        /// Adds the appropriate pages required for a standard install/upgrade.
        /// </summary>
        private void AddStandardInstallPages()
        {
            // With anything already installed, the user picks an action first. A fresh machine
            // goes through AddPages instead.
            if (Components.Any(c => c.State == PackageState.Present))
            {
                if (LaunchAction == LaunchAction.Install || LaunchAction == LaunchAction.Modify)
                {
                    Pages.Add(LaunchActionPage);
                }

                Pages.Add(InstallationProgressPage);
            }
            else
            {
                AddPages();
            }
        }

        private bool TryCreateExcelAddInComponent(List<Package> packages, IEnumerable<Package> adomdPrerequisites, out Component component)
        {
            component = null;
            var componentName = "JetExcelAddIn";

            try
            {
                var excelExecutablePath = EnvironmentUtility.GetExecutableOfFileType(".xlsx");
                // The major version comes from the executable registered for ".xlsx". 14
                // corresponds to Excel 2010.
                var excelMajorVersion = FileVersionInfo.GetVersionInfo(excelExecutablePath).FileMajorPart;

                // Supported Excel versions are 2010, 2013, 2016, 2019.
                if (excelMajorVersion < 14)
                {
                    return false;
                }

                // Template Management Control (TMC10.dll) is x86-specific in 2019.
                // Force the installer to use x86 on all systems if Excel x86 installed.
                var excelBitness = (string)null;
                // The add-in's bitness must match Excel's. Any machine type other than I386 or
                // AMD64 rejects the component.
                if (WinApi.GetBinaryType(excelExecutablePath, out var excelBinaryType))
                {
                    switch (excelBinaryType)
                    {
                        case WinApi.BinaryType.IMAGE_FILE_MACHINE_I386:
                            excelBitness = "x86";
                            break;
                        case WinApi.BinaryType.IMAGE_FILE_MACHINE_AMD64:
                            excelBitness = "x64";
                            break;
                        default:
                            return false;
                    }
                }

                if (string.IsNullOrWhiteSpace(excelExecutablePath))
                {
                    return false;
                }

                // For example, a 32-bit Excel yields the component name "JetExcelAddIn_x86".
                componentName = componentName + "_" + excelBitness;
                var prerequisites = new List<Package>();
                prerequisites.AddRange(adomdPrerequisites);
                prerequisites.AddRange(packages.Where(p => p.Id.StartsWith("SQLNCLI_")).ToList());
                prerequisites.AddRange(packages.Where(p => p.Id.StartsWith("VstoRedist_")).ToList());
                component = new Component(componentName, "Jet Excel Add-In", packages, prerequisites);
                // The engine variable carries the chosen platform to the packages so the matching
                // add-in is installed.
                Engine.StringVariables["ExcelPlatform"] = excelBitness;
                return true;
            }
            catch
            {
                // Swallow any exception if Excel is not properly installed.
            }

            return false;
        }

        /// <summary>
        /// Begins setup.
        /// </summary>
        /// <param name="param">The param.</param>
        private void ExecuteLaunchCommand(object param)
        {
            InstallationProgressPage.IsPreviousVisible = false;
            InstallationProgressPage.State = InstallationState.InProgress;

            if (LaunchAction == LaunchAction.Install || LaunchAction == LaunchAction.Modify)
            {
                if (PreInstall())
                {
                    // Pooled SQL connections are dropped before the engine runs, so open pooled
                    // connections do not stay alive while setup runs.
                    SqlConnection.ClearAllPools();
                    Bundle.LaunchDelegate.Invoke(LaunchAction);
                }
            }
            else if (LaunchAction == LaunchAction.Uninstall)
            {
                // Uninstall requests every component Absent, whether or not it is installed.
                Components.ForEach(c => c.RequestedState = RequestState.Absent);
                Bundle.LaunchDelegate.Invoke(LaunchAction.Uninstall);
            }
            else if (LaunchAction == LaunchAction.Repair)
            {
                // Repair only touches installed components. Absent ones are left untouched.
                Components.ForEach(c => c.RequestedState =
                    c.State == PackageState.Present ? RequestState.Repair : RequestState.None);

                Bundle.LaunchDelegate.Invoke(LaunchAction.Repair);
            }
        }

        private void LaunchPostSetup()
        {
            var excelAddinComponent = Components.FirstOrDefault(c => c.Name.StartsWith("JetExcelAddIn"));
            // The application is started only when the add-in was requested Present and the user
            // ticked the run option.
            if (excelAddinComponent != null && excelAddinComponent.RequestedState == RequestState.Present && InstallationProgressPage.RunTelrirexApplication)
            {
                // The application is looked up under the 32-bit Program Files folder on every
                // system.
                var jetExe = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), JetProgramFolder, JetExecutable);

                var startInfo = new ProcessStartInfo(jetExe);

                Process.Start(startInfo);
            }
        }

        private void RetryRunningApplications(object param)
        {
            RunningApplicationsPage.UpdateRunningApplications();
            // The wizard advances only when nothing is still running. Otherwise the user stays on
            // the page to retry.
            if (!RunningApplicationsPage.HasRunningApplications)
            {
                // Remove the previous button since
                // it's not required after
                // we move forward.
                Pages[Pages.IndexOf(CurrentPage) + 1].IsPreviousVisible = false;

                // Moves to the next page.
                NextCommand.Execute(param);
            }
        }

        private bool IsExcelAddinInstalling()
        {
            var component = Components.FirstOrDefault(c => c.Name.StartsWith("JetExcelAddIn"));
            if (component != null)
            {
                // True only on a fresh install, not on repair or upgrade of an add-in that is
                // already present.
                return component.State == PackageState.Absent && component.RequestedState == RequestState.Present;
            }

            return false;
        }
    }
}
