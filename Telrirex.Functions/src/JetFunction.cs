/*
 * Serves as the shared base for the GL, NL, NF and NP query functions. It turns a raw argument
 * array into query, replicator, utility and picture settings. The constructor stores the arguments
 * and at once calls the abstract ParseArgs, so each subclass fills its settings during
 * construction. Static helpers let a caller inspect arguments without an instance: they read the
 * what argument, data source and company pairs, booleans and region numbers, and check whether a
 * token stream is exactly one such call. Equality and hashing both use a cached hash string built
 * from Name and the arguments, so two instances of one type with the same arguments are equal.
 */
using Telrirex.Data.Shared;
using Telrirex.Services.Shared;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telrirex.Functions
{
    /// <summary>
    /// Represents a JET function that can execute queries.
    /// </summary>
    internal abstract class JetFunction
    {
        #region Fields

        /// <summary>
        /// Possible values of Name; FunctionSet holds the same four for name lookups.
        /// </summary>
        public const string NL = "NL";
        public const string GL = "GL";
        public const string NF = "NF";
        public const string NP = "NP";

        /// <summary>
        /// Position of the what argument, which picks the operation a function performs.
        /// </summary>
        private const int WhatArgumentIndex = 0;

        public static readonly string[] FunctionNames = new[] { NL, GL, NF, NP };
        /// <summary>
        /// Uses OrdinalIgnoreCase, so "gl" and "Gl" are both recognised as function names.
        /// </summary>
        private static readonly HashSet<string> FunctionSet = new HashSet<string>(FunctionNames, StringComparer.OrdinalIgnoreCase);
        private ReplicatorInfo myReplicatorInfo;
        private QueryInfo myQueryInfo;
        private UtilityInfo myUtilityInfo;
        private PictureInfo myPictureInfo;
        private StringCollection myLookupHeaders;
        private object[] myArgs;
        /// <summary>
        /// Holds the cached result of GetArgCount; null means it is not yet computed, and the Args
        /// setter clears it.
        /// </summary>
        private int? myArgCount;

        #endregion

        #region Properties 

        public abstract string Name { get; }

        public FunctionTypes FunctionType { get; protected set; }

        public ReplicatorInfo ReplicatorInfo
        {
            // The info objects and LookupHeaders are created on first read, so their getters never
            // return null, even after a setter has assigned null.
            get { return myReplicatorInfo ?? (myReplicatorInfo = new ReplicatorInfo()); }
            protected set { myReplicatorInfo = value; }
        }

        public QueryInfo QueryInfo
        {
            get { return myQueryInfo ?? (myQueryInfo = new QueryInfo(QueryTypes.Unknown)); }
            protected set { myQueryInfo = value; }
        }

        public UtilityInfo UtilityInfo
        {
            get { return myUtilityInfo ?? (myUtilityInfo = new UtilityInfo(UtilityTypes.Unknown)); }
            protected set { myUtilityInfo = value; }
        }

        public PictureInfo PictureInfo
        {
            get { return myPictureInfo ?? (myPictureInfo = new PictureInfo()); }
            set { myPictureInfo = value; }
        }

        public StringCollection LookupHeaders
        {
            get { return myLookupHeaders ?? (myLookupHeaders = new StringCollection()); }
            protected set { myLookupHeaders = value; }
        }

        public object[,] LookupValues { get; set; }
        public virtual bool HideTableTotals { get; set; }
        public bool UseLocalFormulas { get; set; }
        public NumberFormats[] TableColumnTypes { get; set; }

        public virtual bool CanQueryMultipleCompanies => false;
        public virtual string DataSourceName { get; protected set; } = string.Empty;
        public virtual string CompanyName { get; protected set; } = string.Empty;
        public string TableObjectName { get; protected set; } = string.Empty;
        protected object[] Args
        {
            // Never returns null: a missing array is replaced by an empty one, which later reads
            // keep.
            get { return myArgs ?? (myArgs = new object[0]); }
            set
            {
                myArgs = value;
                // Clears the cached count so that ArgCount is worked out again for the new array.
                myArgCount = null;
            }
        }

        protected int ArgCount
        {
            // Counts up to the last non-null argument; for example, {"Balance", null, "x", null}
            // gives 3.
            get { return myArgCount ?? (int)(myArgCount = GetArgCount(Args)); }
        }

        public string TelemetryWhat { get; protected set; }

        public bool ContainsCalcFormula { get; protected set; }

        /// <summary>
        /// Filled on first use by ToHashString or by SetHashString; a later change to Args does not
        /// reset it.
        /// </summary>
        protected string HashString { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Writes the field directly rather than through the Args setter, then calls ParseArgs. The
        /// override therefore runs before any subclass constructor body and can rely only on Args
        /// and on state it sets itself.
        /// </summary>
        protected JetFunction(object[] args)
        {
            myArgs = args;
            ParseArgs();
        }

        protected abstract void ParseArgs();

        /// <summary>
        /// Parses the integer after the first '='. "Rows=3" gives 3, while "Rows", "Rows=x",
        /// "Rows=0" and "Rows=-2" all give 1. "A=2=3" also gives 1, because "2=3" does not parse.
        /// </summary>
        public static int ParseReplicatorRegion(string whatArg)
        {
            if (whatArg == null)
            {
                throw new ArgumentNullException("whatArg");
            }

            int region = 0;

            string[] parts = whatArg.Split(new char[] { '=' }, 2);
            if (parts.Length == 2)
            {
                int.TryParse(parts[1], out region);
            }

            if (region <= 0)
            {
                region = 1;
            }

            return region;
        }

        public static string GetArgString(int index, object[] args)
        {
            // Returns an empty string when the array is null, the index is out of range, or the
            // argument is a range array.
            if (args == null || index < 0 || index >= args.Length || args[index] is Array)
            {
                return string.Empty;
            }
            return Convert.ToString(args[index]);
        }

        public static string GetWhatValue(object[] args)
        {
            return GetArgString(WhatArgumentIndex, args);
        }

        /// <summary>
        /// Scans the arguments as keyword/value pairs, comparing each one after stripping double
        /// quotes. The first data source keyword wins; for {"Balance", "DataSource=", "Src"} the
        /// result is "Src". The last argument is never tested as a keyword because it has no value
        /// after it.
        /// </summary>
        public static string GetDataSource(object[] args)
        {
            if (args != null)
            {
                for (int i = 0; i < args.Length - 1; i++)
                {
                    string field = Convert.ToString(args[i]).Unquote(@"""");
                    if (SpecifiesDataSource(field))
                    {
                        return Convert.ToString(args[i + 1]);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Works like GetDataSource, except that a bare "0" also marks the company keyword.
        /// </summary>
        public static string GetCompany(object[] args)
        {
            if (args != null)
            {
                for (int i = 0; i < args.Length - 1; i++)
                {
                    string field = Convert.ToString(args[i]).Unquote(@"""");
                    if (SpecifiesCompany(field))
                    {
                        return Convert.ToString(args[i + 1]);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns false only when text that is not empty is neither a boolean tag nor a number.
        /// Null or empty text succeeds with a value of false. "2" gives true and "0" gives false.
        /// </summary>
        public static bool TryParseBoolean(string arg, out bool value)
        {
            value = false;
            if (!string.IsNullOrEmpty(arg))
            {
                if (JetTags.AreEqual(arg, "True"))
                {
                    value = true;
                }
                else if (!JetTags.AreEqual(arg, "False"))
                {
                    double dValue;
                    if (double.TryParse(arg, out dValue))
                    {
                        value = ExtractBoolean(dValue);
                    }
                    else
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        public static bool IsJetFunction(string functionName)
        {
            return FunctionSet.Contains(functionName);
        }

        /// <summary>
        /// The first token must open a call to a known function name. The loop then tracks nesting
        /// depth until the matching close.
        /// </summary>
        public static bool IsJetFunction(FunctionToken[] tokens)
        {
            if (tokens == null)
            {
                throw new ArgumentNullException("tokens");
            }

            if (tokens.Length == 0) return false;
            if (tokens[0].Type != FunctionTokenType.Function || tokens[0].Subtype != FunctionTokenSubtype.Start) return false;
            if (!IsJetFunction(tokens[0].Value)) return false;

            var level = 0;
            using (var it = ((IEnumerable<FunctionToken>)tokens).GetEnumerator())
            {
                while (it.MoveNext())
                {
                    FunctionToken token = it.Current;
                    if (token != null)
                    {
                        // Null tokens are passed over and leave the depth as it is.
                        if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start) level++;
                        if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Stop) level--;
                    }

                    // The opening token raises the depth to 1, so the loop stops only at its
                    // matching close.
                    if (level == 0) break;
                }

                // Any token after the close means the formula contains more than this one call, as
                // in GL(...)+1.
                return !it.MoveNext();
            }
        }

        /// <summary>
        /// For set operations this returns true when any non-null argument after the first is not a
        /// string starting with "||". It returns false when every such argument is null or starts
        /// with "||". Filter gives false, and every other operation gives true.
        /// </summary>
        public static bool ShouldEvaluateFilterArgs(string what, object[] functionArgs)
        {
            if (what == null)
            {
                throw new ArgumentNullException("what");
            }
            if (functionArgs == null)
            {
                throw new ArgumentNullException("functionArgs");
            }

            if (JetTags.AreEqual(what, "Union") ||
                JetTags.AreEqual(what, "Difference") ||
                JetTags.AreEqual(what, "Intersect"))
            {
                foreach (var arg in functionArgs.Skip(1))
                {
                    if (arg != null)
                    {
                        string stringArg = arg as string;
                        if (stringArg == null || !stringArg.StartsWith("||"))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            return !JetTags.AreEqual(what, "Filter");
        }

        /// <summary>
        /// Unwraps a whole-formula Local wrapper. For example, "=Local(GL(1))" becomes "=GL(1)".
        /// Because the match is greedy, the inner text ends at the last ')'. An empty inner text
        /// leaves an empty string, and the ref value changes only on a match.
        /// </summary>
        public static bool RemoveLocalTag(ref string function)
        {
            var formulaMatch = Regex.Match(function, @"^=(?<tag>[\w]*)\((?<function>.*)\)$");
            if (formulaMatch.Success && JetTags.AreEqual(formulaMatch.Groups["tag"].Value, "Local"))
            {
                function = formulaMatch.Groups["function"].Value;
                if (!string.IsNullOrEmpty(function))
                {
                    function = "=" + function;
                }
                return true;
            }

            return false;
        }

        public static string ToHashString(string functionName, object[] functionArgs)
        {
            if (string.IsNullOrEmpty(functionName))
            {
                throw new ArgumentNullException("functionName");
            }

            if (functionArgs == null)
            {
                throw new ArgumentNullException("functionArgs");
            }

            var sb = new StringBuilder(functionName);
            int count = GetArgCount(functionArgs);
            for (int i = 0; i < count; i++)
            {
                sb.Append('\u0001');
                object arg = ConvertArg(functionArgs[i], ArrayFlattenOptions.ByColumn);
                object[] nestedFunctionArgs = arg as object[];
                if (nestedFunctionArgs != null)
                {
                    sb.Append('\u0002');
                    sb.Append(ToHashString(functionName, nestedFunctionArgs));
                    sb.Append('\u0002');
                }
                else
                {
                    string stringArg = arg as string;
                    if (stringArg != null)
                    {
                        sb.Append(stringArg.Quote("\""));
                    }
                    else if (arg != null) sb.Append(arg);
                }
            }

            return sb.ToString();
        }

        public static bool SpecifiesDataSource(string filterField)
        {
            return JetTags.AreEqual(filterField, "DataSource=") || JetTags.AreEqual(filterField, "Connection=");
        }

        protected static bool SpecifiesCompany(string filterField)
        {
            // An exact "0" counts as a company keyword, in addition to "Company=".
            return filterField == "0" || JetTags.AreEqual(filterField, "Company=");
        }

        /// <summary>
        /// Any non-zero value is true, including NaN, because NaN != 0 is true.
        /// </summary>
        protected static bool ExtractBoolean(double arg)
        {
            return arg != 0.0d;
        }

        /// <summary>
        /// Leaves out trailing nulls; a null array, an empty array or an all-null array gives 0.
        /// </summary>
        protected static int GetArgCount(object[] arguments)
        {
            if (arguments == null)
            {
                return 0;
            }
            int lastArg = arguments.Length - 1;
            for (int i = lastArg; i >= 0; i--)
            {
                if (arguments[i] != null)
                {
                    return i + 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Flattens only arrays, by row when ByRow is asked and by column otherwise; None and
        /// non-array values are returned unchanged.
        /// </summary>
        private static object ConvertArg(object arg, ArrayFlattenOptions flattenOption)
        {
            Array array = arg as Array;
            if (array != null && flattenOption != ArrayFlattenOptions.None)
            {
                arg = array.Flatten(flattenOption == ArrayFlattenOptions.ByRow);
            }
            return arg;
        }

        /// <summary>
        /// Returns a new array, so callers cannot replace entries in Args; the elements themselves
        /// are the same objects.
        /// </summary>
        public object[] GetArgs()
        {
            var args = new object[Args.Length];
            Args.CopyTo(args, 0);
            return args;
        }

        /// <summary>
        /// The key parameter is not used here; the first computed value is cached in HashString.
        /// </summary>
        public virtual string ToHashString(RecordKey key = null)
        {
            return HashString ?? (HashString = ToHashString(Name, Args));
        }

        /// <summary>
        /// Replaces the value that Equals and GetHashCode compare.
        /// </summary>
        public void SetHashString(string hashString) => HashString = hashString;

        protected object GetArg(int index)
        {
            return GetArg(index, ArrayFlattenOptions.ByColumn);
        }

        /// <summary>
        /// Returns null for an index outside Args before conversion, so a missing trailing argument
        /// reads as null.
        /// </summary>
        protected object GetArg(int index, ArrayFlattenOptions flattenOption)
        {
            object arg = null;
            if (index >= 0 && Args.Length > index)
            {
                arg = Args[index];
            }

            return ConvertArg(arg, flattenOption);
        }

        protected object GetArg(int index, Func<string> caption)
        {
            return GetArg(index, false, caption);
        }

        /// <summary>
        /// Throws when the converted argument is an array and arrays are not allowed; the name
        /// delegate runs only on that error path.
        /// </summary>
        protected object GetArg(int index, bool allowArray, Func<string> parameterName)
        {
            object arg = GetArg(index);
            if (!allowArray && arg is Array)
            {
                throw new InvalidArrayArgumentException(parameterName());
            }

            return arg;
        }

        /// <summary>
        /// Returns the text before the first '='; for example, "Rows=3" gives "Rows".
        /// </summary>
        protected virtual string ParseOperation(string whatArg)
        {
            string[] parts = whatArg.Split(new char[] { '=' }, 2);
            return parts[0];
        }

        protected virtual int ParseRegion(string whatArg)
        {
            return ParseReplicatorRegion(whatArg);
        }

        protected virtual bool SpecifiesLimit(string filterField)
        {
            return JetTags.AreEqual(filterField, "Limit=");
        }

        /// <summary>
        /// Returns null when the argument is absent or cannot be read as a boolean, so callers can
        /// tell "not given" apart from false.
        /// </summary>
        protected bool? ParseGLCacheTablesArgument(object arg)
        {
            bool? cacheTables = null;

            switch (arg)
            {
                case bool cacheTablesBoolArg:
                    cacheTables = cacheTablesBoolArg;
                    break;
                case double cacheDoubleArg:
                    cacheTables = ExtractBoolean(cacheDoubleArg);
                    break;
                default:
                {
                    if (arg != null && TryParseBoolean(arg.ExtractString(), out bool cacheTablesArg))
                    {
                        cacheTables = cacheTablesArg;
                    }

                    break;
                }
            }

            return cacheTables;
        }

        /// <summary>
        /// Unlike ParseGLCacheTablesArgument, this returns false for null and throws
        /// JetFunctionArgumentException for text it cannot read as a boolean.
        /// </summary>
        protected bool ParseBooleanArgument(object arg, string invalidArgumentMessage)
        {
            bool ret;
            switch (arg)
            {
                case null:
                    ret = false;
                    break;
                case bool boolArg:
                    ret = boolArg;
                    break;
                case double doubleArg:
                    ret = ExtractBoolean(doubleArg);
                    break;
                default:
                {
                    if (TryParseBoolean(arg.ExtractString(), out ret))
                    {
                        break;
                    }

                    throw new JetFunctionArgumentException(invalidArgumentMessage);
                }
            }

            return ret;
        }

        public virtual void SetSortRuleOverrideFunction() { }

        /// <summary>
        /// Instances are equal only if they have the same runtime type and equal hash strings.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (JetFunction)obj;
            return ToHashString().Equals(other.ToHashString());
        }

        /// <summary>
        /// Uses the same hash string as Equals, which keeps the two consistent.
        /// </summary>
        public override int GetHashCode()
        {
            return ToHashString().GetHashCode();
        }

        #endregion
    }
}
