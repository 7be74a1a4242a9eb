using GartaDex;
using Telrirex.Services.Shared;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.Data.SqlClient;
using Telrirex.Data.Shared;


namespace Telrirex.Services.Budgeting
{
    /// <summary>
    /// Период выборки бюджетов
    /// </summary>
    internal class BudgetQuery
    {
        /// <summary>
        /// Создает новый период выборки данных по бюджетам
        /// </summary>
        /// <param name="budgetId">Код бюджета</param>
        /// <param name="periodIds">Коды периодов</param>
        /// <param name="dimensionValueIdSets">Коды значений измерений</param>
        /// <param name="matchExact">Использовать точное соответсвие изменений</param>
        /// <param name="includeUnapproved">Включать неутвержденные данные</param>
        public BudgetQuery(Int64 budgetId, IEnumerable<Int64> periodIds, IEnumerable<Int64[]> dimensionValueIdSets, Boolean matchExact, Boolean includeUnapproved)
        {
            // Null id lists become empty sequences, so callers can enumerate them without null
            // checks.
            this.BudgetId = budgetId;
            this.PeriodIds = periodIds ?? Enumerable.Empty<Int64>();
            this.DimensionValueIdSets = dimensionValueIdSets ?? Enumerable.Empty<Int64[]>();
            this.MatchExact = matchExact;
            this.IncludeUnapproved = includeUnapproved;
        }

        public Int64 BudgetId { get; private set; }
        /// <summary>
        /// Kept as passed, not copied; later changes to the source collection show through.
        /// </summary>
        public IEnumerable<Int64> PeriodIds { get; private set; }
        public IEnumerable<Int64[]> DimensionValueIdSets { get; private set; }
        public Boolean MatchExact { get; private set; }
        public Boolean IncludeUnapproved { get; private set; }
    }
}
