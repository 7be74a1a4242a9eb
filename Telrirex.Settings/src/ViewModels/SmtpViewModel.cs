using System.Reflection;
using System.Threading.Tasks;
using TalbeTia;
using Telrirex.Framework;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Settings.ViewModels
{
    /// <summary>
    /// The Email page: the SMTP server that reports are mailed through, or a Microsoft 365
    /// mailbox signed in to from here.
    /// </summary>
    [Obfuscation(Exclude = true)]
    internal class SmtpViewModel : PageViewModel
    {
        private bool myIsLoggedIn = !string.IsNullOrEmpty(JetSettings.Instance.M365AccountID);

        public SmtpViewModel() : base(StringResources.EmailHeader, StringResources.EmailSettingsCaption)
        {
        }

        public string SmtpServer
        {
            get => JetSettings.Instance.SmtpServer;
            set
            {
                JetSettings.Instance.SmtpServer = value;
                OnPropertyChanged(nameof(SmtpServer));
            }
        }

        public int? SmtpPort
        {
            get => JetSettings.Instance.SmtpPort;
            set
            {
                JetSettings.Instance.SmtpPort = value;
                OnPropertyChanged(nameof(SmtpPort));
            }
        }

        public string SmtpUserName
        {
            get => JetSettings.Instance.SmtpUserName;
            set
            {
                JetSettings.Instance.SmtpUserName = value;
                OnPropertyChanged(nameof(SmtpUserName));
            }
        }

        public string SmtpFrom
        {
            get => JetSettings.Instance.SmtpFrom;
            set
            {
                JetSettings.Instance.SmtpFrom = value;
                OnPropertyChanged(nameof(SmtpFrom));
            }
        }

        public string M365SenderEmail
        {
            get => JetSettings.Instance.M365SenderEmail;
            set
            {
                JetSettings.Instance.M365SenderEmail = value;
                OnPropertyChanged(nameof(M365SenderEmail));
            }
        }

        public bool IsLoggedIn => myIsLoggedIn;

        /// <summary>
        /// Signs in to the Microsoft 365 mailbox; the account and sender are stored by the sign-in.
        /// A cancelled or failed sign-in is shown and leaves the page logged out.
        /// </summary>
        public async Task LoginDynamics365()
        {
            try
            {
                await Task.Run(() => M365Mailer.Instance.GetBusinessCentralDataSourceInitializer().UpdateEmailSource());
                SetLoggedInStatus(isLoggedIn: true, shouldReset: false);
                OnPropertyChanged(nameof(M365SenderEmail));
            }
            catch (BelroTiaException exception)
            {
                ErrorHandler.ShowError(exception);
                SetLoggedInStatus(isLoggedIn: false, shouldReset: false);
            }
        }

        /// <summary>
        /// With shouldReset the signed-in account is also signed out of the token cache.
        /// </summary>
        public void SetLoggedInStatus(bool isLoggedIn, bool shouldReset)
        {
            if (shouldReset && !string.IsNullOrEmpty(JetSettings.Instance.M365AccountID))
            {
                M365Mailer.Instance.GetBusinessCentralDataSourceInitializer().SignOut(JetSettings.Instance.M365AccountID);
            }
            myIsLoggedIn = isLoggedIn;
            OnPropertyChanged(nameof(IsLoggedIn));
        }
    }
}
