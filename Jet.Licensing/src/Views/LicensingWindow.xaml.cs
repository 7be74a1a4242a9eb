/*
 * Drives the licensing wizard window. Command bindings swap the LicensingViewModel's CurrentPage
 * and its Other, Back and Close buttons between the menu, code-entry, email and service-tier
 * pages, and the Activate command dispatches on the current page's type. Each activation route
 * gets an ActivationToken (from the activation manager, a pasted email token or the platform),
 * turns it into a success or failure message, and posts an ActivationCompleteViewModel through the
 * Dispatcher. Online, service-tier and reactivation requests run on the thread pool, while
 * email-token and platform activation run on the calling thread. On failure Retry is wired to
 * reopen the page that started the attempt.
 */
namespace Telrirex.Licensing.Views
{
    #region Usings

    using TalbeTia;
    using TalbeTia.UI.Windows;
    using Jet.Encryption;
    using Telrirex.Licensing.Shared;
    using Telrirex.Licensing.ViewModels;
    using Telrirex.PlatformIntegration;
    using Telrirex.Services.Client.Clients;
    using Telrirex.Services.Shared.Models.Activation;
    using GartaDex;
    using GartaDex.Resources;
    using Telrirex.Telemetry.Models;
    using System;
    using System.Diagnostics;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;

    #endregion

    [Obfuscation(Exclude = true)]
    internal partial class LicensingWindow
    {
        #region Constructor

        /// <summary>
        /// getTokenCopy is called by the Reactivate handler to fetch the current token; the window
        /// keeps no token of its own.
        /// </summary>
        public LicensingWindow(Func<ActivationToken> getTokenCopy)
        {
            this.InitializeComponent();

            this.GetTokenCopy = getTokenCopy;

            this.Cancelled = false;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The cast assumes DataContext was set to a LicensingViewModel before any handler runs;
        /// otherwise it throws.
        /// </summary>
        private LicensingViewModel ViewModel
        {
            get
            {
                return (LicensingViewModel)this.DataContext;
            }
        }

        private bool Cancelled {  get; set; }

        private Stopwatch Stopwatch { get; set; }

        /// <summary>
        /// Set when a request starts and cleared in the dispatcher callback;
        /// ActivateButton_CanExecute reports false while it is true.
        /// </summary>
        private bool Loading { get; set; }

        private Func<ActivationToken> GetTokenCopy { get; set; }

        #endregion

        #region Methods

        #region Activation
        /// <summary>
        /// WaitCallback entry point for ThreadPool.QueueUserWorkItem. The state is either null (the
        /// service-tier route, which has no code) or a boxed activation code.
        /// </summary>
        private void Activate(object state)
        {
            this.Activate(() =>
            {
                // Null maps to Guid.Empty and anything else is unboxed as Guid. Because this runs
                // inside the other overload's try, a wrong type becomes an error page rather than
                // an unhandled exception on the worker thread.
                Guid? activationCode = state == null ? (Guid?)Guid.Empty : (Guid)state;

                //Reset any cached service client settings so that updated activation tokens are used on this request
                JetSettingsServiceClientProvider.Reset();

                return ActivationTokenManager.Instance.GetActivationToken(activationCode);
            });
        }

        /// <summary>
        /// Shared by the online, service-tier, reactivation and email routes. getToken runs on
        /// whatever thread called this method, the outcome is collected into success and message,
        /// and only the final page update is posted to the UI thread.
        /// </summary>
        private void Activate(Func<ActivationToken> getToken)
        {
            var success = false;

            var message = new StringBuilder();

            try
            {
                var token = getToken();

                // Fails when the token is null (null != true), is not valid for the current user,
                // or has already expired. For a null token the lifted < comparison is false, so
                // the first test alone catches it.
                if (token?.IsValidForCurrentUser() != true || token?.TokenExpirationDate < DateTime.UtcNow)
                {
                    success = false;

                    //This can happen if we cannot connect to internet (when we need to) or cannot connect to service tier (when we need to).
                    //We may not receive an exception but we did not receive a valid activation token.
                    //Let the user know about the error and ask them to retry or check their internet access.

                    string reason;
                    if (JetSettings.Instance.ActivateViaServiceTier)
                    {
                        // On a successful test connection, reason is replaced with a generic
                        // service-tier message; on failure it keeps the connection error from
                        // TryConnectToPrinoRio.
                        if (this.TryConnectToPrinoRio(out reason))
                        {
                            reason = string.Format(StringResources.CouldNotActivateViaPrinoRioMessage, "PrinoRio");
                        }
                    }
                    else
                    {
                        if (!EnvironmentUtility.HasInternetAccess)
                        {
                            reason = StringResources.InternetConnectionCouldNotBeEstablishedMessage;
                        }
                        else
                        {
                            reason = StringResources.CouldNotActivateViaInternetMessage;
                        }
                    }

                    // Environment.NewLine is passed as format argument 0 and the reason as
                    // argument 1.
                    message.Append(string.Format(StringResources.LicenseActivationFailedMessage, Environment.NewLine, reason));
                }
                else
                {

                    //If there is issue with the token this method will set success=false and appropriate messages in the message.
                    //Regardless we get a valid token here so it's best to continue with handling the token.
                    if (token.LicenseType != Services.Shared.Models.Activation.LicenseType.JetFinancials)
                    {
                        // Any license type other than JetFinancials takes the professional path;
                        // each helper sets success itself.
                        this.AddJetProfessionalTokenLicenseMessages(token, message, out success);
                    }
                    else
                    {
                        this.AddJetFinancialsTokenLicenseMessages(token, message, out success);
                    }

                    // Set the token expiration date
                    token.TokenExpirationDate = DateTime.UtcNow.AddHours(24);
                    // This runs whether or not the helper reported success, so a token with an
                    // unlicensed reason is still stamped 24 hours ahead and saved along with the
                    // settings.
                    token.Save();
                    JetSettings.Instance.Save(false);
                }
            }
            catch (Exception ex)
            {
                success = false;

                // Any exception from fetching, parsing or saving the token, including a failed
                // cast of the thread-pool state, ends here with its error text.
                message.Append(string.Format(StringResources.LicenseActivationFailedMessage, Environment.NewLine, ex.GetErrorMessage()));
            }

            // BeginInvoke queues the page change on the window's UI thread, so this works whether
            // Activate ran on a pool thread or on the UI thread.
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                this.Loading = false;
                this.ViewModel.BackVisible = false;

                // Captured before CurrentPage is replaced, because SetRetryCommand needs the page
                // that started the attempt, not the result page.
                var viewModelName = this.ViewModel.CurrentPage.GetType().Name;

                var caption = success ? StringResources.SuccessCaption : StringResources.ErrorCaption;
                this.ViewModel.CurrentPage = new ActivationCompleteViewModel(caption, message.ToString(), success);

                this.ViewModel.CloseText = StringResources.CloseCaption;

                if (!success)
                {
                    this.ViewModel.OtherText = StringResources.RetryCaption;
                    // For example, a failure from the code-entry page wires Retry to
                    // ActivateOnlineCommand, which opens a fresh ActivationCodeViewModel.
                    this.SetRetryCommand(viewModelName);
                }
            });
        }

        /// <summary>
        /// Platform route, run synchronously on the UI thread from its command handler. It asks the
        /// platform integration service for license information and, if any comes back, generates a
        /// platform token and builds the same messages as the other routes. Unlike Activate, this
        /// method does not stamp or save the token. It saves only the Platform setting, and only on
        /// success.
        /// </summary>
        private void ActivateViaPlatform()
        {
            var success = false;

            var message = new StringBuilder();

            try
            {
                var license = PlatformIntegrationService.Instance.GetLicenseInformation(true, true);
                // A null result is reported as an internet activation failure, and no token is
                // generated.
                if (license == null)
                {
                    success = false;

                    message.Append(string.Format(StringResources.LicenseActivationFailedMessage, Environment.NewLine, StringResources.CouldNotActivateViaInternetMessage));
                }
                else
                {
                    var token = ActivationToken.GeneratePlatformToken(false);

                    if (token.LicenseType != Services.Shared.Models.Activation.LicenseType.JetFinancials)
                    {
                        this.AddJetProfessionalTokenLicenseMessages(token, message, out success);
                    }
                    else
                    {
                        this.AddJetFinancialsTokenLicenseMessages(token, message, out success);
                    }

                    if (success)
                    {
                        JetSettings.Instance.Platform = true;
                        JetSettings.Instance.Save(false);
                    }
                }
            }
            catch (Exception ex)
            {
                success = false;

                message.Append(string.Format(StringResources.LicenseActivationFailedMessage, Environment.NewLine, ex.GetErrorMessage()));
            }

            // Same result-page update as in Activate. It is posted asynchronously even though this
            // method already runs on the UI thread, so the page changes after the handler returns.
            this.Dispatcher.BeginInvoke((Action)delegate
            {
                this.Loading = false;
                this.ViewModel.BackVisible = false;

                var viewModelName = this.ViewModel.CurrentPage.GetType().Name;

                var caption = success ? StringResources.SuccessCaption : StringResources.ErrorCaption;
                this.ViewModel.CurrentPage = new ActivationCompleteViewModel(caption, message.ToString(), success);

                this.ViewModel.CloseText = StringResources.CloseCaption;

                if (!success)
                {
                    this.ViewModel.OtherText = StringResources.RetryCaption;
                    this.SetRetryCommand(viewModelName);
                }
            });
        }

        /// <summary>
        /// Any UnlicensedReason other than NotApplicable is a failure reported with the token's own
        /// unlicensed message. Otherwise up to three space-separated sentences are built. A
        /// Designer with an expiration date gets the explanation, LicensedMessage with the Designer
        /// caption, and the expiry date. The expiry sentence is left out when ExpirationDate is
        /// null.
        /// </summary>
        private void AddJetProfessionalTokenLicenseMessages(ActivationToken token, StringBuilder message, out bool success)
        {
            if (token.UnlicensedReason != UnlicensedReason.NotApplicable)
            {
                message.Append(string.Format(StringResources.LicenseActivationFailedMessage, Environment.NewLine, token.GetUnlicensedMessage()));
                success = false;
            }
            else
            {
                var productName = "BelroTia";
                var status = token.UserStatus == UserLicenseStatus.Designer ? StringResources.DesignerCaption : StringResources.ViewerCaption;

                message.Append(string.Format(StringResources.ActivationExplanationMessage, productName));
                message.Append(' ');
                message.Append(string.Format(StringResources.LicensedMessage, status));

                if (token.ExpirationDate != null)
                {
                    message.Append(' ');
                    message.Append(string.Format(StringResources.JetLicenseExpirationMessage, token.ExpirationDate.Value.ToShortDateString()));
                }
                success = true;
            }
        }

        private void AddJetFinancialsTokenLicenseMessages(ActivationToken token, StringBuilder message, out bool success)
        {
            // Success needs a feature entry keyed 1 whose UnlicensedReason equals NotApplicable; a
            // missing entry or any other reason takes the failure branch.
            if (token.JetCspLicensedFeatures.TryGetValue(1, out FeatureInfo jetFinancialsFeatureInfo) && jetFinancialsFeatureInfo.UnlicensedReason == (int)UnlicensedReason.NotApplicable)
            {
                var productName = "BelroTia Financials";
                message.Append(string.Format(StringResources.ActivationExplanationMessage, productName));
                message.Append(' ');
                message.Append(string.Format(StringResources.LicensedJetFinancialsMessageV2, productName));
                message.Append(' ');
                // A null feature expiration still appends the expiry sentence, formatted with an
                // empty string.
                message.Append(string.Format(StringResources.JetLicenseExpirationMessage, jetFinancialsFeatureInfo.ExpirationDate?.ToShortDateString() ?? string.Empty));

                success = true;
            }
            else
            {
                message.Append(string.Format(StringResources.LicenseActivationFailedMessage, Environment.NewLine, token.GetUnlicensedMessage()));

                success = false;
            }
        }

        /// <summary>
        /// Acts only when a code was entered; with no code the click does nothing. Disabling the
        /// controls also turns Activate off through ControlsEnabled until the result page replaces
        /// this page.
        /// </summary>
        private void ActivateOnline(ActivationCodeViewModel activationCodeViewModel)
        {
            if (activationCodeViewModel.ActivationCode != null)
            {
                JetSettings.Instance.ActivateViaServiceTier = false;
                activationCodeViewModel.ControlsEnabled = false;
                activationCodeViewModel.ProgressVisible = true;
                // The Guid is boxed as the work-item state and unboxed by Activate(object).
                ThreadPool.QueueUserWorkItem(this.Activate, activationCodeViewModel.ActivationCode.Value);
            }
        }

        /// <summary>
        /// Runs Activate on the UI thread. ActivationToken.Parse reads the pasted token text, and
        /// Activate catches a parse exception and shows it as a failure page.
        /// </summary>
        private void ActivateViaEmail(EmailTokenViewModel emailTokenViewModel)
        {
            JetSettings.Instance.ActivateViaServiceTier = false;
            this.Activate(() => { return ActivationToken.Parse(emailTokenViewModel.ActivationToken); });
        }

        /// <summary>
        /// Checks the configurator's Host (not blank) and Port (1 to 65535) before anything else.
        /// An empty host, or a port of 0 or 70000, leaves the page as it is with no message.
        /// </summary>
        private void ActivateViaServiceTier(ActivateViaServiceTierViewModel activateViaServiceTierViewModel)
        {
            var bHostValid = !string.IsNullOrWhiteSpace(activateViaServiceTierViewModel.Configurator.Host);
            var port = activateViaServiceTierViewModel.Configurator.Port;
            var bPortValid = port >= 1 && port <= ushort.MaxValue;

            if (bHostValid && bPortValid)
            {
                activateViaServiceTierViewModel.ProgressVisible = true;
                // The service-tier flag is set before queuing because Activate reads it when
                // choosing the failure reason.
                JetSettings.Instance.ActivateViaServiceTier = true;

                // Queued without state, so Activate(object) receives null and requests a token
                // with Guid.Empty.
                ThreadPool.QueueUserWorkItem(this.Activate);
            }
        }

        /// <summary>
        /// Returns true and leaves errorMessage null when TestServiceConnection completes. Any
        /// exception, including one from creating the client, is logged and its message returned
        /// with false. The using block disposes the client whenever one was created.
        /// </summary>
        private bool TryConnectToPrinoRio(out string errorMessage)
        {
            errorMessage = null;

            try
            {
                using (SystemServiceClient client = JetSettingsServiceClientProvider.Instance.GetSystemServiceClient())
                {
                    // if the JetSettingsServiceClientProvider is available use it to test connection as it handles cases where windows auth isn't being used
                    client.TestServiceConnection();
                    return true;
                }
            }
            catch (Exception ex)
            {
                JetLogger.Instance.Log(ex);

                // if we couldn't get to the http endpoint then we're out of luck
                errorMessage = ex.GetErrorMessage();

                return false;
            }
        }
        #endregion

        #region Events
        #region Window Events
        /// <summary>
        /// Starts timing when the window loads; Window_Closed stops the timer and reports the
        /// elapsed seconds.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.Stopwatch = new Stopwatch();
            this.Stopwatch.Start();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            this.Stopwatch.Stop();
            // Within this class, Cancelled is set to true only by the Cancel command.
            ExcelAddInTelemetryManager.Instance.Log(new WindowEvent("Activation", this.Stopwatch.Elapsed.TotalSeconds, this.Cancelled));
        }

        #region CommandBindings
        private void CancelCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Settings are saved only in Activate's valid-token branch and after a successful
            // platform activation, so JetSettings is reloaded here before the window closes.
            JetSettings.Instance.Reload();
            this.Cancelled = true;
            this.Close();
        }

        private void ReactivateCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Activation_Reactivate", false));
            // Loading is cleared again only in the dispatcher callback that shows the result page.
            this.Loading = true;
            var activationToken = this.GetTokenCopy();

            // Reuses the token's code when the token exists, its code is not Guid.Empty, and its
            // unlicensed reason is not AlreadyActivatedOnMachine. A null token, or one with
            // Guid.Empty, goes to the registry lookup instead.
            if (activationToken != null && activationToken.Code != Guid.Empty && activationToken.UnlicensedReason != UnlicensedReason.AlreadyActivatedOnMachine)
            {
                //if we already have a token associated with a real activation code then just retry using the same activation code
                ThreadPool.QueueUserWorkItem(this.Activate, activationToken.Code);
            }
            else
            {
                //otherwise first time using product or token is invalid/missing, attempt to retrieve from registry
                EnvironmentUtility.TryGetRegistryActivationCode(out var guid);
                // The lookup's return value is not checked; whatever guid it leaves is passed as
                // the work-item state.
                ThreadPool.QueueUserWorkItem(this.Activate, guid);
            }

        }

        private void ActivateOnlineCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Activation_ActivateOnline", false));
            // Turns the Other button into Activate for the code-entry page; Back returns to the
            // menu.
            ViewModel.OtherText = StringResources.ActivateCaption;
            ViewModel.OtherCommand = LicensingCommands.ActivateCommand;
            ViewModel.CurrentPage = new ActivationCodeViewModel();
            ViewModel.BackVisible = true;
            ViewModel.BackCommand = LicensingCommands.BackCommand;
        }

        private void ActivateViaServiceTier_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Activation_ActivateViaServiceTier", false));
            ViewModel.OtherText = StringResources.ActivateCaption;
            ViewModel.OtherCommand = LicensingCommands.ActivateCommand;
            // A new page is built on each visit, so each visit also creates a fresh configurator
            // from settings.
            ViewModel.CurrentPage = new ActivateViaServiceTierViewModel();
            ViewModel.BackVisible = true;
            ViewModel.BackCommand = LicensingCommands.BackCommand;
        }

        private void HyperlinkCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Convert.ToString gives an empty string for a null parameter, which Process.Start
            // then receives.
            Process.Start(Convert.ToString(e.Parameter));
        }

        private void ActivateCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Dispatches on the current page's type: code entry starts online activation, the
            // email-token page parses the pasted token, and the service-tier page checks host and
            // port. Any other page does nothing beyond clearing OtherText.
            ViewModel.OtherText = string.Empty;
            var activationCodeViewModel = ViewModel.CurrentPage as ActivationCodeViewModel;
            if (activationCodeViewModel != null)
            {
                this.ActivateOnline(activationCodeViewModel);
            }

            var emailTokenViewModel = ViewModel.CurrentPage as EmailTokenViewModel;
            if (emailTokenViewModel != null)
            {
                this.ActivateViaEmail(emailTokenViewModel);
            }

            var activateViaServiceTierViewModel = ViewModel.CurrentPage as ActivateViaServiceTierViewModel;
            if (activateViaServiceTierViewModel != null)
            {
                this.ActivateViaServiceTier(activateViaServiceTierViewModel);
            }
        }

        private void ActivateViaEmailCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Activation_ActivateViaEmail", false));
            JetSettings.Instance.ActivateViaServiceTier = false;
            // Reuses the code-entry page, but Next is bound to EmailCommand, so the entered code
            // builds an email request instead of activating online.
            ViewModel.OtherText = StringResources.NextCaption;
            ViewModel.OtherCommand = LicensingCommands.EmailCommand;
            ViewModel.CurrentPage = new ActivationCodeViewModel();
            ViewModel.BackVisible = true;
            ViewModel.BackCommand = LicensingCommands.BackCommand;
        }

        private void EmailCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var activationCodeViewModel = ViewModel.CurrentPage as ActivationCodeViewModel;
            if (activationCodeViewModel != null)
            {
                // Builds the request from the entered code; ActivationCode.Value requires that a
                // code was entered.
                var activationRequest = ActivationTokenManager.Instance.Product.GetActivationRequest(activationCodeViewModel.ActivationCode.Value);
                ViewModel.OtherText = string.Empty;
                ViewModel.OtherCommand = null;
                ViewModel.CurrentPage = new EmailViewModel(activationRequest.ToString());
                ViewModel.BackVisible = true;
                // Back from the email page returns to the email route's code-entry page rather
                // than to the menu.
                ViewModel.BackCommand = LicensingCommands.ActivateViaEmailCommand;
            }
        }

        private void EmailTokenCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Activation_EnterActivationToken", false));
            ViewModel.OtherText = StringResources.ActivateCaption;
            ViewModel.OtherCommand = LicensingCommands.ActivateCommand;
            ViewModel.CurrentPage = new EmailTokenViewModel();
            ViewModel.BackVisible = true;
            ViewModel.BackCommand = LicensingCommands.BackCommand;
        }

        /// <summary>
        /// End of the email route: only Close remains, with Other and Back cleared.
        /// </summary>
        private void EmailCompleteCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.OtherText = string.Empty;
            ViewModel.OtherCommand = null;
            ViewModel.CloseText = StringResources.CloseCaption;
            ViewModel.CurrentPage = new EmailCompleteViewModel(StringResources.ActivateViaEmailCaption);
            ViewModel.BackVisible = false;
            ViewModel.BackCommand = null;
        }

        /// <summary>
        /// Default Retry target: rebuilds the menu page from the main view model's
        /// ReactivateVisible and Configurator and resets Close to the cancel caption.
        /// </summary>
        private void RetryCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.OtherText = string.Empty;
            ViewModel.CloseText = StringResources.CancelWpfCaption;
            ViewModel.CurrentPage = new ActivateViewModel(ViewModel.ReactivateVisible, ViewModel.Configurator);
        }

        /// <summary>
        /// Like Retry, but also hides and unbinds Back, since the menu is the first page.
        /// </summary>
        private void BackCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ViewModel.OtherText = string.Empty;
            ViewModel.CloseText = StringResources.CancelWpfCaption;
            ViewModel.CurrentPage = new ActivateViewModel(ViewModel.ReactivateVisible, ViewModel.Configurator);
            ViewModel.BackVisible = false;
            ViewModel.BackCommand = null;
        }

        private void ActivateViaPlatformCommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ExcelAddInTelemetryManager.Instance.Log(new ClickEvent("Activation_ActivateViaPlatform", false));
            this.Loading = true;
            JetSettings.Instance.ActivateViaServiceTier = false;
            // Called directly, so platform activation blocks the UI thread until
            // GetLicenseInformation returns.
            this.ActivateViaPlatform();
        }
        #endregion
        #endregion

        private void ActivateButton_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // While a request is in flight (Loading is true), the bound command reports that it
            // cannot execute.
            e.CanExecute = !this.Loading;
        }

        #endregion
        #endregion

        private void SetRetryCommand(string viewModelName)
        {
            // Maps the page that started a failed attempt to the command that reopens it; any
            // other page name falls back to RetryCommand, which returns to the menu.
            switch (viewModelName)
            {
                case nameof(ActivationCodeViewModel):
                    this.ViewModel.OtherCommand = LicensingCommands.ActivateOnlineCommand;
                    break;
                case nameof(ActivateViaServiceTierViewModel):
                    this.ViewModel.OtherCommand = LicensingCommands.ActivateViaServiceTierCommand;
                    break;
                case nameof(EmailTokenViewModel):
                    this.ViewModel.OtherCommand = LicensingCommands.EmailTokenCommand;
                    break;
                default:
                    this.ViewModel.OtherCommand = LicensingCommands.RetryCommand;
                    break;
            }
        }
    }
}
