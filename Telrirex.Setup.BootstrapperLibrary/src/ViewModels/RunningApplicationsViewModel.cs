/*
 * Lists the known programs that are running and must be closed before setup continues. Names are
 * looked up by process name and counted, and the page offers Retry instead of Next so the user can
 * rescan with UpdateRunningApplications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

using Telrirex.Setup.BootstrapperLibrary.Resources;
using GartaDex;

namespace Telrirex.Setup.BootstrapperLibrary.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class RunningApplicationsViewModel : PageViewModelBase
    {
        /// <summary>
        /// Process names are given without ".exe", as Process.GetProcessesByName expects.
        /// </summary>
        const string TelrirexDashboardBuilderProcess = "Telrirex.DashboardBuilder";
        const string TelrirexConfigurationConsoleProcess = "Telrirex.Configuration.Console";
        const string TelrirexProfessionalReportQueueProcess = "Telrirex.TrayApplication";
        const string MicrosoftExcelProcess = "EXCEL";

        #region Variables

        /// <summary>
        /// Built lazily; maps process name to the caption shown to the user.
        /// </summary>
        Dictionary<string, string> myApplications;
        ObservableCollection<string> myRunningApplications;

        #endregion

        #region Properties

        public bool HasRunningApplications
        {
            get
            {
                return RunningApplications.Any();
            }
        }

        public ObservableCollection<string> RunningApplications
        {
            get
            {
                if (myRunningApplications == null)
                    myRunningApplications = new ObservableCollection<string>();
                return myRunningApplications;
            }
        }

        public override bool IsNextEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Next is always hidden and Retry always shown, whatever the setters are given.
        /// </summary>
        public override bool IsNextVisible
        {
            get
            {
                return false;
            }
        }

        public override bool IsRetryVisible
        {
            get
            {
                return true;
            }
        }

        Dictionary<string, string> Applications
        {
            get
            {
                if (myApplications == null)
                {
                    myApplications = new Dictionary<string, string>
                    {
                        {TelrirexConfigurationConsoleProcess, "Telrirex Administration Console"},
                        {TelrirexDashboardBuilderProcess, "Telrirex Dashboard Builder"},
                        {MicrosoftExcelProcess, BootstrapperResources.MicrosoftExcelCaption},
                        {TelrirexProfessionalReportQueueProcess, "Telrirex Reports Queue"}
                    };
                }
                return myApplications;
            }
        }

        #endregion

        #region Constructor

        public RunningApplicationsViewModel()
            : base(BootstrapperResources.CloseRunningApplicationsMessage)
        {
            this.IsRequiredFieldsTagVisible = false;
            // Scanned once at construction; later scans need UpdateRunningApplications.
            RunningApplications.AddRange(GetRunningApplications());
        }

        #endregion

        #region Functions

        public void UpdateRunningApplications()
        {
            // Clears and refills the same collection, so bindings receive change notifications
            // instead of a new instance.
            RunningApplications.Clear();
            RunningApplications.AddRange(GetRunningApplications());
        }

        /// <summary>
        /// Returns one caption per watched program that has at least one counted process, with the
        /// count appended when there are several, e.g. three matching processes give "Telrirex
        /// Dashboard Builder (3)".
        /// </summary>
        IEnumerable<string> GetRunningApplications()
        {
            var runningApplications = new List<string>();
            foreach (var key in Applications.Keys)
            {
                // Searches by name on the local machine; no match gives an empty array.
                var processes = Process.GetProcessesByName(key);
                int runningCount = 0;
                foreach (var process in processes)
                {
                    try
                    {
                        // Processes running at BelowNormal priority are not counted.
                        if (process.PriorityClass != ProcessPriorityClass.BelowNormal)
                            runningCount++;
                    }
                    catch (Win32Exception)
                    {
                        // A process whose priority cannot be read with a Win32Exception is still
                        // counted; any other exception leaves it uncounted.
                        runningCount++;
                    }
                    catch (Exception)
                    {
                    }
                }

                // One process adds the bare caption, and zero adds nothing.
                if (runningCount == 1)
                    runningApplications.Add(Applications[key]);
                else if (runningCount > 1)
                    runningApplications.Add(String.Format("{0} ({1})", Applications[key], runningCount));
            }
            return runningApplications;
        }

        #endregion
    }
}
