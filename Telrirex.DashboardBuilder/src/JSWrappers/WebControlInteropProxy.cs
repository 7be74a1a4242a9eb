/*
 * Exposes a script-callable error hook. The constructor registers a global object on the dashboard
 * builder control under the given namespace. When page script calls its notifyError function, the
 * error details are forwarded as an initErrorInfo call on a separate error-page control.
 */
using Awesomium.Core;
using Awesomium.Windows.Controls;

namespace Telrirex.DashboardBuilder.JSWrappers
{
    [System.Reflection.Obfuscation(Exclude = true)]
    internal class WebControlInteropProxy : JSProxyBase
    {
        /// <summary>
        /// These names are what page script uses to reach the proxy; renaming them breaks those
        /// calls.
        /// </summary>
        [System.Reflection.Obfuscation(Exclude = true)]
        public static class JSNames
        {
            public const string Self = "wcInterop";
            [System.Reflection.Obfuscation(Exclude = true)]
            public static class Functions
            {
                public const string NotifyError = "notifyError";
            }
        }

        private WebControl ErrorPageHost
        {
            get;
            set;
        }

        public WebControlInteropProxy(string ns, WebControl dashboardBuilderHost, WebControl errorPageHost)
        {
            // With ns "app", script reaches the hook as app.wcInterop.notifyError.
            using (JSObject interopObj = (JSObject)dashboardBuilderHost.CreateGlobalJavascriptObject(string.Format("{0}.{1}", ns, JSNames.Self)))
            {
                interopObj.Bind(JSNames.Functions.NotifyError, true, NotifyError);
            }
            WebControl = dashboardBuilderHost;
            ErrorPageHost = errorPageHost;
        }

        private void NotifyError(object sender, JavascriptMethodEventArgs e)
        {
            // Script must pass at least three string arguments in this order. Each is escaped so
            // quotes or backslashes cannot end the single-quoted literals early; for example, it's
            // becomes it\'s. The UI culture name is appended as a fourth argument.
            string exceptionMessage = System.Web.HttpUtility.JavaScriptStringEncode(((string)e.Arguments[0]));
            string browserMessage = System.Web.HttpUtility.JavaScriptStringEncode(((string)e.Arguments[1]));
            string stackTrace = System.Web.HttpUtility.JavaScriptStringEncode(((string)e.Arguments[2]));
            string initErrorCmd = $"initErrorInfo('{exceptionMessage}','{browserMessage}','{stackTrace}','{System.Threading.Thread.CurrentThread.CurrentUICulture.Name}');";

            ErrorPageHost.ExecuteJavascript(initErrorCmd);
        }
    }
}
