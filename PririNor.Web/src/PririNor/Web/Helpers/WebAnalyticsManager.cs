using System;
using System.Web;
using Telrirex.Analytics;
using Telrirex.Analytics.Models;

namespace PririNor.Web.Helpers
{
    /// <summary>
    /// The web portal's analytics: a session starts when the user opts in (CEIP), clicks are
    /// logged against it, and nothing is sent once logging is off.
    /// </summary>
    internal class WebAnalyticsManager : AnalyticsManagerBase
    {
        private const string SessionIdKey = "AnalyticsSessionId";

        private WebAnalyticsManager()
            : base("WebPortal") { }

        public static WebAnalyticsManager Instance { get; } = new WebAnalyticsManager();

        private static Guid SessionId
        {
            get { return HttpContext.Current?.Session?[SessionIdKey] as Guid? ?? Guid.Empty; }
            set { HttpContext.Current.Session[SessionIdKey] = value; }
        }

        public void SessionStart(bool ceipOptIn, byte licenseType, byte userStatus, Guid userId)
        {
            SessionWrapper.IsLoggingEnabled = ceipOptIn;
            SessionId = LogSession(userId, ceipOptIn);
            Log(new UserEvent(userId, licenseType, userStatus), SessionId, ceipOptIn);
        }

        public void SessionEnd(object state)
        {
            SessionId = Guid.Empty;
        }

        public void LogClick(string target)
        {
            var isLoggingEnabled = HttpContext.Current?.Session != null && SessionWrapper.IsLoggingEnabled;
            Log(new ClickEvent(target, false) { SessionId = SessionId }, SessionId, isLoggingEnabled);
        }
    }
}
