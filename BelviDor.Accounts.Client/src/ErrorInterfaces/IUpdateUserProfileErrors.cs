/*
 * Holds three settable delegates that map a BelviDorServiceError to a bool, one each for
 * ServiceNotRunning, UserNotFound and InvalidEmail.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IUpdateUserProfileErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> UserNotFound { get; set; }
        Func<BelviDorServiceError, bool> InvalidEmail { get; set; }
    }
}
