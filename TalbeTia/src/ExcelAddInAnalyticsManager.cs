/*
 * Acts as a per-thread analytics front end for the Excel engine. It passes events, runs, function
 * records, exceptions, system information and sessions to the base class. Each call reads the CEIP
 * opt-in flag from JetSettings at that moment and, where used, the current session id. The session
 * id is created lazily as a random Guid unless LogSession has already replaced it with the id the
 * base returns.
 */
using System;
using System.Collections.Generic;
using Telrirex.Analytics;
using Telrirex.Analytics.Models;
using GartaDex;

namespace TalbeTia
{
    internal class ExcelAddInAnalyticsManager : AnalyticsManagerBase
    {
        private const string EngineName = "Excel";
        /// <summary>
        /// Each thread holds its own instance, so Instance can initialise lazily without locking.
        /// </summary>
        [ThreadStatic]
        private static ExcelAddInAnalyticsManager myInstance;
        private Guid mySessionId;

        public Guid SessionId
        {
            get
            {
                // Guid.Empty marks an unset id. If LogSession stores Guid.Empty, the next read
                // generates a fresh random id.
                if (mySessionId == Guid.Empty)
                {
                    mySessionId = Guid.NewGuid();
                }
                return mySessionId;
            }
            private set { mySessionId = value; }
        }

        public static ExcelAddInAnalyticsManager Instance
        {
            get
            {
                if (myInstance == null)
                {
                    myInstance = new ExcelAddInAnalyticsManager();
                }

                return myInstance;
            }
        }

        private ExcelAddInAnalyticsManager() : base(EngineName)
        {
        }

        public void Log(EventModelBase model, bool shouldWait = false)
        {
            // The opt-in flag is read on every call, so a settings change applies from the next
            // log.
            Log(model, SessionId, JetSettings.Instance.IsCeipEnabled(), shouldWait);
        }

        public void Log(IEnumerable<EventModelBase> models, bool shouldWait = false)
        {
            // Every model is logged one by one with the same session id and flag.
            models.ForEach(m => Log(m, SessionId, JetSettings.Instance.IsCeipEnabled(), shouldWait));
        }

        public void Log(RunEvent run)
        {
            Log(run, SessionId, JetSettings.Instance.IsCeipEnabled());
        }

        public void RecordFunction(byte type, string what, byte dataSource, string primaryTable, int resultCount)
        {
            RecordFunction(type, what, dataSource, primaryTable, resultCount, JetSettings.Instance.IsCeipEnabled());
        }

        public void RecordException(String exception, Guid sourceId, bool isJetException)
        {
            RecordException(exception, sourceId, JetSettings.Instance.IsCeipEnabled(), isJetException);
        }

        public void AggregateExceptions()
        {
            AggregateExceptionResults(SessionId, "Session", SessionId, JetSettings.Instance.IsCeipEnabled());
        }

        public void LogSystemInformation(string excelVersion)
        {
            LogSystemInformation(JetSettings.Instance.CEIPUserId, JetSettings.Instance.IsCeipEnabled(), excelVersion);
        }

        public void LogSession()
        {
            // Events logged before this call keep the earlier session id; later ones use the id
            // returned here.
            SessionId = LogSession(JetSettings.Instance.CEIPUserId, JetSettings.Instance.IsCeipEnabled());
        }
    }
}
