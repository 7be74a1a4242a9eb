/*
 * Describes the GL function for callers: its name, its description, and the keyword lists offered
 * for its where and what arguments. The constructor sets the name and description, then builds
 * both keyword collections. The where keywords are the same texts that ParseWhere in GpGLFunction
 * accepts.
 */
using System.Collections.Generic;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Functions
{
    internal class GpGLFunctionInfo : TelrirexFunctionInfo
    {
        public TelrirexFunctionKeywordCollection WhereArguments { get; private set; }

        public GpGLFunctionInfo()
        {
            Name = TelrirexFunctionNames.GL;
            Description = StringResources.GLDescription;

            SetWhereArguments();
            SetWhatArguments();
        }

        private void SetWhereArguments()
        {
            // These are the four texts ParseWhere compares against, and an empty where is treated
            // the same as Cell.
            List<TelrirexFunctionKeyword> keywordArgs = new List<TelrirexFunctionKeyword>()
            {
                new TelrirexFunctionKeyword("Cell", TagResources.Cell, StringResources.CellDescription),
                new TelrirexFunctionKeyword("Rows", TagResources.Rows, StringResources.RowsDescription),
                new TelrirexFunctionKeyword("Columns", TagResources.Columns, StringResources.ColumnsDescription),
                new TelrirexFunctionKeyword("Sheets", TagResources.Sheets, StringResources.SheetsDescription)
            };

            WhereArguments = new TelrirexFunctionKeywordCollection(StringResources.WhereCaption, keywordArgs);
        }

        private void SetWhatArguments()
        {
            // Six fixed what keywords come first, and the ten segment keywords are appended after
            // them.
            List<TelrirexFunctionKeyword> keywordArgs = new List<TelrirexFunctionKeyword>()
            {
                new TelrirexFunctionKeyword("Balance", TagResources.Balance, StringResources.GLBalanceDescription),
                new TelrirexFunctionKeyword("Budget", TagResources.Budget, StringResources.GLBudgetDescription),
                new TelrirexFunctionKeyword("AccountName", TagResources.AccountName, StringResources.GLAccountNameDescription),
                new TelrirexFunctionKeyword("CategoryName", TagResources.CategoryName, StringResources.GLCategoryNameDescription),
                new TelrirexFunctionKeyword("Accounts", TagResources.Accounts, StringResources.GLAccountsDescription),
                new TelrirexFunctionKeyword("Categories", TagResources.Categories, StringResources.GLCategoriesDescription)
            };

            // The loop runs i from 1 to 10, which matches the ten segment filter arguments that
            // GpGLFunction reads at indexes 6 to 15.
            for (int i = 1; i <= 10; i++)
            {
                string segmentDescription = string.Format(StringResources.GLSegmentDescription, i);
                string segmentName = string.Format(TagResources.Segment, i);

                // The first argument stays the literal text "Segment{0}". Only the display name
                // and the description are formatted with i, and i is also passed as the last
                // argument.
                keywordArgs.Add(new TelrirexFunctionKeyword("Segment{0}", segmentName, segmentDescription, false, i));
            }

            WhatArguments = new TelrirexFunctionKeywordCollection(StringResources.WhatCaption, keywordArgs);
        }
    }
}
