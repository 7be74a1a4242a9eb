using TalbeTia;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Net;
using System.Net.Mail;

namespace Telrirex.Framework
{
    /// <summary>
    /// This class defines the methods used to send e-mail messages through an SMTP client.
    /// </summary>
    internal class SmtpMail : IJetMail
    {
        #region Fields

        /// <summary>
        /// One message is built up across calls to the setters and AddRecipient, then discarded
        /// after each Send.
        /// </summary>
        private MailMessage myMessage;

        private static SmtpMail myInstance;

        #endregion

        #region Singleton

        /// <summary>
        /// Lazy creation without a lock, the same pattern as ProgressManager.
        /// </summary>
        public static SmtpMail Instance => myInstance ?? (myInstance = new SmtpMail());

        public SmtpClient Client { get; set; }

        private MailMessage Message
        {
            // Created on first access. CreateMessage throws JetMailException when SmtpFrom is
            // empty or badly formed.
            get { return myMessage ?? (myMessage = CreateMessage()); }

            set { myMessage = value; }
        }

        private SmtpMail()
        {
            Client = CreateSmtpClient();
        }
        #endregion

        #region Public interface

        /// <summary>
        /// This property sets the subject of the e-mail message to the given string.
        /// </summary>
        /// <param name="subject">The given subject the e-mail message should have.</param>
        public string Subject
        {
            set
            {
                Message.Subject = value;
            }
        }

        /// <summary>
        /// This property sets the attachments to be included with e-mail message to the given file path.
        /// </summary>
        /// <param name="path">The full path to the files to be attached.</param>
        public string AttachmentPath
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Each assignment appends another attachment and never replaces earlier ones.
                    // Null or empty values are ignored.
                    Message.Attachments.Add(new Attachment(value));
                }
            }
        }

        /// <summary>
        /// This property sets the body of the e-mail message to the given string.
        /// </summary>
        /// <param name="body">The text string that should make up the body of the e-mail message.</param>
        public string Body
        {
            set
            {
                Message.Body = value;
            }
        }

        /// <summary>
        /// This method adds the given recipient to the message with the given recipient type.
        /// </summary>
        /// <param name="emailAddress">
        /// The e-mail address that should be added.
        /// </param>
        /// <param name="recipientType">
        /// The item describing whether the recipient is added as To, Cc or Bcc.
        /// </param>
        public void AddRecipient(string emailAddress, MailRecipientType recipientType)
        {
            try
            {
                switch (recipientType)
                {
                    case MailRecipientType.To:
                        // MailAddressCollection.Add accepts a comma-separated list, so one call
                        // can add several recipients.
                        Message.To.Add(emailAddress);
                        break;
                    case MailRecipientType.Cc:
                        Message.CC.Add(emailAddress);
                        break;
                    case MailRecipientType.Bcc:
                        Message.Bcc.Add(emailAddress);
                        break;
                }
            }
            catch (ArgumentNullException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (ArgumentException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (FormatException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
        }

        /// <summary>
        /// This method send the e-mail message to the recipeients set up in the recipient collections.
        /// </summary>
        public void Send()
        {
            JetLogger.Instance.Log();

            try
            {
                // Settings are read again on each Send, so server changes apply without a restart.
                ReloadClient();
                Client.Send(Message);
            }
            catch (ArgumentNullException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (ArgumentException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (ObjectDisposedException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (InvalidOperationException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (SmtpFailedRecipientException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (SmtpException ex)
            {
                // The inner exception usually holds the socket or server detail, so its message is
                // shown when there is one.
                throw new JetMailException($"{StringResources.SendEmailFailedMessage}{Environment.NewLine}{(ex.InnerException != null ? ex.InnerException.Message : ex.Message)}", ex);
            }
            finally
            {
                // Resets recipients, subject and attachments whether or not the send succeeded.
                // The next access creates a fresh message.
                myMessage?.Dispose();
                Message = null;
                // The client is disposed after each send. ReloadClient replaces it before the next
                // one.
                Client?.Dispose();               
            }
        }

        public SmtpClient CreateSmtpClient()
        {
            // Uses the configured port when one is set. Otherwise SmtpClient uses its default
            // port.
            var client = JetSettings.Instance.SmtpPort != null ? new SmtpClient(JetSettings.Instance.SmtpServer, (int)JetSettings.Instance.SmtpPort)
                                    {
                                        EnableSsl = JetSettings.Instance.UseSsl
                                    } 
                                    :  new SmtpClient(JetSettings.Instance.SmtpServer) 
                                        {
                                            EnableSsl = JetSettings.Instance.UseSsl
                                        };

            if (client.EnableSsl)
            {
                // Adds TLS 1.2 and 1.3 to the process-wide setting. The |= keeps protocols that
                // were already enabled, and the change affects every ServicePointManager
                // connection in the process.
                ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12 | SecurityProtocolType.Tls13;
            }

            if (JetSettings.Instance.SmtpTimeout != null)
            {
                // A timeout of zero or less keeps the SmtpClient default. The value is in seconds,
                // so 30 becomes 30000 ms.
                if (JetSettings.Instance.SmtpTimeout > 0)
                {
                    client.Timeout = ((int)JetSettings.Instance.SmtpTimeout) * 1000;
                }
            }

            try
            {
                if (!string.IsNullOrEmpty(JetSettings.Instance.SmtpUserName))
                {
                    client.Credentials = new NetworkCredential(JetSettings.Instance.SmtpUserName, JetSettings.Instance.SmtpPassword);
                }
                else
                {
                    // With no user name set, the current Windows identity is used.
                    client.UseDefaultCredentials = true;
                }
            }
            catch (InvalidOperationException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }

            return client;
        }

        public void ReloadClient()
        {
            try
            {
                Client = CreateSmtpClient();
            }
            catch (InvalidOperationException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
        }
        /// <summary>
        /// This method clears the recipient addresses.
        /// </summary>
        public void ClearRecipients()
        {
            Message.To.Clear();
            Message.CC.Clear();
            Message.Bcc.Clear();
        }
        #endregion

        #region Error handling

        /// <summary>
        /// This method creates a new e-mail message with the from address set.
        /// </summary>
        private MailMessage CreateMessage()
        {
            // Built in advance so that an empty address and a malformed one fail with the same
            // message.
            JetMailException exception = new JetMailException(StringResources.SendEmailFailedMessage,
                new BelroTiaException(string.Format(StringResources.InvalidEmailAddressMessage, JetSettings.Instance.SmtpFrom)));

            if (string.IsNullOrEmpty(JetSettings.Instance.SmtpFrom))
            {
                throw exception;
            }

            MailMessage mesage = new MailMessage();

            try
            {
                mesage.From = new MailAddress(JetSettings.Instance.SmtpFrom);
            }
            catch (FormatException)
            {
                throw exception;
            }

            return mesage;
        }
        #endregion
    }
}
