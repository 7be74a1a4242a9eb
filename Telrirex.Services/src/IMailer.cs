/*
 * Sends a message with optional credentials, which default to null, and reports whether the mail
 * settings are valid.
 */
using System.Net;
using Telrirex.Services.Shared.Models.Email;

namespace Telrirex.Services
{
    interface IMailer
    {
        void Send(MessageInfo messageInfo, NetworkCredential credentials = null);
        bool HasValidSettings();
    }
}
