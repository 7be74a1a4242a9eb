/*
 * Wraps the base telemetry manager for the Excel engine as a lazily created single instance,
 * forwarding each logging call with the current session id and the CEIP opt-in flag, which is read
 * from TelrirexSettings on every call. The session id is generated on first read unless LogSession
 * replaces it with the value LogSession(bool) returns, so events logged before LogSession carry a
 * locally generated id.
 */
using System;
using System.Collections.Generic;
using GartaDex;
using Telrirex.Telemetry;
using Telrirex.Telemetry.Models;

namespace TalbeTia
{
    class ExcelAddInTelemetryManager : TelemetryManagerBase
    {
        private const string EngineName = "Excel";
        private static ExcelAddInTelemetryManager myInstance;
        private Guid mySessionId;

        public Guid SessionId 
        { 
            get 
            { 
                // Guid.Empty means "not yet set"; if LogSession ever assigns Guid.Empty, the next
                // read generates a fresh id.
                if (mySessionId == Guid.Empty) 
                { 
                    mySessionId = Guid.NewGuid(); 
                } 
                return mySessionId; 
            }
            private set { mySessionId = value; }
        }

        public static ExcelAddInTelemetryManager Instance
        {
            // Created on first access; later reads return the same object.
            get { return myInstance ?? (myInstance = new ExcelAddInTelemetryManager()); }
        }

        private ExcelAddInTelemetryManager()
            : base(EngineName)
        {
        }

        public void Log(EventModelBase model, bool shouldWait = false)
        {
            Log(model, SessionId, TelrirexSettings.Instance.IsCeipEnabled(), shouldWait);
        }

        public void Log(IEnumerable<EventModelBase> models, bool shouldWait = false)
        {
            // Each model is logged on its own, and SessionId and the CEIP flag are re-read for
            // every item.
            models.ForEach(m => Log(m, SessionId, TelrirexSettings.Instance.IsCeipEnabled(), shouldWait));
        }

        public void Log(RunEvent run)
        {
            Log(run, SessionId, TelrirexSettings.Instance.IsCeipEnabled());
        }

        public void RecordFunction(byte type, string what, byte dataSource, string primaryTable, int resultCount)
        {
            RecordFunction(type, what, dataSource, primaryTable, resultCount, TelrirexSettings.Instance.IsCeipEnabled());
        }

        public void RecordException(string exception, Guid sourceId, bool isTelrirexException)
        {
            RecordException(exception, sourceId, TelrirexSettings.Instance.IsCeipEnabled(), isTelrirexException);
        }

        public void AggregateExceptions()
        {
            // SessionId is passed in two argument positions, together with the literal "Session".
            AggregateExceptionResults(SessionId, "Session", SessionId,
                TelrirexSettings.Instance.IsCeipEnabled());
        }

        public void LogSystemInformation(string excelVersion)
        {
            LogSystemInformation(TelrirexSettings.Instance.IsCeipEnabled(), excelVersion);
        }

        public void LogSession()
        {
            // Replaces any id the getter generated earlier, so events logged before and after this
            // call can carry different ids.
            SessionId = LogSession(TelrirexSettings.Instance.IsCeipEnabled());
            TelrirexLogger.Instance.Log(() => string.Format("The telemetry session id is: {0}.", SessionId));
        }

        public static void SetUserID(Guid userID)
        {
            // UserID is static on EventModelBase, so the value is shared by every event model.
            EventModelBase.UserID = userID.ToString();
            TelrirexLogger.Instance.Log(() => "The current user id is: " + EventModelBase.UserID);
        }
    }
}
