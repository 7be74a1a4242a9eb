/*
 * Hosts an embedded WebView2 browser that shows a page built from an HTML template stored as an
 * assembly resource, and exchanges JSON messages with it. The constructor starts asynchronous
 * setup, which creates a browser environment, registers the host object passed to Init and
 * navigates to a fixed address whose request is answered locally from the resource. The public
 * Invoke and Send methods post JSON strings to the page, escaping free text through JsonEscape,
 * and do nothing while the browser core does not yet exist. Init must run before setup reaches
 * host-object registration for that object to be exposed.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Web.WebView2.Core;
using System.Reflection;
using System.Text;
using GartaDex;

namespace Telrirex.AI
{
    [ComVisible(true)]
    public partial class PaneAiAssist : UserControl
    {
        public PaneAiAssist()
        {
            InitializeComponent();
            // Setup is not awaited, so the constructor returns at once and failures are logged
            // inside InitializeAsync rather than thrown here.
            _ = InitializeAsync();
        }

        const string url = "https://ai.html/";

        private string myHostName;
        private string myScript;
        private object myHostObject;

        private async Task InitializeAsync()
        {
            try 
            { 
                // Configure environment to allow SSO via authentication broker
                var env = await CoreWebView2Environment.CreateAsync(null, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), new CoreWebView2EnvironmentOptions
                {
                    AllowSingleSignOnUsingOSPrimaryAccount = true
                });
                // The environment above uses a new GUID-named folder under the temp path as its
                // user data, so each instance starts without cookies or cache from earlier runs.
                await wvAiAssist.EnsureCoreWebView2Async(env);
                // The object is registered only if Init has already supplied both a name and an
                // object, and a later Init call does not register it.
                if (!string.IsNullOrEmpty(myHostName) && myHostObject != null)
                {
                    wvAiAssist.CoreWebView2.AddHostObjectToScript(myHostName, myHostObject);
                }
                // The filter and handler are attached before Navigate so that the very first
                // request to url is intercepted and served from the resource.
                wvAiAssist.CoreWebView2.AddWebResourceRequestedFilter(url, CoreWebView2WebResourceContext.All);
                wvAiAssist.CoreWebView2.WebResourceRequested += WvAiAssit_WebResourceRequested;
                wvAiAssist.CoreWebView2.Navigate(url); 
            } catch (Exception ex)
            {
                TelrirexLogger.Instance.Log(ex);
            }
        }

        public void Init(string name, string scriptUrl, object host)
        {
            myHostName = name;
            myScript = scriptUrl;
            myHostObject = host;
        }

        public void InvokeReportAssistantToggle(bool isEnable)
        {
            // The status is one of two fixed literals, so it is inserted without escaping.
            var status = isEnable ? "ENABLE_REPORT_ASSISTANT" : "DISABLE_REPORT_ASSISTANT";   
            wvAiAssist.CoreWebView2?.PostWebMessageAsJson($"{{\"type\":\"ReportAssistantToggle\",\"status\":\"{status}\"}}" );
        }

        public void InvokeDataAnalyst(string data, string msg)
        {
            // Both values are escaped, and a null value becomes an empty JSON string.
            wvAiAssist.CoreWebView2?.PostWebMessageAsJson($"{{\"type\":\"DataAnalyst\",\"data\":\"{JsonEscape(data)}\",\"message\":\"{JsonEscape(msg)}\"}}");
        }

        public void SendReportAssistFunctionResponse(string args, string text)
        {
            wvAiAssist.CoreWebView2?.PostWebMessageAsJson($"{{\"type\":\"FunctionResponse\",\"args\":\"{JsonEscape(args)}\",\"text\":\"{JsonEscape(text)}\"}}");
        }

        private static string JsonEscape(string value)
        {
            if (value == null) return string.Empty;
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default:
                        // U+2028 and U+2029 are escaped as well because JavaScript treats them as
                        // line terminators.
                        if (c < 0x20 || c == '\u2028' || c == '\u2029')
                            sb.Append("\\u").Append(((int)c).ToString("x4"));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
        private void WvAiAssit_WebResourceRequested(object sender, CoreWebView2WebResourceRequestedEventArgs e)
        {
            // Only the exact url string is answered here, and every other request passes through
            // unchanged.
            if(e.Request.Uri == url)
            {
                var assembly = Assembly.GetExecutingAssembly();
                var resourceName = "Telrirex.AI.AI.html";
                using (Stream stream = assembly.GetManifestResourceStream(resourceName))
                {
                    using (var reader = new StreamReader(stream))
                    {
                        var result = reader.ReadToEnd();
                        // Each occurrence of the text AiUrl in the template is replaced by the
                        // script address given to Init.
                        result = result.Replace("AiUrl", myScript);
                        e.Response = wvAiAssist.CoreWebView2.Environment.CreateWebResourceResponse(
                            new MemoryStream(Encoding.UTF8.GetBytes(result)), 200, "OK", "Content-Type: text/html");
                    }
                }
            }
        }

        private void WvAiAssit_Resize(object sender, EventArgs e)
        {
            // Keeps the browser filling the whole control after a resize.
            this.wvAiAssist.Width = this.Width;
            this.wvAiAssist.Height = this.Height;
        }

        /// <summary>
        /// Needed for combined Excel/Pane context menu when Office#3031 is fixed we might be able to remove it.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // When this message arrives while the control lacks focus, the control takes focus
            // before default processing runs.
            if (m.Msg == 0x210 && !this.Focused)
            {
                Focus();
            }
            base.WndProc(ref m);
        }
    }
}
