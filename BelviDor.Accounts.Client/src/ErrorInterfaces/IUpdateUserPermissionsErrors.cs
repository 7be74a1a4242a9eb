/*
 * Declares two settable BelviDorServiceError-to-bool delegates, ServiceNotRunning and
 * UserNotFound, with no base interface.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IUpdateUserPermissionsErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> UserNotFound { get; set; }
    }
}
