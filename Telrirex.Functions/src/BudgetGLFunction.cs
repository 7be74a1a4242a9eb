/*
 * Parses the positional arguments of a budget GL formula into one BudgetGLQueryInfo. The
 * constructor sets the function type and defaults the query type to Balance before any parsing
 * happens. ParseArgs then reads argument 1 as the budget name, argument 2 as the account filter,
 * arguments 3 and 4 as the start and end periods, argument 5 as the include-unapproved flag, and
 * each following pair as a dimension and its filter. Values supplied as arrays are joined with "|"
 * into a single filter string.
 */
using Telrirex.Services.Shared.Models.Budgeting;
using GartaDex;
using System;
using System.Linq;
using SR = GartaDex.Resources.StringResources;

namespace Telrirex.Functions
{
    internal class BudgetGLFunction : TelrirexFunction
    {
        private BudgetGLQueryInfo? myBudgetGLQueryInfo;

        public override string Name => GL;

        /// <summary>
        /// Created on first access and cached, so the constructor and ParseArgs write to the same
        /// instance.
        /// </summary>
        public BudgetGLQueryInfo BudgetQueryInfo => myBudgetGLQueryInfo = myBudgetGLQueryInfo ?? new BudgetGLQueryInfo();

        public BudgetGLFunction(object?[] args)
            : base(args)
        {
            FunctionType = FunctionTypes.Budget;

            // Make sure query type defaults to GL
            BudgetQueryInfo.QueryType = BudgetGLQueryType.Balance;
        }

        protected override void ParseArgs()
        {
            var budgetArg = GetArg(1, false, () => SR.BudgetCaption);
            var accountNumberArg = GetArg(2);
            var startPeriodArg = GetArg(3, false, () => SR.StartPeriodCaption);
            var endPeriodArg = GetArg(4, false, () => SR.EndPeriodCaption);
            var includeUnapprovedArg = GetArg(5, false, () => SR.IncludeUnapprovedCaption);

            // The null-forgiving operator only silences the compiler; the emptiness check that
            // follows turns a null or empty budget into an argument exception.
            BudgetQueryInfo.Budget = budgetArg.ExtractString() !;

            if (string.IsNullOrEmpty(BudgetQueryInfo.Budget))
            {
                throw new TelrirexFunctionArgumentException(SR.BudgetArgumentEmptyMessage);
            }

            BudgetQueryInfo.AccountNumberFilter = ParseAccountNumberArg(accountNumberArg);
            // A missing or wildcard period widens to DateTime.MinValue or DateTime.MaxValue,
            // leaving that end of the range open. The order check below then rejects a start that
            // falls after the end.
            BudgetQueryInfo.StartDate = ParseDateArg(startPeriodArg, DateTime.MinValue);
            BudgetQueryInfo.EndDate = ParseDateArg(endPeriodArg, DateTime.MaxValue);

            if (BudgetQueryInfo.StartDate > BudgetQueryInfo.EndDate)
            {
                throw new TelrirexFunctionArgumentException(SR.InvalidDatesMessage);
            }

            BudgetQueryInfo.IncludeUnapproved = ParseBooleanArgument(includeUnapprovedArg, SR.InvalidIncludeUnapprovedMessage);

            BudgetQueryInfo.DimensionFilters = ParseDimensionFilterArgs();
        }

        /// <summary>
        /// An array yields one entry per element, for example {"4000","4100"} becomes "4000|4100".
        /// A scalar that is null or empty becomes the wildcard "*".
        /// </summary>
        private string ParseAccountNumberArg(object? arg)
        {
            var accounts = new System.Collections.Generic.List<string>();

            if (arg is Array argArray)
            {
                accounts.AddRange(argArray.Cast<object?>().Select(o => o.ExtractString() !));
            }
            else
            {
                var s = arg.ExtractString();
                accounts.Add(string.IsNullOrEmpty(s) ? "*" : s !);
            }

            return accounts.Join("|");
        }

        /// <summary>
        /// A DateTime argument is used as it is. Other values are tried first as a date string and
        /// then as a serial date number, and text that fits neither throws.
        /// </summary>
        private DateTime ParseDateArg(object? period, DateTime defaultValue)
        {
            var periodStr = period.ExtractString();
            if (string.IsNullOrEmpty(periodStr) || periodStr!.IsWildcardFilter())
            {
                return defaultValue;
            }

            DateTime d;

            if (period is DateTime)
            {
                d = (DateTime)period;
            }
            else if (!DateUtility.TryParseDate(periodStr, out d) && !DateUtility.TryParseSerialDate(periodStr !, out d))
            {
                    throw new TelrirexFunctionArgumentException(string.Format(SR.InvalidDateMessage, periodStr));
            }

            return d;
        }

        /// <summary>
        /// Pairs start at argument 6 and step by two. For example, "Dept","100","Region",{"N","S"}
        /// gives (Dept,100) and (Region,N|S). An array filter skips the emptiness check that a
        /// scalar filter must pass.
        /// </summary>
        private StringFilterPair[] ParseDimensionFilterArgs()
        {
            var dimFilters = new System.Collections.Generic.List<StringFilterPair>();

            // Parse the rest as dimension pairs
            for (var i = 6; i < ArgCount; i += 2)
            {
                var dimArg = GetArg(i, false, () => SR.DimensionCaption);
                var dim = dimArg.ExtractString();
                if (string.IsNullOrEmpty(dim))
                {
                    throw new TelrirexFunctionArgumentException(SR.EmptyDimensionMessage);
                }

                var filterArg = GetArg(i + 1);
                if (filterArg is Array filterArray)
                {
                    var filterValue = filterArray.Cast<object?>().Select(o => o.ExtractString()).Join("|");
                    dimFilters.Add(new StringFilterPair(dim, filterValue));
                    continue;
                }

                var filter = filterArg.ExtractString();

                if (string.IsNullOrEmpty(filter))
                {
                    throw new TelrirexFunctionArgumentException(SR.EmptyDimensionFilterMessage);
                }

                dimFilters.Add(new StringFilterPair(dim, filter));
            }

            return dimFilters.ToArray();
        }
    }
}
