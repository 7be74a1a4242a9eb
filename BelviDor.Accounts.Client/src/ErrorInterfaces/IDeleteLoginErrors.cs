/*
 * Declares four settable delegate properties, each taking a BelviDorServiceError and returning a
 * bool, one for each error case named below.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IDeleteLoginErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> InvalidLoginType { get; set; }
        Func<BelviDorServiceError, bool> UserNotFound { get; set; }
        Func<BelviDorServiceError, bool> LoginCannotBeDeleted { get; set; }
    }
}
