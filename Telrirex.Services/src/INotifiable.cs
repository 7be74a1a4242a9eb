/*
 * Produces a sequence of email notifications typed to EmailInfo or any subtype of it.
 */
using Telrirex.Services.Shared.Models.Email;
using System.Collections.Generic;

namespace Telrirex.Services
{
    interface INotifiable<T> where T : EmailInfo
    {
        IEnumerable<T> GetNotifications();
    }
}
