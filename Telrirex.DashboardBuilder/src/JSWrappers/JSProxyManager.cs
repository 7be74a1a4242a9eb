/*
 * Creates the jetProxies global object in the dashboard page and builds the three proxies that
 * fill it. The proxies are kept as properties so other code can reach them; one of them also gets
 * the error-page host.
 */
namespace Telrirex.DashboardBuilder.JSWrappers
{
    using System.Reflection;

    using Awesomium.Core;
    using Awesomium.Windows.Controls;

    [Obfuscation(Exclude = true)]
    [Obfuscation(Exclude = true)]
    class JSProxyManager : JSProxyBase
    {
        public DashboardServiceClientProxy DashboardServiceClientProxy { get; private set; }

        public UtilityProxy UtilityProxy { get; private set; }
        public WebControlInteropProxy WebControlInteropProxy { get; private set; }

        public JSProxyManager(WebControl dashboardBuilderHost, WebControl errorPageHost, MainWindow window)
        {
            dashboardBuilderHost.SynchronousMessageTimeout = 0;
            errorPageHost.SynchronousMessageTimeout = 0;

            // The parent global has to exist before the proxies create their objects beneath it,
            // for example jetProxies.utilities.
            using ((JSObject) dashboardBuilderHost.CreateGlobalJavascriptObject(JSNames.Self))
            {
                DashboardServiceClientProxy = new DashboardServiceClientProxy(JSNames.Self, dashboardBuilderHost, window);
                UtilityProxy = new UtilityProxy(JSNames.Self, dashboardBuilderHost, window);
                WebControlInteropProxy = new WebControlInteropProxy(JSNames.Self, dashboardBuilderHost, errorPageHost);
            }

            WebControl = dashboardBuilderHost;
        }

        /// <summary>
        /// This class hides JSProxyBase.JSNames inside JSProxyManager, so JSNames.Self here
        /// resolves to jetProxies.
        /// </summary>
        private static class JSNames
        {
            public const string Self = "jetProxies";
        }
    }
}
