/*
 * Keeps one process-wide logger that opens append-mode text files, registers each as a named
 * TraceListener, and writes timestamped, thread-tagged lines prefixed by the calling type and
 * method. Init opens a file and returns the generated name that later Log(logName, …) and
 * Close(logName) calls use. Only files opened with logAlways also join the global Trace listeners,
 * and Log(Func) and Log(Exception) write only through those. Writes lock on the singleton so that
 * lines from different threads don't interleave, and Close detaches listeners from Trace before
 * disposing them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using GartaDex;

namespace GartaDex
{
    public class JetLogger
    {
        #region Fields

        private const string DefaultLogFileName = "BelroTia Log {0}.txt";
        /// <summary>
        /// Uses dots instead of colons so the time can appear in a file name; BuildLogMessage also
        /// uses it for the timestamp at the start of each line.
        /// </summary>
        private const string DefaultLogFileTimeFormat = "yyyy-MM-dd HH.mm.ss.fff";

        private const string ErrorLoggingInitiated = "Error logging initiated.";

        private static JetLogger myJetLogger;

        /// <summary>
        /// GetQualifiedMethodName steps past frames from these types, so an async caller is
        /// reported by its own name.
        /// </summary>
        private static readonly HashSet<string> AsyncMethodBuilderClassNames = new HashSet<string>
        {
            "AsyncVoidMethodBuilder",
            "AsyncTaskMethodBuilder",
            "AsyncTaskMethodBuilder`1"
        };

        #endregion Fields

        #region Properties

        public static JetLogger Instance
        {
            get { return myJetLogger ?? (myJetLogger = new JetLogger()); }
        }

        public bool IsLogging
        {
            get { return Listeners.Count > 0; }
        }

        public string LogFilePath { get; private set; }

        /// <summary>
        /// Maps the GUID name returned by Init to its listener; every write by name and every Close
        /// goes through this map.
        /// </summary>
        private Dictionary<string, TraceListener> Listeners { get; set; }

        #endregion Properties

        #region Constructors

        private JetLogger()
        {
            Listeners = new Dictionary<string, TraceListener>();
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// fileName is a format string: {0} becomes the current time, a name without {0} is used as
        /// given, and a null or empty name falls back to the default pattern.
        /// </summary>
        public static string GetLogFilePath(string directory, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                fileName = DefaultLogFileName;

            string logFileName = string.Format(fileName, DateTime.Now.ToString(DefaultLogFileTimeFormat));
            return Path.Combine(directory, logFileName);
        }

        public string Init(string logFilePath, bool logAlways, string build = null, int? officeMajorVersion = null)
        {
            // An empty path means the user's Personal folder with a generated name; a path with no
            // extension is treated as a directory, created if needed, and given a generated name.
            if (string.IsNullOrEmpty(logFilePath))
                logFilePath = GetLogFilePath(Environment.GetFolderPath(Environment.SpecialFolder.Personal), string.Empty);
            else if (Path.HasExtension(logFilePath) == false)
            {
                if (Directory.Exists(logFilePath) == false)
                    Directory.CreateDirectory(logFilePath);
                logFilePath = GetLogFilePath(logFilePath, string.Empty);
            }

            FileStream fileStream;
            try
            {
                // Append keeps earlier content in an existing file, and FileShare.Read lets other
                // readers open the file while this writer holds it.
                fileStream = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
            }
            catch (IOException)
            {
                // If the file can't be opened, one retry is made on the name
                // FileUtility.GetUniqueFileName returns; a second failure propagates to the
                // caller.
                logFilePath = FileUtility.GetUniqueFileName(logFilePath);
                fileStream = new FileStream(logFilePath, FileMode.Append, FileAccess.Write, FileShare.Read);
            }

            if (logAlways)
                LogFilePath = logFilePath;

            var streamWriter = new StreamWriter(fileStream) { AutoFlush = true };

            var logName = Guid.NewGuid().ToString();
            var traceListener = new TextWriterTraceListener(streamWriter, logName);
            Listeners.Add(logName, traceListener);

            // Only listeners added here receive Trace.WriteLine output from Log(Func) and
            // Log(Exception); other files get only the lines written to them by name.
            if (logAlways)
                Trace.Listeners.Add(traceListener);

            Trace.AutoFlush = true;

            LogInitMessage(logName, build, officeMajorVersion);
            return logName;
        }

        public void Close()
        {
            foreach (TraceListener listener in Listeners.Values)
            {
                if (Trace.Listeners.Contains(listener))
                    Trace.Listeners.Remove(listener);

                listener.Close();
                listener.Dispose();
            }
            Listeners.Clear();
        }

        public void Close(string logName)
        {
            if (string.IsNullOrEmpty(logName))
                throw new ArgumentNullException("logName");

            if (Listeners.ContainsKey(logName))
            {
                var traceListener = Listeners[logName];

                if (Trace.Listeners.Contains(traceListener))
                    Trace.Listeners.Remove(traceListener);

                Listeners.Remove(logName);

                traceListener.Close();
                traceListener.Dispose();
            }
        }

        /// <summary>
        ///     Writes to the active log.
        /// </summary>
        /// <param name="getMessage">
        ///     A function that supplies the message to log.
        ///     <para />
        ///     Use this method for messages that are expensive to create.
        /// </param>
        public void Log(Func<object> getMessage = null)
        {
            // The Count check skips building the message when no file is open; the text then goes
            // through Trace.WriteLine, so only files opened with logAlways, plus any other Trace
            // listeners, receive it.
            if (Listeners.Count > 0)
            {
                var message = getMessage != null ? getMessage() : null;
                Log(Convert.ToString(message ?? string.Empty), GetQualifiedMethodName());
            }
        }

        /// <summary>
        ///     Writes to a specific log.
        /// </summary>
        /// <param name="logName">
        ///     The name of the log to write to.
        /// </param>
        /// <param name="message">
        ///     The message to log.
        /// </param>
        /// <param name="useCallerMethodName">
        ///     Set to true to use the containing method name when writing to the log.
        ///     <para />
        ///     A value of false will use the name of the method that called this.
        /// </param>
        public void Log(string logName, object message, bool useCallerMethodName)
        {
            if (Listeners.Count > 0 && Listeners.ContainsKey(logName))
            {
                var logMessage = message is string ? (string)message : Convert.ToString(message);
                // Two frames are skipped by default, which names the method that called this
                // overload; useCallerMethodName skips one more frame and names that method's
                // caller instead.
                var buildLogMessage = BuildLogMessage(logMessage, GetQualifiedMethodName(useCallerMethodName));
                // All writing overloads lock on the singleton, so writes from different threads
                // run one at a time.
                lock (Instance)
                {
                    Listeners[logName].WriteLine(buildLogMessage);
                    Listeners[logName].Flush();
                }
            }
        }

        public void Log(Exception exception, string logName)
        {
            if (Listeners.Count > 0)
                Log(exception.GetLogMessage(), methodName: GetQualifiedMethodName(), logName: logName);
        }

        public void Log(Exception exception)
        {
            if (Listeners.Count > 0)
                Log(ExceptionExtensions.GetLogMessage(exception), methodName: GetQualifiedMethodName());
        }

        /// <summary>
        ///     Executes the given action, trapping any exception and logging it.
        /// </summary>
        /// <param name="action">
        ///     The action to execute.
        /// </param>
        public void SafeCallAndLog(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                // The exception is swallowed after it is logged, so the caller carries on as if
                // the action had succeeded.
                Log(exception);
            }
        }

        private void Log(string message, string methodName)
        {
            var logMessage = BuildLogMessage(message ?? string.Empty, methodName);
            lock (Instance)
            {
                Trace.WriteLine(logMessage);
            }
        }

        private void Log(string message, string methodName, string logName)
        {
            if (Listeners.ContainsKey(logName))
            {
                var logMessage = BuildLogMessage(message, methodName);
                lock (Instance)
                {
                    Listeners[logName].WriteLine(logMessage);
                    Listeners[logName].Flush();
                }
            }
        }

        private void LogInitMessage(string logName, string build, int? officeMajorVersion)
        {
            // An empty method name omits the "Type.Method: " prefix in BuildLogMessage, so header
            // lines carry only the timestamp and the thread.
            Log(ErrorLoggingInitiated, string.Empty, logName);

            if (string.IsNullOrEmpty(build))
                build = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            var bitness = IntPtr.Size == 8 ? "64-bit" : "32-bit";

            Log("Jet Build:  " + build, string.Empty, logName);
            Log("Bitness:  " + bitness, string.Empty, logName);

            if (officeMajorVersion != null)
                Log(string.Format("Excel Version:  {0}", officeMajorVersion), string.Empty, logName);
            Log(string.Format("OS Version:  {0}", Environment.OSVersion), string.Empty, logName);

            Log("OS Culture:  " + Thread.CurrentThread.CurrentCulture.DisplayName, string.Empty, logName);
            Log("OS UI Culture:  " + Thread.CurrentThread.CurrentUICulture.DisplayName, string.Empty, logName);
        }

        /// <summary>
        /// Produces "time ThreadN Type.Method: message"; for example, a call from Foo.Bar on thread
        /// 7 gives the timestamp, then "Thread7 Foo.Bar: " and the text.
        /// </summary>
        private string BuildLogMessage(string message, string methodName)
        {
            var sb = new StringBuilder();

            sb.Append(DateTime.Now.ToString(DefaultLogFileTimeFormat));
            sb.Append(" ");
            sb.Append(string.Format("Thread{0} ", Thread.CurrentThread.ManagedThreadId));

            if (string.IsNullOrEmpty(methodName) == false)
            {
                sb.Append(methodName);
                sb.Append(": ");
            }

            sb.Append(message);

            return sb.ToString();
        }

        private string GetQualifiedMethodName(bool useCallerMethodName = false)
        {
            var @namespace = string.Empty;
            var methodName = string.Empty;

            try
            {
                // Frame 0 is this method and frame 1 is the public Log overload, so skipping 2
                // frames lands on the code that called Log, and skipping 3 lands one caller
                // higher.
                var stackTrace = new StackTrace(useCallerMethodName == false ? 2 : 3);

                var index = 0;

                // Steps upward while the frame's type name contains "<" (compiler-generated
                // closures and state machines) or is an async builder, and stops at the first
                // ordinary type or at the last frame.
                do
                {
                    var reflectedType = stackTrace.GetFrame(index).GetMethod();
                    methodName = reflectedType.Name;
                    // Despite the variable name, this holds the type's simple name, not a
                    // namespace.
                    @namespace = reflectedType.ReflectedType.Name;
                    index++;
                }
                while (index < stackTrace.FrameCount && (@namespace.Contains("<") || AsyncMethodBuilderClassNames.Contains(@namespace)));
            }
            catch
            {}
            return @namespace + "." + methodName;
        }

        #endregion Methods
    }
}
