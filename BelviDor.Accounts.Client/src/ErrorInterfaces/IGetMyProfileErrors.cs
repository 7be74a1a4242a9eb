/*
 * Declares two settable delegates, each mapping a BelviDorServiceError to a bool:
 * ServiceNotRunning and UserNotFound.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IGetMyProfileErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> UserNotFound { get; set; }
    }
}
