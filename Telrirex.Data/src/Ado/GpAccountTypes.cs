/*
 * Combinable account-kind flags; ProfitAndLoss | BalanceSheet gives 3.
 */
using System;

namespace Telrirex.Data.Ado
{
    [Flags]
    internal enum GpAccountTypes
    {
        ProfitAndLoss = 1,
        BalanceSheet = 2
    };
}
