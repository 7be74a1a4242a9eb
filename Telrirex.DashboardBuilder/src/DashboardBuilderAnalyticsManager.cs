/*
 * Tracks usage analytics for the dashboard builder. Per-session state (session id, start time and
 * logging flag) lives in the hosted page's script settings object. Before each event is handed to
 * the base manager, that state is read back through the given WebControl. SessionStart seeds the
 * state, Log and LogClick read it for every event, ToggleAnalytics rewrites the flag, and
 * SessionEnd turns the stored start time into a duration event. An event is logged only when the
 * page values parse, so events sent before the page holds a valid session id are dropped silently.
 */
using System;
using Awesomium.Core;
using Awesomium.Windows.Controls;
using Telrirex.Analytics;
using Telrirex.Analytics.Models;
using Telrirex.Licensing.Shared;
using Telrirex.Services.Shared.Models.Activation;

namespace Telrirex.DashboardBuilder
{
    internal class DashboardBuilderAnalyticsManager : AnalyticsManagerBase
    {
        private const string ApplicationName = "DashboardBuilder";

        /// <summary>
        /// Script expressions evaluated in the hosted page; the format-string variants embed their
        /// value inside single quotes.
        /// </summary>
        private const string GetIsLoggingEnabledFunction = "telrirex.dashboardbuilder.Settings.isLoggingEnabled()";
        private const string GetSessionIdFunction = "telrirex.dashboardbuilder.Settings.sessionId()";
        private const string SetSessionIdFunctionFormatString = "telrirex.dashboardbuilder.Settings.sessionId('{0}');";
        private const string SetSessionStartTimeFunctionFormatString = "telrirex.dashboardbuilder.Settings.sessionStartTime('{0}');";
        private const string GetSessionStartTimeFunction = "telrirex.dashboardbuilder.Settings.sessionStartTime()";
        private const string SetIsLoggingEnabledFunctionFormatString = "telrirex.dashboardbuilder.Settings.isLoggingEnabled('{0}');";

        /// <summary>
        /// Each thread gets its own instance, so Instance needs no lock, but an instance and its
        /// SessionId made on one thread are not seen by another.
        /// </summary>
        [ThreadStatic]
        private static DashboardBuilderAnalyticsManager myInstance;
        private Guid mySessionId;

        public static DashboardBuilderAnalyticsManager Instance
        {
            get
            {
                if(myInstance == null)
                {
                    myInstance = new DashboardBuilderAnalyticsManager();
                }
                return myInstance;
            }
        }

        /// <summary>
        /// Generated lazily on first read and used only for user-information events, which do not
        /// read the page's sessionId.
        /// </summary>
        private Guid SessionId
        {
            get
            {
                if(mySessionId == Guid.Empty)
                {
                    mySessionId = Guid.NewGuid();
                }
                return mySessionId;
            }
            set => mySessionId = value;
        }

        private DashboardBuilderAnalyticsManager()
            : base(ApplicationName)
        {

        }

        /// <summary>
        /// Both values come back from the page as strings; if either fails to parse, for example an
        /// unset sessionId, the event is dropped without error. A parsed false flag is still passed
        /// on to the base class.
        /// </summary>
        public void Log(EventModelBase eventModel, WebControl control, bool shouldWait = false)
        {
            JSValue isLoggingEnabledValue = control.ExecuteJavascriptWithResult(GetIsLoggingEnabledFunction);
            JSValue sessionIdValue = control.ExecuteJavascriptWithResult(GetSessionIdFunction);

            if(bool.TryParse((string)isLoggingEnabledValue, out bool isEnabled) && Guid.TryParse((string)sessionIdValue, out Guid sessionId))
            {
                base.Log(eventModel, sessionId, isEnabled, shouldWait);
            }
        }

        /// <summary>
        /// A blank or whitespace target logs nothing; otherwise the event name is prefixed, so
        /// target "Save" becomes "DashboardBuilder_Save".
        /// </summary>
        public void LogClick(WebControl control, string target)
        {
            if(!string.IsNullOrWhiteSpace(target))
            {
                var click = new ClickEvent(ApplicationName + "_" + target, false);
                Log(click, control);
            }
        }

        public void SessionStart(WebControl control, Guid ceipUserId)
        {
            // Every call writes a fresh session id and start time into the page, replacing any
            // earlier values there; the time is formatted with the current culture, which
            // SessionEnd's parse depends on.
            control.ExecuteJavascript(string.Format(SetSessionIdFunctionFormatString, Guid.NewGuid()));
            control.ExecuteJavascript(string.Format(SetSessionStartTimeFunctionFormatString, DateTime.Now));
            string value = ((string)control.ExecuteJavascriptWithResult(GetIsLoggingEnabledFunction));
            // User and system information are logged only when the page's flag parses as a
            // boolean.
            if (bool.TryParse(value, out bool isLoggingEnabled))
            {
                LogUserInformation(ceipUserId, isLoggingEnabled);
                base.LogSystemInformation(ceipUserId, isLoggingEnabled);
            }
        }

        public void SessionEnd(WebControl control)
        {
            string value = ((string)control.ExecuteJavascriptWithResult(GetSessionStartTimeFunction));
            // Example: a stored start of 10:00:00 and an end at 10:05:30 give a WindowEvent of 330
            // seconds, logged with shouldWait set; an unparsable start logs nothing.
            if (DateTime.TryParse(value, out DateTime sessionStartTime))
            {
                TimeSpan duration = DateTime.Now - sessionStartTime;

                var application = new WindowEvent(ApplicationName, duration.TotalSeconds, false);
                Log(application, control, true);
            }
        }

        public void ToggleAnalytics(WebControl control, bool isLoggingEnabled, Guid? ceipUserId = null)
        {
            // The flag is written as True or False, which bool.TryParse in Log accepts. User and
            // system information are logged only when enabling with a known user id.
            control.ExecuteJavascript(string.Format(SetIsLoggingEnabledFunctionFormatString, isLoggingEnabled));
            if(isLoggingEnabled && ceipUserId != null)
            {
                LogUserInformation(ceipUserId.Value, isLoggingEnabled);
                base.LogSystemInformation(ceipUserId.Value, isLoggingEnabled);
            }
        }

        private void LogUserInformation(Guid ceipUserId, bool isLoggingEnabled)
        {
            // With no activation token both bytes fall back to 255; an enum value outside 0 to 255
            // would make Convert.ToByte throw OverflowException.
            ActivationToken ceipToken = ActivationTokenManager.Instance.GetActivationToken();
            byte license = Convert.ToByte(((int?)ceipToken?.LicenseType) ?? 255);
            byte userStatus = Convert.ToByte(((int?)ceipToken?.UserStatus) ?? 255);
            var userEvent = new UserEvent(ceipUserId, license, userStatus);
            Log(userEvent, SessionId, isLoggingEnabled);
        }
    }
}
