/*
 * Prepares an activation request for sending by email. The constructor wraps the request text in a
 * fixed message body and then embeds that body in a mailto URI. Two commands act on this text.
 * CopyCommand puts the body on the clipboard, and CreateEmailCommand hands the URI to
 * Process.Start. Both commands are created on first read and then reused. A failed Process.Start
 * is turned into an error shown through ErrorHandler, not thrown to the caller.
 */
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows;
using TalbeTia;
using TalbeTia.UI;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Licensing.ViewModels
{
    [Obfuscation(Exclude = true)]
    internal class EmailViewModel : PageViewModel
    {
        private const string ActivationEmailBody =
            "This is an automatically generated activation message.  Please do not modify it.  \r\n\r\nActivation request: {0}";

        private const string ActivationMailTo =
            "mailto:orders@vendor.example? subject=Licensing Request&body={0}";

        private const string OrdersEmailAddress = "orders@vendor.example";
        private Command myCopyCommand;
        private Command myCreateEmailCommand;

        public EmailViewModel(string activationRequest)
        {
            this.EmailBody = string.Format(CultureInfo.CurrentCulture, ActivationEmailBody, activationRequest);
            // MailTo is built from EmailBody, so the drafted email and the copied text carry the
            // same message.
            this.MailTo = string.Format(CultureInfo.CurrentCulture, ActivationMailTo, this.EmailBody);
        }

        public string EmailBody { get; private set; }

        /// <summary>
        /// Formatted once per instance with a fixed product name.
        /// </summary>
        public override string Title { get; } = string.Format(CultureInfo.CurrentCulture, StringResources.EmailToActivateCaptionV2, "Telrirex Global");

        public Command CopyCommand
        {
            get { return myCopyCommand ?? (myCopyCommand = new Command(() => Clipboard.SetText(EmailBody))); }
        }

        public Command CreateEmailCommand
        {
            get { return myCreateEmailCommand ?? (myCreateEmailCommand = new Command(CreateEmail)); }
        }

        public string SendActivationEmailMessage
        {
            get
            {
                // The orders address is repeated here as a plain constant for on-screen text,
                // apart from the address inside the mailto template.
                return string.Format(CultureInfo.CurrentCulture, StringResources.SendActivationEmailMessageV2,
                    OrdersEmailAddress);
            }
        }

        private string MailTo { get; set; }

        private void CreateEmail()
        {
            try
            {
                Process.Start(this.MailTo);
            }
            catch
            {
                ErrorHandler.ShowNextError = true;
                ErrorHandler.Handle(new BelroTiaException(StringResources.NoMailClientMessage));
            }
        }
    }
}
