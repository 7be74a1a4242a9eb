/*
 * Hands AutoPilot commands to a tray process that runs per user, over named pipes.
 * StartTrayApplication launches the tray executable only if no process with that name is found in
 * the current user's session. It passes a new GUID as the argument and waits on an event with that
 * name. Run writes the command's ToString text and the showOptions flag to a pipe whose name adds
 * the domain and user name, but only for inputs whose extension contains "xls". Errors while
 * looking up processes are logged and count as "not running".
 */
using System;
using System.Linq;
using GartaDex;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using GartaDex.Networking;
using WinApi = GartaDex.WinApi;

namespace Telrirex.Framework
{
    internal static class BackgroundReportRunner
    {
        public const string TrayConnectionPipeName = "BELROTIA_TRAY_CONNECTION_PIPE";
        public const string TrayStatusPipeName = "BELROTIA_TRAY_STATUS_PIPE";

        private const string TrayProcessName = "Telrirex.TrayApplication";

        public static void StartTrayApplication()
        {
            if (IsProcessRunningForUser()) return;

            // The GUID names both the wait handle and the tray process argument; WaitOne ends on a
            // signal or after 10000 ms, and its result is ignored, so this returns either way.
            string pipeName = Guid.NewGuid().ToString();

            using (EventWaitHandle ewh = new EventWaitHandle(false, EventResetMode.AutoReset, pipeName))
            {
                Process.Start(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Telrirex.TrayApplication.exe"), pipeName);
                ewh.WaitOne(10000);
            }
        }

        public static void Run(AutoPilotCommand command, bool showOptions = false)
        {
            if (IsSupportedFileType(command))
            {
                // Adding the domain and user name keeps each user on their own pipe; the command
                // string is written before the bool, so the reader must read them in that order.
                using (var p = new PipeClient(TrayConnectionPipeName + Environment.UserDomainName + Environment.UserName, ".", null, 9999))
                {
                    p.Connect();

                    p.Write(command.ToString());
                    p.Write(showOptions);
                }
            }
        }

        public static bool IsSupportedFileType(AutoPilotCommand command)
        {
            return command != null && IsSupportedFileType(command.InputPath);
        }

        public static bool IsSupportedFileType(string path)
        {
            // This is a substring test on the lowercased extension, so ".xls", ".xlsx" and ".xlsm"
            // all pass; a null path gives an empty string and returns false.
            var extension = path == null ? string.Empty : Path.GetExtension(path).ToLowerInvariant();
            return extension.Contains("xls");
        }

        private static bool IsProcessRunningForUser()
        {
            Process[] processes = null;
            // IntPtr.Zero as the server handle makes WTSQuerySessionInformationW query the local
            // server.
            var session = IntPtr.Zero;
            string userName = Environment.UserName;

            TelrirexLogger.Instance.Log(() => "Looking for process name '" + TrayProcessName + "' for user '" + userName + "'.");

            try
            {
                processes = Process.GetProcessesByName(TrayProcessName);
                TelrirexLogger.Instance.Log(() => string.Format("Found {0} running processes with the name '{1}'.", processes?.Length ?? 0, TrayProcessName));
                foreach (Process process in processes)
                {
                    IntPtr readBuffer;
                    IntPtr bytesRead;

                    if (WinApi.WTSQuerySessionInformationW(session, process.SessionId, (int) WinApi.WTS_INFO_CLASS.WTSUserName, out readBuffer, out bytesRead))
                    {
                        string processUserName = Marshal.PtrToStringUni(readBuffer);
                        TelrirexLogger.Instance.Log(() => "Found process name '" + TrayProcessName + "' for user '" + processUserName + "'.");

                        // A process whose session user is blank or is a different user is skipped,
                        // so only a match for the current user returns true.
                        if (string.IsNullOrWhiteSpace(processUserName) || !processUserName.IsEquivalentTo(userName)) continue;
                       
                        return true;
                    }

                    // Reached only when the session query fails; the loop then moves on to the
                    // next process.
                    TelrirexLogger.Instance.Log(() => "Could not access Terminal Services Server.");
                }
            }
            catch (Exception e)
            {
                TelrirexLogger.Instance.Log(e);
            }
            finally
            {
                // Runs on every exit, including the early true return, so each Process found is
                // disposed.
                processes?.ForEach(p => p.Dispose());
            }

            TelrirexLogger.Instance.Log(() => "Process not found for user '" + userName + "' or returning false due to fallback condition.");
            return false;
        }
    }
}
