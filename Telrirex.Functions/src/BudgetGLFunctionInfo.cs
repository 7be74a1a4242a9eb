/*
 * Describes the GL budget function for display: it sets the function's name and description and
 * registers the single keyword offered for the "what" argument, building each text from format
 * strings filled with the product name.
 */
using GartaDex;
using SR = GartaDex.Resources.StringResources;
using TagResources = GartaDex.Resources.TagResources;

namespace Telrirex.Functions
{
    internal class BudgetGLFunctionInfo : TelrirexFunctionInfo
    {
        public BudgetGLFunctionInfo()
            : base()
        {
            Name = TelrirexFunctionNames.GL;
            Description = string.Format(SR.BudgetGLDescriptionV1, "Telrirex Budgets");
            SetWhatArguments();
        }

        private void SetWhatArguments()
        {
            var whatArguments = new System.Collections.Generic.List<TelrirexFunctionKeyword>
            {
                new (
                    string.Format("{0}Budget", "Telrirex"),
                    string.Format(TagResources.JetBudget, "Telrirex"),
                    string.Format(SR.BudgetGLWhatDescription, "Telrirex Budgets"),
                    false)
            };

            // The one-keyword list is wrapped in a collection captioned with the "What" caption.
            WhatArguments = new TelrirexFunctionKeywordCollection(SR.WhatCaption, whatArguments);
        }
    }
}
