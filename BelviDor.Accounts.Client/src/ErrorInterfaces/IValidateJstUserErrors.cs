/*
 * Holds four settable BelviDorServiceError-to-bool delegates, one for each error case named below,
 * and inherits from no other interface.
 */
using System;
using BelviDor.Shared.Client;

namespace BelviDor.Accounts.Client.ErrorInterfaces
{
    public interface IValidateJstUserErrors
    {
        Func<BelviDorServiceError, bool> ServiceNotRunning { get; set; }
        Func<BelviDorServiceError, bool> InvalidLoginType { get; set; }
        Func<BelviDorServiceError, bool> TenantNotFound { get; set; }
        Func<BelviDorServiceError, bool> UnsupportedLanguage { get; set; }
    }
}
