/*
 * Maps the arguments of several function families to zero-based positions, one nested class per
 * family, plus argument counts for some families. Values are const int, so each use is fixed when
 * compiled. Positions may repeat within a class when two arguments share a slot, and gaps mark
 * positions that have no named argument.
 */
namespace GartaDex
{
    static class FunctionConstants
    {
        public static class BudgetGL
        {
            /// <summary>
            /// BudgetGL gives no ArgumentCount; its highest position is DimensionValueArgumentIndex
            /// at 7.
            /// </summary>
            public const int WhatArgumentIndex = 0,
            BudgetArgumentIndex = 1,
            AccountNumberArgumentIndex = 2,
            StartPeriodArgumentIndex = 3,
            EndPeriodArgumentIndex = 4,
            IncludeUnapprovedArgumentIndex = 5,
            DimensionArgumentIndex = 6,
            DimensionValueArgumentIndex = 7;
        }

        public static class GpGL
        {
            /// <summary>
            /// Position 18 has no name: IncludeUnpostedIndex is 17 and CacheTablesIndex is 19.
            /// MaxSegmentCount is a count, not a position; it equals Segment10FilterIndex minus
            /// Segment1FilterIndex plus one, 15 − 6 + 1 = 10.
            /// </summary>
            public const int WhereArgumentIndex = 0,
            WhatArgumentIndex = 1,
            AccountFilterArgumentIndex = 2,
            StartPeriodArgumentIndex = 3,
            EndPeriodArgumentIndex = 4,
            CategoryFilterArgumentIndex = 5,
            Segment1FilterIndex = 6,
            Segment2FilterIndex = 7,
            Segment3FilterIndex = 8,
            Segment4FilterIndex = 9,
            Segment5FilterIndex = 10,
            Segment6FilterIndex = 11,
            Segment7FilterIndex = 12,
            Segment8FilterIndex = 13,
            Segment9FilterIndex = 14,
            Segment10FilterIndex = 15,
            BudgetFilterIndex = 16,
            IncludeUnpostedIndex = 17,
            CacheTablesIndex = 19,
            ShowQueryIndex = 20,
            CompanyIndex = 21,
            DataSourceIndex = 22,
            MaxSegmentCount = 10;
        }

        public static class NF
        {
            /// <summary>
            /// ArgumentCount 20 allows positions 0 to 19; only 0 to 3 are named.
            /// </summary>
            public const int ArgumentCount = 20,
            KeyArgumentIndex = 0,
            FieldArgumentIndex = 1,
            FilterFieldArgumentIndex = 2,
            FilterArgumentIndex = 3;
        }

        public static class NL
        {
            /// <summary>
            /// DataViewArgumentIndex reuses TableArgumentIndex, so both names read position 1.
            /// </summary>
            public const int ArgumentCount = 23,
            WhatArgumentIndex = 0,
            TableArgumentIndex = 1,
            FieldArgumentIndex = 2,
            FilterFieldArgumentIndex = 3,
            FilterArgumentIndex = 4,
            DataViewArgumentIndex = TableArgumentIndex;
        }

        public static class NP
        {
            /// <summary>
            /// The groups below reuse positions 1 and 2 for different arguments, so which name
            /// applies depends on the form being handled. Codeunit arguments span positions 3 to
            /// 12, ten in all, with company and data source at 13 and 14.
            /// </summary>
            public const int ArgumentCount = 23,
            WhatArgumentIndex = 0,
            StartDateArgumentIndex = 1,
            EndDateArgumentIndex = 2,

            StringArgumentIndex = 1,
            SplitStringArgumentIndex = 2,

            JoinArrayArgumentIndex = 1,
            JoinStringArgumentIndex = 2,

            FormatExpressionArgumentIndex = 1,
            FormatStringArgumentIndex = 2,

            FormulaArgumentIndex = 1,

            Array1ArgumentIndex = 1,
            Array2ArgumentIndex = 2,

            CompaniesCompanyFilterArgumentIndex = 1,
            CompaniesDataSourceArgumentIndex = 2,

            CodeunitArgumentIndex = 1,
            CodeunitFunctionArgumentIndex = 2,
            FirstCodeunitArgumentArgumentIndex = 3,
            LastCodeunitArgumentArgumentIndex = 12,
            CodeunitCompanyArgumentIndex = 13,
            CodeunitDataSourceArgumentIndex = 14,

            PeriodTypeArgumentIndex = 3,
            ReturnPeriodEndIndex = 4,

            StartNumberIndex = 1,
            EndNumberIndex = 2,

            LanguageDataSourceArgumentIndex = 1,

            SlicerNameArgumentIndex = 1;
        }

        public static class NavGL
        {
            /// <summary>
            /// ArgumentCount 23 allows positions 0 to 22, so DataSourceArgumentIndex is the last
            /// slot; CacheTablesIndex and ShowQueryIndex match GpGL's 19 and 20.
            /// </summary>
            public const int ArgumentCount = 23,
            WhatArgumentIndex = 0,
            AccountArgumentIndex = 1,
            StartDateArgumentIndex = 2,
            EndDateArgumentIndex = 3,
            ViewArgumentIndex = 4,
            Dim1ArgumentIndex = 5,
            Dim2ArgumentIndex = 6,
            Dim3ArgumentIndex = 7,
            Dim4ArgumentIndex = 8,
            BusinessUnitArgumentIndex = 9,
            BudgetArgumentIndex = 10,
            CompanyArgumentIndex = 11,

            LegacyDataSourceArgumentIndex = 12,
            ExcludeCloseArgumentIndex = 13,

            CacheTablesIndex = 19,
            ShowQueryIndex = 20,

            DataSourceArgumentIndex = 22;
        }
    }
}
