/*
 * Sends HTML e-mail over SMTP with MailKit, using the server, port, timeout and SSL settings given
 * at construction. Send and SendAsync follow the same steps: check the sender and recipient list,
 * drop recipients with blank addresses, then connect. Next they authenticate when credentials are
 * given and the server offers it, send the message built by GetMessage, and disconnect.
 * HasValidSettings lets callers test the settings beforehand; neither send method calls it.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Telrirex.Services.Shared.Models.Email;
using MailKit.Net.Smtp;
using MailKit.Security;
using MimeKit;

namespace Telrirex.Services
{
    internal class SmtpMailer
        : IMailer
    {
        #region Properties
        private string Server { get; set; }
        private int Port { get; set; }
        private int Timeout { get; set; }
        private bool EnableSsl { get; set; }
        /// <summary>
        /// With SSL enabled, port 465 uses TLS from the first byte, while any other port, such as
        /// 587, upgrades a plain connection with STARTTLS. Without SSL the connection is not
        /// encrypted.
        /// </summary>
        private SecureSocketOptions SslProtocol
        {
            get
            {
                if (EnableSsl)
                {
                    if (Port == 465)
                    {
                        return SecureSocketOptions.SslOnConnect;
                    }

                    return SecureSocketOptions.StartTls;
                }

                return SecureSocketOptions.None;
            }
        }
        #endregion

        #region Constructors
        public SmtpMailer(string server, int port, int timeout, bool enableSsl)
        {
            Server = server;
            Port = port;
            Timeout = timeout;
            EnableSsl = enableSsl;
        }
        #endregion

        #region Public Functions
        public bool HasValidSettings()
        {
            if (string.IsNullOrEmpty(Server))
            {
                return false;
            }

            // Valid ports run from 1 to 65535.
            if (Port <= 0 || Port > ushort.MaxValue)
            {
                return false;
            }

            // Only negative timeouts are rejected; zero passes.
            if (Timeout < 0)
            {
                return false;
            }

            return true;
        }

        public void Send(MessageInfo messageInfo, NetworkCredential credentials = null)
        {
            if (messageInfo == null)
            {
                throw new ArgumentNullException(nameof(messageInfo));
            }

            if (messageInfo.From == null)
            {
                throw new ArgumentNullException("messageInfo.From");
            }

            if (string.IsNullOrEmpty(messageInfo.From.Address))
            {
                throw new ArgumentException("messageInfo.From");
            }

            if (messageInfo.To == null)
            {
                throw new ArgumentNullException("messageInfo.To");
            }

            if (messageInfo.To.Count == 0)
            {
                throw new ArgumentException("messageInfo.To");
            }

            // The filtered list is written back onto the caller's MessageInfo, so the caller sees
            // the blank recipients removed.
            messageInfo.To = messageInfo.To.Where(t => !string.IsNullOrWhiteSpace(t.Address)).ToList();

            // If every recipient was blank, nothing is sent and no error is raised.
            if (messageInfo.To.Any())
            {
                using (SmtpClient Client = new SmtpClient())
                {
                    Client.Timeout = Timeout;
                    Client.Connect(Server, Port, SslProtocol);

                    if (credentials != null)
                    {
                        // Credentials are not used when the server does not announce
                        // authentication, and the send goes ahead unauthenticated.
                        if (Client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                        {
                            Client.Authenticate(credentials);
                        }
                    }

                    Client.Send(GetMessage(messageInfo));
                    // Passing true sends QUIT before the connection closes.
                    Client.Disconnect(true);
                }
            }
        }

        public async Task SendAsync(MessageInfo messageInfo, NetworkCredential credentials = null)
        {
            if (messageInfo == null)
            {
                throw new ArgumentNullException(nameof(messageInfo));
            }

            if (messageInfo.From == null)
            {
                throw new ArgumentNullException("messageInfo.From");
            }

            if (string.IsNullOrEmpty(messageInfo.From.Address))
            {
                throw new ArgumentException("messageInfo.From");
            }

            if (messageInfo.To == null)
            {
                throw new ArgumentNullException("messageInfo.To");
            }

            if (messageInfo.To.Count == 0)
            {
                throw new ArgumentException("messageInfo.To");
            }

            // Same filtering and write-back as in Send.
            messageInfo.To = messageInfo.To.Where(t => !string.IsNullOrWhiteSpace(t.Address)).ToList();

            if (messageInfo.To.Any())
            {
                using (SmtpClient client = new SmtpClient())
                {
                    client.Timeout = Timeout;
                    // Same connect, authenticate, send and disconnect order as Send, using the
                    // awaited MailKit calls.
                    await client.ConnectAsync(Server, Port, SslProtocol);

                    if (credentials != null)
                    {
                        if (client.Capabilities.HasFlag(SmtpCapabilities.Authentication))
                        {
                            await client.AuthenticateAsync(credentials);
                        }
                    }

                    await client.SendAsync(GetMessage(messageInfo));
                    await client.DisconnectAsync(true);
                }
            }
        }

        private MimeMessage GetMessage(MessageInfo messageInfo)
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(new MailboxAddress(messageInfo.From.Name, messageInfo.From.Address));
            foreach (EmailAddress to in messageInfo.To)
            {
                message.To.Add(new MailboxAddress(to.Name, to.Address));
            }

            message.Subject = messageInfo.Subject;
            BodyBuilder builder = new BodyBuilder();
            // The body is HTML-decoded first, so an entity-encoded body such as &lt;b&gt; is sent
            // as the markup <b>.
            builder.HtmlBody = WebUtility.HtmlDecode(messageInfo.Body);
            foreach (AttachmentInfo attachment in messageInfo.Attachments)
            {
                // Each attachment's ContentType string is parsed as a MIME type such as
                // application/pdf; a string that does not parse makes ContentType.Parse throw.
                builder.Attachments.Add(attachment.FileName, attachment.Content, ContentType.Parse(attachment.ContentType));
            }
                
            message.Body = builder.ToMessageBody();
            return message;
        }
        #endregion
    }
}
