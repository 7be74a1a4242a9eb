/*
 * Mail is built up on one mailer instance and then sent. AddRecipient appends to the three
 * recipient lists, and the Subject, Body and AttachmentPath properties hold the rest of the
 * message. Send() packs that state into a MessageInfo, opens the attachment if one is set, and
 * hands the message to Send(MessageInfo). Send(MessageInfo) gets a token through an initializer
 * built from the M365 settings, stores it in AccessToken and posts the message as JSON to Graph.
 * Send() wraps the listed failures in JetMailException and clears the attachment path afterwards.
 * Recipients, subject and body stay in place until the caller changes them or calls
 * ClearRecipients.
 */
using Telrirex.Data.Shared.Nav;
using Telrirex.Services.Shared.Models.Email;
using GartaDex;
using GartaDex.Resources;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using TalbeTia;
using Attachment = Telrirex.Services.Shared.Models.Email.EmailConfiguration.Attachment;
using Body = Telrirex.Services.Shared.Models.Email.EmailConfiguration.Body;
using EmailAddress = Telrirex.Services.Shared.Models.Email.EmailAddress;
using From = Telrirex.Services.Shared.Models.Email.EmailConfiguration.From;
using M365EmailMessage = Telrirex.Services.Shared.Models.Email.EmailConfiguration.M365EmailMessage;
using Message = Telrirex.Services.Shared.Models.Email.EmailConfiguration.Message;
using Sender = Telrirex.Services.Shared.Models.Email.EmailConfiguration.Sender;
using Task = System.Threading.Tasks.Task;

namespace Telrirex.Framework
{
    /// <summary>
    /// Sends report mail as the configured Microsoft 365 sender through the Graph sendMail
    /// endpoint; recipients build up on the shared instance until ClearRecipients is called.
    /// </summary>
    internal class M365Mailer : IJetMail
    {
        /// <summary>
        /// This spreadsheet MIME type is given to the AttachmentInfo for every file that Send()
        /// attaches, whatever the file's extension.
        /// </summary>
        private const string attachmentContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        /// <summary>
        /// Backs Instance. It is created on first access through the constructor's default, an
        /// empty access token.
        /// </summary>
        private static M365Mailer myInstance;
        /// <summary>
        /// Recipients stay in these lists across sends. AddRecipient appends without checking for
        /// duplicates, so the same address added twice appears twice in the request, and only
        /// ClearRecipients empties the lists.
        /// </summary>
        private List<EmailAddress> ToEmailAddresses = new List<EmailAddress>();
        private List<EmailAddress> CcEmailAddresses = new List<EmailAddress>();
        private List<EmailAddress> BccEmailAddresses = new List<EmailAddress>();
        private string mySubject;
        private string myBody;
        private string myAttachmentPath;

        public static M365Mailer Instance
        {
            // Every caller that uses Instance shares one mailer, so a recipient added by one
            // caller is also sent with the next mail from another caller unless ClearRecipients
            // runs in between.
            get { return myInstance ?? (myInstance = new M365Mailer()); }
        }

        /// <summary>
        /// Send(MessageInfo) overwrites this with a fresh token before it builds the header, so the
        /// value passed to the constructor never reaches a request.
        /// </summary>
        private string AccessToken { get; set; }

        public M365Mailer(string accessToken = "")
        {
            AccessToken = accessToken;
        }

        /// <summary>
        /// Send does not reset Subject or Body, so they carry over to the next mail unless they are
        /// set again. If they are never set, they go into the request as null.
        /// </summary>
        public string Subject
        {
            get
            {
                return mySubject;
            }
            set
            {
                mySubject = value;
            }
        }

        public string AttachmentPath
        {
            get
            {
                return myAttachmentPath;
            }
            set
            {
                // Null or empty values clear the path. Send clears it too, so each mail carries
                // only the attachment set for it.
                if (!string.IsNullOrEmpty(value))
                {
                    myAttachmentPath = value;
                }
                else
                {
                    myAttachmentPath = null;
                }
            }
        }

        public string Body
        {
            get
            {
                return myBody;
            }
            set
            {
                myBody = value;
            }
        }

        public void AddRecipient(string emailAddress, MailRecipientType recipientType)
        {
            try
            {
                // A recipient type other than To, Cc or Bcc matches no case and adds nothing.
                switch (recipientType)
                {
                    case MailRecipientType.To:
                        // Address and display name are both the raw input string; errors from
                        // building the address are wrapped as JetMailException.
                        ToEmailAddresses.Add(new EmailAddress(emailAddress, emailAddress));
                        break;
                    case MailRecipientType.Cc:
                        CcEmailAddresses.Add(new EmailAddress(emailAddress, emailAddress));
                        break;
                    case MailRecipientType.Bcc:
                        BccEmailAddresses.Add(new EmailAddress(emailAddress, emailAddress));
                        break;
                }
            }
            catch (ArgumentNullException ex)
            {
                // ArgumentNullException is caught before ArgumentException because it derives from
                // it, and C# rejects a catch that an earlier catch already covers. Each exception
                // is rewrapped with the same user-facing message.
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

        public void Send()
        {
            JetLogger.Instance.Log();
            try
            {
                // The sender setting is used as both the address and the display name.
                // Send(MessageInfo) builds From and Sender again from the same setting rather than
                // from this value.
                var fromAddress = new EmailAddress(JetSettings.Instance.M365SenderEmail, JetSettings.Instance.M365SenderEmail);
                var email = new MessageInfo(ToEmailAddresses, CcEmailAddresses, BccEmailAddresses, fromAddress, Subject, Body);

                // FileMode.Open needs the file to exist. A missing file raises an I/O exception,
                // which none of the catches below list, so it reaches the caller as it is.
                if (!string.IsNullOrEmpty(AttachmentPath))
                {
                    // Send runs inside the using block because the attachment is read into Base64
                    // while building the request, which needs the stream still open.
                    using (var attachment = new FileStream(AttachmentPath, FileMode.Open))
                    {
                        var fileName = Path.GetFileName(AttachmentPath);
                        email.Attachments.Add(new AttachmentInfo(attachment, fileName, attachmentContentType));
                        // EnsureSuccessStatusCode turns a non-success Graph reply into an
                        // HttpRequestException, which the catch below rewraps as JetMailException.
                        Send(email).EnsureSuccessStatusCode();
                    }
                }
                else
                {
                    Send(email).EnsureSuccessStatusCode();
                }
            }
            catch (ArgumentNullException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // ArgumentNullException and ArgumentOutOfRangeException both derive from
                // ArgumentException, so both must come before it. Reordering these catches would
                // not compile.
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (ArgumentException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (ObjectDisposedException ex)
            {
                // ObjectDisposedException derives from InvalidOperationException, which is why it
                // is caught first.
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (System.InvalidOperationException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (HttpRequestException ex)
            {
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (System.Net.Mail.SmtpFailedRecipientException ex)
            {
                // SmtpFailedRecipientException derives from SmtpException and so precedes it. It
                // gets only the plain message, while the general SmtpException case below adds
                // detail.
                throw new JetMailException(StringResources.SendEmailFailedMessage, ex);
            }
            catch (System.Net.Mail.SmtpException ex)
            {
                // The detail line is the inner exception's message when there is one, otherwise
                // the exception's own message. It is appended on a new line after the standard
                // failure text.
                throw new JetMailException(StringResources.SendEmailFailedMessage + Environment.NewLine + (ex.InnerException != null ? ex.InnerException.Message : ex.Message), ex);
            }
            finally
            {
                // The field is set directly, bypassing the setter. This runs in finally, so the
                // path is cleared even when sending throws, and a retry has to set the attachment
                // again.
                myAttachmentPath = null;
            }
        }

        /// <summary>
        /// Returns the Graph response without checking its status; Send() checks it and reports
        /// a rejected message as an error.
        /// </summary>
        public HttpResponseMessage Send(MessageInfo messageInfo)
        {
            // Task.Run runs the token call on the thread pool so blocking on Result does not
            // deadlock on the caller's synchronization context.
            var result = Task.Run(() => GetBusinessCentralDataSourceInitializer()
                    .RetrieveEmailAccessToken()
                ).Result;

            // The token is stored on the instance before the header is built; the header reads the
            // field, not the result.
            SetMicrosoft365AccessToken(result.AccessToken);
            // A new client for each message carries this send's bearer and AnchorMailbox headers
            // as defaults. It is disposed when the method returns, after the response has been
            // read.
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
                // AnchorMailbox names the signed-in account so Exchange routes the request to that
                // mailbox.
                client.DefaultRequestHeaders.Add("AnchorMailbox", result.Account.Username);

                // The body goes out as plain text because ContentType is "Text". SaveToSentItems
                // keeps a copy in the sending mailbox's Sent Items.
                var requestBody = new StringContent(JsonSerializer.Serialize(new M365EmailMessage
                {
                    Message = new Message()
                    {
                        Subject = messageInfo.Subject,
                        Body = new Body()
                        {
                            ContentType = "Text",
                            Content = messageInfo.Body
                        },
                        ToRecipients = GetToRecipients(messageInfo.To),
                        CcRecipients = GetCcRecipients(messageInfo.Cc),
                        BccRecipients = GetBccRecipients(messageInfo.Bcc),
                        From = new From()
                        {
                            EmailAddress = new Services.Shared.Models.Email.EmailConfiguration.EmailAddress()
                            {
                                Address = JetSettings.Instance.M365SenderEmail,
                                Name = JetSettings.Instance.M365SenderEmail
                            }
                        },
                        Sender = new Sender()
                        {
                            EmailAddress = new Services.Shared.Models.Email.EmailConfiguration.EmailAddress()
                            {
                                Address = JetSettings.Instance.M365SenderEmail,
                                Name = JetSettings.Instance.M365SenderEmail
                            }
                        },
                        Attachments = GetAttachments(messageInfo.Attachments)
                    },
                    SaveToSentItems = true
                }), Encoding.UTF8, "application/json");

                // The mailbox in the URL is the signed-in account's user name, while From and
                // Sender use the configured sender address; Graph sends as the URL's user.
                var request = new HttpRequestMessage(HttpMethod.Post,
                    $"https://graph.microsoft.com/v1.0/users/{result.Account.Username}/sendMail")
                {
                    Content = requestBody
                };

                // Blocks on the send from a thread-pool task for the same deadlock reason as the
                // token call.
                return Task.Run(async () => await client.SendAsync(request)).Result;
            }
        }

        /// <summary>
        /// Only the recipient lists are emptied. Subject and Body keep their values, and the
        /// attachment path was already cleared by the last Send().
        /// </summary>
        public void ClearRecipients()
        {
            ToEmailAddresses.Clear();
            CcEmailAddresses.Clear();
            BccEmailAddresses.Clear();
        }

        /// <summary>
        /// Each address becomes a Graph recipient with the same address and name. Order and
        /// duplicates are kept, so the request lists recipients exactly as AddRecipient received
        /// them.
        /// </summary>
        private List<Services.Shared.Models.Email.EmailConfiguration.ToRecipient> GetToRecipients(List<EmailAddress> recipients)
        {
            var recipientsList = new List<Services.Shared.Models.Email.EmailConfiguration.ToRecipient>();
            // A null list gives an empty recipient list instead of an error.
            recipients?.ForEach(recipient =>
                recipientsList.Add(new Services.Shared.Models.Email.EmailConfiguration.ToRecipient()
                {
                    EmailAddress = new Services.Shared.Models.Email.EmailConfiguration.EmailAddress()
                    {
                        Address = recipient.Address,
                        Name = recipient.Name
                    }
                }));

            return recipientsList;
        }

        /// <summary>
        /// Same mapping as GetToRecipients, applied to the Cc list.
        /// </summary>
        private List<Services.Shared.Models.Email.EmailConfiguration.CcRecipient> GetCcRecipients(List<EmailAddress> recipients)
        {
            var recipientsList = new List<Services.Shared.Models.Email.EmailConfiguration.CcRecipient>();
            recipients?.ForEach(recipient =>
                recipientsList.Add(new Services.Shared.Models.Email.EmailConfiguration.CcRecipient()
                {
                    EmailAddress = new Services.Shared.Models.Email.EmailConfiguration.EmailAddress()
                    {
                        Address = recipient.Address,
                        Name = recipient.Name
                    }
                }));

            return recipientsList;
        }

        /// <summary>
        /// Same mapping again, applied to the Bcc list, which Graph delivers without showing it to
        /// the other recipients.
        /// </summary>
        private List<Services.Shared.Models.Email.EmailConfiguration.BccRecipient> GetBccRecipients(List<EmailAddress> recipients)
        {
            var recipientsList = new List<Services.Shared.Models.Email.EmailConfiguration.BccRecipient>();
            recipients?.ForEach(recipient =>
                recipientsList.Add(new Services.Shared.Models.Email.EmailConfiguration.BccRecipient()
                {
                    EmailAddress = new Services.Shared.Models.Email.EmailConfiguration.EmailAddress()
                    {
                        Address = recipient.Address,
                        Name = recipient.Name
                    }
                }));

            return recipientsList;
        }

        /// <summary>
        /// Every AttachmentInfo becomes an inline Graph file attachment, with the whole stream
        /// Base64-encoded into the JSON body. A null list gives an empty attachment list.
        /// </summary>
        private List<Attachment> GetAttachments(List<AttachmentInfo> attachments)
        {
            var attachmentList = new List<Attachment>();
            attachments?.ForEach(attachment =>
                attachmentList.Add(new Attachment()
                {
                    ODataType = "#microsoft.graph.fileAttachment",
                    Name = attachment.FileName,
                    ContentType = "application/json",
                    ContentBytes = ConvertStreamToBase64String(attachment.Content)
                }));

            return attachmentList;
        }

        private string ConvertStreamToBase64String(Stream content)
        {
            if (content != null)
            {
                byte[] buffer;
                using (var memoryStream = new MemoryStream())
                {
                    // Copies from the stream's current position, so a stream that has already been
                    // read yields only what is left.
                    content.CopyTo(memoryStream);
                    // The whole remaining stream is held in memory as a byte array before
                    // encoding, so memory use grows with the file size.
                    buffer = memoryStream.ToArray();
                }
                // Base64 turns each 3 bytes into 4 characters, rounding up: a 10-byte file gives
                // 16 characters, and a 30 000-byte file gives 40 000.
                return Convert.ToBase64String(buffer);
            }
            // A null stream gives an empty Base64 string, so the attachment is sent with no
            // content.
            return string.Empty;
        }

        /// <summary>
        /// Send(MessageInfo) is the only caller shown, and it sets the token just before the
        /// Authorization header reads AccessToken.
        /// </summary>
        private void SetMicrosoft365AccessToken(string accessToken)
        {
            AccessToken = accessToken;
        }

        private Office365AuthenticationProvider GetDataSourceProvider()
        {
            // Mailer authentication built from the M365 sender, tenant, client and account
            // settings, with tenant ID passed twice and Client as the caller.
            return new Office365AuthenticationProvider(() => NavWebServiceAuthenticationType.Mailer,
                    () => JetSettings.Instance.M365SenderEmail,
                    () => string.Empty,
                    () => JetSettings.Instance.M365TenantID,
                    () => "",
                    () => JetSettings.Instance.M365ClientID,
                    () => JetSettings.Instance.M365TenantID,
                    false,
                    Caller.Client,
                    () => "",
                    () => JetSettings.Instance.M365AccountID,
                    () => string.Empty);
        }

        /// <summary>
        /// A new provider and initializer are built for every call. The settings are therefore read
        /// afresh for each send, and the mailer keeps no sign-in state of its own beyond
        /// AccessToken.
        /// </summary>
        internal BusinessCentralDataSourceInitializer GetBusinessCentralDataSourceInitializer() 
            => new BusinessCentralDataSourceInitializer(GetDataSourceProvider());
    }
}
