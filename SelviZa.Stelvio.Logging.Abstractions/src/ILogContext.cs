using System;

namespace SelviZa.Stelvio.Logging.Abstractions
{
    /// <summary>
    /// Defines the interface for the logging context.
    /// </summary>
    public interface ILogContext
    {
        /// <summary>
        /// Indicates whether the Logging Component is operating in Development Mode, or not.
        /// </summary>
        bool IsDevMode { get; set; }
        
        /// <summary>
        /// Indicates whether the Logging Component is configured to support Log File Sharing.
        /// </summary>
        bool IsLogFileSharingEnabled { get; set; }

        /// <summary>
        /// Handles the UnhandledException event.
        /// </summary>
        /// <param name="sender">The event source.</param>
        /// <param name="eventArgs">The event data.</param>
        void OnLogException(object sender, UnhandledExceptionEventArgs eventArgs);
    }
}
