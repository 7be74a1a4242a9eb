using GartaDex;
using PririNor;
using PririNor.Application;
using PririNor.Models;
using Telrirex.Framework;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Telrirex.TrayApplication.ViewModels
{
    /// <summary>
    /// One queued report run: the AutoPilot command that runs it in its own process, its status,
    /// the report options read from the workbook and the error it ended with.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class ReportRunViewModel : ViewModelBase
    {
        private Exception myExceptionInfo;

        public ReportRunViewModel(AutoPilotCommand command, bool keepInputFile)
        {
            Command = command ?? throw new ArgumentNullException(nameof(command));
            Name = Path.GetFileName(command.InputPath);
            State = new ReportRunState();
            Options = new ObservableCollection<ReportOptionViewModel>();
            LoadOptions();
        }

        public event EventHandler<ReportRunActionEventArgs> ReportRunActionRequested;

        public AutoPilotCommand Command { get; }

        public string Name { get; }

        public ReportRunState State { get; }

        public ObservableCollection<ReportOptionViewModel> Options { get; }

        public NimbusApplicationArgs NimbusApplicationArgs { get; private set; }

        /// <summary>
        /// Set only for a workbook that holds a report model; the options window converts and
        /// looks up option values through it.
        /// </summary>
        public NimbusApplication NimbusApplication { get; private set; }

        public Exception ExceptionInfo
        {
            get { return myExceptionInfo; }
            set
            {
                myExceptionInfo = value;
                OnPropertyChanged();
            }
        }

        private Process Process { get; set; }

        /// <summary>
        /// Starts AutoPilot for the command in the background; it reports the outcome on the tray's
        /// status pipe under the command's Id. Option values the user changed go as parameters.
        /// </summary>
        public void Start()
        {
            JetLogger.Instance.Log(() => "Starting report: " + Command.InputPath);

            if (string.IsNullOrEmpty(Command.Id))
            {
                Command.Id = Guid.NewGuid().ToString();
            }

            Command.RunInBackground = true;
            var changed = Options.Where(o => o.HasValueChanged).ToArray();
            if (changed.Length > 0)
            {
                Command.Parameters = new ParameterPairCollection(changed.Select(o => new KeyValuePair<string, string>(o.Title, o.Value)).ToArray());
            }

            ExceptionInfo = null;
            UpdateStatus(ReportRunStatus.Running);
            Process = Process.Start(AutoPilotCommand.AutoPilotPath, Command.ToString());
        }

        /// <summary>
        /// A run that is stopped by the user has its AutoPilot process ended.
        /// </summary>
        public void Stop(ReportRunStatus status, Exception exception = null)
        {
            if (status == ReportRunStatus.Stopped)
            {
                try
                {
                    if (Process != null && !Process.HasExited)
                    {
                        Process.Kill();
                    }
                }
                catch (Exception ex)
                {
                    JetLogger.Instance.Log(ex);
                }
            }

            Process?.Dispose();
            Process = null;
            ExceptionInfo = exception;
            UpdateStatus(status);
        }

        public void UpdateStatus(ReportRunStatus status)
        {
            State.Status = status;
        }

        private void LoadOptions()
        {
            try
            {
                if (!File.Exists(Command.InputPath))
                {
                    return;
                }

                var workbook = File.ReadAllBytes(Command.InputPath);
                using (var stream = new MemoryStream(workbook))
                {
                    if (!OpenXmlUtility.TryGetReportFromWorkbook(stream, out string xml, nameof(ReportModel)))
                    {
                        return;
                    }

                    var report = ReportModel.Deserialize(xml);
                    report.ReportOptions.ForEach(o => Options.Add(new ReportOptionViewModel(o)));
                    NimbusApplicationArgs = new NimbusApplicationArgs(CultureInfo.CurrentCulture.LCID, null, null, JetDataSourceSettings.DataSources.Select(d => d.ToSettings()).ToArray(), workbook, Guid.NewGuid(),
                                                                      report.ReportOptions.Select(o => o.Id).ToArray(), null, 0, Program.SessionId, false, Guid.Empty);
                    NimbusApplication = new NimbusApplication(NimbusApplicationArgs);
                }
            }
            catch (Exception ex)
            {
                // A workbook that cannot be read runs without options; AutoPilot reports the error.
                JetLogger.Instance.Log(ex);
            }
        }
    }

    /// <summary>
    /// The run's status, bound by the tray window's lists.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = true)]
    internal class ReportRunState : ViewModelBase
    {
        private ReportRunStatus myStatus;

        public ReportRunStatus Status
        {
            get { return myStatus; }
            set
            {
                if (myStatus != value)
                {
                    myStatus = value;
                    OnPropertyChanged();
                }
            }
        }
    }
}
