/*
 * Declares a single settable delegate, ServiceNotRunning, that maps a BelviDorServiceError to a
 * bool.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IGetUsersErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
    }
}
