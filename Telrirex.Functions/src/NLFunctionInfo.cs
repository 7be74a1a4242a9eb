/*
 * Describes the NL function for the function catalog: its name, its description, the "What"
 * keywords it accepts and a shared list of filter keywords. The constructor fills the What list
 * from the ProductManager flags read at that moment, and RestrictToLookup can later replace that
 * list with a single Lookup entry. The filter keyword collection is built on first use and then
 * shared by all instances. IsSpecialFilterField tests a string against that shared collection, so
 * calling it also builds the collection if needed.
 */
using System.Collections.Generic;
using System.Linq;
using GartaDex;
using GartaDex.Resources;

namespace Telrirex.Functions
{
    /// <summary>
    /// The standard information for the NL function.
    /// </summary>
    internal class NLFunctionInfo : TelrirexFunctionInfo
    {
        /// <summary>
        /// Static cache for SpecialFilterFields. It stays null until the getter first runs, and
        /// then one instance is reused by every caller and every NLFunctionInfo.
        /// </summary>
        private static TelrirexFunctionKeywordCollection mySpecialFilterFields;

        /// <summary>
        /// Gets the field names that can be included in a filter.
        /// </summary>
        public static TelrirexFunctionKeywordCollection SpecialFilterFields
        {
            get
            {
                // The collection is built only on the first read. Every later read returns the
                // same object, so any change made to it is seen by all later callers.
                if (mySpecialFilterFields == null)
                {
                    // Each keyword keeps its literal tag plus the translated tag from
                    // TelrirexTags.Translate, so the order here is only the order the keywords are
                    // offered in.
                    mySpecialFilterFields = new TelrirexFunctionKeywordCollection("Keywords",
                        new[]
                            {
                                new TelrirexFunctionKeyword("Limit=", TelrirexTags.Translate("Limit="), StringResources.LimitEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("Height=", TelrirexTags.Translate("Height="), StringResources.HeightEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("Width=", TelrirexTags.Translate("Width="), StringResources.WidthEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("Headers=", TelrirexTags.Translate("Headers="),
                                                       StringResources.HeadersEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("Type=", TelrirexTags.Translate("Type="), StringResources.TypeEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("Filters=", TelrirexTags.Translate("Filters="), StringResources.FiltersEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("DataSource=", TelrirexTags.Translate("DataSource="),
                                                       StringResources.DataSourceEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("Company=", TelrirexTags.Translate("Company="),
                                                       StringResources.CompanyEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("Link=", TelrirexTags.Translate("Link="), StringResources.LinkEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("InclusiveLink=", TelrirexTags.Translate("InclusiveLink="), StringResources.InclusiveLinkEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("ScanLimit=", TelrirexTags.Translate("ScanLimit="), StringResources.ScanLimitEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("Schema=", TelrirexTags.Translate("Schema="), StringResources.SchemaEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("ShowQuery=", TelrirexTags.Translate("ShowQuery="), StringResources.ShowQueryEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("Key=", TelrirexTags.Translate("Key="), StringResources.KeyEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("HideTotals=", TelrirexTags.Translate("HideTotals="), StringResources.HideTotalsEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("TableName=", TelrirexTags.Translate("TableName="), StringResources.TableNameEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("SmartLookup=", TelrirexTags.Translate("SmartLookup="), StringResources.SmartLookupEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("Measures=", TelrirexTags.Translate("Measures="), StringResources.MeasuresEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("UseLocalFormulas=", TelrirexTags.Translate("UseLocalFormulas="), StringResources.UseLocalFormulasEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("IncludeDuplicates=", TelrirexTags.Translate("IncludeDuplicates="), StringResources.IncludeDuplicatesEqualsDescription, false, null),
                                new TelrirexFunctionKeyword("CacheTables=", TelrirexTags.Translate("CacheTables="), StringResources.CacheTablesDescription, false, null),
                            });
                }
                // After the first call this returns the cached collection without building the
                // keywords or translating the tags again.
                return mySpecialFilterFields;
            }
        }

        /// <summary>
        /// Initializes the <see cref="NLFunctionInfo"/> class.
        /// </summary>
        public NLFunctionInfo()
        {
            // Name and Description are set before SetWhatArguments runs, and that method only
            // fills WhatArguments.
            Name = TelrirexFunctionNames.NL;
            Description = StringResources.NLDescription;
            // The product flags are read here, once per instance. A later change to ProductManager
            // is not reflected until a new NLFunctionInfo is created, or until RestrictToLookup
            // overwrites the list.
            SetWhatArguments();
        }

        /// <summary>
        /// Is the value a special filter field?
        /// </summary>
        /// <param name="value">The value to test.</param>
        /// <returns>True if the value is a special filter, false otherwise.</returns>
        public static bool IsSpecialFilterField(string value)
        {
            // Null and empty input return false before the "0" case or the keyword scan, so the
            // filter collection is not built for them.
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }

            // A literal "0" counts as a special field even though it is not in the keyword list.
            // Everything else is compared against each keyword's Tag with TelrirexTags.AreEqual
            // rather than plain string equality.
            return value == "0" || SpecialFilterFields.Any<TelrirexFunctionKeyword>(specialFilterField => TelrirexTags.AreEqual(value, specialFilterField.Tag));
        }

        /// <summary>
        /// Sets the info to only handle lookups with the "What" types
        /// </summary>
        public void RestrictToLookup()
        {
            // The list starts empty. When the condition below is false it is never used, and
            // WhatArguments keeps whatever it held before.
            var keywords = new List<TelrirexFunctionKeyword>();

            // Only a product that is neither express nor simulated express is restricted. In
            // express or simulated express mode this method does nothing, so the constructor's
            // list stays in place.
            if (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress)
            {
                keywords.Add(new TelrirexFunctionKeyword("Lookup", TagResources.Lookup, StringResources.NLLookupDescription));
                // The whole What collection is replaced, not filtered. Every keyword other than
                // Lookup is dropped, including the always-present Link and Table entries.
                WhatArguments = new TelrirexFunctionKeywordCollection(StringResources.WhatCaption, keywords);
            }
        }

        private void SetWhatArguments()
        {
            var keywords = new List<TelrirexFunctionKeyword>();

            // This tier depends only on IsExpress and the trial state, not on IsSimulatedExpress.
            // For example, IsExpress false with IsSimulatedExpress true still adds First, Rows,
            // Sum and Lookup here but skips the block below.
            if (!ProductManager.Instance.IsExpress || ProductManager.Instance.TrialType == TrialType.ActiveTrial)
            {
                // Keywords are offered in the order they are added. This tier comes first, then
                // the full-product tier, then the entries added for every product.
                keywords.Add(new TelrirexFunctionKeyword("First", TagResources.First, StringResources.NLFirstDescription)); 
                keywords.Add(new TelrirexFunctionKeyword("Rows", TagResources.Rows, StringResources.RowsDescription));
                keywords.Add(new TelrirexFunctionKeyword("Sum", TagResources.Sum, StringResources.NLSumDescription));
                keywords.Add(new TelrirexFunctionKeyword("Lookup", TagResources.Lookup, StringResources.NLLookupDescription));
            }

            // This tier needs both flags to be false, so an express product in an active trial
            // still does not get Last through SubQuery.
            if (!ProductManager.Instance.IsExpress && !ProductManager.Instance.IsSimulatedExpress)
            {
                keywords.Add(new TelrirexFunctionKeyword("Last", TagResources.Last, StringResources.NLLastDescription));
                keywords.Add(new TelrirexFunctionKeyword("Columns", TagResources.Columns, StringResources.ColumnsDescription));
                keywords.Add(new TelrirexFunctionKeyword("Sheets", TagResources.Sheets, StringResources.SheetsDescription));
                keywords.Add(new TelrirexFunctionKeyword("CubeValue", TagResources.CubeValue, StringResources.NLCubeValueDescription));
                keywords.Add(new TelrirexFunctionKeyword("Count", TagResources.Count, StringResources.NLCountDescription));
                keywords.Add(new TelrirexFunctionKeyword("CountUnique", TagResources.CountUnique, StringResources.NLCountUniqueDescription));
                keywords.Add(new TelrirexFunctionKeyword("Filter", TagResources.Filter, StringResources.NLFilterDescription));
                keywords.Add(new TelrirexFunctionKeyword("Picture", TagResources.Picture, StringResources.NLPictureDescription));
                keywords.Add(new TelrirexFunctionKeyword("BinaryText", TagResources.BinaryText, StringResources.NLBinaryDescription));
                keywords.Add(new TelrirexFunctionKeyword("Caption", TagResources.Caption, StringResources.NLCaptionDescription));
                // SubQuery is the only keyword here with an empty description and an extra true
                // argument.
                keywords.Add(new TelrirexFunctionKeyword("SubQuery", TagResources.SubQuery, string.Empty, true));
            }

            // These five are added whatever the product flags are. For example, an express product
            // outside an active trial gets exactly Link, LinkSum, LinkField, FlowField and Table.
            keywords.Add(new TelrirexFunctionKeyword("Link", TagResources.Link, StringResources.NLLinkDescription));
            keywords.Add(new TelrirexFunctionKeyword("LinkSum", TagResources.LinkSum, StringResources.NLLinkSumDescription));
            keywords.Add(new TelrirexFunctionKeyword("LinkField", TagResources.LinkField, StringResources.NLLinkFieldDescription));
            keywords.Add(new TelrirexFunctionKeyword("FlowField", TagResources.FlowField, StringResources.NLFlowFieldDescription));
            keywords.Add(new TelrirexFunctionKeyword("Table", TagResources.Table, StringResources.NLTableDescription));
            // WhatArguments is assigned once from the combined list, so each product mode gets a
            // single collection that holds all of its tiers in the order they were added.
            WhatArguments = new TelrirexFunctionKeywordCollection(StringResources.WhatCaption, keywords);
        }
    }
}
