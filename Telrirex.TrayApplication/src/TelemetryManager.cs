/*
 * Wraps the shared telemetry base under a fixed engine name, held as one instance created on first
 * access. On each call it fills in the stored session id and the current CEIP setting. LogSession
 * should run first, since Log tags events with the stored session id.
 */
using System;
using TalbeTia;
using Telrirex.Telemetry;
using Telrirex.Telemetry.Models;

namespace Telrirex.TrayApplication
{
    internal class TelemetryManager : TelemetryManagerBase
    {
        #region Constants

        private const string EngineName = "Telrirex Reporting Queue";

        #endregion

        #region Fields

        private static TelemetryManager myInstance;

        #endregion

        #region Properties

        public static TelemetryManager Instance => myInstance ?? (myInstance = new TelemetryManager());

        private Guid SessionId { get; set; }

        #endregion

        #region Constructors

        private TelemetryManager() : base(EngineName) { }

        #endregion

        #region Methods

        public void Log(EventModelBase model, bool shouldWait = false)
        {
            // Before LogSession runs, SessionId is Guid.Empty; the CEIP setting is read afresh on
            // every call.
            Log(model, SessionId, TelrirexSettings.Instance.IsCeipEnabled(), shouldWait);
        }

        public void LogSystemInformation()
        {
            LogSystemInformation(TelrirexSettings.Instance.IsCeipEnabled(), null);
        }

        public Guid LogSession()
        {
            SessionId = LogSession(TelrirexSettings.Instance.IsCeipEnabled());
            return SessionId;
        }

        public static void SetUserId(Guid userId)
        {
            // UserID is static on EventModelBase, so it applies to every event model.
            EventModelBase.UserID = userId.ToString();
        }

        #endregion
    }
}
