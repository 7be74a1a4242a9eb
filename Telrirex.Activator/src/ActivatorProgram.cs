using TalbeTia.UI;
using TalbeTia.UI.Windows;
using Telrirex.Excel;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Telrirex.Activator
{
    /// <summary>
    /// Contains functionality necessary to enable or disable add-in.
    /// </summary>
    class ActivatorProgram
    {
        #region Input Argument Constants

        private const string VerboseArgument = "/V";
        private const string DirectoryArgument = "/D";
        private const string DeactivateArgument = "/U";
        private const string HelpArgument = "/?";
        private const string LoggingArgument = "/L";

        #endregion

        #region Properties

        /// <summary>
        /// Runs program logic.
        /// </summary>
        /// <param name="args">Argument input for enabling or disabling the add-in.</param>
        [STAThread]
        public static void Main(string[] args)
        {
            bool help = false;
            bool verbose = false;
            bool deactivate = false;

            // Logging is detected before the other arguments are parsed because the logger must be
            // initialised before the first Log call below. ParseArgs does not handle /L, so it is
            // ignored there like any unknown argument.
            if (EnableLogging(args))
            {
                JetLogger.Instance.Init(string.Empty, true, EnvironmentUtility.Build);
            }

            JetLogger.Instance.Log(() => $"Main");
            // Default add-in folder is the executable's folder. ParseArgs assigns it again and
            // only replaces it with a valid /D path.
            string directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            JetLogger.Instance.Log(() => $"Assembly location: {directory}.");

            try
            {
                ParseArgs(args, out verbose, out deactivate, out directory, out help);

                JetLogger.Instance.Log(() => $"Verbose: {verbose}.");
                JetLogger.Instance.Log(() => $"Deactivate: {deactivate}.");
                JetLogger.Instance.Log(() => $"Help: {help}.");

                // Precedence is help, then deactivate, then enable, whatever order the flags were
                // given in. With no flags the add-in is enabled from the default folder.
                if (help)
                {
                    DisplayHelp();
                }
                else if (deactivate)
                {
                    Disable(verbose);
                }
                else
                {
                    Enable(directory, verbose);
                }
            }
            catch (Exception ex)
            {
                // Whether the handler shows this error follows the verbose flag. If parsing itself
                // fails, verbose is still false.
                ErrorHandler.ShowNextError = verbose;
                ErrorHandler.Handle(ex);
            }
            finally
            {
                JetLogger.Instance.Close();
            }
        }

        /// <summary>
        /// Used to wait for creation of the progress form.
        /// </summary>
        private static EventWaitHandle WaitBeginProgress { get; set; }

        #endregion

        #region Private Methods

        /// <summary>
        /// Enables the add-in.
        /// </summary>
        /// <param name="directory">Directory where the add-in is located.</param>
        /// <param name="verbose">Flag indicating whether to display a progress form.</param>
        private static void Enable(string directory, bool verbose)
        {
            JetLogger.Instance.Log(() => $"Enable");
            ActivatorProgressForm progressForm = null;
            // Lets the finally block show the confirmation only when no exception was thrown. On
            // failure the wrapped exception still propagates to Main after the form is disposed.
            bool success = true;

            try
            {
                if (verbose)
                {
                    progressForm = CreateProgressForm(StringResources.EnablingMessage, verbose);
                }

                // Remove any disabled entries for the Jet add-in of the installed Excel version.
                // This condition happens when the user manually disables the Jet add-in within the Excel UI.
                // That condition prevents our add-in activation from enabling the add-in. Must remove that flag.
                ExcelUtility.RemoveDisabledJetAddIn(ExcelApplication.OfficeMajorVersion);
                JetAddInActivator.Activate(directory);
            }
            catch (Exception ex)
            {
                success = false;
                // Format arguments are a line break followed by the inner exception's message.
                throw new BelroTiaException(string.Format(StringResources.ActivationFailedMessage, Environment.NewLine, ex.Message), ex);
            }
            finally
            {
                if (verbose)
                {
                    if (success)
                    {
                        string message = string.Format(StringResources.ActivationSuccessfulMessage, Environment.UserName);
                        JetLogger.Instance.Log(() => message);

                        // Must hide progress form, otherwise message box will not display.
                        WaitBeginProgress.WaitOne();
                        IntPtr handle = (IntPtr)progressForm.Invoke(new Func<IntPtr>(() => { progressForm.Hide(); return progressForm.Handle; }));
                        JetMessageBoxNoHeader.Show(message, handle);
                    }

                    // Runs on success and on failure. It is guarded by verbose because the form is
                    // only created when verbose is set.
                    DisposeProgressForm(progressForm);
                }
            }
        }

        /// <summary>
        /// Disables the add-in.
        /// </summary>
        /// <param name="verbose">Flag indicating whether to display a progress form.</param>
        private static void Disable(bool verbose)
        {
            JetLogger.Instance.Log(() => $"Disable");
            ActivatorProgressForm progressForm = null;
            bool success = true;

            try
            {
                if (verbose)
                {
                    progressForm = CreateProgressForm(StringResources.DisablingMessage, verbose);
                }

                JetAddInActivator.Deactivate();
            }
            catch (Exception ex)
            {
                success = false;
                // Format arguments are a line break followed by the inner exception's message.
                throw new BelroTiaException(string.Format(StringResources.DeactivationFailedMessage, Environment.NewLine, ex.Message), ex);
            }
            finally
            {
                if (verbose)
                {
                    if (success)
                    {
                        string message = string.Format(StringResources.DeactivationSuccessfulMessage, Environment.UserName);
                        JetLogger.Instance.Log(() => message);

                        // Must hide progress form, otherwise message box will not display.
                        WaitBeginProgress.WaitOne();
                        IntPtr handle = (IntPtr)progressForm.Invoke(new Func<IntPtr>(() => { progressForm.Hide(); return progressForm.Handle; }));
                        JetMessageBoxNoHeader.Show(message, handle);
                    }

                    DisposeProgressForm(progressForm);
                }
            }
        }

        /// <summary>
        /// Creates and opens the progress form on its own thread.
        /// </summary>
        /// <param name="message">Message displayed to the user on the progress form.</param>
        /// <param name="verbose">Indicates whether verbose is enabled or not. If not verbose, then
        /// do not show any error messages.</param>
        private static ActivatorProgressForm CreateProgressForm(string message, bool verbose)
        {
            JetLogger.Instance.Log(() => $"CreateProgressForm");
            ActivatorProgressForm progressForm = new ActivatorProgressForm(message);
            // The handler is attached before the UI thread starts so the HandleCreated signal
            // cannot be missed.
            progressForm.HandleCreated += ActivatorProgressForm_HandleCreated;

            // Created before the thread starts because the handler sets it. Manual reset keeps it
            // signalled, so a later WaitOne returns even if the handle was created long before.
            WaitBeginProgress = new EventWaitHandle(false, EventResetMode.ManualReset);
            // The form runs its own message loop on a separate STA thread, so the marquee keeps
            // animating while the calling thread does the work. The form's handle is created on
            // that thread inside Application.Run.
            ThreadUtility.StartSTAThread(delegate
            {
                Application.EnableVisualStyles();
                Application.Run(progressForm);
            },
            delegate (Exception ex)
            {
                JetLogger.Instance.Log(ex);

                ErrorHandler.ShowNextError = verbose;
                ErrorHandler.Handle(ex);
            });

            // Returns without waiting, so the handle may not exist yet.
            return progressForm;
        }

        /// <summary>
        /// Disposes the form.
        /// </summary>
        /// <param name="progressForm">Form to dispose.</param>
        private static void DisposeProgressForm(ActivatorProgressForm progressForm)
        {
            JetLogger.Instance.Log(() => $"DisposeProgressForm");

            if (progressForm != null &&
                WaitBeginProgress != null)
            {
                // Wait for fully loaded form before banishing to eternity.
                JetLogger.Instance.Log(() => $"Waiting for creation of progress form...");
                WaitBeginProgress.WaitOne();

                JetLogger.Instance.Log(() => $"Dispose of the progress form.");
                // The handle belongs to the form's thread, so Dispose is marshalled there and
                // Invoke blocks until it finishes. Destroying the main form also ends that
                // thread's Application.Run.
                if (progressForm.InvokeRequired)
                {
                    progressForm.Invoke(new MethodInvoker(progressForm.Dispose));
                }
                else
                {
                    progressForm.Dispose();
                }

                Application.DoEvents();
            }
        }

        /// <summary>
        /// Parses the args.
        /// </summary>
        /// <param name="args">Command line arguments.</param>
        /// <param name="verbose">Will decorate UI with confirmation messages.</param>
        /// <param name="deactivate">Deactivate the add-in.</param>
        /// <param name="directory">Location of the add-in to register.</param>
        /// <param name="help">Flag indicating help should be displayed.</param>
        private static void ParseArgs(string[] args, out bool verbose, out bool deactivate, out string directory, out bool help)
        {
            verbose = false;
            deactivate = false;
            help = false;
            // This same default is kept when /D is missing, has no following value, or names a
            // folder that does not exist. No error is reported.
            directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Unknown arguments are ignored and repeated flags are harmless. With several valid /D
            // values, the last one wins.
            for (int i = 0; i < args.Length; i++)
            {
                if (IsArgument(args[i], HelpArgument))
                {
                    help = true;
                }
                else if (IsArgument(args[i], VerboseArgument))
                {
                    verbose = true;
                }
                else if (IsArgument(args[i], DeactivateArgument))
                {
                    deactivate = true;
                }
                else if (IsArgument(args[i], DirectoryArgument))
                {
                    // If an argument is given, override default. 
                    // Overridden arg stop at argument before last.
                    // Last argument must be the path argument.
                    if (i < args.Length - 1 && Directory.Exists(args[i + 1]))
                    {
                        directory = args[i + 1];
                    }
                }
            }
        }

        /// <summary>
        /// Checks to see if string argument matches.
        /// </summary>
        /// <param name="value">Value that is checked for argument equality.</param>
        /// <param name="argument">Valid argument constant.</param>
        /// <returns>True if equal, otherwise false.</returns>
        private static bool IsArgument(string value, string argument)
        {
            // Case-insensitive, so "/v" and "/V" both match. A null value compares unequal and
            // never matches.
            return string.Compare(value, argument, StringComparison.InvariantCultureIgnoreCase) == 0;
        }

        /// <summary>
        /// Displays help for console utility.
        /// </summary>
        private static void DisplayHelp()
        {
            // Example: a 9-character caption gives maxArgLength 9 and maxLength 9 + 2 + 2 = 13.
            // offsetArgument indents each flag by 2, offsetArgMax pads after a flag, and offsetMax
            // starts a continuation line indented by 13 spaces.
            const int offset = 2;
            int maxArgLength = StringResources.DirectoryCaption.Length;
            int maxLength = maxArgLength + offset + 2;

            string offsetArgument = GetOffsetString(offset);
            string offsetArgMax = GetOffsetString(maxArgLength);
            string offsetMax = Environment.NewLine + GetOffsetString(maxLength);

            // -1 attaches to the parent process's console. A Windows Forms executable has no
            // console of its own, so without this the help text would not reach the command
            // prompt.
            WinApi.AttachConsole(-1);
            // AttachConsole overrides the console cursor prompt anchor. Need to diaply enter character 
            // in order to refresh the carret anchor, otherwise data will be displayed on the same line, 
            // which is the intended behavior. Post Windows7/Office2010.
            // http://support.microsoft.com/default.aspx/kb/q99261/
            Console.WriteLine();
            Console.WriteLine(StringResources.BelroTiaActivatorTitleMessage, Assembly.GetExecutingAssembly().GetName().Version);
            Console.WriteLine(StringResources.BelroTiaCopyrightMessageV2, DateTime.Now.Year, "Contoso Ltd.");
            Console.WriteLine();
            Console.WriteLine(StringResources.JetActivatorDescriptionMessage);
            Console.WriteLine();
            // The placeholder order in the usage resource must match this array: folder flag,
            // folder caption, deactivate, verbose, logging.
            Console.WriteLine(StringResources.JetActivatorUsageMessage,
                new object[] { DirectoryArgument, StringResources.DirectoryCaption,
                    DeactivateArgument, VerboseArgument, LoggingArgument });
            Console.WriteLine();

            Console.WriteLine(StringResources.JetActivatorDirectoryFlagDescriptionMessage, offsetArgument, DirectoryArgument, offsetArgMax, offsetMax);
            Console.WriteLine(StringResources.JetActivatorDirectoryDescriptionMessage, offsetArgument, StringResources.DirectoryCaption, offsetMax);
            Console.WriteLine(StringResources.JetActivatorDeactivateDescriptionMessage, offsetArgument, DeactivateArgument, offsetArgMax);
            Console.WriteLine(StringResources.JetActivatorVerboseDescriptionMessage, offsetArgument, VerboseArgument, offsetArgMax);
            Console.WriteLine(StringResources.JetActivatorLoggingArgumentDescriptionMessage, offsetArgument, LoggingArgument, offsetArgMax);

            // Detaches from the parent's console once the help text is written.
            WinApi.FreeConsole();
        }

        /// <summary>
        /// Gets an offset string of spaces for formatting.
        /// </summary>
        /// <param name="length">Length of the spaces.</param>
        /// <returns>A string of space offsets.</returns>
        private static string GetOffsetString(int length)
        {
            // A length of zero returns an empty string.
            StringBuilder builder = new StringBuilder(length);
            for (int i = 0; i < length; i++)
            {
                builder.Append(' ');
            }

            return builder.ToString();
        }

        /// <summary>
        /// Determines whether to enable logging based on the input array of arguments.
        /// </summary>
        /// <param name="args">Array of input arguments.</param>
        /// <returns>Boolean value indicating whether logging is enabled or not.</returns>
        private static bool EnableLogging(IEnumerable<string> args) => args.Any(arg => !string.IsNullOrEmpty(arg) && IsArgument(arg, LoggingArgument));

        /// <summary>
        /// Action taken when the activator form handle is created.
        /// </summary>
        /// <param name="sender">Event publisher.</param>
        /// <param name="e">Event arguments.</param>
        private static void ActivatorProgressForm_HandleCreated(object sender, EventArgs e)
        {
            // Do not move this from here. The hard coded reference causes the method to not be called
            // and the wait process to block the current thread.
            WaitBeginProgress.Set();
        }

        #endregion
    }
}
