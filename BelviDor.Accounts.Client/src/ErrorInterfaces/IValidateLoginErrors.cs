/*
 * Declares one settable delegate, ServiceNotRunning, that maps a BelviDorServiceError to a bool.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IValidateLoginErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
    }
}
