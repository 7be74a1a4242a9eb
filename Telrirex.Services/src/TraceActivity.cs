/*
 * Wraps a logged activity for use in a using block: the constructor starts it in ServiceLogger,
 * and disposal stops it under the same name and flushes the logger.
 */
using System;

namespace Telrirex.Services
{
    internal class TraceActivity : IDisposable
    {
        /// <summary>
        /// Kept so disposal stops the activity under the name it was started with.
        /// </summary>
        string Name { get; set; }
        bool Disposed { get; set; }

        public TraceActivity(string activityName, string className = null, string methodName = null, string parameterFormatString = null, params object[] values)
        {
            Name = activityName;
            ServiceLogger.StartActivity(activityName, className, methodName, parameterFormatString, values);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls stop and flush only once.
            if (!Disposed)
            {
                if (disposing)
                {
                    ServiceLogger.StopActivity(Name);
                    ServiceLogger.Flush();
                }

                Disposed = true;
            }
        }
    }
}
