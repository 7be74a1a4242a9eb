/*
 * Caption keys for a budget form, numbered 0 to 7 in declaration order.
 */
namespace Telrirex.Services.Shared
{
    public enum BudgetFormCaptionKey
    {
        DataEntry = 0,
        Account,
        Total,
        BudgetTotal,
        Segment,
        WorkItemPath,
        BudgetAllocation,
        RemainingBudgetAllocation
    }
}
