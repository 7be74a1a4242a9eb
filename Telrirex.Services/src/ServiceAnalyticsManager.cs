/*
 * Provides the per-thread analytics logger used by the service tier. Instance lazily creates one
 * object for each thread, and its two methods pass calls to the base class.
 */
using Telrirex.Analytics;
using Telrirex.Analytics.Models;
using GartaDex.Identity;
using System;

namespace Telrirex.Services
{
    internal class ServiceAnalyticsManager : AnalyticsManagerBase
    {
        private const string EngineName = "Service Tier";

        /// <summary>
        /// Because the field is thread-static, each thread creates and keeps its own instance, and
        /// no locking is needed.
        /// </summary>
        [ThreadStatic]
        private static ServiceAnalyticsManager myInstance;

        public static ServiceAnalyticsManager Instance
        {
            get
            {
                if (myInstance == null)
                {
                    myInstance = new ServiceAnalyticsManager();
                }
                return myInstance;
            }
        }

        private ServiceAnalyticsManager() : base(EngineName)
        {
        }

        public void Log(EventModelBase model, Guid sessionId, bool isLoggingEnabled)
        {
            // The model is logged without waiting for it to finish.
            base.Log(model, sessionId, isLoggingEnabled, shouldWait: false);
        }

        public void LogSystemInfo(Guid ceipUserId, bool isLoggingEnabled)
        {
            // Failures while logging system information are swallowed, so analytics cannot stop a
            // scheduled task from running.
            try
            {
                base.LogSystemInformation(ceipUserId, isLoggingEnabled, null);
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
