/*
 * Turns the raw arguments of one function call into a configured data query, lookup, table,
 * sub-query, picture, binary or utility operation. ParseArgs reads the what, table and field
 * arguments, checks edition limits and sets the replicator. It then hands off to one Init method,
 * which builds QueryInfo, UtilityInfo or PictureInfo and sets FunctionType and TelemetryWhat.
 * Filter arguments are field/value pairs starting at ReplicatorValues.FilterFieldIndex.
 * ExpandFiltersEquals and ExpandLinkString rewrite Args in place before those pairs are walked, so
 * every later index-based read sees the expanded list. Link tags become trees of LinkFilterInfo,
 * and lookups record column headers and per-field column positions.
 */
using Telrirex.Data.Shared;
using Telrirex.Services.Shared.Models;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Regex = GartaDex.Regex;
using TagResources = GartaDex.Resources.TagResources;

namespace Telrirex.Functions
{
    /// <summary>
    /// Every Init path ends by setting FunctionType, so the branch taken in ParseArgs decides which
    /// of QueryInfo, UtilityInfo or PictureInfo later code can rely on.
    /// </summary>
    internal class NLFunction : JetFunction
    {
        #region Constants

        /// <summary>
        /// Anchored at both ends; the tag must be word characters only and the field takes
        /// everything up to the final closing parenthesis. For example, "Tag(Amount)" gives tag
        /// "Tag" and field "Amount", and "A(B(c))" gives tag "A" and field "B(c)".
        /// </summary>
        public const string SortFieldPattern = @"^(?<tag>[\w]*)\((?<field>.*)\)$";

        #endregion

        #region Fields

        /// <summary>
        /// Static, so it is shared by every instance; it stays null until the
        /// SpecialFilterFieldsWithoutEquals property is first read.
        /// </summary>
        private static HashSet<string> mySpecialFilterFieldsWithoutEquals;

        #endregion        

        #region Properties

        public override string Name
        {
            get { return NL; }
        }

        /// <summary>
        /// The null-coalescing assignment builds the set on first access; every later call returns
        /// that same set.
        /// </summary>
        private static HashSet<string> SpecialFilterFieldsWithoutEquals
        {
            // This is here for performance since functions get instatiated frequently.
            get { return mySpecialFilterFieldsWithoutEquals ?? (mySpecialFilterFieldsWithoutEquals = LoadNonEqualsSpecialFilterFields()); }
        }

        /// <summary>
        /// Depends on QueryInfo, which only the query-building Init paths assign.
        /// </summary>
        public override bool CanQueryMultipleCompanies
        {
            get { return (QueryInfo.QueryType == QueryTypes.Link); }
        }

        /// <summary>
        /// Maps each non-empty field name to the column positions where it appears in the field
        /// argument, so a repeated field keeps every position. Keys use the default case-sensitive
        /// comparer. Example: a field array {"A","B","A"} gives A → [0, 2] and B → [1].
        /// </summary>
        public Dictionary<string, List<int>> LookupFieldIndices { get; private set; } = new Dictionary<string, List<int>>();

        #endregion

        #region Methods        

        #region Constructors

        public NLFunction(object[] args) : base(args)
        {
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A name ending in an ASCII '=' or a full-width '＝' is accepted without a lookup. Any
        /// other name counts only if it is in the cached set, which compares case-insensitively
        /// under the current culture. Example: any text ending in '=' returns true, while "Foo"
        /// returns false unless it is a known translation. Null or empty returns false before the
        /// last character is read.
        /// </summary>
        public static bool CanBeSpecialFilterField(string filterField)
        {
            if (String.IsNullOrEmpty(filterField))
            {
                return false;
            }

            switch (filterField[filterField.Length - 1])
            {
                case '=':
                case '＝': return true;
                default: return SpecialFilterFieldsWithoutEquals.Contains(filterField);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The what text is trimmed and compared with the First caption ignoring case; null or
        /// empty gives false.
        /// </summary>
        private static bool IsFirstQuery(object[] args)
        {
            string what = GetWhatValue(args);
            return (!String.IsNullOrEmpty(what) && what.Trim().Equals(StringResources.FirstCaption, StringComparison.OrdinalIgnoreCase));
        }

        private static bool IsLastQuery(object[] args)
        {
            string what = GetWhatValue(args);
            return (!String.IsNullOrEmpty(what) && what.Trim().Equals(StringResources.LastCaption, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The branch order matters. Picture, binary and lookup win first. IsUtilityFunction runs
        /// before the sub-query and table tests, expands Filters= pairs in Args and may rename the
        /// operation through its ref parameter. Anything left over becomes a plain query.
        /// </summary>
        protected override void ParseArgs()
        {
            object whatArg = GetArg(0, false, () => StringResources.WhatCaption);
            object tableArg = (DataSourceName == DataSourceNames.CloudConnectorDataSourceName) ? GetArg(1) : GetArg(1);
            object fieldArg = GetArg(2);

            // The what text is normalized first, so an empty what or the First/Last operation
            // names arrive at the edition check and parsing in their canonical form.
            string what = ParseWhatArg(whatArg);
            ValidateWhatForExpress(what);
            string operation = ParseOperation(what);
            int region = ParseRegion(what);

            // Runs before any Init method, so ReplicatorInfo is always set even when a later step
            // throws.
            InitReplicator(operation, region);

            if (operation.AreEqual(ReplicatorNames.Picture))
            {
                InitPicture(operation, tableArg, fieldArg);
            }
            else if (operation.AreEqual(ReplicatorNames.BinaryText))
            {
                InitBinary(tableArg, fieldArg);
            }
            else if (operation.AreEqual(ReplicatorNames.Lookup))
            {
                InitLookup(operation, tableArg, fieldArg, true, true);
            }
            else if (IsUtilityFunction(ref operation, tableArg))
            {
                InitUtility(operation, tableArg, fieldArg);
            }
            else if (operation.AreEqual(ReplicatorNames.SubQuery))
            {
                InitSubQuery(operation, tableArg, fieldArg);
            }
            else if (operation.AreEqual(ReplicatorNames.Table))
            {
                InitTableQuery(operation, tableArg, fieldArg);
            }
            else
            {
                InitQuery(operation, tableArg, fieldArg);
            }
        }

        /// <summary>
        /// Returns early when no query was built, for example after a utility or a file-based
        /// picture. Otherwise it reads the raw arguments again and marks First or Last queries so a
        /// sort override can be applied.
        /// </summary>
        public override void SetSortRuleOverrideFunction()
        {
            if (QueryInfo == null)
            {
                return;
            }

            object[] args = GetArgs();
            if (IsFirstQuery(args))
            {
                QueryInfo.SortRuleOverrideFunction = StringResources.FirstCaption;
                JetLogger.Instance.Log(() => $"SortRuleOverrideFunction set to First to allow batching.");
            }
            else if (IsLastQuery(args))
            {
                QueryInfo.SortRuleOverrideFunction = StringResources.LastCaption;
                JetLogger.Instance.Log(() => $"SortRuleOverrideFunction set to Last to allow batching.");
            }
        }

        /// <summary>
        /// Seeds "0" and then asks for the unique translations of each tag written with a trailing
        /// '='. Only translations whose last character is neither '=' nor '＝' are kept, because
        /// CanBeSpecialFilterField already accepts every name ending in either sign. The set
        /// compares case-insensitively under the current culture.
        /// </summary>
        private static HashSet<string> LoadNonEqualsSpecialFilterFields()
        {
            HashSet<string> nonEqualsfields = new HashSet<string>(StringComparer.CurrentCultureIgnoreCase) { "0" };

            string[] allFields = JetTags.GetUniqueTranslations(new[]
                                                               {
                                                                   TagResources.CacheTables + "=",
                                                                   TagResources.Company + "=",
                                                                   TagResources.Connection + "=",
                                                                   TagResources.DataSource + "=",
                                                                   TagResources.Filters + "=",
                                                                   TagResources.Headers + "=",
                                                                   TagResources.Height + "=",
                                                                   TagResources.HideTotals + "=",
                                                                   TagResources.IncludeDuplicates + "=",
                                                                   TagResources.Key + "=",
                                                                   TagResources.Limit + "=",
                                                                   TagResources.Measures + "=",
                                                                   TagResources.ScanLimit + "=",
                                                                   TagResources.Schema + "=",
                                                                   TagResources.ShowQuery + "=",
                                                                   TagResources.SmartLookup + "=",
                                                                   TagResources.TableName + "=",
                                                                   TagResources.Type + "=",
                                                                   TagResources.UseLocalFormulas + "=",
                                                                   TagResources.Width + "="
                                                               });

            foreach (string field in allFields)
            {
                switch (field[field.Length - 1])
                {
                    case '=': continue;
                    case '＝': continue;
                    default: nonEqualsfields.Add(field);
                        break;
                }
            }

            return nonEqualsfields;
        }

        /// <summary>
        /// Count, CountUnique, Sum, list operations and plain integers count as utilities only when
        /// the table argument is an array, a string starting with "||", or the number 0. Example:
        /// what "1" with table "Customers" falls through to a query, while what "1" with an array
        /// table becomes a utility lookup over the array. Link, LinkSum, FlowField and LinkField
        /// are always utilities.
        /// </summary>
        private bool IsUtilityFunction(ref string operation, object tableArg)
        {
            // Expands Filters= first so that the array scans below see the expanded argument list.
            ExpandFiltersEquals();

            if (operation.AreEqual(UtilityNames.Count) || operation.AreEqual(UtilityNames.CountUnique) || operation.AreEqual(UtilityNames.Sum) || IsListOperation(operation) || int.TryParse(operation, out _))
            {
                if (tableArg is Array)
                {
                    return true;
                }

                if (tableArg is string && ((string)tableArg).StartsWith("||"))
                {
                    return true;
                }

                if (tableArg is double && ((double)tableArg) == 0)
                {
                    return true;
                }
            }

            // AllUnique or Filter without any array argument is handled as the Filter utility; the
            // ref parameter hands the rename back to ParseArgs. With an array argument,
            // IsListOperation already matched it in the first test.
            if ((operation.AreEqual(UtilityNames.AllUnique) || operation.AreEqual(UtilityNames.Filter)) && Array.TrueForAll(Args, a => !(a is Array)))
            {
                operation = UtilityNames.Filter;
                return true;
            }

            return operation.AreEqual(UtilityNames.Link) || operation.AreEqual(UtilityNames.LinkSum) || operation.AreEqual(UtilityNames.FlowField) || operation.AreEqual(UtilityNames.LinkField);
        }

        /// <summary>
        /// An unrecognized operation maps to ReplicatorTypes.None. A Sheets replicator is rejected
        /// for any region above 1.
        /// </summary>
        private void InitReplicator(string operation, int region)
        {
            ReplicatorTypes replicatorType = JetTags.ParseEnumValue(operation, ReplicatorTypes.None);

            if (replicatorType == ReplicatorTypes.Sheets && region > 1)
            {
                throw new JetFunctionArgumentException(StringResources.InvalidSheetsRegionMessage);
            }

            ReplicatorInfo = new ReplicatorInfo(replicatorType, region);
        }

        /// <summary>
        /// Has two modes. When the table is empty, the field argument is a file path that must
        /// exist, and the filter pairs are parsed for settings such as width, height and type.
        /// Otherwise it runs a query for record "1" with binary data required. Both modes set the
        /// Picture type.
        /// </summary>
        private void InitPicture(string operation, object tableArg, object fieldArg)
        {
            if (tableArg is Array)
            {
                throw new InvalidArrayArgumentException(StringResources.TableCaption);
            }

            if (fieldArg is Array)
            {
                throw new InvalidArrayArgumentException(StringResources.FieldCaption);
            }

            if (String.IsNullOrEmpty(tableArg.ExtractString()))
            {
                string filePath = fieldArg.ExtractString();

                if (!File.Exists(filePath))
                {
                    throw new JetFunctionArgumentException(string.Format(StringResources.InvalidPictureFileMessage, filePath));
                }

                PictureInfo.FilePath = filePath;
                ParseFilterArgs(operation);
            }
            else
            {
                // Passing "1" as the operation makes ParseQueryType read record number 1, which
                // gives a Value or Record query depending on the field argument.
                InitQuery("1", tableArg, fieldArg);
                QueryInfo.RequireBinaryData = true;
            }

            FunctionType = FunctionTypes.Picture;
            TelemetryWhat = OperationNames.PictureOperation;
        }

        /// <summary>
        /// Same array checks and record-1 binary query as the table mode of InitPicture, but sets
        /// the Binary type instead.
        /// </summary>
        private void InitBinary(object tableArg, object fieldArg)
        {
            if (tableArg is Array)
            {
                throw new InvalidArrayArgumentException(StringResources.TableCaption);
            }

            if (fieldArg is Array)
            {
                throw new InvalidArrayArgumentException(StringResources.FieldCaption);
            }

            InitQuery("1", tableArg, fieldArg);
            QueryInfo.RequireBinaryData = true;

            FunctionType = FunctionTypes.Binary;
            TelemetryWhat = OperationNames.BinaryOperation;
        }

        /// <summary>
        /// ParseUtilityType reports the parsed integer through valueIndex for numeric operations,
        /// and 0 otherwise because a failed int.TryParse sets it to 0. Filter and the link-style
        /// utilities each build their own list. The remaining types wrap the table argument as the
        /// value list.
        /// </summary>
        private void InitUtility(string operation, object tableArg, object fieldArg)
        {
            UtilityTypes utilityType = ParseUtilityType(operation, out int valueIndex);

            UtilityInfo = new UtilityInfo(utilityType);

            if (utilityType == UtilityTypes.Filter)
            {
                InitFilterUtility();
            }
            else if (utilityType == UtilityTypes.Link)
            {
                InitLinkUtility(tableArg);
            }
            else if (utilityType == UtilityTypes.LinkSum)
            {
                InitLinkSumUtility(operation, tableArg, fieldArg);
            }
            else if (utilityType == UtilityTypes.FlowField)
            {
                InitFlowFieldUtility(operation, fieldArg);
            }
            else if (utilityType == UtilityTypes.LinkField)
            {
                InitLinkFieldUtility(operation, tableArg, fieldArg);
            }
            else
            {
                // The as-cast yields null whenever the table argument is not an object array, for
                // example the "||" string or numeric 0 forms accepted by IsUtilityFunction.
                UtilityInfo.Lists.Add(new ValueCollection(tableArg as object[]));
                UtilityInfo.ValueIndex = valueIndex;
            }

            FunctionType = FunctionTypes.Utility;
            TelemetryWhat = UtilityInfo.UtilityType.ToString();
        }

        /// <summary>
        /// Builds a list of the field followed by its validated filter pairs, for example [field,
        /// f1, v1, f2, v2].
        /// </summary>
        private void InitFlowFieldUtility(string operation, object fieldArg)
        {
            // Passing false rejects a field that starts with the calculated-field marker.
            ValidateStringField(operation, fieldArg, false);

            ValueCollection collection = new ValueCollection { fieldArg };

            AddAggregateFilters(operation, collection);

            UtilityInfo.Lists.Add(collection);
        }

        /// <summary>
        /// Builds [table, field, f1, v1, …]. Both table and field must be non-empty and the field
        /// may not be a calculated field.
        /// </summary>
        private void InitLinkSumUtility(string operation, object tableArg, object fieldArg)
        {
            ValidateLinkTableField(operation, tableArg, fieldArg, out string table, out string field, false);

            ValueCollection collection = new ValueCollection { tableArg, fieldArg };

            AddAggregateFilters(operation, collection);

            UtilityInfo.Lists.Add(collection);
        }

        /// <summary>
        /// Any non-empty filter field or filter in the pair range is rejected up front. Calculated
        /// fields are allowed here, unlike in LinkSum and FlowField.
        /// </summary>
        private void InitLinkFieldUtility(string operation, object tableArg, object fieldArg)
        {
            if (ContainsFilterArguments())
            {
                throw new JetFunctionArgumentException(StringResources.InvalidFiltersForLinkFieldMessage);
            }

            ValidateLinkTableField(operation, tableArg, fieldArg, out string table, out string field, true);

            ValueCollection collection = new ValueCollection { tableArg, fieldArg };

            UtilityInfo.Lists.Add(collection);
        }

        /// <summary>
        /// Walks the pairs from FilterFieldIndex up to index 22. Pairs with both sides set are
        /// appended, one-sided pairs throw, and fully empty pairs are skipped. Example:
        /// ("Region","East"), ("",""), ("Year","2020") appends Region, East, Year, 2020, while
        /// ("","East") throws EmptyFilterFieldException. The loop stops early once every later
        /// argument is empty.
        /// </summary>
        private void AddAggregateFilters(string operation, ValueCollection collection)
        {
            for (int argumentIndex = ReplicatorValues.FilterFieldIndex; argumentIndex < 23; argumentIndex += 2)
            {
                ValidateAggregateFilter(operation, argumentIndex, out string filterField, out string filter);

                if (!string.IsNullOrEmpty(filterField) && !string.IsNullOrEmpty(filter))
                {
                    collection.AddRange(new object[]
                                        {
                                            filterField,
                                            filter
                                        });
                }
                else if (string.IsNullOrEmpty(filterField) && !string.IsNullOrEmpty(filter))
                {
                    throw new EmptyFilterFieldException();
                }
                else if (!string.IsNullOrEmpty(filterField) && string.IsNullOrEmpty(filter))
                {
                    throw new EmptyFilterException(filterField);
                }

                if (RemainingArgumentsAreEmpty(argumentIndex))
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Only validates and hands back the extracted strings. Sort prefixes, link tags, a
        /// calculated-field marker on either side, and any special filter field are all rejected
        /// for aggregates. The operation name is inserted into each message.
        /// </summary>
        private void ValidateAggregateFilter(string operation, int argumentIndex, out string filterField, out string filter)
        {
            object filterFieldArg = GetArg(argumentIndex, false, () => StringResources.FilterFieldCaption);
            object filterArg = GetArg(argumentIndex + 1, false, () => StringResources.FilterCaption); ;

            filterField = filterFieldArg.ExtractString();
            filter = filterArg.ExtractString();

            if (SpecifiesSort(filterField))
            {
                throw new JetFunctionArgumentException(string.Format(StringResources.InvalidSortMessage, operation));
            }

            // The inclusive form gets its own message, so that check comes before the general
            // link-tag error.
            if (SpecifiesLinkFilter(filterField, out bool inclusive))
            {
                if (inclusive)
                {
                    throw new JetFunctionArgumentException(string.Format(StringResources.InvalidInclusiveLinkEqualsMessage, operation));
                }

                throw new JetFunctionArgumentException(string.Format(StringResources.InvalidLinkEqualsMessage, operation));
            }

            if (filterField.StartsWith(LookupWordNames.CalculatedField))
            {
                throw new JetFunctionArgumentException(string.Format(StringResources.InvalidCalcFilterFieldMessage, operation));
            }

            if (filter.StartsWith(LookupWordNames.CalculatedField))
            {
                throw new JetFunctionArgumentException(string.Format(StringResources.InvalidCalcFilterMessage, operation));
            }

            if (NLFunctionInfo.IsSpecialFilterField(filterField))
            {
                throw new JetFunctionArgumentException(string.Format(StringResources.InvalidSpecialFilterMessage, filterField, operation));
            }
        }

        /// <summary>
        /// This method validates that we have a valid table/field pair
        /// </summary>
        /// <param name="operation">[in] The function name</param>
        /// <param name="tableArg">[in] The value corresponding to the table field</param>
        /// <param name="fieldArg">[in] The value corresponding to the field</param>
        /// <param name="table">[out] The table name</param>
        /// <param name="field">[out] The field name</param>
        /// <param name="allowCalcField">[in] True if a calc field is allowed</param>
        private void ValidateLinkTableField(string operation, object tableArg, object fieldArg, out string table, out string field, bool allowCalcField)
        {
            if (tableArg is Array)
            {
                throw new InvalidArrayArgumentException(StringResources.TableCaption);
            }

            table = tableArg.ExtractString();

            if (string.IsNullOrEmpty(table))
            {
                throw new JetFunctionArgumentException(string.Format(StringResources.MissingTableMessage, operation));
            }

            // The field comes from ValidateStringField, which throws rather than returning an
            // empty name.
            field = ValidateStringField(operation, fieldArg, allowCalcField);
        }

        /// <summary>
        /// Rejects an array, an empty value and, unless allowCalcField is true, a value starting
        /// with the calculated-field marker. Only a usable field name is returned.
        /// </summary>
        private string ValidateStringField(string operation, object fieldArg, bool allowCalcField)
        {
            if (fieldArg is Array)
            {
                throw new InvalidArrayArgumentException(StringResources.FieldCaption);
            }

            string field = fieldArg.ExtractString();

            if (string.IsNullOrEmpty(field))
            {
                throw new JetFunctionArgumentException(string.Format(StringResources.MissingFieldMessage, operation));
            }

            if (!allowCalcField && field.StartsWith(LookupWordNames.CalculatedField))
            {
                throw new JetFunctionArgumentException(string.Format(StringResources.InvalidCalcFieldMessage, operation));
            }
            else
            {
                return field;
            }
        }

        /// <summary>
        /// Has two tiers. The IsExpress edition outside an active trial may use only Table, Link,
        /// LinkSum, FlowField and LinkField. The second tier applies whenever the trial is active
        /// or Express is simulated, whether or not IsExpress is set. It also allows Lookup, Sum,
        /// the normalized First form and any what whose operation is Rows. Other cases skip both
        /// checks.
        /// </summary>
        private void ValidateWhatForExpress(string what)
        {
            if (ProductManager.Instance.IsExpress && ProductManager.Instance.TrialType != TrialType.ActiveTrial)
            {
                if (!what.AreEqual(OperationNames.Table) && !what.AreEqual(UtilityNames.Link) && !what.AreEqual(UtilityNames.LinkSum) && !what.AreEqual(UtilityNames.FlowField) && !what.AreEqual(UtilityNames.LinkField))
                {
                    throw new BelroTiaException(string.Format(StringResources.NlWhatNotValidForExpressMessageV2, what, ProductManager.Instance.Edition));
                }
            }
            else if (ProductManager.Instance.TrialType == TrialType.ActiveTrial || ProductManager.Instance.IsSimulatedExpress)
            {
                // The what being checked has already been normalized by ParseWhatArg, so it is
                // compared with the normalized First form rather than the raw operation name.
                if (!what.AreEqual(OperationNames.Table) && !what.AreEqual(UtilityNames.Link) && !what.AreEqual(UtilityNames.LinkSum) && !what.AreEqual(UtilityNames.FlowField) && !what.AreEqual(UtilityNames.LinkField) && !what.AreEqual(OperationNames.Lookup) && !what.AreEqual(UtilityNames.Sum) && !what.AreEqual(ParseWhatArg(OperationNames.FirstOperation)) && !ParseOperation(what).AreEqual(ReplicatorNames.Rows))
                {
                    throw new BelroTiaException(string.Format(StringResources.NlWhatNotValidForExpressMessageV2, what, ProductManager.Instance.Edition));
                }
            }
        }

        /// <summary>
        /// Checks every argument from argumentIndex + 2 through index 22. A single non-empty string
        /// after the current pair returns false.
        /// </summary>
        private bool RemainingArgumentsAreEmpty(int argumentIndex)
        {
            bool empty = true;
            for (int i = (argumentIndex + 2); i < 23; i++)
            {
                if (!string.IsNullOrEmpty(GetArg(i).ExtractString()))
                {
                    empty = false;
                    break;
                }
            }

            return empty;
        }

        /// <summary>
        /// The list holds the table string followed by every argument from index 3 to the end.
        /// Array arguments become brace-delimited text and the rest become strings. The field
        /// argument at index 2 is not added.
        /// </summary>
        private void InitLinkUtility(object tableArg)
        {
            ValueCollection collection = new ValueCollection();

            if (tableArg is Array)
            {
                throw new InvalidArrayArgumentException(StringResources.TableCaption);
            }
            else
            {
                collection.Add(tableArg.ExtractString());
            }

            for (int i = 3; i < ArgCount; i++)
            {
                object linkArg = GetArg(i);
                if (linkArg is Array)
                {
                    collection.Add(ExtractArray(linkArg));
                }
                else
                {
                    collection.Add(linkArg.ExtractString());
                }
            }

            UtilityInfo.Lists.Add(collection);
        }

        /// <summary>
        /// Each element goes through Convert.ToString and Quote with a double quote, joined by
        /// commas and wrapped in braces. Example: elements 1 and "a" give {"1","a"} when Quote
        /// wraps its input. A non-array returns an empty string.
        /// </summary>
        private object ExtractArray(object arg)
        {
            Array array = arg as Array;
            if (array != null)
            {
                StringBuilder sb = new StringBuilder("{");
                foreach (object o in array)
                {
                    sb.Append(Convert.ToString(o).Quote("\""));
                    sb.Append(",");
                }
                // Drops the comma left after the last element before the closing brace is added.
                sb.Remove(sb.Length - 1, 1);
                sb.Append("}");
                return sb.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// The first pass remembers the value position of the last Key= pair that has a value and
        /// rejects IncludeDuplicates=. The second pass copies the arguments after index 0, dropping
        /// trailing null or empty strings. It then puts the Filter name at the front, so positions
        /// in data match positions in Args. Example: [what, t, f, "Key=", {a,b}, "", ""] becomes
        /// [Filter, t, f, "Key=", {"a","b"}].
        /// </summary>
        private void InitFilterUtility()
        {
            int keyIndex = -1;

            for (int argumentIndex = ReplicatorValues.FilterFieldIndex; argumentIndex < ArgCount; argumentIndex += 2)
            {
                string filterField = Args[argumentIndex].ExtractString();
                if (SpecifiesKeyFields(filterField) && ((argumentIndex + 1) < ArgCount))
                {
                    keyIndex = argumentIndex + 1;
                }

                if (SpecifiesIncludeDuplicates(filterField))
                {
                    throw new BelroTiaException(StringResources.InvalidIncludeDuplicatesInNonLookupFunctionMessage);
                }
            }

            List<object> data = new List<object>();
            object[] args = GetArgs();
            bool nonEmptyArgFound = false;
            // Walks backwards so trailing empty arguments can be skipped until the first real one.
            // It stops before index 0, whose what text is replaced by the Filter name.
            for (int i = args.Length - 1; i > 0; i--)
            {
                if (!nonEmptyArgFound && (args[i] != null) && !((args[i] is string) && string.IsNullOrEmpty((string)args[i])))
                {
                    nonEmptyArgFound = true;
                }

                if (nonEmptyArgFound)
                {
                    data.Insert(0, args[i]);
                }
            }

            data.Insert(0, UtilityNames.Filter);

            if (keyIndex > -1)
            {
                // The key array is stored as brace text so the whole list stays scalar values.
                data[keyIndex] = ExtractArray(Args[keyIndex]);
            }

            UtilityInfo.Lists.Add(new ValueCollection(data));
        }

        /// <summary>
        /// Requires a single non-empty field string and a non-array table. Default sort is turned
        /// off and the result type is set to Data. ParseQueryType maps the sub-query operation to
        /// Values.
        /// </summary>
        private void InitSubQuery(string operation, object tableArg, object fieldArg)
        {
            IEnumerable<string> fields = ParseFieldArg(fieldArg, out bool recordsRequested);
            QueryTypes queryType = ParseQueryType(operation, recordsRequested, out _);
            ExpandFiltersEquals();

            if (tableArg is Array)
            {
                throw new InvalidArrayArgumentException(StringResources.TableCaption);
            }

            if (fieldArg is Array)
            {
                throw new InvalidArrayArgumentException(StringResources.FieldCaption);
            }

            if (String.IsNullOrEmpty(fieldArg.ExtractString()))
            {
                throw new JetFunctionArgumentException(StringResources.NoFieldInNLFilterMessage);
            }

            QueryInfo = new QueryInfo(queryType, tableArg.ExtractString(), fields)
            {
                ApplyDefaultSort = false,
                ResultType = ResultTypes.Data
            };

            ParseFilterArgs(operation);
            FunctionType = FunctionTypes.DataQuery;
            TelemetryWhat = OperationNames.SubQueryOperation;

            // Sort fields are known only after ParseFilterArgs has run, so this check must come
            // after it.
            if (QueryInfo.SortFields.Count > 0)
            {
                throw new JetFunctionArgumentException(StringResources.SortNotAllowedInSubQueryMessage);
            }
        }

        /// <summary>
        /// An array table is rejected here, whereas InitLookup would treat it as a list of values.
        /// After the lookup is built without requiring a field and without smart lookup, default
        /// sort is switched off and field ordering is switched on.
        /// </summary>
        private void InitTableQuery(string operation, object tableArg, object fieldArg)
        {
            if (tableArg is Array)
            {
                throw new BelroTiaException(StringResources.InvalidTableArrayTableFunctionMessage);
            }

            InitLookup(operation, tableArg, fieldArg, false, false);
            QueryInfo.ApplyDefaultSort = false;

            FunctionType = FunctionTypes.Table;
            QueryInfo.OrderFields = true;
            TelemetryWhat = OperationNames.Table;
        }

        /// <summary>
        /// The link-filter map is built at most once, on the first LinkSum or LinkField column, and
        /// shared across all fields through the ref parameters.
        /// </summary>
        private void ParseSpecialFields()
        {
            Dictionary<string, List<LinkFilterInfo>> linkFilters = null;
            bool linkfiltersLoaded = false;

            QueryInfo.Fields.ForEach(field => ParseSpecialField(ref linkFilters, ref linkfiltersLoaded, field));
        }

        /// <summary>
        /// Picks a handler by the field's prefix; fields without a special prefix are left
        /// unchanged.
        /// </summary>
        private void ParseSpecialField(ref Dictionary<string, List<LinkFilterInfo>> linkFilters, ref bool linkfiltersLoaded, string field)
        {
            if (JetTags.StartsWith(field, LookupWordNames.LinkSum))
            {
                ParseLinkSumField(field, ref linkFilters, ref linkfiltersLoaded);
            }
            else if (JetTags.StartsWith(field, LookupWordNames.LinkField))
            {
                ParseLinkField(field, ref linkFilters, ref linkfiltersLoaded);
            }
            else if (JetTags.StartsWith(field, LookupWordNames.FlowField))
            {
                ParseFlowField(field);
            }
            else if (JetTags.StartsWith(field, LookupWordNames.Formula))
            {
                ParseFormula(field);
            }
        }

        private void ParseLinkSumField(string field, ref Dictionary<string, List<LinkFilterInfo>> linkFilters, ref bool linkfiltersLoaded)
        {
            LoadLinkFilters(ref linkFilters, ref linkfiltersLoaded);
            AddLinkSums(field, ref linkFilters);
        }

        private void ParseLinkField(string field, ref Dictionary<string, List<LinkFilterInfo>> linkFilters, ref bool linkfiltersLoaded)
        {
            // The parser also returns the qualifying table name, which selects the link filter the
            // field is attached to.
            SpecialFieldInfo linkField = SpecialFieldInfo.ParseLinkField(field, out string table);
            LoadLinkFilters(ref linkFilters, ref linkfiltersLoaded);
            AddLinkFields(linkField, table, ref linkFilters);
        }

        /// <summary>
        /// Builds the map only on first use, so queries without link columns never index their link
        /// filters.
        /// </summary>
        private void LoadLinkFilters(ref Dictionary<string, List<LinkFilterInfo>> linkFilters, ref bool linkfiltersLoaded)
        {
            if (!linkfiltersLoaded)
            {
                linkFilters = GetLinkFilters();
                linkfiltersLoaded = true;
            }
        }

        /// <summary>
        /// The sum is parsed against the main table, any special filter field inside its filters is
        /// rejected, and it is then attached like a link field.
        /// </summary>
        private void AddLinkSums(string field, ref Dictionary<string, List<LinkFilterInfo>> linkFilters)
        {
            SpecialFieldInfo linkSum = SpecialFieldInfo.ParseLinkSum(field, QueryInfo.Table, out string table);

            foreach (StringFilterPair filterInfo in linkSum.Filters)
            {
                string filterField = filterInfo.Field;
                if (NLFunctionInfo.IsSpecialFilterField(filterField))
                {
                    throw new JetFunctionArgumentException(string.Format(StringResources.InvalidSpecialFilterMessage, filterField, TagResources.LinkSum));
                }
            }

            AddLinkFields(linkSum, table, ref linkFilters);
        }

        /// <summary>
        /// The table must match exactly one link filter in the map, nested links included. Two
        /// matches are ambiguous and none is an error. Example: two separate links both to "Orders"
        /// make an Orders-qualified field ambiguous.
        /// </summary>
        private void AddLinkFields(SpecialFieldInfo linkField, string tableName, ref Dictionary<string, List<LinkFilterInfo>> linkFilters)
        {
            if (linkFilters.ContainsKey(tableName))
            {
                if (linkFilters[tableName].Count > 1)
                {
                    throw new BelroTiaException(string.Format(StringResources.QualifiedFieldAmbiguousTableNameMessage, linkField.Id));
                }

                linkFilters[tableName][0]?.Fields.Add(linkField);
            }
            else
            {
                throw new BelroTiaException(string.Format(StringResources.QualifiedFieldTableNameDoesNotExistMessage, linkField.Id));
            }
        }

        /// <summary>
        /// Special filter fields inside the flow field's own filters are rejected before it is
        /// added to the query.
        /// </summary>
        private void ParseFlowField(string field)
        {
            SpecialFieldInfo flowField = SpecialFieldInfo.ParseFlowField(field);

            foreach (StringFilterPair tableInfo in flowField.Filters)
            {
                string filterField = tableInfo.Field;
                if (NLFunctionInfo.IsSpecialFilterField(filterField))
                {
                    throw new JetFunctionArgumentException(string.Format(StringResources.InvalidSpecialFilterMessage, filterField, TagResources.FlowField));
                }
            }

            QueryInfo.FlowFields.Add(flowField);
        }

        /// <summary>
        /// Formula columns are refused in the Express edition and when Express is simulated.
        /// </summary>
        private void ParseFormula(string field)
        {
            if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress)
            {
                throw new BelroTiaException(string.Format(StringResources.InvalidExpressFormulaFieldMessageV2, ProductManager.Instance.Edition));
            }

            QueryInfo.FormulaFields.Add(SpecialFieldInfo.ParseFormulaField(field));
        }

        private Dictionary<string, List<LinkFilterInfo>> GetLinkFilters()
        {
            // Keys are link table names compared case-insensitively under the current culture;
            // each value lists every link filter that targets that table.
            Dictionary<string, List<LinkFilterInfo>> linkFilters = new Dictionary<string, List<LinkFilterInfo>>(StringComparer.CurrentCultureIgnoreCase);

            QueryInfo.LinkFilters.ForEach(linkFilter => AddLinkFilters(linkFilter, linkFilters));

            return linkFilters;
        }

        /// <summary>
        /// Recurses only into the first nested link of each filter. Example: link A nesting B,
        /// which nests C, produces keys A, B and C with one entry each.
        /// </summary>
        private void AddLinkFilters(LinkFilterInfo linkFilter, Dictionary<string, List<LinkFilterInfo>> linkFilters)
        {
            if (linkFilters.TryGetValue(linkFilter.LinkTable, out List<LinkFilterInfo> matchingLinkTables))
            {
                matchingLinkTables.Add(linkFilter);
            }
            else
            {
                linkFilters[linkFilter.LinkTable] = new List<LinkFilterInfo> { linkFilter };
            }

            LinkFilterInfo nestedLink = linkFilter.NestedLinks.FirstOrDefault();
            if (nestedLink != null)
            {
                AddLinkFilters(nestedLink, linkFilters);
            }
        }

        /// <summary>
        /// Array table or field arguments are rejected only for the Value, Link and Write query
        /// types. After the filters are parsed, IncludeDuplicates and percentage limits are refused
        /// for every type except Table.
        /// </summary>
        private void InitQuery(string operation, object tableArg, object fieldArg, bool smartLookup = false)
        {
            IEnumerable<string> fields = ParseFieldArg(fieldArg, out bool recordsRequested);
            QueryTypes queryType = ParseQueryType(operation, recordsRequested, out int recordNumber);

            if ((queryType == QueryTypes.Value) || (queryType == QueryTypes.Link) || (queryType == QueryTypes.Write))
            {
                if (tableArg is Array)
                {
                    throw new InvalidArrayArgumentException(StringResources.TableCaption);
                }

                if (fieldArg is Array)
                {
                    throw new InvalidArrayArgumentException(StringResources.FieldCaption);
                }
            }

            QueryInfo = new QueryInfo(queryType, tableArg.ExtractString(), fields) { SmartLookup = smartLookup };

            // A non-numeric what leaves recordNumber at 0 after the failed TryParse, so
            // RecordNumber keeps its default; a literal "0" behaves the same.
            if (recordNumber != 0)
            {
                QueryInfo.RecordNumber = recordNumber;
            }

            ParseFilterArgs(operation);
            FunctionType = FunctionTypes.DataQuery;
            
            if (queryType != QueryTypes.Table)
            {
                if (QueryInfo.IncludeDuplicates)
                {
                    throw new BelroTiaException(StringResources.InvalidIncludeDuplicatesInNonLookupFunctionMessage);
                }

                if (QueryInfo.LimitType == QueryLimitType.Percent)
                {
                    throw new BelroTiaException(StringResources.InvalidLimitPercentageInNonLookupFunctionMessage);
                }
            }

            TelemetryWhat = queryType.ToString();
        }

        /// <summary>
        /// An array table means the lookup runs over supplied values. The array is read again
        /// unflattened, expanded into LookupValues, and only the filters are parsed. Otherwise a
        /// query is built, special columns are parsed and, when requireField is set, at least one
        /// field is demanded. Both paths then record headers and column positions from the field
        /// argument.
        /// </summary>
        private void InitLookup(string operation, object tableArg, object fieldArg, bool requireField, bool smartLookup)
        {
            if (tableArg is Array)
            {
                Array valuesArray = GetArg(1, ArrayFlattenOptions.None) as Array;

                if (valuesArray != null)
                {
                    LookupValues = valuesArray.Expand(false, true);
                }

                ParseFilterArgs(operation);
            }
            else
            {
                InitQuery(operation, tableArg, fieldArg, smartLookup);
                ParseSpecialFields();

                if (requireField && (QueryInfo.Fields.Count == 0))
                {
                    throw new JetFunctionArgumentException(StringResources.MissingLookupFieldMessage);
                }
            }

            // Runs after the filters are parsed, so headers already set through Headers= keep
            // their positions and only empty slots are filled from field names.
            SetFieldHeaders(fieldArg);
            SetFieldIndicies(fieldArg);

            FunctionType = FunctionTypes.Lookup;
            TelemetryWhat = OperationNames.Lookup;
        }

        /// <summary>
        /// For an array, each non-empty header either appends or fills an empty slot at the same
        /// position. An empty element at an existing position is marked for removal. Example:
        /// headers ["","X"] and fields {A,"",B} give ["A","X"], then ["A","X","B"], and after
        /// removing index 1, ["A","B"]. A single field sets a header only when none exist yet.
        /// </summary>
        private void SetFieldHeaders(object fieldValue)
        {
            List<int> missingHeaderIndices = new List<int>();
            if (fieldValue != null)
            {
                if (fieldValue is Array)
                {
                    int index = 0;
                    foreach (object fieldArg in ((Array)fieldValue))
                    {
                        string headerValue = GetHeaderValue(fieldArg);
                        if (!string.IsNullOrEmpty(headerValue))
                        {                            
                            if (LookupHeaders.Count <= index)
                            {
                                LookupHeaders.Add(headerValue);
                            }
                            else if((LookupHeaders.Count > index) && string.IsNullOrEmpty(LookupHeaders[index]))
                            {
                                LookupHeaders[index] = GetHeaderValue(fieldArg);
                            }
                        }
                        else if (LookupHeaders.Count > index)
                        {
                            missingHeaderIndices.Add(index);
                        }

                        index++;
                    }

                    // Removing from the highest index first keeps the remaining marked indices
                    // pointing at the right entries.
                    missingHeaderIndices.Reverse();
                    missingHeaderIndices.ForEach(missingIndex => 
                                                 {
                                                     if(LookupHeaders.Count > missingIndex)
                                                     {
                                                        LookupHeaders.RemoveAt(missingIndex);
                                                     }
                                                 });
                }
                else if (LookupHeaders.Count == 0)
                {
                    LookupHeaders.Add(GetHeaderValue(fieldValue));
                }
            }
        }

        /// <summary>
        /// LinkSum, FlowField and LinkField columns get readable headers rebuilt from their
        /// bracketed arguments; any other value is used as its text.
        /// </summary>
        private string GetHeaderValue(object fieldArg)
        {
            string headerValue = Convert.ToString(fieldArg);

            if (JetTags.StartsWith(headerValue, LookupWordNames.LinkSum))
            {
                return GetLinkSumHeaderValues(headerValue);
            }

            if (JetTags.StartsWith(headerValue, LookupWordNames.FlowField))
            {
                return GetFlowFieldHeaderValue(headerValue);
            }

            return JetTags.StartsWith(headerValue, LookupWordNames.LinkField) ? GetLinkFieldHeaderValue(headerValue) : headerValue;
        }

        /// <summary>
        /// Positions count only non-empty fields, so they match the header list once
        /// SetFieldHeaders has removed the empty slots. Example: {A,"",B} gives A → [0] and B →
        /// [1]. A single non-array field is recorded at position 0.
        /// </summary>
        private void SetFieldIndicies(object fieldValue)
        {
            if (fieldValue != null)
            {

                Array array = fieldValue as Array;
                if (array != null)
                {
                    int index = 0;
                    foreach (object fieldArg in array)
                    {
                        string field = fieldArg.ExtractString();
                        if (!string.IsNullOrEmpty(field))
                        {
                            if (LookupFieldIndices.TryGetValue(field, out List<int> indices))
                            {
                                indices.Add(index);
                            }
                            else
                            {
                                LookupFieldIndices.Add(field, new List<int> { index });
                            }

                            index++;
                        }
                    }
                }
                else
                {
                    string field = fieldValue.ExtractString();
                    if (!string.IsNullOrEmpty(field))
                    {
                        if (LookupFieldIndices.TryGetValue(field, out List<int> indices))
                        {
                            indices.Add(0);
                        }
                        else
                        {
                            LookupFieldIndices.Add(field, new List<int> { 0 });
                        }
                    }
                }
            }
        }

        private string GetLinkSumHeaderValues(string fieldString)
        {
            // It is possible to have no filters spec'ed and thus no headers but we need to display a header for Lookup if using a constant Link*
            // Since the nested quote are stripped by the parser, we need to recreate headers from the Link* field string
            Match match = Regex.Match(fieldString, "\\(\\s*\\[(?<arg>.*?)\\](\\s*,\\s*\\[(?<arg>.*?)\\]\\s*)*\\)\\s*"); // handle 2 or more args
            // The repeated group "arg" collects every bracketed argument, with the table first and
            // the field second. Example: "([Sales],[Amount],[Region],[East])" gives table Sales
            // and field Amount for the default header.
            if (match.Success)
            {
                string table = match.Groups["arg"].Captures[0].Value;
                string field = match.Groups["arg"].Captures[1].Value;

                return string.Format(StringResources.LinkSumDefaultHeader, field, table);
            }

            // A string that does not match the pattern is used as the header unchanged.
            return fieldString;
        }

        private string GetFlowFieldHeaderValue(string fieldString)
        {
            // When using a Lookup over a Constant FlowField and no header, it comes in here
            Match match = Regex.Match(fieldString, "\\(\\s*\\[(?<arg>.*?)\\](\\s*,\\s*\\[(?<arg>.*?)\\]\\s*)*\\)\\s*"); // handle 2 or more args
            // The header is the first bracketed argument, or the original text when the pattern
            // does not match.
            return match.Success ? match.Groups["arg"].Captures[0].Value : fieldString;
        }

        private string GetLinkFieldHeaderValue(string fieldString)
        {
            // Same pattern as the LinkSum header; the first two bracketed arguments fill the
            // LinkField default header as field then table.
            Match match = Regex.Match(fieldString, "\\(\\s*\\[(?<arg>.*?)\\](\\s*,\\s*\\[(?<arg>.*?)\\]\\s*)*\\)\\s*"); // handle 2 or more args
            if (match.Success)
            {
                string table = match.Groups["arg"].Captures[0].Value;
                string field = match.Groups["arg"].Captures[1].Value;

                return string.Format(StringResources.LinkFieldDefaultHeader, field, table);
            }

            return fieldString;
        }

        /// <summary>
        /// Rows, Columns and Sheets always count. AllUnique and Filter count only when at least one
        /// argument is an array.
        /// </summary>
        private bool IsListOperation(string operation)
        {
            if (operation.AreEqual(ReplicatorNames.Rows) || operation.AreEqual(ReplicatorNames.Columns) || operation.AreEqual(ReplicatorNames.Sheets))
            {
                return true;
            }
            else if ((operation.AreEqual(UtilityNames.AllUnique) || operation.AreEqual(UtilityNames.Filter)))
            {
                return Array.Exists(Args, a => (a is Array));
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// An integer gives Lookup, with the number returned as valueIndex. A list operation gives
        /// List. Otherwise the what must appear in the function's what list and map to a known
        /// UtilityTypes value, or InvalidWhatArgumentException is thrown.
        /// </summary>
        private UtilityTypes ParseUtilityType(string value, out int valueIndex)
        {
            if (int.TryParse(value, out valueIndex))
            {
                return UtilityTypes.Lookup;
            }
            else if (IsListOperation(value))
            {
                return UtilityTypes.List;
            }
            else if (ValidateWhat(value))
            {
                UtilityTypes utilityType = JetTags.ParseEnumValue(value, UtilityTypes.Unknown);
                if (utilityType != UtilityTypes.Unknown)
                {
                    return utilityType;
                }
            }

            throw new InvalidWhatArgumentException(value);
        }

        /// <summary>
        /// An integer is a record number: "2" with field "Name" gives Value with record 2, while
        /// "2" with an empty or array field gives Record. List operations give Values or Records
        /// the same way. Sub-query and Table have fixed types, and other valid whats are parsed as
        /// enum names.
        /// </summary>
        private QueryTypes ParseQueryType(string value, bool recordsRequested, out int recordNumber)
        {
            if (int.TryParse(value, out recordNumber))
            {
                return recordsRequested ? QueryTypes.Record : QueryTypes.Value;
            }
            else if (IsListOperation(value))
            {
                return recordsRequested ? QueryTypes.Records : QueryTypes.Values;
            }
            else if (ValidateWhat(value))
            {
                if (value.AreEqual(OperationNames.SubQueryOperation))
                {
                    return QueryTypes.Values;
                }
                else if (value.AreEqual(OperationNames.Table))
                {
                    return QueryTypes.Table;
                }
                else
                {
                    QueryTypes queryType = JetTags.ParseEnumValue(value, QueryTypes.Unknown);
                    if (queryType != QueryTypes.Unknown)
                    {
                        return queryType;
                    }
                }
            }

            throw new InvalidWhatArgumentException(value);
        }

        /// <summary>
        /// An empty what or the First operation becomes the First what form, and the Last operation
        /// becomes the Last what form. Anything else passes through unchanged.
        /// </summary>
        private string ParseWhatArg(object whatArg)
        {
            string what = whatArg.ExtractString();

            if (string.IsNullOrEmpty(what) || what.AreEqual(OperationNames.FirstOperation))
            {
                what = OperationNames.FirstWhat;
            }
            else if (what.AreEqual(OperationNames.LastOperation))
            {
                what = OperationNames.LastWhat;
            }

            return what;
        }

        /// <summary>
        /// recordsRequested stays true unless a single non-empty field string is given. An array
        /// adds every element, empty ones included, and still counts as requesting records. A field
        /// starting with "=" marks the function as containing a calculated formula.
        /// </summary>
        private IEnumerable<string> ParseFieldArg(object fieldArg, out bool recordsRequested)
        {
            recordsRequested = true;
            List<string> fields = new List<string>();

            Array array = fieldArg as Array;
            if (array != null)
            {
                fields.AddRange(array.Cast<object>().Select(fieldName => fieldName.ExtractString()));
            }
            else
            {
                string field = fieldArg.ExtractString();

                if (field.StartsWith("="))
                {
                    ContainsCalcFormula = true;
                }

                if (!string.IsNullOrEmpty(field))
                {
                    fields.Add(field);
                    recordsRequested = false;
                }
            }

            return fields;
        }

        /// <summary>
        /// Pairs are processed in order. Array values go to ParseArrayFilter, special settings are
        /// consumed by ParseSpecialFilter, and everything else becomes a standard filter. The first
        /// link tag hands all remaining arguments to ParseLinkFilters.
        /// </summary>
        private void ParseFilterArgs(string operation)
        {
            ExpandFiltersEquals();

            for (int argumentIndex = ReplicatorValues.FilterFieldIndex; argumentIndex < ArgCount; argumentIndex += 2)
            {
                string filterField = GetArg(argumentIndex, false, () => StringResources.FilterFieldCaption).ExtractString();
                
                if (SpecifiesLinkFilter(
                    filterField, out bool inclusive))
                {
                    ValidateLinkFilter(operation, inclusive);
                    ParseLinkFilters(argumentIndex, inclusive);
                    // Returns because ParseLinkFilters consumes every argument after the link tag.
                    return;
                }

                object arg = GetArg(argumentIndex + 1);

                if (arg is Array)
                {
                    ParseArrayFilter(filterField, (object[])arg);
                }
                else
                {
                    string filter = arg.ExtractString();

                    // A packed link string is only valid as the table right after a link tag,
                    // where ExpandLinkString unpacks it.
                    if (filter.StartsWith("∞||"))
                    {
                        throw new JetFunctionArgumentException(StringResources.NLLinkMustFollowLinkEqualsMessage);
                    }

                    if (!ParseSpecialFilter(filterField, filter))
                    {
                        ParseStandardFilter(filterField, filter);
                    }
                }
            }
        }

        /// <summary>
        /// A non-inclusive link is refused in Express and simulated Express. An inclusive link is
        /// allowed only for Lookup, Table and Link operations, and its error message quotes the raw
        /// first argument.
        /// </summary>
        private void ValidateLinkFilter(string operation, bool inclusive)
        {
            if (!inclusive && (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress))
            {
                throw new BelroTiaException(string.Format(StringResources.InvalidLinkEqualsExpressMessageV2, ProductManager.Instance.Edition));
            }

            if (inclusive && !operation.AreEqual(OperationNames.Lookup) && !operation.AreEqual(OperationNames.Table) && !operation.AreEqual(OperationNames.LinkOperation))
            {
                throw new JetFunctionArgumentException(string.Format(StringResources.InvalidInclusiveLinkEqualsMessage, Convert.ToString(Args[0])));
            }
        }

        /// <summary>
        /// Each Filters= pair is replaced in Args by its by-row flattened array, which must have an
        /// even length. Example: "Filters=" with {{"Region","East"},{"Year","2020"}} becomes
        /// "Region","East","Year","2020". The index does not advance after a replacement, so the
        /// inserted pairs are scanned again. A second call finds nothing to expand, and an empty
        /// array removes the pair.
        /// </summary>
        private void ExpandFiltersEquals()
        {
            int argIndex = ReplicatorValues.FilterFieldIndex;

            while (argIndex < ArgCount)
            {
                string filterField = GetArg(argIndex, false, () => StringResources.FilterFieldCaption).ExtractString();

                // To support easy passing the data of a standard Filters sheet as an array.
                if (SpecifiesFiltersEquals(filterField))
                {
                    object[] filtersArray = GetArg(argIndex + 1, ArrayFlattenOptions.ByRow) as object[];

                    if ((filtersArray == null) || (filtersArray.Length % 2 != 0))
                    {
                        throw new JetFunctionArgumentException(StringResources.InvalidFiltersEqualsArrayMessage);
                    }

                    List<object> args = new List<object>(Args);

                    args.RemoveRange(argIndex, 2);
                    args.InsertRange(argIndex, filtersArray);

                    Args = args.ToArray();
                }
                else
                {
                    argIndex += 2;
                }
            }
        }

        /// <summary>
        /// Headers, Key and Measures take the whole array. Arrays given for data source, company or
        /// limit are ignored. Any other field may carry a sort prefix, but a Sum sort is refused
        /// for arrays. The stripped field is then stored with the array as an array filter.
        /// </summary>
        private void ParseArrayFilter(string filterField, object[] filter)
        {
            string[] arrayFilter = ConvertArrayFilter(filter);

            if (SpecifiesHeaders(filterField))
            {
                LookupHeaders.AddRange(arrayFilter);
            }
            else if (SpecifiesKeyFields(filterField))
            {
                QueryInfo.KeyFields.AddRange(arrayFilter);
            }
            else if (filterField.AreEqual(TagResources.Measures + "="))
            {
                QueryInfo.Measures.AddRange(arrayFilter);
            }
            else if (!SpecifiesDataSource(filterField) && !SpecifiesCompany(filterField) && !SpecifiesLimit(filterField))
            {
                SortField sortField = ParseSortField(ref filterField);
                if (sortField != null)
                {
                    if (sortField.SortType.HasFlag(SortTypes.Sum))
                    {
                        throw new JetFunctionArgumentException(StringResources.InvalidSortBySumArrayFilterMessage);
                    }
                    else
                    {
                        QueryInfo.SortFields.Add(sortField);
                    }
                }

                if (filterField.StartsWith(LookupWordNames.CalculatedField))
                {
                    ContainsCalcFormula = true;
                }

                QueryInfo.ArrayFilters.Add(filterField, arrayFilter);
            }
        }

        /// <summary>
        /// Returns true when the pair was consumed as a setting and false so the caller treats it
        /// as a standard filter. Non-numeric width, height and scan limit values are ignored.
        /// ShowQuery can only switch the result type to Data and never back.
        /// </summary>
        private bool ParseSpecialFilter(string filterField, string filter)
        {
            if (!CanBeSpecialFilterField(filterField))
            {
                return false;
            }

            if (SpecifiesDataSource(filterField))
            {
                if (ProductManager.Instance.IsExpress || ProductManager.Instance.IsSimulatedExpress)
                {
                    throw new BelroTiaException(StringResources.DataSourceEqualsNotAllowedMessage);
                }

                DataSourceName = filter;
            }
            else if (SpecifiesCompany(filterField))
            {
                // The "@@" prefix is stripped from the company name except for Link queries, which
                // keep the value as given.
                if ((QueryInfo.QueryType == QueryTypes.Link) || !filter.StartsWith("@@"))
                {
                    CompanyName = filter;
                }
                else
                {
                    CompanyName = filter.Substring("@@".Length);
                }
            }
            else if (SpecifiesLimit(filterField))
            {
                // A limit is ignored when a record number was given. It accepts either an integer
                // or digits followed by "%". Example: "25%" sets Limit 25 with the Percent type,
                // while "2.5%" leaves the limit unchanged.
                if (QueryInfo.RecordNumber <= 0)
                {
                    if (int.TryParse(filter, out int limit))
                    {
                        QueryInfo.Limit = limit;
                    }
                    else
                    {
                        Match limitMatch = new Regex(@"^(?<limit>[\d]+)%$", RegexOptions.Compiled).Match(filter);
                        if (limitMatch.Success)
                        {
                            QueryInfo.Limit = int.Parse(limitMatch.Groups["limit"].Value);
                            QueryInfo.LimitType = QueryLimitType.Percent;
                        }
                    }
                }
            }
            else if (SpecifiesScanLimit(filterField))
            {
                if (int.TryParse(filter, out int limit))
                {
                    QueryInfo.ScanLimit = limit;
                }
            }
            else if (SpecifiesPictureWidth(filterField))
            {
                if (int.TryParse(filter, out int width))
                {
                    PictureInfo.Width = width;
                }
            }
            else if (SpecifiesPictureHeight(filterField))
            {
                if (int.TryParse(filter, out int height))
                {
                    PictureInfo.Height = height;
                }
            }
            else if (SpecifiesShowQuery(filterField))
            {
                if (JetTags.IsTrue(filter))
                {
                    QueryInfo.ResultType = ResultTypes.Data;
                }
            }
            else if (SpecifiesSchema(filterField))
            {
                QueryInfo.Schema = filter;
            }
            else if (SpecifiesPictureType(filterField))
            {
                PictureInfo.PictureType = filter;
            }
            else if (SpecifiesHeaders(filterField))
            {
                LookupHeaders.Add(filter);
            }
            else if (SpecifiesKeyFields(filterField))
            {
                QueryInfo.KeyFields.Add(filter);
            }
            else if (filterField.AreEqual(TagResources.Measures + "="))
            {
                QueryInfo.Measures.Add(filter);
            }
            else if (SpecifiesTableObjectName(filterField))
            {
                TableObjectName = filter;
            }
            else if (SpecifiesSmartLookup(filterField))
            {
                QueryInfo.SmartLookup = JetTags.IsTrue(filter);
            }
            else if (SpecifiesHideTotals(filterField))
            {
                HideTableTotals = JetTags.IsTrue(filter);
            }
            else if (SpecifiesUseLocalFormulas(filterField))
            {
                UseLocalFormulas = JetTags.IsTrue(filter);
            }
            else if (SpecifiesIncludeDuplicates(filterField))
            {
                QueryInfo.IncludeDuplicates = JetTags.IsTrue(filter);
            }
            else if (SpecifiesCacheTables(filterField))
            {
                QueryInfo.CacheTables = JetTags.IsTrue(filter);
            }
            else
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A pair with both sides empty is skipped. A Sum sort stores the filter value as its sum
        /// filter instead of adding a string filter. Any other pair is added under the field name
        /// with its sort prefix removed.
        /// </summary>
        private void ParseStandardFilter(string filterField, string filter)
        {
            if (!string.IsNullOrEmpty(filterField) || !string.IsNullOrEmpty(filter))
            {
                SortField sortField = ParseSortField(ref filterField);
                if (sortField != null)
                {
                    QueryInfo.SortFields.Add(sortField);
                }

                if (filterField.StartsWith(LookupWordNames.CalculatedField) || filter.StartsWith(LookupWordNames.CalculatedField))
                {
                    ContainsCalcFormula = true;
                }

                if (sortField != null && sortField.SortType.HasFlag(SortTypes.Sum))
                {
                    sortField.SumFilter = filter;
                }
                else
                {
                    QueryInfo.StringFilters.Add(filterField, filter);
                }
            }
        }

        /// <summary>
        /// With a sort prefix, the first character is dropped and the direction is ascending only
        /// for the ascending prefix. A remaining "Tag(field)" whose tag equals the Sum tag is
        /// reduced to the inner field and gains the Sum flag. Without a prefix, only the Sum form
        /// produces a sort. The ref parameter hands back the stripped name.
        /// </summary>
        private SortField ParseSortField(ref string filterField)
        {
            SortField sortField = null;

            if (SpecifiesSort(filterField))
            {
                SortTypes sortType = filterField.StartsWith(LookupWordNames.AscendingSort) ? SortTypes.Ascending : SortTypes.Descending;
                filterField = filterField.Substring(1);

                Match match = Regex.Match(filterField, SortFieldPattern);
                if (match.Success && match.Groups["tag"].Value.AreEqual(TagResources.Sum))
                {
                    filterField = match.Groups["field"].Value;

                    sortType |= SortTypes.Sum;
                }

                // A prefix with nothing after it, or an empty Sum(), leaves no field to sort by
                // and is rejected.
                if (string.IsNullOrEmpty(filterField))
                {
                    throw new JetFunctionArgumentException(StringResources.MissingSortFieldMessage);
                }

                sortField = new SortField(filterField, sortType);
            }
            else
            {
                Match match = Regex.Match(filterField, SortFieldPattern);
                if (match.Success && match.Groups["tag"].Value.AreEqual(TagResources.Sum))
                {
                    filterField = match.Groups["field"].Value;

                    sortField = new SortField(filterField, SortTypes.Sum);
                }
            }

            return sortField;
        }

        /// <summary>
        /// Splits the arguments from the first link tag into top-level link filters. A new segment
        /// starts when a tag names the main table or a table other than the previous link target. A
        /// tag with an empty table part, or naming that target, stays in the current segment as a
        /// nested link. Each segment runs from its tag to just before the next split or the end of
        /// the arguments.
        /// </summary>
        private void ParseLinkFilters(int startIndex, bool inclusive)
        {
            int argIndex = startIndex;
            int linkIndex = startIndex;

            // In an Inclusive link, we need to set up the tablename for the next link as in:
            //  1) L/U[L=table,f...]
            //  2) and for each nested link, the base is the last linked-table

            string baseTable = QueryInfo.Table;
            while (argIndex < ArgCount)
            {
                string filterField = GetArg(linkIndex).ExtractString();

                if (SpecifiesLinkFilter(filterField, out bool linkInclusive))
                {
                    // The argument after a link tag may be a packed "∞||" string, which is
                    // unpacked in place before the base table is read.
                    if (linkIndex + 1 < ArgCount)
                    {
                        ExpandLinkString(linkIndex + 1);
                    }

                    string linkBaseTable = ParseLinkBaseTable(filterField, baseTable, out bool tableArgEmpty);

                    // On the first tag, argIndex equals linkIndex, so the segment handed over is
                    // empty. ParseLinkFilter then returns null and nothing is stored.
                    if ((!tableArgEmpty && linkBaseTable.IsEquivalentTo(QueryInfo.Table)) || !linkBaseTable.IsEquivalentTo(baseTable))
                    {
                        QueryInfo.LinkFilters.Add(ParseLinkFilter(argIndex + 1, linkIndex, inclusive));
                        argIndex = linkIndex;
                        inclusive = linkInclusive;
                    }

                    // The table named right after this tag becomes the base that the next tag's
                    // table is compared with.
                    baseTable = GetArg(linkIndex + 1).ExtractString();
                }
                else if (linkIndex >= ArgCount)
                {
                    QueryInfo.LinkFilters.Add(ParseLinkFilter(argIndex + 1, linkIndex, inclusive));
                    break;
                }

                linkIndex++;
            }
        }

        /// <summary>
        /// Reads the table text after the first '=' in the tag. Example with current base "Orders":
        /// an empty part or "Orders" gives Orders, the main table's name gives the main table, and
        /// any other name throws.
        /// </summary>
        private string ParseLinkBaseTable(string linkTag, string currentBaseTable, out bool isEmpty)
        {
            string linkTable = linkTag.Split('=')[1];               // Empty in the case: L=,Table1,...
            isEmpty = String.IsNullOrEmpty(linkTable);

            if (isEmpty || currentBaseTable.IsEquivalentTo(linkTable))
            {
                return currentBaseTable;
            }

            // Mismatch between L=OperatingTable and currentBase (arg2 value not matching the first argument)
            if (QueryInfo.Table.IsEquivalentTo(linkTable))
            {
                return QueryInfo.Table;
            }

            throw new JetFunctionArgumentException(StringResources.InvalidLinkTableMessage);
        }

        /// <summary>
        /// The first argument is the link table, and the following pairs are its filters. Headers=
        /// updates lookup headers and Key= adds key fields from a single value or an array. Other
        /// arrays are refused and special settings are consumed. Remaining values starting with the
        /// calculated-field marker become link pairs with the marker removed, and the rest become
        /// string filters.
        /// </summary>
        private LinkFilterInfo ParseLinkFilter(int startLinkIndex, int endLinkIndex, bool inclusive)
        {
            LinkFilterInfo link = new LinkFilterInfo
            {
                IsInclusive = inclusive,
                LinkTable = GetArg(startLinkIndex, 
                    false, 
                    () => StringResources.LinkTableCaption).ExtractString()
            };

            for (int argIndex = startLinkIndex + 1; argIndex < endLinkIndex; argIndex += 2)
            {
                bool keySpecified = false;
                string filterField = GetArg(argIndex, false, () => StringResources.FilterFieldCaption).ExtractString();

                // A nested tag must have the same inclusiveness and takes all arguments up to the
                // segment end, so the loop stops here.
                if (SpecifiesLinkFilter(filterField, out bool inclusiveLink))
                {
                    if (inclusiveLink != inclusive)
                    {
                        throw new JetFunctionArgumentException(StringResources.InvalidLinkInclusiveLinkMessage);
                    }

                    link.NestedLinks.Add(ParseLinkFilter(argIndex + 1, endLinkIndex, inclusive));

                    break;
                }

                object argValue = GetArg(argIndex + 1);
                if (SpecifiesHeaders(filterField))
                {
                    SetFieldHeaders(argValue);
                }
                else
                {
                    if (SpecifiesKeyFields(filterField))
                    {
                        keySpecified = true;

                        if (argValue is Array)
                        {
                            link.KeyFields.AddRange(ConvertArrayFilter((object[])argValue));
                        }
                        else
                        {
                            link.KeyFields.Add(argValue.ExtractString());
                        }
                    }
                    else if (argValue is Array)
                    {
                        throw new JetFunctionArgumentException(StringResources.ArrayNotAllowedInLinkEqualsMessage);
                    }

                    string filter = argValue.ExtractString();

                    if (!keySpecified && !ParseSpecialFilter(filterField, filter))
                    {
                        // The returned sort is discarded; the call only strips a sort prefix from
                        // the field name.
                        ParseSortField(ref filterField);

                        if (filter.StartsWith(LookupWordNames.CalculatedField))
                        {
                            link.Links.Add(filterField, filter.Substring(1));
                        }
                        else if (!string.IsNullOrEmpty(filterField) || !string.IsNullOrEmpty(filter))
                        {
                            link.StringFilters.Add(filterField, filter);
                        }
                    }
                }
            }

            // A link with no calculated-field pair is discarded as null. Callers add the result
            // unchecked; LinkFilterCollection.Add skips null items, so no null entry is stored.
            return link.Links.Count > 0 ? link : null;
        }

        /// <summary>
        /// Replaces the packed argument with its comma-separated parts, honouring double quotes.
        /// Example: "∞||Orders,CustomerId,{A,B}" becomes Orders, CustomerId and an array [A,B] at
        /// index, index + 1 and index + 2. Later argument positions shift by the number of parts
        /// minus one.
        /// </summary>
        private void ExpandLinkString(int index)
        {
            string linkField = GetArg(index, false, () => StringResources.LinkTableCaption).ExtractString();

            if (linkField.StartsWith("∞||"))
            {
                string[] fieldComponents = linkField.Substring("∞||".Length).Split(",", "\"", true, false);

                List<object> args = new List<object>(Args);

                args.RemoveAt(index);
                for (int i = 0; i < fieldComponents.Length; i++)
                {
                    string field = fieldComponents[i];

                    if (field.StartsWith("{") && field.EndsWith("}"))
                    {
                        field = field.Trim('{', '}');

                        args.Insert(index + i, field.Split(",", "\"", true, false));
                    }
                    else
                    {
                        args.Insert(index + i, field);
                    }
                }

                Args = args.ToArray();
            }
        }

        private bool SpecifiesSort(string filterField)
        {
            return filterField.StartsWith(LookupWordNames.AscendingSort) || filterField.StartsWith(LookupWordNames.DescendingSort);
        }

        /// <summary>
        /// These helpers compare the whole filter field with a tag plus "=" through AreEqual, so
        /// only an exact tag matches and prefix tests are left to SpecifiesSort and
        /// SpecifiesLinkFilter.
        /// </summary>
        private bool SpecifiesPictureWidth(string filterField)
        {
            return filterField.AreEqual(TagResources.Width + "=");
        }

        private bool SpecifiesPictureHeight(string filterField)
        {
            return filterField.AreEqual(TagResources.Height + "=");
        }

        private bool SpecifiesPictureType(string filterField)
        {
            return filterField.AreEqual(TagResources.Type + "=");
        }

        /// <summary>
        /// Matches either the plain link tag or the inclusive one, each followed by "="; inclusive
        /// reports which of the two it is.
        /// </summary>
        private bool SpecifiesLinkFilter(string filterField, out bool inclusive)
        {
            inclusive = JetTags.StartsWith(filterField, TagResources.InclusiveLink + "=");

            return JetTags.StartsWith(filterField, UtilityNames.Link + "=") || inclusive;
        }

        private bool SpecifiesHeaders(string filterField)
        {
            return filterField.AreEqual(TagResources.Headers + "=");
        }

        private bool SpecifiesFiltersEquals(string filterField)
        {
            return filterField.AreEqual(TagResources.Filters + "=");
        }

        private bool SpecifiesShowQuery(string filterField)
        {
            return filterField.AreEqual(TagResources.ShowQuery + "=");
        }

        private bool SpecifiesSchema(string filterField)
        {
            return filterField.AreEqual(TagResources.Schema + "=");
        }

        private bool SpecifiesScanLimit(string filterField)
        {
            return filterField.AreEqual(TagResources.ScanLimit + "=");
        }

        private bool SpecifiesKeyFields(string filterField)
        {
            return filterField.AreEqual(TagResources.Key + "=");
        }

        private bool SpecifiesHideTotals(string filterField)
        {
            return filterField.AreEqual(TagResources.HideTotals + "=");
        }

        private bool SpecifiesTableObjectName(string filterField)
        {
            return filterField.AreEqual(TagResources.TableName + "=");
        }

        private bool SpecifiesUseLocalFormulas(string filterField)
        {
            return filterField.AreEqual(TagResources.UseLocalFormulas + "=");
        }

        private bool SpecifiesSmartLookup(string filterField)
        {
            return filterField.AreEqual(TagResources.SmartLookup + "=");
        }

        private bool SpecifiesIncludeDuplicates(string filterField)
        {
            return filterField.AreEqual(TagResources.IncludeDuplicates + "=");
        }

        private bool SpecifiesCacheTables(string filterField)
        {
            return filterField.AreEqual(TagResources.CacheTables + "=");
        }

        /// <summary>
        /// Each element goes through ExtractString.
        /// </summary>
        private string[] ConvertArrayFilter(object[] filter)
        {
            Converter<object, string> converter = ObjectExtensions.ExtractString;
            return Array.ConvertAll(filter, converter);
        }

        /// <summary>
        /// Creates a fresh NLFunctionInfo on each call and tests membership in its WhatArguments.
        /// </summary>
        private bool ValidateWhat(string what)
        {
            NLFunctionInfo functionInfo = new NLFunctionInfo();

            return functionInfo.WhatArguments.Contains(what);
        }

        /// <summary>
        /// Scans the pairs from FilterFieldIndex through index 22 and reports true as soon as
        /// either side of a pair is non-empty.
        /// </summary>
        private bool ContainsFilterArguments()
        {
            for (int argIndex = ReplicatorValues.FilterFieldIndex; argIndex < 23; argIndex += 2)
            {
                object filterFieldArg = GetArg(argIndex, false, () => StringResources.FilterFieldCaption);
                object filterArg = GetArg(argIndex + 1, false, () => StringResources.FilterCaption);

                string filterField = filterFieldArg.ExtractString();
                string filter = filterArg.ExtractString();

                if (filterField != string.Empty || filter != string.Empty)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #endregion
    }
}
