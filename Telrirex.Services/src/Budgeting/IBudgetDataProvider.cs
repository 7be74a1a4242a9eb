/*
 * Exposes budget, period, number and dimension data as queryable sources, so callers can build
 * filters and joins that run only when the query is enumerated.
 */
using System.Linq;

using BelviDor.Database.Entities;

namespace Telrirex.Services.Budgeting
{
    internal interface IBudgetDataProvider
    {
        IQueryable<BudgetEntity> Budgets { get; }
        IQueryable<BudgetPeriod> BudgetPeriods { get; }
        IQueryable<Dimension> Dimensions { get; }
        IQueryable<BudgetNumber> BudgetNumbers { get; }
        IQueryable<DimensionSet> DimensionSets { get; }
        IQueryable<DimensionValue> DimensionValues { get; }
        IQueryable<DimensionSetValue> DimensionSetValues { get; }
    }
}
