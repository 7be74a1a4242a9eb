/*
 * Holds three settable delegates that map a BelviDorServiceError to a bool, one for each error
 * case named below.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IDeleteUserErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> DeleteSelf { get; set; }
        Func<BelviDorServiceError, bool> TenantNotFound { get; set; }
    }
}
