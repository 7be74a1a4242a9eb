/*
 * Holds two settable BelviDorServiceError-to-bool delegates, ServiceNotRunning and UserNotFound,
 * with no shared base interface.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IGetUserErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> UserNotFound { get; set; }
    }
}
