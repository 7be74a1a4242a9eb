using System;

namespace SelviZa.Stelvio.Logging.Abstractions
{
    /// <summary>
    /// Used to write log events to logging implementations.
    /// </summary>
    public interface ILogger : IDisposable
    {
        /// <summary>
        /// The level below which logging will not take place.
        /// This level can be adjusted to enable or suppress logging
        /// in different parts of the application.
        /// </summary>
        LogEventLevel MinimumLevel { get; set; }

        /// <summary>
        /// Records an exception at the default severity level with a related message using a message template with properties.
        /// </summary>
        /// <param name="exception">An exception to be logged.</param>
        /// <param name="messageTemplate">A message template describing an event or error.</param>
        /// <param name="propertyValues">Property values for substitution into the message template.</param>
        void Exception(Exception exception, string messageTemplate, params object[] propertyValues);

        /// <summary>
        /// Returns an ILogger instance with the specified context value.
        /// </summary>
        /// <param name="context">The context, typically a fully qualified type name.</param>
        /// <returns>A new ILogger instance with the specified log context.</returns>
        ILogger ForContext(string context);

        /// <summary>
        /// Pushes a new property into the context.
        /// </summary>
        /// <param name="name">The property name.</param>
        /// <param name="value">The property value.</param>
        /// <param name="destructureObjects">True if any arbitrarily complex object is to be logged with its properties hierarchically recorded.
        ///                                  If false, ToString() will be called on the object and the result recorded.</param>
        /// <returns>An IDisposable object that pops the property from the context when disposed.</returns>
        IDisposable PushProperty(string name, object value, bool destructureObjects = true);

        /// <summary>
        /// Indicates whether or not an event with the specified severity level would be written to the log.
        /// </summary>
        /// <param name="level">A severity level.</param>
        /// <returns>True if an event with this severity level would be logged. Otherwise, false.</returns>
        bool IsEnabledForLevel(LogEventLevel level);

        /// <summary>
        /// Records an event at the specified severity level using a message template with properties.
        /// </summary>
        /// <param name="level">The severity level of this event.</param>
        /// <param name="messageTemplate">The message template contained in this event.</param>
        /// <param name="propertyValues">Property values for substitution into the message template.</param>
        void Write(LogEventLevel level, string messageTemplate, params object[] propertyValues);
    }
}
