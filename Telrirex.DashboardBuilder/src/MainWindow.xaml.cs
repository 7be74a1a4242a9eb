/*
 * Hosts the dashboard builder's HTML interface in an Awesomium web control and connects it to the
 * desktop window. The constructor allows only one running instance through a named mutex, starts
 * the web core, and registers the packed-resource and temp-directory data sources. It then picks a
 * culture-specific start page and installs the window as resource interceptor. Once the page
 * reports DocumentReady, the window calls the page's JavaScript to initialise the app, checks the
 * license, tests the service connection and loads data sources through JSProxyManager. Closing
 * saves window placement, offers to save a changed dashboard and closes it on the service;
 * OnClosed then disposes the controls and shuts down the web core.
 */
using Awesomium.Core;
using Awesomium.Core.Data;
using Awesomium.Windows.Controls;
using TalbeTia;
using TalbeTia.UI;
using TalbeTia.UI.Controls;
using Telrirex.DashboardBuilder.JSWrappers;
using Telrirex.DashboardBuilder.Properties;
using Telrirex.DashboardBuilder.Resources;
using Telrirex.DashboardBuilder.Views;
using Telrirex.Framework;
using Telrirex.Licensing.Shared;
using Telrirex.Licensing.ViewModels;
using Telrirex.Licensing.Views;
using Telrirex.Services.Client;
using Telrirex.Services.Client.Clients;
using Telrirex.Services.Shared.Models.Activation;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Telrirex.DashboardBuilder.ViewModels;

namespace Telrirex.DashboardBuilder {
    [Obfuscation(Exclude = true)]
    public partial class MainWindow : CustomWindow, IResourceInterceptor {
        /// <summary>
        /// Created in WebControl_NativeViewInitialized and null until then. DocumentReady,
        /// MainWindow_Closing, WebControl_Crashed and LoadDataSources all dereference it, so they
        /// depend on the native view having initialised first.
        /// </summary>
        private JSProxyManager JSProxyManager  { get; set; }
        /// <summary>
        /// Held for the window's lifetime. It is created with initiallyOwned false, so instance
        /// detection rests on whether the named mutex already existed, not on who owns it. The
        /// Local\ prefix scopes the name to the current Windows session.
        /// </summary>
        private Mutex SingletonMutex { get; set; }
        /// <summary>
        /// Culture names that GetCurrentCultureCode accepts as they are; any other name falls back
        /// to en-US. LoadSupportedCultures fills it once.
        /// </summary>
        private List<string> SupportedCultures { get; set; }
        /// <summary>
        /// Specific cultures that keep their own start page. Other specific cultures are reduced to
        /// their parent culture when the page URL is built in the constructor.
        /// </summary>
        private List<string> SupportedSpecifcCultures { get; set; }

        /// <summary>
        /// Native window handle, set once in the constructor and handed to ErrorHandler through
        /// GetOwnerHandle.
        /// </summary>
        private IntPtr Handle { get; }

        public MainWindow() {
            // Both culture lists are filled before anything else because later constructor steps
            // read them: the start-page choice uses the specific list and GetCurrentCultureCode
            // uses the general one.
            LoadSupportedCultures();
            LoadSupportedSpecificCultures();

            bool isFirstInstance;
            // The out flag is false when another process has already created this named mutex. A
            // second launch then closes itself and calls SetForegroundWindow on the other instance
            // instead of starting its own web core.
            SingletonMutex = new Mutex(false, @"Local\Telrirex.DashboardBuilder", out isFirstInstance);
            if (!isFirstInstance) {
                Close();
                ActivateExistingDashboardBuilderWindow();
                // Returning here skips all web and UI initialisation for the duplicate instance.
                return;
            }

            // A port of 0 and LogLevel.None leave remote debugging and web core logging off; these
            // two locals are the place to change that.
            int remoteDebuggingPort = 0;
            LogLevel logLevel = LogLevel.None;
            // The configuration is passed here, before InitializeComponent creates the web
            // controls declared in XAML.
            WebCore.Initialize(
                new WebConfig {
                    LogLevel = logLevel,
                    RemoteDebuggingPort = remoteDebuggingPort
                }
            );

            InitializeComponent();

            // EnsureHandle creates the Win32 handle without showing the window, so ErrorHandler
            // has a valid handle even while start-up is still running.
            Handle = new WindowInteropHelper(this).EnsureHandle();
            ErrorHandler.GetOwnerHandle = () => {
                return Handle;
            };

            // The session stores its data under the user's local application data folder, so cache
            // and storage persist between runs.
            WebControl.WebSession = WebCore.CreateWebSession(
                string.Format(@"{0}\Jet Dashboard Builder", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)),
                new WebPreferences {
                    SmoothScrolling = true,
                    DefaultEncoding = "iso-8859-7",
                    WebSecurity = false,
                });

            WebControl.WebSession.AddDataSource(
                "local",
                new ResourceDataSource(ResourceType.Packed));

            string dirPath = Path.Combine(Path.GetTempPath(), "TelrirexDashboardBuilder");
            if (!Directory.Exists(dirPath)) {
                Directory.CreateDirectory(dirPath);
            }

            DirectoryDataSource dir = new DirectoryDataSource(dirPath);
            WebControl.WebSession.AddDataSource("ApplicationData", dir);

            Settings.Default.Save();
            // An empty Language setting is replaced by "en" and saved. Later reads, including
            // GetCurrentCultureCode, then see "en" instead of falling back to the thread culture.
            string currentCulture = Settings.Default.Language;
            if (string.IsNullOrEmpty(currentCulture)) {
                Settings.Default.Language = "en";
                Settings.Default.Save();
                currentCulture = "en";
            }
            
            // Chooses the start-page suffix. A specific culture not listed in
            // SupportedSpecifcCultures is reduced to its parent: de-AT becomes de and loads
            // default.de.html, while zh-TW stays zh-TW. Neutral names such as en are used
            // unchanged. A name CultureInfo does not recognise makes this line throw
            // CultureNotFoundException.
            CultureInfo cultureInfo = new CultureInfo(currentCulture);
            string cultureName = currentCulture;
            if (cultureInfo.CultureTypes.HasFlag(CultureTypes.SpecificCultures) && !SupportedSpecifcCultures.Contains(cultureName)) {
                cultureName = cultureInfo.Parent.Name;
            }
            WebControl.Source = new Uri("asset://local/html/default." + cultureName + ".html");

            // The interceptor can only be attached to a running core. If the core has not started
            // yet, a one-shot Started handler attaches it and then unsubscribes itself.
            if (WebCore.IsRunning) {
                WebCore.ResourceInterceptor = this;
            }
            else {
                // Declared as null first so the lambda can refer to its own delegate when it
                // removes itself from WebCore.Started.
                CoreStartEventHandler handler = null;
                handler = (s, e) => {
                    WebCore.Started -= handler;
                    WebCore.ResourceInterceptor = this;
                };
                WebCore.Started += handler;
            }

            // The .NET UI culture follows GetCurrentCultureCode, which can differ from the page
            // suffix chosen above: for de-AT the page is default.de.html while resources use
            // de-AT. It is set before Title is formatted so the caption resource is read in this
            // culture.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(GetCurrentCultureCode());
            Title = string.Format(DashboardResources.TelrirexDashboardBuilderCaption, "Telrirex");
            var product = new BelroTiaProfessionalProduct(string.Empty);
            ActivationTokenManager.Instance.Initialize(product);
        }
        
        /// <summary>
        /// Restores the saved window placement through SetStartupState once the element has
        /// finished initialising.
        /// </summary>
        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
            SetStartupState();
        }

        /// <summary>
        /// Both web controls are disposed before the core is shut down. The IsDisposed checks
        /// matter because WebControl_Crashed may already have disposed the main control. After
        /// WebCore.Shutdown no web call can run.
        /// </summary>
        protected override void OnClosed(EventArgs e) {
            base.OnClosed(e);
            if (WebControl != null && !WebControl.IsDisposed) {
                WebControl.Dispose();
            }
            if (WebControlError != null && !WebControlError.IsDisposed) {
                WebControlError.Dispose();
            }
            WebCore.Shutdown();
        }

        /// <summary>
        /// Runs start-up once the page's DOM is ready. It initialises the page app, loads the Kendo
        /// culture, starts analytics, registers the activation action and validates the license. It
        /// then stops unlicensed, opens service settings, or loads data sources and opens either
        /// the CEIP window or the open-dashboard window.
        /// </summary>
        private void WebControl_DocumentReady(object sender, UrlEventArgs e) {
            try {
                #region [ Set Up Application ]
                string productName = "Telrirex Global";
                // initApplication returns the page's application object as a JSObject. The using
                // block below disposes it, and its dashboardBuilder member is later passed to
                // LoadDataSources.
                dynamic dashboardBuilder = (JSObject)WebControl.ExecuteJavascriptWithResult("initApplication('" + productName + "');");

                using (dashboardBuilder) {
                    string currentCultureCode = GetCurrentCultureCode();
                    string setCulture = "kendo.culture(\"" + currentCultureCode + "\");";
                    string cultureScript = "$.getScript(\"../scripts/telrirex/shared/kendo/cultures/kendo.culture."+currentCultureCode+".min.js\").done(function() { " + setCulture + " });";
                    WebControl.ExecuteJavascript(cultureScript);


                    #region [ Initiate CEIP ]
                    try {
                        // Starting the analytics session is best effort; a failure to read the
                        // user id or to start the session does not stop start-up.
                        DashboardBuilderAnalyticsManager.Instance.SessionStart(WebControl, JSProxyManager.DashboardServiceClientProxy.GetCeipUserId());
                    }
                    catch {
                    }
                    #endregion

                    // Lets other parts of the program open the licensing window through the
                    // mediator; MainWindow_Closing unregisters this action.
                    Mediator.Instance.RegisterAction(MediatorNotifications.DisplayDashboardBuilderActivationWindow, new Action(ShowActivationWindow));

                    // There are three outcomes. A valid license continues. A corrupt activation
                    // token sends its message to setUnlicensed and sets jsonWebTokenExpired, so
                    // the method ends without a second setUnlicensed call. A false result calls
                    // setUnlicensed with no message and returns. Other exceptions from
                    // ValidateLicense reach the outer catch.
                    bool canOpenBuilder = false;
                    bool jsonWebTokenExpired = false;
                    try {
                        canOpenBuilder = JSProxyManager.DashboardServiceClientProxy.ValidateLicense();
                    }
                    catch (CorruptTelrirexActivationTokenException corruptAcivationTokenException) {
                        // JavaScriptStringEncode escapes the message, so quotes inside it cannot
                        // end the single-quoted JavaScript string.
                        WebControl.ExecuteJavascript("dashboardBuilder.setUnlicensed('" + HttpUtility.JavaScriptStringEncode(corruptAcivationTokenException.Message) + "');");
                        jsonWebTokenExpired = true;
                    }
                    if (!canOpenBuilder && !jsonWebTokenExpired) {
                        WebControl.ExecuteJavascript("dashboardBuilder.setUnlicensed();");
                        return;
                    }
                    else if (canOpenBuilder) {
                        try {
                            // With no server name or a port of zero or less, only the service
                            // settings dialog opens and no data is loaded.
                            if (string.IsNullOrEmpty(TelrirexSettings.Instance.ConfigurationServiceServer) ||
                                TelrirexSettings.Instance.ConfigurationServicePort <= 0) {
                                // Show: 'Service Settings' window
                                WebControl.ExecuteJavascript("dashboardBuilder.ServiceClient.openServiceSettings();");
                                return;
                            }

                            // The connection is tested before any data is read. If it throws, the
                            // catch below shows the error and opens the service settings.
                            JSProxyManager.DashboardServiceClientProxy.TestConnection();
                            #region [ Initialize UI Controls ]
                            // Reads the dashboardBuilder member of the object that initApplication
                            // returned. The using disposes this wrapper after the data sources
                            // have been added.
                            var applicationConfiguration = dashboardBuilder.dashboardBuilder;
                            using (applicationConfiguration) {
                                LoadDataSources(applicationConfiguration);
                            }

                            // The user id is always passed to the CEIP window. A null opt-in
                            // status means the user has not answered yet.
                            Guid userId = JSProxyManager.DashboardServiceClientProxy.GetCeipUserId();
                            bool? ceipOptInStatus = JSProxyManager.DashboardServiceClientProxy.GetCeipOptInStatus();
                            WebControl.ExecuteJavascript("$('#ceipWindow').data('telrirexCeipWindow').ceipUserId = '" + userId.ToString() + "';");

                            // Unanswered: the CEIP window opens and is told to open the dashboard
                            // window when it completes. Otherwise the stored choice goes to the
                            // CEIP window and the open-dashboard window opens directly.
                            if (ceipOptInStatus == null) {
                                #region [ B187050: R15 - D2112 - Telrirex Dashboard Builder CEIP Opt In Option ]
                                WebControl.ExecuteJavascript("$('#ceipWindow').data('telrirexCeipWindow').openDashboardWindowOnComplete = true;");
                                WebControl.ExecuteJavascript("$('#ceipWindow').data('telrirexCeipWindow').open();");
                                #endregion
                            }
                            else {
                                // bool.ToString yields "True" or "False", so ToLower turns it into
                                // a JavaScript literal true or false.
                                WebControl.ExecuteJavascript("$('#ceipWindow').data('telrirexCeipWindow').ceipOptIn = " + ceipOptInStatus.ToString().ToLower() + ";");
                                WebControl.ExecuteJavascript("$('#openDashboardWindow').data('telrirexOpenDashboardWindow').open();");
                            }
                            #endregion
                        }
                        catch (Exception exc) {
                            // Any failure in the service steps is reported, then the service
                            // settings dialog opens so the user can correct the server or port.
                            ErrorHandler.Handle(exc);
                            TelrirexMessageBox.Show(exc.GetErrorMessage(), string.Format(DashboardResources.TelrirexDashboardBuilderCaption, "Telrirex"), new MessageBoxButtonViewModel { IsDefault = true, Text = DashboardResources.OKCaption });
                            WebControl.ExecuteJavascript("dashboardBuilder.ServiceClient.openServiceSettings();");
                        }
                    }
                }
                #endregion
            }
            catch (Exception exc) {
                #region [ Renew Licensing Window ]
                // Any failure outside the service block, including an exception from
                // ValidateLicense, falls back to the unlicensed page. The nested try keeps a
                // failing script call from hiding the original error reported below.
                try {
                    WebControl.ExecuteJavascript("dashboardBuilder.setUnlicensed();");
                }
                catch {
                }
                #endregion
                ErrorHandler.Handle(exc);
                TelrirexMessageBox.Show(exc.GetErrorMessage(), string.Format(DashboardResources.TelrirexDashboardBuilderCaption, "Telrirex"), new MessageBoxButtonViewModel { IsDefault = true, Text = DashboardResources.OKCaption });
            }
        }

        private void WebControl_ConsoleMessage(object sender, ConsoleMessageEventArgs e) {
        }

        /// <summary>
        /// Creates the proxy manager once, on the first native view initialisation; the null check
        /// keeps a later initialisation from replacing it. It receives both web controls and this
        /// window.
        /// </summary>
        private void WebControl_NativeViewInitialized(object sender, WebViewEventArgs e) {
            if (JSProxyManager == null) {
                JSProxyManager = new JSProxyManager(WebControl, WebControlError, this);
            }
        }

        private void WebControl_WindowClose(object sender, WindowCloseEventArgs e) {
            // Only a close requested by the top-level page closes the window; a window.close()
            // from a frame is ignored.
            if (!e.IsCalledFromFrame) {
                Close();
            }
        }

        /// <summary>
        /// Shows JavaScript alert and confirm dialogs in the application's message box instead of
        /// the browser's own dialog.
        /// </summary>
        private void WebControl_OnShowJavascriptDialog(object sender, JavascriptDialogEventArgs e) {
            MessageBoxButton buttons = Utilities.GetMessageBoxButton(e.DialogFlags);
            MessageBoxButtonViewModel[] buttonViewModels = GetMessageBoxButtonViewModels(buttons);
            object res = TelrirexMessageBox.Show(e.Message, string.Format(DashboardResources.TelrirexDashboardBuilderCaption, "Telrirex"), buttonViewModels);
            // Only Confirm counts as acceptance. Choosing No (Deny) or dismissing the box (null
            // result) sets Cancel. Handled stops the default dialog from also showing.
            e.Cancel = res == null || (UtilityProxy.MessageBoxResult)res != UtilityProxy.MessageBoxResult.Confirm;
            e.Handled = true;
        }

        private void WebControl_OnShowContextMenu(object sender, ContextMenuEventArgs e) {
            // Marks every right-click as handled, so the page shows no context menu.
            e.Handled = true;
        }

        /// <summary>
        /// Saves the window position even if saving the dashboard fails later. Other errors are
        /// swallowed so that closing is not blocked by them. Choosing Cancel in the save dialog,
        /// or a failed save, keeps the window open.
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e) {
            try {
                DashboardBuilderAnalyticsManager.Instance.SessionEnd(WebControl);
                #region [ B189457: KB #12	Restore Telrirex Dashboard Builder Position when resizing ]
                // Only Maximized or Normal is stored; a minimized window is saved as Normal with
                // its current Left, Top, Width and Height.
                WindowState state = IsMaximized ? WindowState.Maximized : WindowState.Normal;
                FormUtility.SaveDashboardBuilderProperties(
                    new System.Windows.Point(Left, Top),
                    new System.Windows.Size(Width, Height),
                    state);
                #endregion

                // Removes the activation action registered in WebControl_DocumentReady.
                Mediator.Instance.UnregisterAction(MediatorNotifications.DisplayDashboardBuilderActivationWindow, this);

                // The page is queried only while the control is alive. After a crash,
                // WebControl_Crashed has already closed the dashboard and disposed the control.
                if (WebControl != null && !WebControl.IsCrashed && !WebControl.IsDisposed) {
                    dynamic applicationConfiguration = (JSObject)WebControl.ExecuteJavascriptWithResult("dashboardBuilder");
                    using (applicationConfiguration) {
                        if (applicationConfiguration.currentDashboard != null) {
                            // Visuals are unselected before the change check and before the
                            // thumbnail is taken.
                            applicationConfiguration.unselectVisuals();
                            if (applicationConfiguration.currentDashboard.hasChanged()) {
                                // Confirm saves and then closes. Cancel keeps the window open. Any
                                // other result, such as Deny, closes the dashboard without saving.
                                var result = JSProxyManager.UtilityProxy.ShowSaveDialog();
                                if (result == UtilityProxy.MessageBoxResult.Confirm) {
                                    try {
                                        // The thumbnail is placed on the dashboard object before
                                        // SaveDashboard sends it, so the saved dashboard carries
                                        // that image string.
                                        applicationConfiguration.currentDashboard.imageByteString = JSProxyManager.DashboardServiceClientProxy.GetDashboardThumbnail();
                                        JSProxyManager.DashboardServiceClientProxy.SaveDashboard(applicationConfiguration.currentDashboard);
                                    }
                                    catch (Exception exc) {
                                        ErrorHandler.Handle(exc);
                                        TelrirexMessageBox.Show(exc.GetErrorMessage(), string.Format(DashboardResources.TelrirexDashboardBuilderCaption, "Telrirex"), new MessageBoxButtonViewModel { IsDefault = true, Text = DashboardResources.OKCaption });
                                        e.Cancel = true;
                                        return;
                                    }
                                }
                                else if (result == UtilityProxy.MessageBoxResult.Cancel) {
                                    e.Cancel = true;
                                    return;
                                }
                            }

                            // This runs when the user saved or declined. A cancelled close
                            // returns above and keeps the dashboard open.
                            JSProxyManager.DashboardServiceClientProxy.CloseDashboard(applicationConfiguration.currentDashboard.id);
                        }
                    }
                }
            }
            catch {
            }
        }

        private void WebControl_OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // TargetURL is the link under the mouse. Asset links, blank targets and clicks over no
            // link stay inside the page.
            if (!WebControl.HasTargetURL || WebControl.TargetURL.Scheme == "asset" ||
                WebControl.TargetURL.AbsolutePath == "blank") {
                return;
            }

            // OnFilterNavigation blocks the in-view navigation to such URLs, so a clicked external
            // link opens only through the shell here.
            string url = WebControl.TargetURL.ToString();

            // Only well-formed absolute URLs reach Process.Start, which hands them to the shell's
            // default handler; relative or malformed targets are ignored.
            if (Uri.IsWellFormedUriString(url, UriKind.Absolute)) {
                try {
                    Process.Start(url);
                }
                catch {
                }
            }
        }

        /// <summary>
        /// After a renderer crash the open dashboard is closed on the service. The main control is
        /// then hidden and disposed, and the error control is shown in its place. This disposal is
        /// why OnClosed and MainWindow_Closing check IsDisposed and IsCrashed.
        /// </summary>
        private void WebControl_Crashed(object sender, CrashedEventArgs e) {
            dynamic applicationConfiguration = (JSObject)WebControl.ExecuteJavascriptWithResult("dashboardBuilder");
            using (applicationConfiguration) {
                if (applicationConfiguration != null &&
                    applicationConfiguration.currentDashboard != null) {
                    JSProxyManager.DashboardServiceClientProxy.CloseDashboard(applicationConfiguration.currentDashboard.id);
                }
            }

            WebControl.Visibility = System.Windows.Visibility.Hidden;
            WebControl.Dispose();
            WebControlError.Visibility = System.Windows.Visibility.Visible;
        }

        private void ShowActivationWindow() {
            // When service settings exist and ServiceTierInfo reports it cannot connect, a
            // connection test runs first. An exception from that test leaves this method before
            // the licensing window opens.
            if (TelrirexSettings.Instance.ConfigurationServiceIsConfigured()) {
                if (!ServiceTierInfo.Instance.CanConnect) {
                    using (SystemServiceClient client = TelrirexSettingsServiceClientProvider.Instance.GetSystemServiceClient()) {
                        client.TestServiceConnection();
                    }
                }
            }

            // The licensing window is modal, owned by this window and centred on it.
            Window window = new LicensingWindow(() => null) {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            window.DataContext = new LicensingViewModel(() => { return null; }, new TelrirexSettingsServiceClientProviderConfiguration());
            window.ShowDialog();
        }

        /// <summary>
        /// Reads the data sources from the service, sorts them by name in ascending order and adds
        /// each one to the page's application object, passing null as the first argument. Each item
        /// is disposed right after it is added.
        /// </summary>
        private void LoadDataSources(dynamic dashboardBuilder) {
            var dataSources = JSProxyManager.DashboardServiceClientProxy.ReadDataSources();
            var sortedDataSources = dataSources.OrderBy(dataSource => dataSource.name);
            foreach (dynamic dataSource in sortedDataSources) {
                using (dataSource) {
                    dashboardBuilder.addDataSource(null, dataSource);
                }
            }
        }

        /// <summary>
        /// Maps a JavaScript dialog's button set to view models. OK gives one default OK button
        /// returning Confirm. Any other set, such as OKCancel, gives Yes (default, Confirm) and No
        /// (cancel, Deny).
        /// </summary>
        private MessageBoxButtonViewModel[] GetMessageBoxButtonViewModels(MessageBoxButton buttons) {
            List<MessageBoxButtonViewModel> messageBoxButtons = new List<MessageBoxButtonViewModel>();
            if (buttons == MessageBoxButton.OK) {
                messageBoxButtons.Add(new MessageBoxButtonViewModel {
                    Text = DashboardResources.OKCaption,
                    IsDefault = true,
                    Data = UtilityProxy.MessageBoxResult.Confirm
                });
            }
            else {
                messageBoxButtons.Add(new MessageBoxButtonViewModel {
                    Text = DashboardResources.YesCaption,
                    IsDefault = true,
                    Data = UtilityProxy.MessageBoxResult.Confirm
                });
                messageBoxButtons.Add(new MessageBoxButtonViewModel {
                    Text = DashboardResources.NoCaption,
                    IsCancel = true,
                    Data = UtilityProxy.MessageBoxResult.Deny
                });
            }

            return messageBoxButtons.ToArray();
        }

        /// <summary>
        /// Uses the saved Language setting, or the thread culture's name when the setting is empty.
        /// The name is returned only if SupportedCultures contains it; otherwise the result is
        /// en-US.
        /// </summary>
        private string GetCurrentCultureCode() {
            string cultureCode = Settings.Default.Language;
            string defaultCultureCode = String.IsNullOrEmpty(cultureCode) ? Thread.CurrentThread.CurrentCulture.Name : cultureCode;

            // For example, fr-FR gives fr-FR; an empty setting on a pt-BR thread gives pt-BR; an
            // unlisted name such as xx-YY gives en-US. List.Contains compares ordinally, so case
            // must match exactly.
            return SupportedCultures.Contains(defaultCultureCode) ? defaultCultureCode : "en-US";
        }

        /// <summary>
        /// Calls SetForegroundWindow on the main window of processes that share this process's
        /// name. Errors from the lookup or from any single process are ignored, so the duplicate
        /// instance can still finish closing.
        /// </summary>
        private void ActivateExistingDashboardBuilderWindow() {
            try {
                Process currentProcess = Process.GetCurrentProcess();
                Process[] process = Process.GetProcessesByName(currentProcess.ProcessName);
                foreach (var p in process) {
                    if (p != currentProcess) {
                        try {
                            WinApi.SetForegroundWindow(p.MainWindowHandle);
                        }
                        catch {
                        }
                    }
                }
            }
            catch {
            }
        }

        #region [ TFS 181176: R3.1 A2 - D2412 - Telrirex Dashboard Builder Opens With The Prior Versions The Default Position ]
        /// <summary>
        /// Applies the saved placement. A saved Minimized state is skipped, so the window does not
        /// start minimized.
        /// </summary>
        private void SetStartupState() {
            System.Windows.Point location = FormUtility.DashboardBuilderLocation;
            System.Windows.Size size = FormUtility.DashboardBuilderSize;
            if (FormUtility.DashboardBuilderWindowState != WindowState.Minimized) {
                WindowState = FormUtility.DashboardBuilderWindowState;
            }

            // A location of (0,0) and a size of (0,0) mean nothing was saved and leave the XAML
            // defaults. A saved location is also skipped when FormUtility.LocationOnScreen rejects
            // it, so a window really closed at (0,0) reopens at its default position.
            if (location != new System.Windows.Point(0, 0)) {
                if (FormUtility.LocationOnScreen(location)) {
                    Left = location.X;
                    Top = location.Y;
                }
            }
            if (size != new System.Windows.Size(0, 0)) {
                Height = size.Height;
                Width = size.Width;
            }
        }
        #endregion

        #region [ R15 - B189115: KB #18 - Translate Telrirex Dashboard Builder to Supported Languages ]
        /// <summary>
        /// Fills the list once; the null check makes repeated calls do nothing. It mixes neutral
        /// names (fr), specific names (fr-CA) and script forms (sr-Latn-RS). Order does not matter,
        /// because the list is only searched with Contains.
        /// </summary>
        private void LoadSupportedCultures() {
            if (SupportedCultures == null) {
                SupportedCultures = new List<string>();
                SupportedCultures.Add("en-PH");
                SupportedCultures.Add("en-SG");
                SupportedCultures.Add("en-TT");
                SupportedCultures.Add("en-US");
                SupportedCultures.Add("en-ZA");
                SupportedCultures.Add("en-ZW");
                SupportedCultures.Add("es");
                SupportedCultures.Add("es-AR");
                SupportedCultures.Add("es-BO");
                SupportedCultures.Add("es-CL");
                SupportedCultures.Add("es-CO");
                SupportedCultures.Add("es-CR");
                SupportedCultures.Add("es-DO");
                SupportedCultures.Add("es-EC");
                SupportedCultures.Add("es-ES");
                SupportedCultures.Add("es-GT");
                SupportedCultures.Add("es-HN");
                SupportedCultures.Add("es-MX");
                SupportedCultures.Add("es-NI");
                SupportedCultures.Add("es-PA");
                SupportedCultures.Add("es-PE");
                SupportedCultures.Add("es-PR");
                SupportedCultures.Add("es-PY");
                SupportedCultures.Add("es-SV");
                SupportedCultures.Add("es-US");
                SupportedCultures.Add("es-UY");
                SupportedCultures.Add("es-VE");
                SupportedCultures.Add("et");
                SupportedCultures.Add("et-EE");
                SupportedCultures.Add("eu");
                SupportedCultures.Add("eu-ES");
                SupportedCultures.Add("fa");
                SupportedCultures.Add("fa-IR");
                SupportedCultures.Add("fi");
                SupportedCultures.Add("fi-FI");
                SupportedCultures.Add("fil");
                SupportedCultures.Add("fil-PH");
                SupportedCultures.Add("fo");
                SupportedCultures.Add("fo-FO");
                SupportedCultures.Add("fr");
                SupportedCultures.Add("fr-BE");
                SupportedCultures.Add("fr-CA");
                SupportedCultures.Add("fr-CH");
                SupportedCultures.Add("fr-FR");
                SupportedCultures.Add("fr-LU");
                SupportedCultures.Add("fr-MC");
                SupportedCultures.Add("fy");
                SupportedCultures.Add("fy-NL");
                SupportedCultures.Add("ga");
                SupportedCultures.Add("ga-IE");
                SupportedCultures.Add("gd");
                SupportedCultures.Add("gd-GB");
                SupportedCultures.Add("gl");
                SupportedCultures.Add("gl-ES");
                SupportedCultures.Add("gsw");
                SupportedCultures.Add("gsw-FR");
                SupportedCultures.Add("gu");
                SupportedCultures.Add("gu-IN");
                SupportedCultures.Add("ha");
                SupportedCultures.Add("ha-Latn");
                SupportedCultures.Add("ha-Latn-NG");
                SupportedCultures.Add("he");
                SupportedCultures.Add("he-IL");
                SupportedCultures.Add("hi");
                SupportedCultures.Add("hi-IN");
                SupportedCultures.Add("hr");
                SupportedCultures.Add("hr-BA");
                SupportedCultures.Add("hr-HR");
                SupportedCultures.Add("hsb");
                SupportedCultures.Add("hsb-DE");
                SupportedCultures.Add("hu");
                SupportedCultures.Add("hu-HU");
                SupportedCultures.Add("hy");
                SupportedCultures.Add("hy-AM");
                SupportedCultures.Add("id");
                SupportedCultures.Add("id-ID");
                SupportedCultures.Add("ig");
                SupportedCultures.Add("ig-NG");
                SupportedCultures.Add("ii");
                SupportedCultures.Add("ii-CN");
                SupportedCultures.Add("is");
                SupportedCultures.Add("is-IS");
                SupportedCultures.Add("it");
                SupportedCultures.Add("it-CH");
                SupportedCultures.Add("it-IT");
                SupportedCultures.Add("iu");
                SupportedCultures.Add("iu-Cans");
                SupportedCultures.Add("iu-Cans-CA");
                SupportedCultures.Add("iu-Latn");
                SupportedCultures.Add("iu-Latn-CA");
                SupportedCultures.Add("ja");
                SupportedCultures.Add("ja-JP");
                SupportedCultures.Add("ka");
                SupportedCultures.Add("ka-GE");
                SupportedCultures.Add("kk");
                SupportedCultures.Add("kk-KZ");
                SupportedCultures.Add("kl");
                SupportedCultures.Add("kl-GL");
                SupportedCultures.Add("km");
                SupportedCultures.Add("km-KH");
                SupportedCultures.Add("kn");
                SupportedCultures.Add("kn-IN");
                SupportedCultures.Add("ko");
                SupportedCultures.Add("kok");
                SupportedCultures.Add("kok-IN");
                SupportedCultures.Add("ko-KR");
                SupportedCultures.Add("ky");
                SupportedCultures.Add("ky-KG");
                SupportedCultures.Add("lb");
                SupportedCultures.Add("lb-LU");
                SupportedCultures.Add("lo");
                SupportedCultures.Add("lo-LA");
                SupportedCultures.Add("lt");
                SupportedCultures.Add("lt-LT");
                SupportedCultures.Add("lv");
                SupportedCultures.Add("lv-LV");
                SupportedCultures.Add("mi");
                SupportedCultures.Add("mi-NZ");
                SupportedCultures.Add("mk");
                SupportedCultures.Add("mk-MK");
                SupportedCultures.Add("ml");
                SupportedCultures.Add("ml-IN");
                SupportedCultures.Add("mn");
                SupportedCultures.Add("mn-Cyrl");
                SupportedCultures.Add("mn-MN");
                SupportedCultures.Add("mn-Mong");
                SupportedCultures.Add("mn-Mong-CN");
                SupportedCultures.Add("moh");
                SupportedCultures.Add("moh-CA");
                SupportedCultures.Add("mr");
                SupportedCultures.Add("mr-IN");
                SupportedCultures.Add("ms");
                SupportedCultures.Add("ms-BN");
                SupportedCultures.Add("ms-MY");
                SupportedCultures.Add("mt");
                SupportedCultures.Add("mt-MT");
                SupportedCultures.Add("nb");
                SupportedCultures.Add("nb-NO");
                SupportedCultures.Add("ne");
                SupportedCultures.Add("ne-NP");
                SupportedCultures.Add("nl");
                SupportedCultures.Add("nl-BE");
                SupportedCultures.Add("nl-NL");
                SupportedCultures.Add("nn");
                SupportedCultures.Add("nn-NO");
                SupportedCultures.Add("no");
                SupportedCultures.Add("nso");
                SupportedCultures.Add("nso-ZA");
                SupportedCultures.Add("oc");
                SupportedCultures.Add("oc-FR");
                SupportedCultures.Add("or");
                SupportedCultures.Add("or-IN");
                SupportedCultures.Add("pa");
                SupportedCultures.Add("pa-IN");
                SupportedCultures.Add("pl");
                SupportedCultures.Add("pl-PL");
                SupportedCultures.Add("prs");
                SupportedCultures.Add("prs-AF");
                SupportedCultures.Add("ps");
                SupportedCultures.Add("ps-AF");
                SupportedCultures.Add("pt");
                SupportedCultures.Add("pt-BR");
                SupportedCultures.Add("pt-PT");
                SupportedCultures.Add("qut");
                SupportedCultures.Add("qut-GT");
                SupportedCultures.Add("quz");
                SupportedCultures.Add("quz-BO");
                SupportedCultures.Add("quz-EC");
                SupportedCultures.Add("quz-PE");
                SupportedCultures.Add("rm");
                SupportedCultures.Add("rm-CH");
                SupportedCultures.Add("ro");
                SupportedCultures.Add("ro-RO");
                SupportedCultures.Add("ru");
                SupportedCultures.Add("ru-RU");
                SupportedCultures.Add("ru-UA");
                SupportedCultures.Add("rw");
                SupportedCultures.Add("rw-RW");
                SupportedCultures.Add("sa");
                SupportedCultures.Add("sah");
                SupportedCultures.Add("sah-RU");
                SupportedCultures.Add("sa-IN");
                SupportedCultures.Add("se");
                SupportedCultures.Add("se-FI");
                SupportedCultures.Add("se-NO");
                SupportedCultures.Add("se-SE");
                SupportedCultures.Add("si");
                SupportedCultures.Add("si-LK");
                SupportedCultures.Add("sk");
                SupportedCultures.Add("sk-SK");
                SupportedCultures.Add("sl");
                SupportedCultures.Add("sl-SI");
                SupportedCultures.Add("sma");
                SupportedCultures.Add("sma-NO");
                SupportedCultures.Add("sma-SE");
                SupportedCultures.Add("smj");
                SupportedCultures.Add("smj-NO");
                SupportedCultures.Add("smj-SE");
                SupportedCultures.Add("smn");
                SupportedCultures.Add("smn-FI");
                SupportedCultures.Add("sms");
                SupportedCultures.Add("sms-FI");
                SupportedCultures.Add("sq");
                SupportedCultures.Add("sq-AL");
                SupportedCultures.Add("sr");
                SupportedCultures.Add("sr-Cyrl");
                SupportedCultures.Add("sr-Cyrl-BA");
                SupportedCultures.Add("sr-Cyrl-CS");
                SupportedCultures.Add("sr-Cyrl-ME");
                SupportedCultures.Add("sr-Cyrl-RS");
                SupportedCultures.Add("sr-Latn");
                SupportedCultures.Add("sr-Latn-BA");
                SupportedCultures.Add("sr-Latn-CS");
                SupportedCultures.Add("sr-Latn-ME");
                SupportedCultures.Add("sr-Latn-RS");
                SupportedCultures.Add("sv");
                SupportedCultures.Add("sv-FI");
                SupportedCultures.Add("sv-SE");
                SupportedCultures.Add("sw");
                SupportedCultures.Add("sw-KE");
                SupportedCultures.Add("syr");
                SupportedCultures.Add("syr-SY");
                SupportedCultures.Add("ta");
                SupportedCultures.Add("ta-IN");
                SupportedCultures.Add("te");
                SupportedCultures.Add("te-IN");
                SupportedCultures.Add("tg");
                SupportedCultures.Add("tg-Cyrl");
                SupportedCultures.Add("tg-Cyrl-TJ");
                SupportedCultures.Add("th");
                SupportedCultures.Add("th-TH");
                SupportedCultures.Add("tk");
                SupportedCultures.Add("tk-TM");
                SupportedCultures.Add("tn");
                SupportedCultures.Add("tn-ZA");
                SupportedCultures.Add("tr");
                SupportedCultures.Add("tr-TR");
                SupportedCultures.Add("tt");
                SupportedCultures.Add("tt-RU");
                SupportedCultures.Add("tzm");
                SupportedCultures.Add("tzm-Latn");
                SupportedCultures.Add("tzm-Latn-DZ");
                SupportedCultures.Add("ug");
                SupportedCultures.Add("ug-CN");
                SupportedCultures.Add("uk");
                SupportedCultures.Add("uk-UA");
                SupportedCultures.Add("ur");
                SupportedCultures.Add("ur-PK");
                SupportedCultures.Add("uz");
                SupportedCultures.Add("uz-Cyrl");
                SupportedCultures.Add("uz-Cyrl-UZ");
                SupportedCultures.Add("uz-Latn");
                SupportedCultures.Add("uz-Latn-UZ");
                SupportedCultures.Add("vi");
                SupportedCultures.Add("vi-VN");
                SupportedCultures.Add("wo");
                SupportedCultures.Add("wo-SN");
                SupportedCultures.Add("xh");
                SupportedCultures.Add("xh-ZA");
                SupportedCultures.Add("yo");
                SupportedCultures.Add("yo-NG");
                SupportedCultures.Add("zh");
                SupportedCultures.Add("zh-CHS");
                SupportedCultures.Add("zh-CHT");
                SupportedCultures.Add("zh-CN");
                SupportedCultures.Add("zh-Hans");
                SupportedCultures.Add("zh-Hant");
                SupportedCultures.Add("zh-HK");
                SupportedCultures.Add("zh-MO");
                SupportedCultures.Add("zh-SG");
                SupportedCultures.Add("zh-TW");
                SupportedCultures.Add("zu");
                SupportedCultures.Add("zu-ZA");
                SupportedCultures.Add("af");
                SupportedCultures.Add("af-ZA");
                SupportedCultures.Add("am");
                SupportedCultures.Add("am-ET");
                SupportedCultures.Add("ar");
                SupportedCultures.Add("ar-AE");
                SupportedCultures.Add("ar-BH");
                SupportedCultures.Add("ar-DZ");
                SupportedCultures.Add("ar-EG");
                SupportedCultures.Add("ar-IQ");
                SupportedCultures.Add("ar-JO");
                SupportedCultures.Add("ar-KW");
                SupportedCultures.Add("ar-LB");
                SupportedCultures.Add("ar-LY");
                SupportedCultures.Add("ar-MA");
                SupportedCultures.Add("arn");
                SupportedCultures.Add("arn-CL");
                SupportedCultures.Add("ar-OM");
                SupportedCultures.Add("ar-QA");
                SupportedCultures.Add("ar-SA");
                SupportedCultures.Add("ar-SY");
                SupportedCultures.Add("ar-TN");
                SupportedCultures.Add("ar-YE");
                SupportedCultures.Add("as");
                SupportedCultures.Add("as-IN");
                SupportedCultures.Add("az");
                SupportedCultures.Add("az-Cyrl");
                SupportedCultures.Add("az-Cyrl-AZ");
                SupportedCultures.Add("az-Latn");
                SupportedCultures.Add("az-Latn-AZ");
                SupportedCultures.Add("ba");
                SupportedCultures.Add("ba-RU");
                SupportedCultures.Add("be");
                SupportedCultures.Add("be-BY");
                SupportedCultures.Add("bg");
                SupportedCultures.Add("bg-BG");
                SupportedCultures.Add("bn");
                SupportedCultures.Add("bn-BD");
                SupportedCultures.Add("bn-IN");
                SupportedCultures.Add("bo");
                SupportedCultures.Add("bo-CN");
                SupportedCultures.Add("br");
                SupportedCultures.Add("br-FR");
                SupportedCultures.Add("bs");
                SupportedCultures.Add("bs-Cyrl");
                SupportedCultures.Add("bs-Cyrl-BA");
                SupportedCultures.Add("bs-Latn");
                SupportedCultures.Add("bs-Latn-BA");
                SupportedCultures.Add("ca");
                SupportedCultures.Add("ca-ES");
                SupportedCultures.Add("co");
                SupportedCultures.Add("co-FR");
                SupportedCultures.Add("cs");
                SupportedCultures.Add("cs-CZ");
                SupportedCultures.Add("cy");
                SupportedCultures.Add("cy-GB");
                SupportedCultures.Add("da");
                SupportedCultures.Add("da-DK");
                SupportedCultures.Add("de");
                SupportedCultures.Add("de-AT");
                SupportedCultures.Add("de-CH");
                SupportedCultures.Add("de-DE");
                SupportedCultures.Add("de-LI");
                SupportedCultures.Add("de-LU");
                SupportedCultures.Add("dsb");
                SupportedCultures.Add("dsb-DE");
                SupportedCultures.Add("dv");
                SupportedCultures.Add("dv-MV");
                SupportedCultures.Add("el");
                SupportedCultures.Add("el-GR");
                SupportedCultures.Add("en");
                SupportedCultures.Add("en-029");
                SupportedCultures.Add("en-AU");
                SupportedCultures.Add("en-BZ");
                SupportedCultures.Add("en-CA");
                SupportedCultures.Add("en-GB");
                SupportedCultures.Add("en-IE");
                SupportedCultures.Add("en-IN");
                SupportedCultures.Add("en-JM");
                SupportedCultures.Add("en-MY");
                SupportedCultures.Add("en-NZ");
            }
        }

        /// <summary>
        /// Filled once, with zh-TW as its only entry. zh-TW therefore keeps its full name in the
        /// start-page URL, while other specific cultures such as fr-CA load their parent's page.
        /// </summary>
        private void LoadSupportedSpecificCultures() {
            if (SupportedSpecifcCultures == null) {
                SupportedSpecifcCultures = new List<string>();
                SupportedSpecifcCultures.Add("zh-TW");
            }
        }
        #endregion

        #region [ IResourceInterceptor Members ]

        /// <summary>
        /// Returning null lets each resource request proceed unchanged.
        /// </summary>
        ResourceResponse IResourceInterceptor.OnRequest(ResourceRequest request) {
            return null;
        }

        /// <summary>
        /// Returning true blocks a navigation. Requests from other views pass, and asset URLs pass
        /// so the packed start page and ApplicationData files load. Any other URL in the main view,
        /// or a null URL, is blocked, leaving external links to
        /// WebControl_OnPreviewMouseLeftButtonDown.
        /// </summary>
        bool IResourceInterceptor.OnFilterNavigation(NavigationRequest request) {
            if (request.ViewId != WebControl.Identifier) {
                return false;
            }
            if (request.Url != null && request.Url.Scheme == "asset") {
                return false;
            }
            return true;
        }
        #endregion
    }
}
