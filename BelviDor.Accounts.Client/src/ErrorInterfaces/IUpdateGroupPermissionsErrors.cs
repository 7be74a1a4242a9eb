/*
 * Declares two settable BelviDorServiceError-to-bool delegates, ServiceNotRunning and
 * GroupNotFound, with no base interface.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IUpdateGroupPermissionsErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> GroupNotFound { get; set; }
    }
}
