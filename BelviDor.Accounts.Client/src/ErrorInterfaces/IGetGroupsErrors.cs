/*
 * Declares one settable delegate from BelviDorServiceError to bool, named ServiceNotRunning.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IGetGroupsErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
    }
}
