/*
 * Declares two settable delegates from BelviDorServiceError to bool, named ServiceNotRunning and
 * UserNotFound.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IGetUserRolesErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }

        Func<BelviDorServiceError, bool> UserNotFound { get; set; }
    }
}
