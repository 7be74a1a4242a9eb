// Stand-in for Awesomium.Windows.Controls (Awesomium's WPF browser control, not served here): a
// plain control that renders nothing and runs no script. Global objects made through it are
// plain JSObject property bags.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Awesomium.Core;

[assembly: XmlnsDefinition("http://schemas.awesomium.com/winfx", "Awesomium.Windows.Controls")]

namespace Awesomium.Windows.Controls
{
    public class WebControl : Control, IDisposable
    {
        private static int myNextIdentifier;
        private readonly Dictionary<string, JSObject> myGlobalObjects = new Dictionary<string, JSObject>();

        public WebControl()
        {
            Identifier = ++myNextIdentifier;
        }

        public int Identifier { get; }
        public WebSession WebSession { get; set; }
        public Uri Source { get; set; }
        public int SynchronousMessageTimeout { get; set; }
        public bool HasTargetURL => TargetURL != null;
        public Uri TargetURL { get; set; }
        public bool IsCrashed { get; set; }
        public bool IsDisposed { get; private set; }

        public event UrlEventHandler DocumentReady;
        public event ConsoleMessageEventHandler ConsoleMessage;
        public event WebViewEventHandler NativeViewInitialized;
        public event WindowCloseEventHandler WindowClose;
        public event JavascriptDialogEventHandler ShowJavascriptDialog;
        public event Awesomium.Core.ContextMenuEventHandler ShowContextMenu;
        public event CrashedEventHandler Crashed;

        /// <summary>Makes (or returns) the global object for a dotted name, e.g. "a.b".</summary>
        public JSValue CreateGlobalJavascriptObject(string name)
        {
            if (!myGlobalObjects.TryGetValue(name, out var obj))
            {
                obj = new JSObject();
                myGlobalObjects[name] = obj;
            }
            return obj;
        }

        /// <summary>No script engine: the script is not run.</summary>
        public void ExecuteJavascript(string script)
        {
        }

        /// <summary>No script engine: a script gives undefined.</summary>
        public JSValue ExecuteJavascriptWithResult(string script) => JSValue.Undefined;

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public static class Utilities
    {
        public static MessageBoxButton GetMessageBoxButton(JSDialogFlags flags)
        {
            return flags.HasFlag(JSDialogFlags.HasCancelButton) ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
        }
    }
}
