/*
 * Declares four settable delegate properties, each taking a BelviDorServiceError and returning a
 * bool, so an implementer must supply a getter and setter for each.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IProvisionAccountErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> DuplicateLogin { get; set; }
        Func<BelviDorServiceError, bool> TenantNotFound { get; set; }
        Func<BelviDorServiceError, bool> InvalidLoginType { get; set; }
    }
}
