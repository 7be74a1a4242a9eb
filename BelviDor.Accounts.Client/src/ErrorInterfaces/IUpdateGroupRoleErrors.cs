/*
 * Holds two settable delegates from BelviDorServiceError to bool, named ServiceNotRunning and
 * GroupNotFound.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IUpdateGroupRoleErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> GroupNotFound { get; set; }
    }
}
