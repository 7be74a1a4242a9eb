using System;

namespace SelviZa.Stelvio.Logging.Abstractions.Extensions
{
    /// <summary>
    /// Extension methods for the ILog interface to more easily set the context.
    /// </summary>
    public static class LogExtensions
    {
        /// <summary>
        /// Sets the log context to the fully qualified name of T and returns the resulting ILog instance.
        /// </summary>
        /// <typeparam name="T">The type whose name will be used as the context.</typeparam>
        /// <param name="logger">The logger</param>
        /// <returns>A new ILog instance whose context is T.</returns>
        public static ILog ForContext<T>(this ILog logger)
        {
            // An extension method can be invoked on a null reference, so this check fails early
            // with a clear argument error.
            if (logger == null)
            {
                throw new ArgumentNullException("logger");
            }
            // Gives the namespace-qualified name, e.g. ForContext<LogExtensions>() yields
            // "SelviZa.Stelvio.Logging.Abstractions.Extensions.LogExtensions".
            return logger.ForContext(typeof(T).FullName);
        }
    }
}
