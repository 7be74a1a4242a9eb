namespace PririNor.Engine
{
    using System;
    using Telrirex.Analytics;
    using Telrirex.Analytics.Models;

    /// <summary>
    /// Responsible for initializing the Telrirex Analytics Platform with the appropriate values for this service.
    /// </summary>
    /// <seealso cref="Telrirex.Analytics.AnalyticsManagerBase" />
    internal class AnalyticsManager : AnalyticsManagerBase
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyticsManager"/> class.
        /// </summary>
        /// <param name="sessionId">The session identifier.</param>
        /// <param name="isCeipEnabled">If set to <c>true</c> enable customer experience improvement program.</param>
        public AnalyticsManager(Guid sessionId, bool isCeipEnabled) : base(EngineName)
        {
            // Both values are fixed for this instance's lifetime, so every entry it logs carries
            // the same session and the CEIP choice made at construction.
            SessionId = sessionId;
            IsCeipEnabled = isCeipEnabled;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Passed to the base constructor, so it must stay a compile-time constant; an instance
        /// field would not be available there.
        /// </summary>
        private const string EngineName = "ReportEngine";
        private Guid SessionId { get; }
        private bool IsCeipEnabled { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Logs the specified run event.
        /// </summary>
        /// <param name="run">The run event metadata.</param>
        public void Log(RunEvent run)
        {
            Log(run, SessionId, IsCeipEnabled);
        }

        /// <summary>
        /// Logs the specified conversion.
        /// </summary>
        /// <param name="eventModel">The event model.</param>
        public void Log(ConversionEvent eventModel)
        {
            // Conversions are logged with isPerpetual set to true, unlike option lookups, which
            // pass false.
            Log(eventModel, SessionId, IsCeipEnabled, true);
        }

        public void Log(ReportOptionLookupEvent eventModel)
        {
            Log(eventModel, SessionId, IsCeipEnabled, false);
        }

        /// <summary>
        /// Overridable so the CEIP flag is supplied here and callers never pass it; overrides
        /// should keep honouring IsCeipEnabled.
        /// </summary>
        public virtual void RecordFunction(byte type, string what, byte dataSource, string primaryTable, int resultCount)
        {
            RecordFunction(type, what, dataSource, primaryTable, resultCount, IsCeipEnabled);
        }

        /// <summary>
        /// Argument order differs from the public method: the CEIP flag goes before
        /// isTelrirexException.
        /// </summary>
        public virtual void RecordException(string exception, Guid sourceId, bool isTelrirexException)
        {
            RecordException(exception, sourceId, IsCeipEnabled, isTelrirexException);
        }
        #endregion
    }
}
