// Stand-in for Awesomium.Core's web core, sessions, configuration and event-args types (Awesomium
// browser renderer, not served here). Nothing is rendered and no page is loaded.
using System;
using System.Collections.Generic;
using Awesomium.Core.Data;

namespace Awesomium.Core
{
    public enum LogLevel { None, Normal, Verbose }

    public class WebConfig
    {
        public LogLevel LogLevel { get; set; }
        public int RemoteDebuggingPort { get; set; }
    }

    public class WebPreferences
    {
        public bool SmoothScrolling { get; set; }
        public string DefaultEncoding { get; set; }
        public bool WebSecurity { get; set; }
    }

    public class WebSession
    {
        internal WebSession(string dataPath, WebPreferences preferences)
        {
            DataPath = dataPath;
            Preferences = preferences;
        }

        public string DataPath { get; }
        public WebPreferences Preferences { get; }
        public IDictionary<string, DataSource> DataSources { get; } = new Dictionary<string, DataSource>();

        public bool AddDataSource(string name, DataSource dataSource)
        {
            if (DataSources.ContainsKey(name)) return false;
            DataSources.Add(name, dataSource);
            return true;
        }
    }

    public delegate void CoreStartEventHandler(object sender, CoreStartEventArgs e);

    public class CoreStartEventArgs : EventArgs { }

    public static class WebCore
    {
        public static bool IsRunning { get; private set; }
        public static WebConfig Configuration { get; private set; }
        public static IResourceInterceptor ResourceInterceptor { get; set; }

        public static event CoreStartEventHandler Started;

        public static void Initialize(WebConfig config)
        {
            Configuration = config;
            IsRunning = true;
            Started?.Invoke(null, new CoreStartEventArgs());
        }

        /// <summary>
        /// Each call returns a new session that only keeps its arguments, so nothing is written
        /// under dataPath; Awesomium's sessions keep their cache and cookies there.
        /// </summary>
        public static WebSession CreateWebSession(string dataPath, WebPreferences preferences) => new WebSession(dataPath, preferences);

        /// <summary>
        /// This only clears IsRunning here; Awesomium's Shutdown also destroys the views the core
        /// made.
        /// </summary>
        public static void Shutdown()
        {
            IsRunning = false;
        }
    }

    public interface IResourceInterceptor
    {
        ResourceResponse OnRequest(ResourceRequest request);
        bool OnFilterNavigation(NavigationRequest request);
    }

    public class ResourceRequest
    {
        public Uri Url { get; set; }
    }

    public class ResourceResponse { }

    public class NavigationRequest
    {
        public int ViewId { get; set; }
        public Uri Url { get; set; }
    }

    public class WebViewEventArgs : EventArgs { }

    public class UrlEventArgs : EventArgs
    {
        public Uri Url { get; set; }
    }

    public class ConsoleMessageEventArgs : EventArgs
    {
        public string Message { get; set; }
    }

    public class WindowCloseEventArgs : EventArgs
    {
        public bool IsCalledFromFrame { get; set; }
    }

    [Flags]
    public enum JSDialogFlags { None = 0, HasOKButton = 1, HasCancelButton = 2, HasPromptField = 4, HasMessage = 8 }

    public class JavascriptDialogEventArgs : EventArgs
    {
        public JSDialogFlags DialogFlags { get; set; }
        public string Message { get; set; }
        public bool Cancel { get; set; }
        public bool Handled { get; set; }
    }

    public class ContextMenuEventArgs : EventArgs
    {
        public bool Handled { get; set; }
    }

    public class CrashedEventArgs : EventArgs { }

    public delegate void UrlEventHandler(object sender, UrlEventArgs e);
    public delegate void ConsoleMessageEventHandler(object sender, ConsoleMessageEventArgs e);
    public delegate void WebViewEventHandler(object sender, WebViewEventArgs e);
    public delegate void WindowCloseEventHandler(object sender, WindowCloseEventArgs e);
    public delegate void JavascriptDialogEventHandler(object sender, JavascriptDialogEventArgs e);
    public delegate void ContextMenuEventHandler(object sender, ContextMenuEventArgs e);
    public delegate void CrashedEventHandler(object sender, CrashedEventArgs e);
}

namespace Awesomium.Core.Data
{
    public abstract class DataSource { }

    public enum ResourceType { Embedded, Packed }

    public class ResourceDataSource : DataSource
    {
        public ResourceDataSource(ResourceType type) { Type = type; }
        public ResourceType Type { get; }
    }

    public class DirectoryDataSource : DataSource
    {
        public DirectoryDataSource(string directory) { Directory = directory; }
        public string Directory { get; }
    }
}
