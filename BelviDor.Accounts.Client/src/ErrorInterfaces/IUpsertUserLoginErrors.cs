/*
 * Declares four settable delegate properties, each mapping a BelviDorServiceError to a bool, so an
 * implementer must supply a getter and setter for each.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IUpsertUserLoginErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> DuplicateLogin { get; set; }
        Func<BelviDorServiceError, bool> UserNotFound { get; set; }
        Func<BelviDorServiceError, bool> InvalidLoginType { get; set; }
    }
}
