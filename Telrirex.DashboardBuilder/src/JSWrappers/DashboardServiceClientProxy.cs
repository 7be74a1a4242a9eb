namespace Telrirex.DashboardBuilder.JSWrappers
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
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
    /// The page's way to the service settings window (under &lt;ns&gt;.serviceClient), and the
    /// window's calls to the service tier for the licence, the connection, usage consent, data
    /// sources and dashboards.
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

        /// <summary>The page learns whether the new settings connect.</summary>
        private void OpenServiceSettings(object sender, JavascriptMethodEventArgs e)
        {
            var window = new ServiceConnectionWindow {Owner = MainWindow};
            e.Result = window.ShowDialog() == true;
        }

        public static new class JSNames
        {
            public const string Self = "serviceClient";

            [Obfuscation(Exclude = true)]
            public static class Functions
            {
                public const string OpenServiceSettings = "openServiceSettings";
            }
        }
    }
}
