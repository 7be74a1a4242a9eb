/*
 * Implements ILog over two loggers: activity records go to one, and events and exceptions go to
 * the other. Every write tags the message with a _type property (A, E or X) by appending named
 * placeholders to the template and matching values to the argument array. Activity records also
 * carry the activity tag and a userId built from the machine and user names. Context, minimum
 * level, property scopes and level checks act only on the event logger.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelviZa.Stelvio.Logging.Abstractions;

namespace SelviZa.Stelvio.Logging
{
    public sealed class Log : ILog
    {
        private readonly ILogger _activityLogger;
        private readonly ILogger _eventLogger;

        public Log(ILogger eventLogger, ILogger activityLogger)
        {
            _eventLogger = eventLogger ?? throw new ArgumentNullException(nameof(eventLogger), "Parameter may not be null");
            _activityLogger = activityLogger ?? throw new ArgumentNullException(nameof(activityLogger), "Parameter may not be null");
        }
        
        public void Activity(string activityTag, string messageTemplate, params object[] propertyValues)
        {
            var additionalProperties = new Dictionary<string, string>
            {
                {"_type", "A"},
                {"userId", GetEncryptedUserId()},
                {"activity", activityTag}
            };

            var (messageTemplateFinal, propertyValuesFinal) = EnrichMessageWithProperties(additionalProperties, messageTemplate, propertyValues);

            // Activities are always written at Information, whatever the event logger's level
            // settings.
            _activityLogger.Write(LogEventLevel.Information, messageTemplateFinal, propertyValuesFinal);
        }

        public void Activity(string activityTag)
        {
            // With a null template and null values, the message is only the added placeholders:
            // '{_type} {userId} {activity}'.
            Activity(activityTag, null, null);
        }

        public void Event(LogEventLevel level, string message)
        {
            // The null argument binds as the params array itself, so propertyValues is null in the
            // overload below.
            Event(level, message, null);
        }

        public void Event(LogEventLevel level, string messageTemplate, 
            params object[] propertyValues)
        {   
            var additionalProperties = new Dictionary<string, string>
            {
                {"_type", "E"}
            };

            var (messageTemplateFinal, propertyValuesFinal) = EnrichMessageWithProperties(additionalProperties, messageTemplate, propertyValues);

            _eventLogger.Write(level, messageTemplateFinal, propertyValuesFinal);
        }
        
        public void Exception(Exception exception, string message)
        {
            Exception(exception, message, null);
        }
        
        public void Exception(Exception exception, string messageTemplate, params object[] propertyValues)
        {
            var additionalProperties = new Dictionary<string, string>
            {
                {"_type", "X"}
            };

            var (messageTemplateFinal, propertyValuesFinal) = EnrichMessageWithProperties(additionalProperties, messageTemplate, propertyValues);

            // Exceptions use the event logger, tagged X, not the activity logger.
            _eventLogger.Exception(exception, messageTemplateFinal, propertyValuesFinal);
        }
        
        public IDisposable PushProperty(string name, object value, bool destructureObjects = true)
        {
            return _eventLogger.PushProperty(name, value, destructureObjects);
        }

        public bool IsEnabledForLevel(LogEventLevel level)
        {
            return _eventLogger.IsEnabledForLevel(level);
        }
        
        /// <summary>
        /// Both loggers must implement IDisposable, or the casts throw. A copy made by ForContext
        /// shares the activity logger with its parent, so disposing the copy also disposes that
        /// logger.
        /// </summary>
        public void Dispose()
        {
            ((IDisposable) _eventLogger).Dispose();
            ((IDisposable) _activityLogger).Dispose();
        }
        
        /// <summary>
        /// Static and shared by every Log instance; raised with a null sender.
        /// LogContext.OnLogException has the matching handler signature.
        /// </summary>
        public static event EventHandler<UnhandledExceptionEventArgs> UnhandledException;

        public static void RaiseUnhandledException(UnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(null, e);
        }

        public ILog ForContext(string context)
        {
            // The copy wraps a contextual event logger but keeps the same activity logger, so
            // activity records do not get this context.
            return new Log(_eventLogger.ForContext(context), _activityLogger);
        }

        public LogEventLevel LogLevel
        {
            get => _eventLogger.MinimumLevel;

            set => _eventLogger.MinimumLevel = value;
        }

        /// <summary>
        /// Appends one '{key}' placeholder per new pair and places the values after the existing
        /// ones, because Serilog binds positional values to placeholders in order of appearance.
        /// For example, 'Saved {Count}' with [5] and {_type: E} becomes 'Saved {Count} {_type}'
        /// with [5, "E"].
        /// </summary>
        private static (string, object[]) EnrichMessageWithProperties(
            Dictionary<string, string> newPropertyPairs,
            string existingMessageTemplate = null,
            object[] existingPropertyValues = null)
        {
            var messageTemplateContent = new StringBuilder();

            if (!string.IsNullOrEmpty(existingMessageTemplate)) messageTemplateContent.Append(existingMessageTemplate);

            var newPropertyCount = newPropertyPairs.Count;
            var propertyValueContent = existingPropertyValues == null
                ? new object[newPropertyCount]
                : new object[existingPropertyValues.Length + newPropertyCount];
            var i = 0;
            // After the copy, i equals the number of existing values, so new values start right
            // after them.
            if (existingPropertyValues != null)
                for (var e = 0; e < existingPropertyValues.Length; e++)
                {
                    propertyValueContent[e] = existingPropertyValues[e];
                    i++;
                }

            foreach (var pair in newPropertyPairs)
            {
                var propertyBrace = '{' + pair.Key + '}';

                // A space is added only when there is already text, so an empty template does not
                // begin with a space.
                if (messageTemplateContent.Length.Equals(0))
                    messageTemplateContent.Append(propertyBrace);
                else
                    messageTemplateContent.Append(' ' + propertyBrace);

                propertyValueContent[i++] = pair.Value;
            }

            return (messageTemplateContent.ToString(), propertyValueContent);
        }

        private string GetEncryptedUserId()
        {
            // The machine, domain and user names are joined with no separator before being passed
            // to GenerateDbPassword.
            var environmentVariables = $"{Environment.MachineName}{Environment.UserDomainName}{Environment.UserName}";

            return Core.Security.Encryption.GenerateDbPassword(environmentVariables);
        }
    }
}
