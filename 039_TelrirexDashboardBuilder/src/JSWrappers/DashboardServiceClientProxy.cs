namespace Telrirex.DashboardBuilder.JSWrappers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    using Awesomium.Core;
    using Awesomium.Windows.Controls;

    using TalbeTia;
    using Telrirex.DashboardBuilder.Views;
    using Telrirex.Licensing.Shared;
    using Telrirex.Services.Client.Clients;
    using Telrirex.Services.Shared.Models;

    /// <summary>
    /// The page's way to the dashboard service (under &lt;ns&gt;.serviceClient), and the window's
    /// calls to the service tier for the licence, the connection, usage consent and data sources.
    /// </summary>
    [Obfuscation(Exclude = true)]
    class DashboardServiceClientProxy : JSProxyBase
    {
        private MainWindow MainWindow { get; set; }

        public DashboardServiceClientProxy(string ns, WebControl webControl, MainWindow window)
        {
            using (var serviceClient = (JSObject) webControl.CreateGlobalJavascriptObject(string.Format("{0}.{1}", ns, JSNames.Self)))
            {
                serviceClient.Bind(JSNames.Functions.OpenServiceSettings, true, OpenServiceSettings);
                serviceClient.Bind(JSNames.Functions.OpenDashboard, false, OpenDashboard);
                serviceClient.Bind(JSNames.Functions.CloseDashboard, false, CloseDashboard);
            }
            WebControl = webControl;
            MainWindow = window;
        }

        /// <summary>
        /// True only when the activation token the licence manager hands out is valid for the
        /// product; a corrupt token on disk throws CorruptTelrirexActivationTokenException.
        /// </summary>
        public bool ValidateLicense()
        {
            var token = ActivationTokenManager.Instance.GetActivationToken();
            return token != null && ActivationTokenManager.Instance.Product.TokenIsValid(token);
        }

        /// <summary>Throws when the service tier cannot be reached.</summary>
        public void TestConnection()
        {
            using (var client = TelrirexSettingsServiceClientProvider.Instance.GetSystemServiceClient())
            {
                client.TestServiceConnection();
            }
        }

        public Guid GetCeipUserId()
        {
            return GetCeipInfo().UserId;
        }

        /// <summary>Null while the user has never answered the consent question.</summary>
        public bool? GetCeipOptInStatus()
        {
            return GetCeipInfo().OptIn;
        }

        private CeipInfo GetCeipInfo()
        {
            using (var client = TelrirexSettingsServiceClientProvider.Instance.GetSystemServiceClient())
            {
                return client.GetCeipInfo();
            }
        }

        /// <summary>Each data source as a page object with its id and name.</summary>
        public IEnumerable<dynamic> ReadDataSources()
        {
            using (var client = TelrirexSettingsServiceClientProvider.Instance.GetDataSourceServiceClient())
            {
                return client.ReadDataSources().Select(settings =>
                {
                    dynamic dataSource = new JSObject();
                    dataSource.id = (int) settings.Id.GetValueOrDefault();
                    dataSource.name = settings.Name;
                    dataSource.isDefault = settings.IsDefault;
                    return dataSource;
                }).ToList();
            }
        }

        /// <summary>The designer as it is drawn now, as a base64 PNG.</summary>
        public string GetDashboardThumbnail()
        {
            var bitmap = new RenderTargetBitmap((int) WebControl.ActualWidth, (int) WebControl.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(WebControl);
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var ms = new MemoryStream())
            {
                encoder.Save(ms);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// The page's dashboard gives its data contract JSON through its toJson function; the
        /// service stores it.
        /// </summary>
        public void SaveDashboard(dynamic dashboard)
        {
            string json = dashboard.toJson();
            using (var client = TelrirexSettingsServiceClientProvider.Instance.GetDashboardServiceClient())
            {
                client.SaveDashboard(json.FromJson<Dashboard>());
            }
        }

        public void CloseDashboard(long dashboardId)
        {
            using (var client = TelrirexSettingsServiceClientProvider.Instance.GetDashboardServiceClient())
            {
                client.CloseDashboard(dashboardId);
            }
        }

        private void CloseDashboard(object sender, JavascriptMethodEventArgs e)
        {
            CloseDashboard((long) (double) e.Arguments[0]);
        }

        /// <summary>The page learns whether the new settings connect.</summary>
        private void OpenServiceSettings(object sender, JavascriptMethodEventArgs e)
        {
            var window = new ServiceConnectionWindow {Owner = MainWindow};
            e.Result = window.ShowDialog() == true;
        }

        /// <summary>
        /// Reads the dashboard off the UI thread, then hands it to the page's onSuccess, or the
        /// error to its onFail.
        /// </summary>
        private void OpenDashboard(object sender, JavascriptMethodEventArgs e)
        {
            object callbacks;
            if (!TryGetCallbacks(e, out callbacks))
            {
                return;
            }
            var state = new JavascriptCallbackState((JSObject) callbacks, (long) (double) e.Arguments[0]);
            Task.Factory.StartNew(s =>
                {
                    using (var client = TelrirexSettingsServiceClientProvider.Instance.GetDashboardServiceClient())
                    {
                        return client.OpenDashboard((long) ((JavascriptCallbackState) s).Arguments[0]);
                    }
                }, state)
                .ContinueWith(t =>
                {
                    if (t.Exception == null)
                    {
                        state.Result = t.Result.ToJSObject();
                    }
                    SendResponse(t);
                }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public static new class JSNames
        {
            public const string Self = "serviceClient";

            [Obfuscation(Exclude = true)]
            public static class Functions
            {
                public const string OpenServiceSettings = "openServiceSettings";
                public const string OpenDashboard = "openDashboard";
                public const string CloseDashboard = "closeDashboard";
            }
        }
    }
}
