using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BelviDor.Database.Entities;
using Telrirex.Services.Shared.Models;
using Telrirex.Services.Shared.Models.Email;

namespace Telrirex.Services
{
    /// <summary>
    /// Mail sent on a user's behalf through the service's SMTP server.
    /// </summary>
    internal static class UserMail
    {
        /// <summary>
        /// Sends each message from the user (their address, else their SMTP sender) with their
        /// SMTP credentials; a sender or recipient given by user id only gets that user's address.
        /// A message that fails is logged and the others are still sent.
        /// </summary>
        public static void Send(JetServiceEntities entities, UserEntity user, IEnumerable<MessageInfo> messages)
        {
            var settings = new SmtpSettings(user.SmtpFrom, user.SmtpUsername, user.SmtpPassword);
            string username = settings.GetDecryptedSmtpUsername();
            NetworkCredential credentials = string.IsNullOrEmpty(username) ? null : new NetworkCredential(username, settings.GetDecryptedSmtpPassword());
            EmailAddress from = user.ToEmailAddress();
            if (string.IsNullOrEmpty(from.Address))
            {
                from.Address = settings.GetDecryptedSmtpFrom();
            }

            var mailer = new SmtpMailer(JetServicesSettings.Instance.SmtpServer, JetServicesSettings.Instance.SmtpPort, JetServicesSettings.Instance.SmtpSendTimeout, JetServicesSettings.Instance.SmtpUseSsl);
            foreach (MessageInfo message in messages)
            {
                try
                {
                    message.From = string.IsNullOrEmpty(message.From?.Address) ? from : message.From;
                    message.To = message.To.Select(to => string.IsNullOrEmpty(to.Address) && to.UserId > 0 ? entities.FindUser(to.UserId)?.ToEmailAddress() ?? to : to).ToList();
                    mailer.Send(message, credentials);
                }
                catch (Exception ex)
                {
                    ServiceLogger.LogException(ex, nameof(UserMail), nameof(Send));
                }
            }
        }
    }
}
