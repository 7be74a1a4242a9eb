/*
 * Runs one AutoPilot command from the command line. It rebuilds the process arguments into one
 * string, parses that into an AutoPilotCommand, runs AutoPilot with it and reports the outcome.
 * Two kinds of log are used: the global JetLogger log, opened only when the settings enable it,
 * and per-command logs whose names sit on the LogNames stack and receive every Log call. When the
 * command runs in the background, the result status is also sent over a per-user named pipe. On
 * exit Main closes the logger and disposes the Outlook connection if one was made.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Pipes;
using System.Text;
using System.Windows;

using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Networking;
using GartaDex.Resources;

namespace Telrirex.AutoPilot {
    internal class AutoPilotProgram {
        private const string LogFileName = "AutoPilot Log {0}.txt";

        /// <summary>
        /// Names of the open per-command logs. It stays null until Main creates it, and both Log
        /// overloads write nothing while it is null.
        /// </summary>
        private static Stack<string> LogNames { get; set; }

        [STAThread]
        public static void Main(string[] args) {
            try {
                if (JetSettings.Instance.LoggingEnabled) {
                    InitJetLog();
                }

                LogNames = new Stack<string>();
                // Environment.CommandLine is split again and its first token, the program path, is
                // dropped before the rest goes to Run.
                Run(AutoPilotCommand.SplitCommandLine(Environment.CommandLine).Skip(1).ToArray());
            }
            finally {
                // Initialized is checked instead of reading Instance, because reading Instance
                // would create an OutlookMail and so connect to and log on to Outlook.
                if (OutlookMail.Initialized) OutlookMail.Instance.Dispose();
                JetLogger.Instance.Close();
            }
        }

        public static void Run(string[] args) {
            JetLogger.Instance.Log();

            string         argumentString = BuildArgumentString(args);
            JetLogger.Instance.Log( () => $"Argument string: {argumentString}" );

            var            autoPilot      = new AutoPilot();
            var            logEnabled     = false;
            var            logInitialized = false;
            AutoPilotCommand command       = null;

            try {
                command = new AutoPilotCommand(argumentString);
                // A per-command log is opened when the command asks for logging or runs in debug
                // mode.
                logEnabled = command.LoggingEnabled || command.Debug;
                if (logEnabled) logInitialized = InitAutoPilotLog(command);

                autoPilot.Run(command);
                // Status is written only when AutoPilot set a ResultStatus; otherwise nothing is
                // reported.
                if (autoPilot.ResultStatus.HasValue) WriteStatus(command, autoPilot.ResultStatus.Value, autoPilot.Exception);
            }
            catch (Exception ex) {
                AutoPilotProgram.Log(ex);
                // command is still null if the AutoPilotCommand constructor threw; WriteStatus
                // accepts null and then skips the pipe.
                WriteStatus(command, AutoPilotMessageType.Error, ex);
            }
            finally {
                // Pops only when this run pushed a name; after a failed InitAutoPilotLog the push
                // was already undone, and Pop on an empty stack would throw.
                if (logEnabled && logInitialized) JetLogger.Instance.Close(LogNames.Pop());
            }
        }

        /// <summary>
        /// Writes to every per-command log on the stack, not to the global log.
        /// </summary>
        public static void Log(string message)
        {
            if (LogNames != null) {
                foreach (var name in LogNames) {
                    JetLogger.Instance.Log(name, message, true);
                }
            }
        }

        public static void Log(Exception ex) {
            if (LogNames != null)
                foreach (var name in LogNames)
                    JetLogger.Instance.Log(ex, name);
        }

        /// <summary>
        /// A failure to open the global log is swallowed, so the run continues without it.
        /// </summary>
        private static void InitJetLog() {
            try {
                JetLogger.Instance.Init(
                               JetSettings.Instance.LogFilePath,
                               true,
                               EnvironmentUtility.Build);
            } catch {
            }
        }

        /// <summary>
        /// Returns true only when a log was opened and its name pushed; Run relies on that to
        /// decide whether it must pop and close it.
        /// </summary>
        private static bool InitAutoPilotLog(AutoPilotCommand command) {
            JetLogger.Instance.Log();

            string newLogName = null;

            try {
                var filePath = GetLogFilePath(command.LogFilePath);
                newLogName = JetLogger.Instance.Init(
                    filePath, 
                    false,
                    EnvironmentUtility.Build);
                LogNames.Push(newLogName);
                Log(string.Format(StringResources.AutoPilotCommandLineMessage, command));
                return true;
            } catch (Exception ex) {
                // Undoes a partial setup: the name is removed only if it is still on top, then the
                // log it opened is closed.
                if (newLogName != null) {
                    if (LogNames.Peek() == newLogName) LogNames.Pop();
                    JetLogger.Instance.Close(newLogName);
                }

                // The failure is shown to the user only in debug mode; otherwise the run goes on
                // without the per-command log.
                if (command.Debug) {
                    ShowInitLogFailed(ex);
                }

                return false;
            }
        }

        /// <summary>
        /// Kept out of InitAutoPilotLog so that its window type is loaded only when it is shown.
        /// </summary>
        private static void ShowInitLogFailed(Exception ex) {
            JetMessageBoxNoHeader.Show(string.Format(StringResources.InitLogFileFailedMessage, Environment.NewLine, ex.Message));
        }

        /// <summary>
        /// An empty path means the Documents folder. A path without an extension, e.g. C:\Logs, is
        /// treated as a directory, while one with an extension, e.g. C:\Logs\run.txt, is used as
        /// the file itself.
        /// </summary>
        private static string GetLogFilePath(string filePath) {
            JetLogger.Instance.Log(() => "Log file path: " + filePath);

            if (string.IsNullOrEmpty(filePath)) {
                var docsDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                filePath = JetLogger.GetLogFilePath(docsDir, LogFileName);
            } else if (!Path.HasExtension(filePath)) {
                filePath = JetLogger.GetLogFilePath(filePath, LogFileName);
            }

            var directoryPath = Path.GetDirectoryName(filePath);
            // The directory is created when missing, so opening the log file does not fail on it.
            if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);
            return filePath;
        }

        private static string BuildArgumentString(string[] args) {
            JetLogger.Instance.Log();

            var builder = new StringBuilder();
            // Empty arguments are dropped until one matching /RUNINBACKGROUND appears; from then
            // on every argument is kept, empty ones too. For ["/X", "", "/RUNINBACKGROUND", ""],
            // /X and /RUNINBACKGROUND are kept, then the last "" is passed through Quote.
            bool logArgumentFound = true;

            foreach (var arg in args) {
                if (!logArgumentFound || !string.IsNullOrEmpty(arg)) {
                    if (arg.IsEquivalentTo("/RUNINBACKGROUND")) logArgumentFound = false;

                    var argToAppend = arg;
                    // Switches starting with / are appended unchanged; any other value is passed
                    // through Quote first.
                    if (!argToAppend.StartsWith("/")) argToAppend = arg.Quote();

                    builder.Append(argToAppend);
                    builder.Append(' ');
                }
            }

            // Trim drops the space added after the last argument.
            return builder.ToString().Trim();
        }

        /// <summary>
        /// An exception goes to both the global log and the per-command logs; a plain status goes
        /// only to the per-command logs.
        /// </summary>
        private static void WriteStatus(AutoPilotCommand command, AutoPilotMessageType statusType, Exception ex = null) {
            if (ex != null) {
                JetLogger.Instance.Log(ex);
                Log(ex);
            } else {
                Log(string.Format("Command: '{0}', StatusType: '{1}'", (command?.ToString() ?? string.Empty), statusType));
            }

            if (command != null && command.RunInBackground) {
                try {
                    // The pipe name ends with the user's domain and user name, so each user has a
                    // separate pipe. The message is the command Id, the status as an int and, only
                    // when an exception exists, its serialized form.
                    using (var client = new PipeClient("BELROTIA_TRAY_STATUS_PIPE" + Environment.UserDomainName + Environment.UserName, ".", new[] { typeof(ExceptionInfo) }, 9999)) {
                        client.Connect();
                        client.Write(command.Id);
                        client.Write((int)statusType);
                        if (ex != null) client.Write(ex.Serialize());
                    }
                } catch (Exception pipeException) {
                    // Pipe failures are logged and not rethrown, so reporting cannot turn a
                    // finished run into an error.
                    Log(pipeException);
                }
            }
        }
    }
}
