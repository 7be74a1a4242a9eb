/*
 * Sends diagnostic output through one lazily created TraceSource, which passes only errors until
 * AddListener attaches an XML trace file and opens the switch to all levels; RemoveListener
 * reverses both. LogException traces an exception and each inner exception as errors. It also
 * copies them to the Windows event log when verbose logging is on and the event source is
 * registered. StartActivity and StopActivity bracket work with correlation activity IDs and keep
 * outer IDs on a stack, so nested calls must be paired to restore them in last-in, first-out
 * order.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

#endregion

namespace Telrirex.Services
{
  /****************************************************
  *  See http://msdn.microsoft.com/en-us/library/ms733025.aspx for more information.
  *  
  *  to view logs: 
  *  C:\Users\[username]\AppData\Roaming\Telrirex Services
  *    \Users\[username]\AppData\Roaming\Telrirex Services
  *    
  ***************************************************/
  internal static class ServiceLogger
  {
    #region Constant Fields

    /// <summary>
    /// RemoveListener finds the file listener by this name.
    /// </summary>
    private const string ListenerName = "PrinoRioTraceListener";
    private const string SourceName = "Telrirex.Services";
    private const string TransferName = "transfer";

    #endregion

    #region Fields

    private static TraceSource mySource;
    /// <summary>
    /// Holds the activity IDs that were current when nested activities started.
    /// </summary>
    private static Stack<Guid> myPreviousActivityIds;

    #endregion

    #region Properties

    /// <summary>
    /// Controls only event-log writes; trace output is unaffected.
    /// </summary>
    public static bool VerboseLoggingEnabled { get; set; }

    private static TraceSource Source
    {
      // Starting at Error means entries from AddLogEntry and the activity records are filtered out
      // until AddListener raises the level.
      get { return mySource ?? (mySource = new TraceSource(SourceName, SourceLevels.Error)); }
    }

    private static Stack<Guid> PreviousActivityIds
    {
      get { return myPreviousActivityIds ?? (myPreviousActivityIds = new Stack<Guid>()); }
    }

    private static string LogFilePath { get; set; }

    #endregion

    #region Methods

    /// <summary>
    /// Recurses down the inner-exception chain, outermost first. An exception with one inner
    /// exception gives two error traces and two event-log entries with the same class and method
    /// label. A null exception returns without flushing.
    /// </summary>
    public static void LogException(Exception ex, string className = "", string methodName = "")
    {
      if (ex == null)
      {
        return;
      }

      // For example, message "Timeout" with class Worker and method Run gives "An error has
      // occurred: 'Timeout'. Method:  Worker.Run."
      var message = string.Format(
        "An error has occurred: '{0}'. {1}.",
        ex.Message,
        GetMethodNameString(className, methodName));

      Source.TraceEvent(TraceEventType.Error, 0, message);
      WriteToEventLog(message, EventLogEntryType.Error);

      if (ex.InnerException != null)
      {
        LogException(ex.InnerException, className, methodName);
      }

      Flush();
    }

    public static void WriteToEventLog(
      string message,
      EventLogEntryType entryType = EventLogEntryType.Information)
    {
      if (VerboseLoggingEnabled && EventLog.SourceExists("Telrirex Services"))
      {
        EventLog.WriteEntry("Telrirex Services", message, entryType);
      }
    }

    public static void AddLogEntry(string className, string methodName, string message, params object[] values)
    {
      // With no values, the message is used as-is, so braces such as "{x}" pass through unchanged
      // instead of being read as placeholders.
      string messageToLog = values.Length > 0 ? string.Format(message, values) : message;
      try
      {
        Source.TraceInformation(string.Format("'{0}'. {1}", messageToLog, GetMethodNameString(className, methodName)));
      }
      catch
      {
        string parametersLogString = string.Format(
          ", Message: {0}, Values: {1}",
          message,
          string.Join(",", values));
        string s = string.Format(
                     "Failed to log entry: ClassName: {0}, MethodName: {1}",
                     className,
                     methodName) + parametersLogString;
        Source.TraceEvent(TraceEventType.Error, 0, s);
      }
    }

    public static void LogEnterMethod(
      string className,
      string methodName,
      string parameterFormatString = null,
      params object[] values)
    {
      // A blank format string logs "Enter method" and ignores any values.
      if (string.IsNullOrWhiteSpace(parameterFormatString))
      {
        AddLogEntry(className, methodName, "Enter method");
        return;
      }

      // For example, "id={0}" with 5 logs "id=5".
      string params2Log = string.Format(parameterFormatString, values);
      AddLogEntry(className, methodName, params2Log);
    }

    public static void Flush()
    {
      Source.Flush();
    }


    public static void StartActivity(
      string activityName,
      string className = null,
      string methodName = null,
      string parameterFormatString = null,
      params object[] values)
    {
      Guid newActivityId = Guid.NewGuid();
      // Guid.Empty means no activity is current, so nothing is pushed. Starting A and then B
      // pushes only A. Stopping B restores A, and stopping A leaves A as the current ID because
      // the stack is empty.
      if (Trace.CorrelationManager.ActivityId != Guid.Empty)
      {
        PreviousActivityIds.Push(Trace.CorrelationManager.ActivityId);
      }

      // The transfer record is written under the outgoing ID and names the incoming one, which
      // links the two activities in the trace.
      Source.TraceTransfer(0, TransferName, newActivityId);

      Trace.CorrelationManager.ActivityId = newActivityId;
      Source.TraceEvent(TraceEventType.Start, 0, activityName);
      if (className != null || methodName != null)
      {
        LogEnterMethod(className, methodName, parameterFormatString, values);
      }
    }

    public static void StopActivity(string activityName)
    {
      Source.TraceEvent(TraceEventType.Stop, 0, activityName);

      if (PreviousActivityIds.Count > 0)
      {
        Guid oldActivityId = PreviousActivityIds.Pop();
        Source.TraceTransfer(0, TransferName, oldActivityId);

        Trace.CorrelationManager.ActivityId = oldActivityId;
      }
    }

    public static void AddListener()
    {
      // The timestamp gives each call its own file, and the time parts use hyphens because colons
      // are not allowed in Windows file names.
      string logfileName = $"Telrirex Service Tier Log {DateTime.Now.ToString("yyyy-MM-dd H-mm-ss")}.svclog";
      LogFilePath = Path.Combine(
        Path.Combine(
          Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
          "Telrirex Services"),
        logfileName);

      var listener = new XmlWriterTraceListener(LogFilePath, ListenerName)
      {
        TraceOutputOptions = TraceOptions.DateTime | TraceOptions.ProcessId
      };

      Source.Listeners.Add(listener);
      // All levels let information, start, stop and transfer records reach the file.
      Source.Switch.Level = SourceLevels.All;
    }

    public static void RemoveListener()
    {
      // Only the first match is removed. Calling AddListener twice adds two listeners with this
      // name, so removing both needs two calls.
      TraceListener listener =
        Source.Listeners.Cast<TraceListener>().Where(tl => tl.Name == ListenerName).FirstOrDefault();
      if (listener == null)
      {
        return;
      }

      // Disposing after the flush closes the file. If no listener was found, the level is left
      // unchanged.
      Source.Switch.Level = SourceLevels.Error;
      Source.Listeners.Remove(listener);
      listener.Flush();
      listener.Dispose();
    }

    /// <summary>
    /// Both names blank gives an empty string, and a blank class gives "Method:  Run". A null or
    /// empty method gives "Class:  Worker". Otherwise the result is "Method:  Worker.Run"; a
    /// whitespace-only method name still takes this last form.
    /// </summary>
    private static string GetMethodNameString(string className, string methodName)
    {
      if (string.IsNullOrWhiteSpace(className) && string.IsNullOrWhiteSpace(methodName))
      {
        return string.Empty;
      }

      if (string.IsNullOrWhiteSpace(className))
      {
        return string.Format("Method:  {0}", methodName);
      }

      if (string.IsNullOrEmpty(methodName))
      {
        return string.Format("Class:  {0}", className);
      }

      return string.Format("Method:  {0}.{1}", className, methodName);
    }

    #endregion
  }
}
