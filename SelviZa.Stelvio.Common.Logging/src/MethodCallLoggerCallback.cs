/*
 * Times and logs intercepted method calls in the Unity interception pipeline. Before starts a
 * Stopwatch and returns it as the call state. After or Exception gets that same object back, stops
 * it and reports the elapsed milliseconds. Entry and exit lines are written only when the log is
 * enabled for Information and the method name is not a property accessor. Exceptions are logged
 * whatever the level. Entry and exception entries carry the call's arguments by parameter name and
 * a snapshot of the target's public properties.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using SelviZa.Stelvio.Common.Logging.Interceptors;
using SelviZa.Stelvio.Logging.Abstractions;
using SelviZa.Stelvio.Logging.Extensions;
using Unity.Interception.PolicyInjection.Pipeline;

namespace SelviZa.Stelvio.Common.Logging
{
    public class MethodCallLoggerCallback : IMethodCallInterceptorCallback
    {
        private readonly IEnvironmentContextLogProvider _environment;

        private readonly ILog _log;

        public MethodCallLoggerCallback(ILog log, IEnvironmentContextLogProvider environment)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _environment = environment ?? throw new ArgumentNullException(nameof(environment));
        }

        public void After(IMethodInvocation input, object state, object result)
        {
            // State must be the Stopwatch returned by Before; any other object makes this cast
            // throw.
            var timer = (Stopwatch)state;
            timer.Stop();

            if (IsDetailedLoggingEnabled() && !IsPropertyMethod(input.MethodBase.Name))
            {
                LogMethodExit(input, result, timer.ElapsedMilliseconds);
            }
        }

        public void Exception(IMethodInvocation input, object state, Exception exception)
        {
            var timer = (Stopwatch)state;
            timer.Stop();

            // This runs before the level check, so exceptions are recorded even when Information
            // is disabled; the exit line that follows has no return value.
            LogMethodException(input, exception);

            if (IsDetailedLoggingEnabled() && !IsPropertyMethod(input.MethodBase.Name))
            {
                LogMethodExit(input, null, timer.ElapsedMilliseconds);
            }
        }

        public object Before(IMethodInvocation input)
        {
            if (IsDetailedLoggingEnabled() && !IsPropertyMethod(input.MethodBase.Name))
            {
                LogMethodEntry(input);
            }

            // pre-process, track elapsed time
            var timer = new Stopwatch();
            // The timer starts after the entry line is written, so the duration leaves out
            // building that message and reading properties.
            timer.Start();

            // Pass the timer as the "optional state".
            return timer;
        }

        private static Dictionary<string, object> GetParameters(IMethodInvocation input)
        {
            var parmList = new Dictionary<string, object>();

            for (var i = 0; i < input.Arguments.Count; i++)
            {
                // Keys are the declared parameter names and values are the arguments as passed, so
                // a call Save(5) on a parameter named id yields { id = 5 }.
                parmList.Add(input.Arguments.GetParameterInfo(i).Name, input.Arguments[i]);
            }

            return parmList;
        }

        private static bool IsPropertyMethod(string name)
        {
            // The match is by name prefix only, so any method named like get_X or set_X is treated
            // as an accessor and gets no entry or exit line.
            return (name.StartsWith("get_") || name.StartsWith("set_"));
        }

        private Dictionary<string, object> GetProperties(IMethodInvocation input)
        {
            var propertyList = new Dictionary<string, object>();

            // Only public instance properties are read; indexed properties and properties whose
            // getter throws are left out of the log.
            foreach (PropertyInfo property in input.Target.GetType().GetProperties())
            {
                if (property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                object value;
                try
                {
                    value = property.GetValue(input.Target);
                }
                catch (Exception)
                {
                    continue;
                }

                propertyList.Add(property.Name, value);
            }

            return propertyList;
        }

        private bool IsClassHasProperties(IMethodInvocation input)
        {
            // This counts every public property, indexers included, so a class whose only property
            // is an indexer still gets a properties slot holding an empty dictionary.
            return input.Target.GetType().GetProperties().Length > 0;
        }

        private bool IsDetailedLoggingEnabled()
        {
            // Entry and exit lines are written at Information, so this one check gates both.
            return _log.IsEnabledForLevel(LogEventLevel.Information);
        }

        private bool IsMethodHasParameters(IMethodInvocation input)
        {
            return input.Arguments.Count > 0;
        }

        private void LogMethodEntry(IMethodInvocation input)
        {
            var className = input.Target.GetType().Name;
            var methodName = input.MethodBase.Name + "()";
            
            var logEvent = "ENTRY";
            // The :l format writes strings without quotes. Placeholders bind by position, so
            // values must be added in the same order the template grows. For Save on OrderService
            // the fixed part reads ENTRY: OrderService.Save().
            var messageTemplate = "{eventName:l}: {className:l}.{methodName:l}";
            var parameters = new List<object>
            {
                logEvent,
                className,
                methodName
            };

            // Build param string to display in log
            if (IsMethodHasParameters(input))
            {
                var parmList = GetParameters(input);
                messageTemplate += " {parameters}";
                parameters.Add(parmList);
            }

            // Build property string to display in log
            if (IsClassHasProperties(input))
            {
                var propertyList = GetProperties(input);
                messageTemplate += " {properties}";
                parameters.Add(propertyList);
            }
            
            _log.Event(LogEventLevel.Information, messageTemplate, parameters.ToArray());
        }

        private void LogMethodException(IMethodInvocation input, Exception exception)
        {
            // Build param string to display in log
            var parmList = IsMethodHasParameters(input) ? GetParameters(input) : null;

            // Build property string to display in log
            var propertyList = IsClassHasProperties(input) ? GetProperties(input) : null;
            
            // The environment context is fetched from the provider afresh for each exception.
            _log.LogException(exception, input.Target.GetType().Name, input.MethodBase.Name + "()", parmList, propertyList, _environment.GetEnvironmentContext(_log));
        }

        private void LogMethodExit(IMethodInvocation input, object result, long duration)
        {
            var className = input.Target.GetType().Name;
            var methodName = input.MethodBase.Name + "()";
            
            var logEvent = "EXIT";
            var messageTemplate = "{eventName:l}: {className:l}.{methodName:l} Duration (ms): {duration}";
            var parameters = new List<object>
            {
                logEvent,
                className,
                methodName,
                duration
            };

            // Add the return value to the log
            if (result != null)
            {
                var returnValue = result;
                messageTemplate += " Return: {returnValue}";
                parameters.Add(returnValue);
            }
            
            _log.Event(LogEventLevel.Information, messageTemplate, parameters.ToArray());
        }
    }
}
