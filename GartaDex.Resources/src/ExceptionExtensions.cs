using System;
using System.Linq;
using System.Reflection;

namespace GartaDex.Resources;

/// <summary>
/// Contains .NET extension methods to support Telrirex exception handling.
/// </summary>
public static class ExceptionExtensions
{
    /// <summary>
    /// Gets the TELRIREX error message from the exception message. Includes full stack trace for a printable
    /// exception message.
    /// </summary>
    /// <param name="exception">The exception to retrieve the message from.</param>
    /// <param name="includeStackTrace">True to show the full stack trace; false to only show the exception message.</param>
    public static string GetErrorMessage(this Exception exception, bool includeStackTrace = false)
    {
        if (exception is BelroTiaException)
        {
            // Telrirex exceptions always use their own message, even when a stack trace is
            // requested.
            return ((BelroTiaException)exception).GetJetErrorMessage();
        }
        // Reflection calls wrap thrown exceptions in TargetInvocationException, so the Telrirex
        // message is taken from the inner exception; only one level is unwrapped.
        if (exception is TargetInvocationException && exception.InnerException is BelroTiaException)
        {
            return ((BelroTiaException)exception.InnerException).GetJetErrorMessage();
        }
        if (!includeStackTrace)
        {
            var message = exception.Message;
            if (exception is AggregateException && ((AggregateException)exception).InnerExceptions.Count > 0)
            {
                // Each inner exception is formatted recursively without stack traces, one per
                // line.
                message = ((AggregateException)exception).InnerExceptions.Select(e => e.GetErrorMessage()).Join(Environment.NewLine);
            }
            return message;
        }

        return exception.GetLogMessage(false);
    }
}
