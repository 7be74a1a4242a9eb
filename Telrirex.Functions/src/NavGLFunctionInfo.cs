/*
 * Describes the GL function for callers. It sets the name, a description and four what keywords,
 * Balance, Budget, Credits and Debits. Each keyword has a resource display value and a
 * description, and none is marked internal-only.
 */
using GartaDex;
using GartaDex.Resources;
using System.Collections.Generic;

namespace Telrirex.Functions
{
    internal class NavGLFunctionInfo : JetFunctionInfo
    {
        #region Methods

        public NavGLFunctionInfo()
        {
            var glKeywords = new List<JetFunctionKeyword> { 
                new JetFunctionKeyword("Balance", 
                    TagResources.Balance, StringResources.GLBalanceDescription, false), 
                new JetFunctionKeyword("Budget", 
                    TagResources.Budget, StringResources.GLBudgetDescription, false), 
                new JetFunctionKeyword("Credits", 
                    TagResources.Credits, StringResources.GLCreditsDescription, false), 
                new JetFunctionKeyword("Debits", 
                    TagResources.Debits, StringResources.GLDebitsDescription, false) };

            Name = JetFunctionNames.GL;
            Description = StringResources.GLDescription;
            // The collection takes the What caption, and its Contains method matches against these
            // four tags.
            WhatArguments = new JetFunctionKeywordCollection(StringResources.WhatCaption, glKeywords);
        }

        #endregion
    }
}
