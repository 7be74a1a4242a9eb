/*
 * Drives the last wizard page: package and overall progress, the installation state, and the
 * options offered when setup finishes. State is the hub. Its setter sets progress to 100 on
 * Complete, re-announces every state-dependent property and rebuilds Header through UpdateHeader.
 * UpdateHeader chooses text from the state, the related bundle operation, the Financials flag and
 * the current launch action. The launch action and the Excel add-in flag are read through
 * delegates each time they are needed, so they reflect the caller's current values rather than a
 * copy taken at construction. A Downgrade related operation puts the page in OneClickUnsupported
 * from the start.
 */
using Telrirex.Setup.BootstrapperLibrary.Resources;

using System;
using System.Reflection;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class InstallationProgressViewModel : ConfigurationPageViewModelBase
    {
        #region Variables

        string myMessage;
        int myPackageProgress;
        int myOverallProgress;
        /// <summary>
        /// Raw flag; the WebComponentInstalled getter also requires the Complete state.
        /// </summary>
        bool myWebComponentInstalled;
        bool myRunTelrirexApplication;
        InstallationState myState;
        bool myAddDesktopShortcut;

        #endregion

        #region Properties

        public string PackageProgressMessage
        {
            get
            {
                return myMessage;
            }

            set
            {
                if (myMessage != value)
                {
                    myMessage = value;
                    OnPropertyChanged("PackageProgressMessage");
                    // OverallProgressMessage is derived from this message, so it is announced as
                    // well.
                    OnPropertyChanged("OverallProgressMessage");
                }
            }
        }

        public string OverallProgressMessage
        {
            get
            {
                // Any non-empty package message shows the one generic ApplyingMessage; an empty or
                // null one gives an empty string.
                if (!String.IsNullOrEmpty(PackageProgressMessage))
                    return BootstrapperResources.ApplyingMessage;
                return String.Empty;
            }
        }

        public int PackageProgress
        {
            get
            {
                return myPackageProgress;
            }

            set
            {
                if (myPackageProgress != value)
                {
                    myPackageProgress = value;
                    OnPropertyChanged("PackageProgress");
                }
            }
        }

        public int OverallProgress
        {
            get
            {
                return myOverallProgress;
            }

            set
            {
                if (myOverallProgress != value)
                {
                    myOverallProgress = value;
                    OnPropertyChanged("OverallProgress");
                }
            }
        }

        public bool InstallationInProgress
            => State == InstallationState.InProgress;

        /// <summary>
        /// True only for an Install or Modify action while still Pending and installing the Excel
        /// add-in. The delegate may be invoked twice per read.
        /// </summary>
        public bool ExcelInstallationPending
            => (GetLaunchAction.Invoke() == LaunchAction.Install || GetLaunchAction.Invoke() == LaunchAction.Modify) && State == InstallationState.Pending && InstallingExcelAddin.Invoke();

        /// <summary>
        /// Same action and add-in conditions as ExcelInstallationPending, but also requires the
        /// Financials installer flag and the Complete state.
        /// </summary>
        public bool TelrirexFinancialsInstallationComplete
            => IsTelrirexFinancialsInstaller && (GetLaunchAction.Invoke() == LaunchAction.Install || GetLaunchAction.Invoke() == LaunchAction.Modify) && State == InstallationState.Complete && InstallingExcelAddin.Invoke();

        public bool WebComponentInstalled
        {
            // For example, setting true while InProgress still reads false until State becomes
            // Complete.
            get { return myWebComponentInstalled && State == InstallationState.Complete; }
            set
            {
                // No equality check, so every assignment raises the notification.
                myWebComponentInstalled = value;
                OnPropertyChanged("WebComponentInstalled");
            }
        }

        public bool RunTelrirexApplication
        {
            get
            {
                return myRunTelrirexApplication;
            }

            set
            {
                if (myRunTelrirexApplication != value)
                {
                    myRunTelrirexApplication = value;
                    OnPropertyChanged("RunTelrirexApplication");
                }
            }
        }

        public InstallationState State
        {
            get
            {
                return myState;
            }

            set
            {
                // No equality check: assigning the same state again still re-announces everything
                // and rebuilds the header.
                myState = value;

                // Complete forces full progress whatever value was last reported.
                if (myState == InstallationState.Complete)
                    OverallProgress = 100;

                OnPropertyChanged("State");
                OnPropertyChanged("InstallationInProgress");
                OnPropertyChanged("ExcelInstallationPending");
                OnPropertyChanged("TelrirexFinancialsInstallationComplete");
                OnPropertyChanged("WebComponentInstalled");
                OnPropertyChanged("IsLaunchVisible");
                OnPropertyChanged("IsPreviousVisible");
                OnPropertyChanged("CancelCaption");
                // The header is rebuilt on every state change, using the delegate's current
                // action.
                UpdateHeader(GetLaunchAction.Invoke());
            }
        }

        public bool AddDesktopShortcut
        {
            get
            {
                return myAddDesktopShortcut;
            }
            set
            {
                if (myAddDesktopShortcut != value)
                {
                    myAddDesktopShortcut = value;
                    // Convert.ToString on a bool stores "True" or "False".
                    WriteVariable("InstallShortcut", Convert.ToString(value));
                    OnPropertyChanged("AddDesktopShortcut");
                }
            }
        }

        public override int PageOrder => 100;

        /// <summary>
        /// Supplied by the creator and invoked on every read, never cached.
        /// </summary>
        Func<LaunchAction> GetLaunchAction { get; }

        Func<bool> InstallingExcelAddin { get; }

        RelatedOperation RelatedBundleOperation { get; }

        #endregion

        public override bool IsNextEnabled
        {
            get
            {
                // This page never advances with Next; setup starts through the launch button.
                return false;
            }
        }

        public override bool IsLaunchVisible
        {
            get
            {
                // Launch is offered only before installation starts.
                return State == InstallationState.Pending;
            }
        }

        public override string LaunchCaption
        {
            get
            {
                // Reading the caption also rebuilds the header and raises its notification as a
                // side effect.
                var action = GetLaunchAction();
                UpdateHeader(action);
                return GetLaunchCaption(action);

            }
        }

        public override string CancelCaption
        {
            get
            {
                // These six states end the run, so the cancel button reads Finish. Pending,
                // InProgress and any other state keep the base Cancel caption.
                if (State == InstallationState.Complete
                    || State == InstallationState.Failed
                    || State == InstallationState.Canceled
                    || State == InstallationState.UpToDate
                    || State == InstallationState.OneClickUnsupported
                    || State == InstallationState.ExcelNotInstalled)
                    return BootstrapperResources.FinishCaption;

                return base.CancelCaption;
            }
        }

        bool IsTelrirexFinancialsInstaller { get; set; }

        /// <summary>
        /// Formatted once when the object is built, with fixed product names.
        /// </summary>
        public string AddShortcutCaption { get; } = String.Format(BootstrapperResources.AddDesktopShortcutCaptionV2, "Telrirex Reports");

        public string LaunchTelrirexCaption { get; } = String.Format(BootstrapperResources.LaunchJetCaptionV2, "Telrirex Reports");

        public string WebComponentSslArticleCaption { get; } = String.Format(BootstrapperResources.WebComponentSSLArticleCaptionV2, "Telrirex Hub");

        public string WebComponentsInstalledCaption { get; } = String.Format(BootstrapperResources.WebComponentSSLWarningMessage, Environment.NewLine);

        #region Constructor

        public InstallationProgressViewModel(RelatedOperation relatedOperation, Func<LaunchAction> getLaunchAction, Func<bool> installingExcelAddin, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine.Variables<string> engineVariables, bool isTelrirexFinancialsInstaller) : base(String.Empty, engineVariables)
        {
            // Both delegates must be assigned before State below, because the State setter calls
            // GetLaunchAction through UpdateHeader.
            GetLaunchAction = getLaunchAction;
            InstallingExcelAddin = installingExcelAddin;
            RelatedBundleOperation = relatedOperation;
            // Assigned through the setters: AddDesktopShortcut writes "True" to the
            // InstallShortcut variable here, while RunTelrirexApplication only notifies.
            RunTelrirexApplication = true;
            AddDesktopShortcut = true;
            IsTelrirexFinancialsInstaller = isTelrirexFinancialsInstaller;
            // Setting State here also builds the first header.
            State = RelatedBundleOperation == RelatedOperation.Downgrade ? InstallationState.OneClickUnsupported : InstallationState.Pending;
            IsRequiredFieldsTagVisible = false;
        }

        #endregion

        #region Functions

        void UpdateHeader(LaunchAction action)
        {
            // A downgrade shows the downgrade message regardless of state.
            if (RelatedBundleOperation == RelatedOperation.Downgrade)
                Header = new HeaderViewModel(String.Format(BootstrapperResources.DowngradeMessageV2, "Telrirex"));
            else
            {
                switch (State)
                {
                    case InstallationState.Pending:
                        // Tests the delegate's current action rather than the action argument.
                        if (IsTelrirexFinancialsInstaller && GetLaunchAction.Invoke() == LaunchAction.Install)
                        {
                            Header = new HeaderViewModel(String.Format(BootstrapperResources.WelcomeToJetFinancialsInstallerMessageV2, "Telrirex Reports Financials", "Excel Add-In"),
                                String.Format(BootstrapperResources.SetupReadyJetFinancialsMessageV2, Environment.NewLine, "Telrirex Reports"));
                        }
                        else
                        {
                            // For example, with a Repair action the message is formatted with
                            // RepairCaption.
                            Header = new HeaderViewModel(String.Format(BootstrapperResources.SetupReadyMessage, GetLaunchCaption(action)));
                        }
                        break;

                    case InstallationState.Complete:
                        if (IsTelrirexFinancialsInstaller && GetLaunchAction.Invoke() == LaunchAction.Install)
                        {
                            Header = new HeaderViewModel(String.Format(BootstrapperResources.SuccessfullyInstalledJetFinancialsMessageV2, "Telrirex Reports Financials", "Excel Add-In"),
                                String.Format(BootstrapperResources.BeginUsingJetFinancialsMessageV2, Environment.NewLine, "Telrirex", "Fast Financials"));
                        }
                        else if(GetLaunchAction.Invoke() == LaunchAction.Repair)
                        {
                            Header = new HeaderViewModel(String.Format(BootstrapperResources.PendingRestartAfterRepairMessage, Environment.NewLine));
                        }
                        else
                        {
                            // A plain install gets SetupCompleteMessage; Modify, Uninstall and any
                            // other action get SetupSucceededMessageV2.
                            var message = GetLaunchAction.Invoke() == LaunchAction.Install ? String.Format(BootstrapperResources.SetupCompleteMessage, Environment.NewLine) : BootstrapperResources.SetupSucceededMessageV2;
                            Header = new HeaderViewModel(message);
                        }
                        break;

                    case InstallationState.Failed:
                        Header = new HeaderViewModel(String.Format(BootstrapperResources.SetupFailedMessage, Environment.NewLine));
                        break;

                    case InstallationState.Canceled:
                        Header = new HeaderViewModel(String.Format(BootstrapperResources.SetupCanceledMessage, Environment.NewLine));
                        break;

                    case InstallationState.UpToDate:
                        Header = new HeaderViewModel(BootstrapperResources.InstallationUpToDateMessage);
                        break;

                    case InstallationState.OneClickUnsupported:
                        Header = new HeaderViewModel(String.Format(BootstrapperResources.DowngradeMessageV2, "Telrirex"));
                        break;

                    case InstallationState.ExcelNotInstalled:
                        Header = new HeaderViewModel(String.Format(BootstrapperResources.ExcelNotInstalledMessage, Environment.NewLine));
                        break;

                    // Covers InProgress and any state not listed above.
                    default:
                        Header = new HeaderViewModel(BootstrapperResources.InstallationInProgressMessage);
                        break;
                }
            }
            // Raised on every call, even when the text is unchanged.
            OnPropertyChanged("Header");
        }

        string GetLaunchCaption(LaunchAction action)
        {
            // Uninstall, Repair and Modify have their own captions; Install and any other action
            // fall back to the base Install caption.
            if (action == LaunchAction.Uninstall)
                return BootstrapperResources.RemoveCaption;
            if (action == LaunchAction.Repair)
                return BootstrapperResources.RepairCaption;
            if (action == LaunchAction.Modify)
                return BootstrapperResources.ModifyCaption;
            return base.LaunchCaption;
        }
        #endregion
    }
}
