/*
 * Mail contract: set subject, body and attachment path, add recipients by kind, then send.
 */
namespace Telrirex.Framework
{
    public enum MailRecipientType
    {
        /// <summary>
        /// Starting at 1 makes Cc 2 and Bcc 3, so 0 names no kind.
        /// </summary>
        To = 1,
        Cc,
        Bcc
    }

    public interface IJetMail
    {
        string Subject { set; }
        string AttachmentPath { set; }
        string Body { set; }
        void AddRecipient(string emailAddress, MailRecipientType recipientType);
        void Send();
        void ClearRecipients();
    }
}
