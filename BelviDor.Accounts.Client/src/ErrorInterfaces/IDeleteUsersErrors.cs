/*
 * Declares the same three delegate properties as IDeleteUserErrors but inherits nothing from it,
 * so each interface is implemented separately.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IDeleteUsersErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> DeleteSelf { get; set; }
        Func<BelviDorServiceError, bool> TenantNotFound { get; set; }
    }
}
