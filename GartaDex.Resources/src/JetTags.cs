/*
 * Recognizes, compares and edits tag words in formula strings in every language whose resources
 * are installed. A lazily built map, keyed case-insensitively by each tag's English text, holds
 * that tag's localized forms. AreEqual, StartsWith, Replace and Translate consult it and fall back
 * to the literal tag when the map lacks it. Formula strings are split on "+" into parts, each a
 * tag optionally followed by "=" and comma-separated values. The part helpers (ValueContainsTag,
 * GetTagValues, ExtractTag, RemoveTag, AddTag) all locate parts through ValueIsTag, which relies
 * on AreEqual, and a "?" part right after a tag marks that tag as conditional.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GartaDex.Resources
{
    public static class JetTags
    {
        #region Constants
        /// <summary>
        /// Each constant is a tag's English text. When that text is also an English resource value,
        /// lookups find its localized forms through it; otherwise it is matched literally.
        /// </summary>
        public const string AccountName = "AccountName";
        public const string Accounts = "Accounts";
        public const string AllUnique = "AllUnique";
        public const string Auto = "Auto";
        public const string AutoPicture = "AutoPicture";
        public const string AutoSheet = "AutoSheet";
        public const string AutoTable = "AutoTable";
        public const string Balance = "Balance";
        public const string BinaryText = "BinaryText";
        public const string Budget = "Budget";
        public const string BudgetAssignment = "BudgetAssignment";
        public const string BudgetForm = "BudgetForm";
        public const string BudgetFormLock = "BudgetFormLock";
        public const string CacheTables = "CacheTables";
        public const string DisableCacheTables = "DisableCacheTables";
        public const string CacheTablesEquals = "CacheTables=";
        public const string Categories = "Categories";
        public const string CategoryName = "CategoryName";
        public const string CatName = "CatName";
        public const string Caption = "Caption";
        public const string Cell = "Cell";
        public const string Codeunit = "Codeunit";
        public const string Columns = "Columns";
        public const string Companies = "Companies";
        public const string CompanyEquals = "Company=";
        public const string ConnectionEquals = "Connection=";
        public const string Count = "Count";
        public const string CountUnique = "CountUnique";
        public const string Credits = "Credits";
        public const string CubeValue = "CubeValue";
        public const string Dashboard = "Dashboard";
        public const string Data = "Data";
        public const string DataSourceEquals = "DataSource=";
        public const string DataSources = "DataSources";
        public const string Dates = "Dates";
        public const string DateFilter = "DateFilter";
        public const string Day = "Day";
        public const string Debits = "Debits";
        public const string Difference = "Difference";
        public const string Eval = "Eval";
        public const string False = "False";
        public const string Filter = "Filter";
        public const string Filters = "Filters";
        public const string FiltersEquals = "Filters=";
        /// <summary>
        /// Placeholders such as {0} here and in Seg and Segment are filled from the args passed to
        /// AreEqual or Replace, through FormatTag.
        /// </summary>
        public const string FilterSubstitution = "%Filter{0}%";
        public const string First = "First";
        public const string Fit = "Fit";
        public const string FlowField = "FlowField";
        public const string Formula = "Formula";
        public const string Format = "Format";
        public const string Formulas = "Formulas";
        public const string FormulasOnly = "FormulasOnly";
        /// <summary>
        /// These hold a formula's opening text, including the leading "=" and the "(" (and a quote
        /// where present), rather than a bare tag word.
        /// </summary>
        public const string GL = "=GL(";
        public const string NegativeGL = "=-GL(";
        public const string GLColumns = @"=GL(""Columns";
        public const string GLRows = @"=GL(""Rows";
        public const string GLSheets = @"=GL(""Sheets";
        public const string HeadersEquals = "Headers=";
        public const string HeightEquals = "Height=";
        public const string Hide = "Hide";
        public const string HideSheet = "HideSheet";
        public const string IncludeDuplicatesEquals = "IncludeDuplicates=";
        public const string InclusiveLinkEquals = "InclusiveLink=";
        public const string Integers = "Integers";
        public const string JetBudget = "{0}Budget";
        public const string HideTotalsEquals = "HideTotals=";
        public const string Intersect = "Intersect";
        public const string Join = "Join";
        public const string Key = "Key";
        public const string KeyEquals = "Key=";
        public const string KeyName = "KeyName";
        public const string Language = "Language";
        public const string Last = "Last";
        public const string LimitEquals = "Limit=";
        public const string Link = "Link";
        public const string LinkEquals = "Link=";
        public const string LinkField = "LinkField";
        public const string LinkSum = "LinkSum";
        public const string Local = "Local";
        public const string Lock = "Lock";
        public const string Lookup = "Lookup";
        public const string MeasuresEquals = "Measures=";
        public const string Message = "Message";
        public const string Month = "Month";
        public const string Name = "Name";
        public const string NF = "=NF(";
        public const string NegativeNF = "=-NF(";
        public const string NL = "=NL(";
        public const string NegativeNL = "=-NL(";
        public const string NLColumns = @"=NL(""Columns";
        public const string NLEval = @"NL(""Eval""";
        public const string NLFirst = @"=NL(""First";
        public const string NLLink = @"=NL(""Link"",";
        public const string NLPicture = @"=NL(""Picture";
        public const string NLRows = @"=NL(""Rows";
        public const string NLSheets = @"=NL(""Sheets";
        public const string NLTable = @"=NL(""Table""";
        public const string NPEval = @"NP(""Eval""";
        public const string Option = "Option";
        public const string PageBreak = "PageBreak";
        public const string Picture = "Picture";
        public const string Quarter = "Quarter";
        public const string ReportOptionsUndo = "ReportOptionsUndo";
        public const string Rows = "Rows";
        public const string ScanLimitEquals = "ScanLimit=";
        public const string SchemaEquals = "Schema=";
        public const string Seg = "Seg{0}";
        public const string Segment = "Segment{0}";
        public const string Sheets = "Sheets";
        public const string ShowQueryEquals = "ShowQuery=";
        public const string Slicer = "Slicer";
        public const string SmartLookupEquals = "SmartLookup=";
        public const string SortSubstitution = "%Sort%";
        public const string Split = "Split";
        public const string SubQuery = "SubQuery";
        public const string Sum = "Sum";
        public const string Table = "Table";
        public const string TablesAndFields = "Tables and Fields";
        public const string TableNameEquals = "TableName=";
        public const string TagValueOperator = "=";
        public const string TagValueSeparator = ",";
        public const string Template = "Template";
        public const string Title = "Title";
        public const string Tooltip = "Tooltip";
        public const string True = "True";
        public const string TypeEquals = "Type=";
        public const string Union = "Union";
        public const string UseLocalFormulasEquals = "UseLocalFormulas=";
        public const string UserData = "UserData";
        public const string Valid = "Valid";
        public const string Value = "Value";
        public const string Values = "Values";
        public const string Week = "Week";
        public const string WidthEquals = "Width=";
        public const string Year = "Year";
        public const string DisableStaticBatching = "DisableStaticBatching";
        public const string DisableReplicatorBatching = "DisableReplicatorBatching";
        #endregion Constants

        #region Fields
        /// <summary>
        /// Splits a formula string into parts; "=" and "," then split a part into its name and
        /// values.
        /// </summary>
        private const string TagSeparator = "+";
        /// <summary>
        /// A part equal to this, placed right after a tag, makes that tag conditional for
        /// ValueContainsTag and RemoveTag.
        /// </summary>
        private const string TagConditional = "?";

        /// <summary>
        /// Built once by LoadResources on first read of ResourceDictionary.
        /// </summary>
        private static Dictionary<string, TagResource> myResourceDictionary;

        /// <summary>
        /// Memoizes StartsWith results under a key combining value and tag, so repeated checks skip
        /// the per-culture scan.
        /// </summary>
        private static LargeDictionary<string, bool> myStartsWithCache;
        #endregion Fields

        #region Properties
        private static Dictionary<string, TagResource> ResourceDictionary
        {
            get
            {
                // The map is built on the first read and reused afterwards.
                return myResourceDictionary ?? (myResourceDictionary = LoadResources());
            }
        }

        private static LargeDictionary<string, bool> StartsWithCache
        {
            get
            {
                return myStartsWithCache ?? (myStartsWithCache = new LargeDictionary<string, bool>());
            }
        }
        #endregion Properties

        #region Public Static Methods
        /// <summary>
        /// value must not be null and tag must not be null or empty, or ArgumentNullException is
        /// thrown; an empty tag is rejected the same way as a null one.
        /// </summary>
        public static bool AreEqual(string value, string tag, params object[] args)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException("tag");
            }

            TagResource tagResource;

            if (ResourceDictionary.TryGetValue(tag, out tagResource))
            {
                // With no args, the trimmed value is tested for membership among the tag's
                // localized forms.
                if (args == null || args.Length == 0)
                {
                    return tagResource.LocalTags.Contains(value.Trim());
                }

                // With args, each localized form is formatted first. For example, a form "Seg{0}"
                // with args {3} becomes "Seg3", and it is then compared to the trimmed value
                // ignoring case in that form's culture.
                foreach (var localizedTag in tagResource.LocalTags)
                {
                    var str = FormatTag(localizedTag.Value, args);

                    if (string.Compare(value.Trim(), str, true, localizedTag.Culture) == 0)
                    {
                        return true;
                    }
                }
            }
            else
            {
                // A tag unknown to the map is compared with the value literally.
                return tag.IsEquivalentTo(value);
            }

            return false;
        }

        public static bool StartsWith(string value, string tag)
        {
            if (value == null)
            {
                throw new ArgumentNullException("value");
            }

            if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException("tag");
            }

            // An empty value never starts with a tag and is answered before the cache is touched.
            if (value == string.Empty)
            {
                return false;
            }

            // The "§" joins the two strings, so different value and tag pairs get different cache
            // entries.
            var key = value + "§" + tag;
            bool result;

            if (StartsWithCache.TryGetValue(key, out result))
            {
                return result;
            }

            TagResource tagResource;

            // A prefix match on any localized form, ignoring case in that form's culture, is
            // cached as true.
            if (ResourceDictionary.TryGetValue(tag, out tagResource))
            {
                foreach (var localizedTag in tagResource.LocalTags)
                {
                    if (value.Trim().StartsWith(localizedTag.Value, true, localizedTag.Culture))
                    {
                        StartsWithCache[key] = true;
                        return true;
                    }
                }
            }

            // Otherwise the literal tag is tried as a prefix under the current culture, and this
            // answer, true or false, is cached too.
            result = value.Trim().StartsWith(tag, StringComparison.CurrentCultureIgnoreCase);
            StartsWithCache[key] = result;

            return result;
        }

        /// <summary>
        /// Each localized form is formatted with args and replaced in input in turn, so every
        /// language's spelling becomes replacement. A tag unknown to the map leaves input
        /// unchanged.
        /// </summary>
        public static string Replace(string input, string replacement, string tag, params object[] args)
        {
            if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException("tag");
            }

            TagResource tagResource;

            if (ResourceDictionary.TryGetValue(tag, out tagResource))
            {
                foreach (var localizedTag in tagResource.LocalTags)
                {
                    var str = FormatTag(localizedTag.Value, args);
                    input = input.ReplacePattern(str, replacement, localizedTag.Culture);
                }
            }

            return input;
        }

        /// <summary>
        /// Returns the first enum name that AreEqual matches with value, so a localized spelling of
        /// a name that is a tag's English text also parses. value must not be null, because
        /// AreEqual throws on it.
        /// </summary>
        public static T ParseEnumValue<T>(string value, T defaultValue)
        {
            var matchingName = Array.Find(Enum.GetNames(typeof(T)), name => AreEqual(value, name));
            return matchingName == null ? defaultValue : (T)Enum.Parse(typeof(T), matchingName);
        }

        /// <summary>
        /// A tag known to the map is returned in the current UI culture via
        /// ResourceManager.GetString on its resource key; any other tag is returned as given.
        /// </summary>
        public static string Translate(string tag)
        {
            if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException("tag");
            }

            TagResource tagResource;

            return ResourceDictionary.TryGetValue(tag, out tagResource) ? TagResources.ResourceManager.GetString(tagResource.Key) : tag;
        }

        /// <summary>
        /// Collects every localized form of each known tag, and unknown tags verbatim, into a set,
        /// so duplicates across languages appear once. A null or empty entry throws
        /// ArgumentNullException. The array order follows the HashSet and is not guaranteed.
        /// </summary>
        public static string[] GetUniqueTranslations(params string[] tags)
        {
            if (tags == null)
            {
                throw new ArgumentNullException("tags");
            }

            var translations = new HashSet<string>();

            foreach (var key in tags)
            {
                if (string.IsNullOrEmpty(key))
                {
                    throw new ArgumentNullException("tags");
                }

                TagResource tagResource;

                if (ResourceDictionary.TryGetValue(key, out tagResource))
                {
                    foreach (var localTag in tagResource.LocalTags)
                    {
                        if (!translations.Contains(localTag.Value))
                        {
                            translations.Add(localTag.Value);
                        }
                    }
                }
                else
                {
                    translations.Add(key);
                }
            }

            return translations.ToArray();
        }

        /// <summary>
        /// True when value is "True" in any loaded language, or parses under the current culture as
        /// a nonzero number. For example, "1" and "-2.5" give true and "0" gives false. value must
        /// not be null, because AreEqual throws first.
        /// </summary>
        public static bool IsTrue(string value)
        {
            double d;

            return AreEqual(value, JetTags.True) || (double.TryParse(value, out d) && d != 0);
        }

        public static bool ValueContainsTag(string value, string tag)
        {
            return ValueContainsTag(value, tag, false);
        }

        /// <summary>
        /// Without conditional, reports whether any part names the tag. With conditional, the part
        /// after the tag must also be "?". For example, with "Rows+Hide+?" and tag Hide, the result
        /// is true both ways; with "Rows+Hide", it is false when conditional.
        /// </summary>
        public static bool ValueContainsTag(string value, string tag, bool conditional)
        {
            if (string.IsNullOrEmpty(tag))
            {
                throw new ArgumentNullException("tag");
            }

            if (!string.IsNullOrEmpty(value))
            {
                if (value.Contains(TagSeparator))
                {
                    var values = value.Split(TagSeparator);

                    for (var i = 0; i < values.Length; i++)
                    {
                        if (ValueIsTag(values[i], tag))
                        {
                            // The first part naming the tag decides the result. A later duplicate
                            // is never examined.
                            return !conditional || (i + 1 < values.Length && values[i + 1].Trim() == TagConditional);
                        }
                    }
                }
                else
                {
                    // A single-part value can have no following "?", so a conditional check always
                    // fails here.
                    return !conditional && ValueIsTag(value, tag);
                }
            }

            return false;
        }

        ///<summary>
        /// Gets the values of the tag
        /// </summary>
        /// <exception cref="ArgumentNullException">formulaString is null.</exception>
        public static string[] GetTagValues(string formulaString, string tag)
        {
            if (formulaString == null)
            {
                throw new ArgumentNullException("formulaString");
            }

            // Returns the values of the first part that names the tag and carries "=". For
            // example, "Rows+Filters=A,B" with tag Filters yields {"A","B"}. A matching part
            // without "=" is skipped.
            var tagParts = formulaString.Split(TagSeparator);

            foreach (var tagPart in tagParts)
            {
                if (ValueIsTag(tagPart, tag) && tagPart.Contains(TagValueOperator))
                {
                    return tagPart.Split(TagValueOperator)[1].Split(TagValueSeparator);
                }
            }

            // No part with values gives an empty array, not null.
            return new string[] { };
        }

        #region Mutate Tags
        ///<summary>
        /// Inserts the tag value at the given index
        /// </summary>
        /// <exception cref="ArgumentNullException">value is null.</exception>
        public static string InsertTagValue(string formula, int index, string tag, string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("value");
            }

            var values = new List<string>();

            // ExtractTag sets tag to its spelling in the formula and fills values. It returns the
            // formula with the tag part replaced by {0}, and throws ArgumentException when the tag
            // is absent.
            var tagStr = ExtractTag(formula, ref tag, ref values);

            // Removing an existing copy first moves the value instead of duplicating it. For
            // example, "Filters=A,B,C" with "C" at index 0 gives "Filters=C,A,B".
            values.Remove(value);
            // index must lie between 0 and the number of remaining values, or List.Insert throws
            // ArgumentOutOfRangeException.
            values.Insert(index, value);
            tag += TagValueOperator + values.Join(TagValueSeparator);

            // The rebuilt "tag=values" text goes into every {0} slot left by ExtractTag.
            return string.Format(tagStr, tag);
        }
        #endregion Mutate Tags

        ///<summary>
        /// Adds a new tag if it doesn't exist already
        /// </summary>
        public static string AddTag(string formula, string tag, bool translate, params string[] values)
        {
            var result = new StringBuilder(formula);

            // The presence check is non-conditional, so any existing occurrence of the tag, with
            // or without values, stops the append.
            if (!ValueContainsTag(formula, tag))
            {
                // The separator is added only between parts, so an empty formula becomes just the
                // tag. For example, AddTag("Rows", "Hide", false, "A", "B") gives "Rows+Hide=A,B".
                if (result.Length > 0)
                {
                    result.Append(TagSeparator);
                }

                // With translate, the tag is written in the current UI culture's spelling.
                result.Append(translate ? Translate(tag) : tag);

                if (values != null && values.Length > 0)
                {
                    result.Append(TagValueOperator);
                    result.Append(values.Join(TagValueSeparator));
                }
            }

            return result.ToString();
        }

        ///<summary>
        /// Extracts the values of a given tag from a string.
        /// </summary>
        /// <exception cref="ArgumentNullException">formulaString, tag or tagValues is null.</exception>
        /// <param name="formulaString">String containing a tag.</param>
        /// <param name="tag">Tag to extract values from.</param>
        /// <param name="tagValues">A list receiving the values extracted from tag.</param>
        /// <returns>String with the tag's values replaced with {0}.</returns>
        public static string ExtractTag(string formulaString, ref string tag, ref List<string> tagValues)
        {
            if (formulaString == null)
            {
                throw new ArgumentNullException("formulaString");
            }

            if (tag == null)
            {
                throw new ArgumentNullException("tag");
            }

            if (tagValues == null)
            {
                throw new ArgumentNullException("tagValues");
            }

            var tagFound = false;
            var result = new StringBuilder();
            var parts = formulaString.Split(TagSeparator);

            for (var i = 0; i < parts.Length; i++)
            {
                // Every part naming the tag becomes {0}. tag ends up holding the name as spelled
                // in the last matching part, without its values.
                if (ValueIsTag(parts[i], tag))
                {
                    tag = parts[i];

                    if (parts[i].Contains(TagValueOperator))
                    {
                        var val = parts[i].Split(TagValueOperator);
                        tag = val[0];


                        // Values are appended to the caller's list, which is not cleared, so
                        // repeated matches or earlier contents accumulate.
                        tagValues.AddRange(val[1].Split(TagValueSeparator));
                    }

                    result.Append("{0}");
                    tagFound = true;
                }
                else
                {
                    result.Append(parts[i]);
                }

                // Separators are restored between parts, so the template keeps the original part
                // layout.
                if (i < parts.Length - 1)
                {
                    result.Append(TagSeparator);
                }
            }

            if (tagFound)
            {
                return result.ToString();
            }

            // The message uses tag as passed in, since no match changed it.
            throw new ArgumentException("Tag " + tag + " does not exist in this range.", "tag");
        }

        ///<summary>
        /// Removes a tag from the formula string.
        /// </summary>
        /// <exception cref="ArgumentNullException">formula is null.</exception>
        public static string RemoveTag(string formula, string tag)
        {
            return RemoveTag(formula, tag, false);
        }

        ///<summary>
        /// Removes a tag from the formula string.
        /// </summary>
        /// <exception cref="ArgumentNullException">formula is null.</exception>
        public static string RemoveTag(string formula, string tag, bool conditional)
        {
            if (formula == null)
            {
                throw new ArgumentNullException("formula");
            }

            var tagFound = false;
            var result = new StringBuilder();
            var parts = formula.Split(TagSeparator);

            for (var i = 0; i < parts.Length; i++)
            {
                // All parts naming the tag are removed, not only the first.
                var remove = ValueIsTag(parts[i], tag);

                if (remove && conditional)
                {
                    // In conditional mode a tag part is removed only when the very next part is
                    // exactly "?", compared without trimming.
                    remove = i + 1 < parts.Length && parts[i + 1] == TagConditional;

                    if (remove)
                    {
                        // Skips the "?" part as well, so both leave the result together. For
                        // example, "Hide+?+Fit" becomes "Fit".
                        i++;
                    }
                }

                if (!remove)
                {
                    result.Append(parts[i]);
                    // Each kept part is followed by a separator; the trailing one is cut off
                    // below.
                    result.Append(TagSeparator);
                }

                tagFound |= remove;
            }

            if (result.Length > 0)
            {
                result.Remove(result.Length - 1, 1);
            }

            // When nothing was removed, the original formula is returned unchanged.
            return tagFound ? result.ToString() : formula;
        }
        #endregion Public Static Methods

        #region Private Static Methods
        /// <summary>
        /// Only the name before any "=" is compared. For example, "Filters=A,B" is tag Filters.
        /// </summary>
        private static bool ValueIsTag(string value, string tag)
        {
            if (value.Contains(TagValueOperator))
            {
                value = value.Split(TagValueOperator)[0];
            }

            return AreEqual(value, tag);
        }

        /// <summary>
        /// Without args the form is returned as is, so braces in it are not treated as
        /// placeholders.
        /// </summary>
        private static string FormatTag(string tag, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return tag;
            }

            return string.Format(tag, args);
        }

        private static Dictionary<string, TagResource> LoadResources()
        {
            // Keys compare case-insensitively, so "hide" finds the Hide tag.
            var result = new Dictionary<string, TagResource>(StringComparer.InvariantCultureIgnoreCase);
            var resourceCultures = ResourceUtility.GetResourceCultures();

            // The en-US set is loaded, created if needed, with parent fallback. Its values are the
            // English tag texts used as map keys.
            var englishResourceSet = TagResources.ResourceManager.GetResourceSet(ResourceUtility.EnglishUSCulture, true, true);

            foreach (var tagEntry in englishResourceSet)
            {
                var key = (string)((DictionaryEntry)tagEntry).Key;
                var name = (string)((DictionaryEntry)tagEntry).Value;
                var tagResource = new TagResource(key);

                // Gathers the tag's string in every discovered culture, en-US included, under that
                // culture.
                foreach (var resourceCulture in resourceCultures)
                {
                    var localName = TagResources.ResourceManager.GetString(key, resourceCulture);
                    tagResource.LocalTags.Add(resourceCulture, localName);
                }

                // Two resources with the same English text, ignoring case, make Dictionary.Add
                // throw ArgumentException.
                result.Add(name, tagResource);
            }

            return result;
        }
        #endregion Private Static Methods
    }
}
