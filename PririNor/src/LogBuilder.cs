/*
 * Builds a per-thread XML log in memory. BeginLog sets the thread's level and root element and
 * pushes the root onto a stack of open containers. BeginMethod and BeginActivity append an element
 * to the innermost container and push it, while the Write methods append leaf elements there. Each
 * Begin call returns a handle whose Dispose pops the innermost container and stamps its end time,
 * so handles must be disposed in reverse order. Apart from WriteException, entries are recorded
 * only when a root exists and the level is at least their priority.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using System.Xml.Linq;
using GartaDex;



namespace PririNor
{
    /// <summary>
    /// Prevents obfuscation from removing methods and modifying class names
    /// </summary>
    [System.Reflection.Obfuscation(Exclude = true)]
    static class LogBuilder
    {
        /// <summary>
        /// Used for begin, end and timestamp attributes: month first, 12-hour clock, four
        /// fractional-second digits and an AM/PM designator.
        /// </summary>
        const string DateTimeFormat = "MM/dd/yyyy hh:mm:ss.ffff tt";
        const string ActivityLocalName = "Activity";
        const string MethodLocalName = "Method";
        const string ArgumentsLocalName = "Arguments";
        const string ArgumentLocalName = "Argument";
        const string MessageLocalName = "Message";
        const string ExceptionLocalName = "Exception";
        const string ExceptionMessageLocalName = "ExceptionMessage";
        const string StackTraceLocalName = "StackTrace";
        const string NimbusVersionAttribute = "nimbusVersion";
        const string OSVersionAttribute = "osVersion";
        const string BitnessAttribute = "bitness";
        const string NameAttribute = "name";
        const string ValueAttribute = "value";
        const string ClassAttribute = "class";
        const string MethodAttribute = "method";
        const string TimestampAttribute = "timestamp";
        const string KeyAttribute = "key";
        const string BeginAttribute = "begin";
        const string EndAttribute = "end";
        const string Bitness64Value = "64Bit";
        const string Bitness32Value = "32Bit";
        const string CultureAttribute = "culture";
        const string FunctionArgumentLocalName = "FunctionArgument";
        
        const string AddressAttribute = "address";
        
        const string AdditionalContextLocalName = "AdditionalContext";
        const string ContextLocalName = "Context";
        const string IsNimbusV2Attribute = "isNimbusV2";

        #region Fields

        /// <summary>
        /// Thread-static, so each thread builds its own log. A thread that never called BeginLog
        /// has a null root and records nothing.
        /// </summary>
        [ThreadStatic]
        private static XElement myLogRoot;

        /// <summary>
        /// Holds the enum's default value on each thread until BeginLog sets it.
        /// </summary>
        [ThreadStatic]
        private static LogLevel myLogLevel;
        #endregion

        #region Properties

        private static XElement LogRoot
        {
            get { return myLogRoot; }
            set { myLogRoot = value; }
        }

        private static LogLevel LogLevel
        {
            get { return myLogLevel; }
            set { myLogLevel = value; }
        }

        #endregion

        #region Log Building Methods

        /// <summary>
        /// Starts a new log and replaces any previous root on this thread. The root records the
        /// assembly version, OS version, current culture, bitness from IntPtr.Size and the
        /// isNimbusV2 flag. The returned handle should be disposed last.
        /// </summary>
        public static IDisposable BeginLog(LogLevel logLevel, bool isNimbusV2 = false)
        {
            LogLevel = logLevel;
            LogRoot = CreateAttributedElement("NimbusLog", NimbusVersionAttribute, Assembly.GetExecutingAssembly().GetName().Version.ToString(), OSVersionAttribute, Environment.OSVersion.ToString(), CultureAttribute, Thread.CurrentThread.CurrentCulture.Name, BitnessAttribute, IntPtr.Size == 8 ? Bitness64Value : Bitness32Value, IsNimbusV2Attribute, isNimbusV2.ToString());
            return new TimedElementStackManager(LogRoot);
        }

        /// <summary>
        /// Returns null when not logging, which a using block accepts. Arguments are read as name,
        /// value pairs, and a trailing name without a value gets an empty value. Example: ("id", 5,
        /// "mode") yields two Argument elements, the second with value "".
        /// </summary>
        public static IDisposable BeginMethod(LogLevel priority, string @class, string method, params object[] arguments)
        {
            if (LogRoot == null || LogLevel < priority)
                return null;

            XElement methodElement = CreateAttributedElement(MethodLocalName, ClassAttribute, @class.ExtractString(), MethodAttribute, method.ExtractString());

            XElement argumentsElement = new XElement(ArgumentsLocalName);

            for (int i = 0; i < arguments.Length; i += 2)
            {
                string name = arguments[i].ExtractString(),
                    value = null;

                if (i + 1 < arguments.Length)
                    value = arguments[i + 1].ExtractString();

                // Empty string rather than null, because SetAttributeValue with a null value would
                // leave the value attribute off.
                XElement argument = CreateAttributedElement(ArgumentLocalName, NameAttribute, name, ValueAttribute, value ?? string.Empty);
                argumentsElement.Add(argument);
            }

            methodElement.Add(argumentsElement);
            TimedElementStackManager.Current.Add(methodElement);
            return new TimedElementStackManager(methodElement);
        }

        public static IDisposable BeginActivity(LogLevel priority, string activity)
        {
            if (LogRoot == null || LogLevel < priority)
                return null;

            XElement activityElement = CreateAttributedElement(ActivityLocalName, NameAttribute, activity.ExtractString());
            TimedElementStackManager.Current.Add(activityElement);
            return new TimedElementStackManager(activityElement);
        }

        /// <summary>
        /// Echoes to the console only at the CrashAnalysis level. Console failures are swallowed so
        /// logging cannot break the caller.
        /// </summary>
        public static void WriteMessage(LogLevel priority, string message)
        {
            if (LogRoot != null && LogLevel >= priority)
            {
                XElement messageElement = CreateAttributedElement(MessageLocalName, TimestampAttribute, DateTime.Now.ToString(DateTimeFormat));
                messageElement.SetValue(message.ExtractString());
                TimedElementStackManager.Current.Add(messageElement);
                try
                {
                    if (LogLevel == LogLevel.CrashAnalysis)
                        Console.WriteLine(messageElement.ToString());
                }
                catch { }
            }
            
        }
        /// <summary>
        /// getValue is invoked only when the entry will be recorded, so its cost is skipped
        /// otherwise. Unlike WriteMessage, this echoes to the console at every level that records
        /// it.
        /// </summary>
        public static void WriteArgumentResolution(LogLevel priority, string address, Func<string> getValue)
        {
            if (LogRoot != null && LogLevel >= priority)
            {
                XElement messageElement = CreateAttributedElement(FunctionArgumentLocalName, AddressAttribute, address ?? string.Empty);
                messageElement.SetValue(getValue.Invoke());
                TimedElementStackManager.Current.Add(messageElement);
                try
                {
                    Console.WriteLine(messageElement.ToString());
                }
                catch { }
            }
        }

        /// <summary>
        /// Each pair becomes a Context element named by the first item, with the second item as
        /// text. An odd trailing item gets empty text.
        /// </summary>
        public static void WriteAdditionalContext(LogLevel priority, params object[] additionalContextKeyValuePairs)
        {
            if (LogRoot != null && LogLevel >= priority)
            {
                XElement messageElement = CreateAttributedElement(AdditionalContextLocalName);

                for (int i = 0; i < additionalContextKeyValuePairs.Length; i += 2)
                {
                    string context = additionalContextKeyValuePairs[i].ExtractString();
                    string activity = string.Empty;

                    if (i + 1 < additionalContextKeyValuePairs.Length)
                        activity = additionalContextKeyValuePairs[i + 1].ExtractString();

                    XElement contextElement = CreateAttributedElement(ContextLocalName, NameAttribute, context);
                    contextElement.SetValue(activity);
                    messageElement.Add(contextElement);
                }

                TimedElementStackManager.Current.Add(messageElement);
                try
                {
                    Console.WriteLine(messageElement.ToString());
                }
                catch { }
            }
        }

        /// <summary>
        /// Records whenever a root exists, whatever the level, and returns a new GUID that also
        /// appears in a follow-up message. With no root it returns Guid.Empty. The element is also
        /// written to standard error.
        /// </summary>
        public static Guid WriteException(Exception exception)
        {
            if (exception == null)
                throw new ArgumentNullException(nameof(exception));

            if (LogRoot == null)
                return Guid.Empty;

            Guid key = Guid.NewGuid();

            XElement exceptionElement = CreateAttributedElement(ExceptionLocalName, KeyAttribute, key.ToString(), TimestampAttribute, DateTime.Now.ToString(DateTimeFormat));
            XElement message = CreateValueElement(ExceptionMessageLocalName, exception.Message),
            stackTrace = CreateValueElement(StackTraceLocalName, exception.StackTrace);
            exceptionElement.Add(message);
            exceptionElement.Add(stackTrace);

            TimedElementStackManager.Current.Add(exceptionElement);
            // This message is added only if the thread's level is at least LogLevel.All.
            WriteMessage(LogLevel.All, string.Format("Logged exception with ID: {0}", key));

            try
            {
                Console.Error.WriteLine(exceptionElement.ToString());
            }
            catch { }

            return key;
        }

        public static string GetLog()
        {
            // Null when no log was started or it was cleared. DisableFormatting gives single-line
            // XML.
            return LogRoot?.ToString(SaveOptions.DisableFormatting);
        }

        public static void ClearLog()
        {
            // Only the root is dropped; the container stack is left unchanged.
            LogRoot = null;
        }

        #endregion

        #region XML Methods

        /// <summary>
        /// attributes alternate name and value and need an even length. Each pair sets one
        /// attribute, and a null value leaves that attribute unset.
        /// </summary>
        private static XElement CreateAttributedElement(string element, params string[] attributes)
        {
            XElement e = new XElement(element);
            if (attributes != null)
            {
                for (int i = 0; i < attributes.Length; i += 2)
                    e.SetAttributeValue(attributes[i], attributes[i + 1]);
            }

            return e;
        }

        private static XElement CreateValueElement(string element, object value)
        {
            XElement e = new XElement(element);
            e.SetValue(value.ExtractString());
            return e;
        }

        #endregion

        /// <summary>
        /// Tracks the open containers per thread. Constructing one stamps the begin time and pushes
        /// the element, and disposing pops whatever is on top.
        /// </summary>
        class TimedElementStackManager : IDisposable
        {
            [ThreadStatic]
            static Stack<XElement> myContainers;

            public static XElement Current
            {
                get { return Containers.Count == 0 ? null : Containers.Peek(); }
            }

            /// <summary>
            /// Created lazily because a [ThreadStatic] field initializer runs only once, so every
            /// other thread would otherwise see null.
            /// </summary>
            static Stack<XElement> Containers
            {
                get { return myContainers ?? (myContainers = new Stack<XElement>()); }
            }

            public TimedElementStackManager(XElement xelement)
            {
                xelement.SetAttributeValue(BeginAttribute, DateTime.Now.ToString(DateTimeFormat));
                Containers.Push(xelement);
                try
                {
                    if(LogBuilder.LogLevel == LogLevel.CrashAnalysis)
                        Console.WriteLine(xelement.ToString());
                }
                catch
                {

                }
            }

            /// <summary>
            /// Pops the top element, not necessarily this handle's own, so disposing out of order
            /// stamps the end time on the wrong element.
            /// </summary>
            public void Dispose()
            {
                Containers.Pop().SetAttributeValue(EndAttribute, DateTime.Now.ToString(DateTimeFormat));
            }
        }
    }
}
