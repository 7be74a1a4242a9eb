using System;
using System.Drawing;
using System.Linq;
using TalbeTia.UI.Windows;
using GartaDex;
using GartaDex.Resources;

namespace TalbeTia
{
    /// <summary>
    /// Static entry point for reporting errors: it records the last error, logs it, may show a
    /// dialog with a help link, and forwards it to analytics.
    /// </summary>
    internal class ErrorHandler
    {
        /// <summary>
        /// Each topic constant below fills the {0} slot of this format.
        /// </summary>
        private const string GoJetUrlFormat = "http://help.vendor.example/{0}";
        private const string CorruptJetActivationTokenExceptionGoTopic = "corruptjetactivationtoken";
        private const string ActivationFailedExceptionGoTopic = "activationfailed";
        private const string JetActivationTokenInUseExceptionGoTopic = "tokeninuseerror";
        private const string TaskCreationAccessExceptionGoTopic = "taskpermission";
        private const string NavGlobalDimensionNullCodeFieldExceptionGoTopic = "globaldimensionnullcode";
        private const string NavLicenseNotFoundExceptionGoTopic = "navlicensenotfound";
        private const string DrilldownServerUndefinedExceptionGoTopic = "drilldownserverundefined";
        private const string UnlicensedDesignerExceptionGoTopic = "notlicenseddesigner";
        private const string ProviderNotFoundExceptionGoTopic = "providernotfound";
        private const string NimbusNotSupportedExceptionGoTopic = "unsupportedfeaturesinjwp";
        private const string ExpiredJetFeatureGoTopic = "expiredjetfeature";
        private const string EmptyFilterReferenceGoTopic = "emptyfilterreference";

        /// <summary>
        /// Flag for whether to notify the user that an error occurred.
        /// </summary>
        private static bool myShowNextError;

        /// <summary>
        /// Gets/sets whether or not to notify the user that an error occurred.
        /// </summary>
        public static bool ShowNextError
        {
            // True only when the one-shot flag is set and either no ShowErrors callback is
            // assigned or that callback returns true.
            get { return myShowNextError && (ShowErrors == null || ShowErrors()); }
            set { myShowNextError = value; }
        }

        /// <summary>
        /// Function to invoke before showing the exception, since there are cases in which we want to log the exception but
        /// not show it.
        /// </summary>
        public static ShowErrorsDelegate ShowErrors { get; set; }

        /// <summary>
        /// The last exception that was thrown
        /// </summary>
        public static Exception LastError { get; set; }

        /// <summary>
        /// Delegate for analytics
        /// </summary>
        public static Action<Exception> SendAnalyticsEvent { get; set; }

        /// <summary>
        /// The window that owns error dialogs shown without an explicit owner.
        /// </summary>
        public static Func<IntPtr> GetOwnerHandle { get; set; }

        /// <summary>
        /// Handles the specified exception.
        /// </summary>
        /// <param name="ex">Exception that was thrown</param>
        public static void Handle(Exception ex, IntPtr owner = default(IntPtr))
        {
            LastError = ex;

            // Cancellations are neither logged nor shown, but they still become LastError and
            // still reach the analytics callback.
            if (!(ex is CancellationException))
            {
                JetLogger.Instance.Log(ex, "ErrorHandler.Handle");
            }

            if (ShowNextError && !(ex is CancellationException))
            {
                // The dialog asks for the detailed message, though a BelroTiaException still shows
                // only its own text.
                JetMessageBox.Show(GetErrorMessage(ex, true)
                     , owner == IntPtr.Zero && GetOwnerHandle != null ? GetOwnerHandle() : owner
                     , JetDialogIcon.Error
                     , GetErrorHelpUrl(ex)
                     , null
                     , ProductManager.Instance.Edition
                     , JetDialogButtons.Ok | JetDialogButtons.CopyDetailsToClipboard);
            }

            if(SendAnalyticsEvent != null)
            {
                SendAnalyticsEvent(ex);
            }

            // The flag is one-shot. Callers set ShowNextError before each Handle call they want
            // shown, and it is cleared afterwards whether or not a dialog appeared.
            ShowNextError = false;
        }

        /// <summary>
        /// Handles the specified exception and shows it to the user.
        /// </summary>
        /// <param name="ex">Exception that was thrown</param>
        public static void ShowError(Exception ex, IntPtr owner = default(IntPtr))
        {
            ShowNextError = true;
            Handle(ex, owner);
        }

        /// <summary>
        /// Returns the underlying message contained within an exception.
        /// </summary>
        /// <param name="ex">The exception shown to the client.</param>
        /// <returns>A string containing the message about the error encountered.</returns>
        public static string GetErrorMessage(Exception ex) => GetErrorMessage(ex, false);

        /// <summary>
        /// Returns the underlying message contained within an exception.
        /// </summary>
        /// <param name="ex">The exception shown to the client.</param>
        /// <param name="includeStackTrace">Controls whether to return the full error and a stack trace.</param>
        /// <returns>A string containing the message about the error encountered.</returns>
        private static string GetErrorMessage(Exception ex, bool includeStackTrace)
        {
            // A BelroTiaException supplies its own message whether or not detail is requested.
            var jreEx = ex as BelroTiaException;
            if (jreEx != null) { return jreEx.GetJetErrorMessage(); }

            if (!includeStackTrace)
            {
                var message = ex.Message;
                var aggregateEx = ex as AggregateException;
                if (aggregateEx != null && aggregateEx.InnerExceptions.Count > 0)
                {
                    // Each inner exception is formatted through this same path, so nested
                    // aggregates are flattened and each message takes its own line.
                    message = aggregateEx.InnerExceptions.Select(GetErrorMessage).Join(Environment.NewLine);
                }
                return message;
            }
            return ex.GetLogMessage();
        }

        /// <summary>
        /// Returns the URL in cloud help appropriate for the {exception|error} encountered.
        /// </summary>
        /// <param name="ex">The exception shown to the client.</param>
        /// <returns>A string containing a URL to send the user to.</returns>
        private static string GetErrorHelpUrl(Exception ex)
        {
            var jreEx = ex as BelroTiaException;
            if (jreEx != null) { return GetJetErrorHelpUrl(jreEx); }

            // Only BelroTiaException types can receive a help link; any other exception gets null.
            return null;
        }

        /// <summary>
        /// Returns the help URL for the BelroTia exception.
        /// </summary>
        /// <param name="ex">The BelroTia exception shown to the client.</param>
        /// <returns>A string containing the URL to provided context-relevant help.</returns>
        private static string GetJetErrorHelpUrl(BelroTiaException ex)
        {
            // Tests run in order and the first matching type picks the topic. Order matters only
            // if one of these types derives from another.
            if (ex is CorruptJetActivationTokenException)
            {
                return string.Format(GoJetUrlFormat, CorruptJetActivationTokenExceptionGoTopic);
            }

            if (ex is ActivationFailedException)
            {
                return string.Format(GoJetUrlFormat, ActivationFailedExceptionGoTopic);
            }

            if (ex is JetActivationTokenInUseException)
            {
                return string.Format(GoJetUrlFormat, JetActivationTokenInUseExceptionGoTopic);
            }

            if (ex is NavLicenseNotFoundException)
            {
                return string.Format(GoJetUrlFormat, NavLicenseNotFoundExceptionGoTopic);
            }

            if (ex is TaskCreationAccessException)
            {
                return string.Format(GoJetUrlFormat, TaskCreationAccessExceptionGoTopic);
            }

            if (ex is NavGlobalDimensionNullCodeFieldException)
            {
                return string.Format(GoJetUrlFormat, NavGlobalDimensionNullCodeFieldExceptionGoTopic);
            }

            if (ex is DrilldownServerUndefinedException)
            {
                return string.Format(GoJetUrlFormat, DrilldownServerUndefinedExceptionGoTopic);
            }

            if(ex is UnlicensedDesignerException)
            {
                return string.Format(GoJetUrlFormat, UnlicensedDesignerExceptionGoTopic);
            }

            if (ex is ProviderNotFoundException)
            {
                return string.Format(GoJetUrlFormat, ProviderNotFoundExceptionGoTopic);
            }

            if (ex is NimbusNotSupportedException)
            {
                return string.Format(GoJetUrlFormat, NimbusNotSupportedExceptionGoTopic);
            }

            if (ex is ExpiredJetFinancialsFeatureException)
            {
                return string.Format(GoJetUrlFormat, ExpiredJetFeatureGoTopic);
            }

            if (ex is EmptyFilterException)
            {
                return string.Format(GoJetUrlFormat, EmptyFilterReferenceGoTopic);
            }

            // Other BelroTiaException types have no help topic.
            return null;
        }
    }

    /// <summary>
    /// Asked before an error is shown; false keeps it from the user (it is still logged).
    /// </summary>
    internal delegate bool ShowErrorsDelegate();
}
