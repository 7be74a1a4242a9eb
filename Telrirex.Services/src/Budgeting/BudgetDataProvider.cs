/*
 * Exposes the budget-related tables of one JetServiceEntities context as queryable sets for the
 * IBudgetDataProvider interface. Each property returns the context's set directly, so callers
 * compose LINQ queries that the context runs.
 */
using BelviDor.Database.Entities;
using System.Linq;

namespace Telrirex.Services.Budgeting
{
    internal class BudgetDataProvider : IBudgetDataProvider
    {
        public IQueryable<BudgetEntity> Budgets { get { return Entities.BudgetEntities; } }

        public IQueryable<BudgetPeriod> BudgetPeriods { get { return Entities.BudgetPeriods; } }

        public IQueryable<Dimension> Dimensions { get { return Entities.Dimensions; } }

        public IQueryable<BudgetNumber> BudgetNumbers { get { return Entities.BudgetNumbers; } }

        public IQueryable<DimensionSet> DimensionSets { get { return Entities.DimensionSets; } }

        public IQueryable<DimensionValue> DimensionValues { get { return Entities.DimensionValues; } }

        public IQueryable<DimensionSetValue> DimensionSetValues { get { return Entities.DimensionSetValues; } }

        #region Private Properties
        private JetServiceEntities Entities { get; set; }
        #endregion

        #region Constructor(s)
        /// <summary>
        /// Every property reads through the context passed here, so the provider shares that
        /// context's lifetime and tracked state with whoever created it.
        /// </summary>
        public BudgetDataProvider(JetServiceEntities entities)
        {
            Entities = entities;
        }
        #endregion
    }
}
