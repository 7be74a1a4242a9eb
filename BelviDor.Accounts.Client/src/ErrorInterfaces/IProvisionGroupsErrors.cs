/*
 * Holds three settable BelviDorServiceError-to-bool delegates, one each for ServiceNotRunning,
 * TenantNotFound and GroupExists.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IProvisionGroupsErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> TenantNotFound { get; set; }
        Func<BelviDorServiceError, bool> GroupExists { get; set; }
    }
}
