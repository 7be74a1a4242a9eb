using System;
using System.Collections.Generic;
using System.Linq;
using BelviDor.Database.Entities;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;

namespace Telrirex.Services
{
    /// <summary>
    /// Budget mail: sent through the service's SMTP server as the acting user.
    /// </summary>
    internal partial class BudgetService
    {
        private bool AreSmtpSettingsConfigured()
        {
            return new SmtpMailer(JetServicesSettings.Instance.SmtpServer, JetServicesSettings.Instance.SmtpPort, JetServicesSettings.Instance.SmtpSendTimeout, JetServicesSettings.Instance.SmtpUseSsl).HasValidSettings();
        }

        /// <summary>
        /// The user has a sender address, and a password exactly when an SMTP user name is set.
        /// </summary>
        private bool AreUserEmailSettingsConfigured(UserEntity user)
        {
            var settings = new SmtpSettings(user.SmtpFrom, user.SmtpUsername, user.SmtpPassword);
            bool requiresPassword = !string.IsNullOrWhiteSpace(settings.GetDecryptedSmtpUsername());
            return !string.IsNullOrWhiteSpace(settings.GetDecryptedSmtpFrom()) && settings.HasSmtpPassword == requiresPassword;
        }

        private void SendEmailNotifications(TelrirexServiceEntities entities, UserEntity user, IEnumerable<MessageInfo> messages)
        {
            UserMail.Send(entities, user, messages);
        }
    }
}
