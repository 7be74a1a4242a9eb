namespace Telrirex.Functions
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading;
	using GartaDex;

	/// <summary>
	/// Represents a collection of excel function information that is dependent on the current culture that Excel is running in.
	/// Will manages serialization and deserialization of international excel function names from text.  Can also provides
	/// information regarding supported excel functions.
	/// </summary>
	internal class InternationalExcelFunctionInfo
	{
		/// <summary>
		/// The constant that represents one tab character ('\t'), used as the token separator in the serialized text.
		/// </summary>
		private const string Tab = "\t";

		/// <summary>
		/// The constant that identifies which LCID that common, non-English locale specific values will be
		/// loaded upon this object's creation
		/// </summary>
		private const int CommonNonEnglishLiteralsLcid = int.MinValue;

		/// <summary>
		/// The backing field to the SupportedExcelFunctionTokenValues collection
		/// </summary>
		private static HashSet<string> mySupportedExcelFunctions;
		/// <summary>
		/// The backing field to the Keys collection
		/// </summary>
		private HashSet<int> myKeys;
		/// <summary>
		/// The backing field to the Literals collection
		/// </summary>
		private LargeDictionary<long, FunctionLiterals> myLiterals;
		/// <summary>
		/// The backing field to the FunctionNames collection
		/// </summary>
		private LargeDictionary<int, List<string>> myFunctionNames;
		/// <summary>
		/// The backing field to the ErrorValues collection
		/// </summary>
		private LargeDictionary<int, List<string>> myErrorNames;
		/// <summary>
		/// The backing field to the BooleanNames collection
		/// </summary>
		private LargeDictionary<int, List<string>> myBooleanNames;
		/// <summary>
		/// The backing field to the StructuredReferenceNames collection
		/// </summary>
		private LargeDictionary<int, List<string>> myStructuredReferenceSpecifiers;

		/// <summary>
		/// Gets the supported excel function token values.
		/// </summary>
		public static HashSet<string> SupportedExcelFunctionTokenValues
		{
			get
			{
				// The set is built on first access and then reused. It compares ordinally ignoring
				// case, so token case does not matter.
				if (mySupportedExcelFunctions == null)
				{
					mySupportedExcelFunctions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
					for (int i = 0; i < SupportedExcelFunctionInfo.GetLength(0); i++)
					{
						mySupportedExcelFunctions.Add(SupportedExcelFunctionInfo[i, 0]);
					}

					// ARRAY and ARRAYROW are accepted as tokens but have no row in
					// SupportedExcelFunctionInfo. They therefore never get a translated name.
					mySupportedExcelFunctions.Add("ARRAY");
					mySupportedExcelFunctions.Add("ARRAYROW");
				}

				return mySupportedExcelFunctions;
			}
		}

		/// <summary>
		/// Gets the supported LCIDs.
		/// </summary>
		private HashSet<int> Keys
		{
			get { return this.myKeys ?? (this.myKeys = new HashSet<int>()); }
		}

		/// <summary>
		/// Gets a hash set of literals that are stored by LCID.  The LCID is the key.  The non-language pack values are stored under the bitwise complement of the LCID, next to the language pack values stored under the LCID itself.
		/// </summary>
		private LargeDictionary<long, FunctionLiterals> Literals
		{
			get { return this.myLiterals ?? (this.myLiterals = new LargeDictionary<long, FunctionLiterals>()); }
		}

		/// <summary>
		/// Gets a hash set of function names that are stored by LCID.
		/// </summary>
		private LargeDictionary<int, List<string>> FunctionNames
		{
			get { return this.myFunctionNames ?? (this.myFunctionNames = new LargeDictionary<int, List<string>>()); }
		}

		/// <summary>
		/// Gets a hash set of error names that are stored by LCID.
		/// </summary>
		private LargeDictionary<int, List<string>> ErrorNames
		{
			get { return this.myErrorNames ?? (this.myErrorNames = new LargeDictionary<int, List<string>>()); }
		}

		/// <summary>
		/// Gets a hash set of boolean names that are stored by LCID.
		/// </summary>
		private LargeDictionary<int, List<string>> BooleanNames
		{
			get { return this.myBooleanNames ?? (this.myBooleanNames = new LargeDictionary<int, List<string>>()); }
		}

		/// <summary>
		/// Gets a hash set of structured reference specifier names that are stored by LCID.
		/// </summary>
		private LargeDictionary<int, List<string>> StructuredReferenceSpecifiers
		{
			get { return this.myStructuredReferenceSpecifiers ?? (this.myStructuredReferenceSpecifiers = new LargeDictionary<int, List<string>>()); }
		}

		/// <summary>
		/// Gets a list of the LCIDs with stored literals, by two letter language name
		/// This is necessary because a language can have multiple LCIDs, but only 1 set of literals.
		/// On parsing, we can only deal in LCIDs not language, so we need a way to find LCIDs by language only
		/// </summary>
		private LargeDictionary<string, int> LcidsByLanguage { get; } = new LargeDictionary<string, int>();

		/// <summary>
		/// Represents a collection of Excel Functions that we actually support
		/// </summary>
		public static readonly string[,] SupportedExcelFunctionInfo = new string[,]
		{
				{ "ABS", "n", "1", "1" },
				{ "ACOS", "n", "1", "1" },
				{ "ACOSH", "n", "1", "1" },
				{ "ACOT", "n", "1", "1" },
				{ "ACOTH", "n", "1", "1" },
				{ "ADDRESS", "nn", "2", "5" },
				{ "AND", "n", "1", "255" },
				{ "ASIN", "n", "1", "1" },
				{ "ASINH", "n", "1", "1" },
				{ "ATAN", "n", "1", "1" },
				{ "ATAN2", "nn", "2", "2" },
				{ "ATANH", "n", "1", "1" },
				{ "AVERAGE", "n", "1", "255" },
                { "AVERAGEA", "n", "1", "255" },
                { "AVERAGEIF", "rs", "2", "3" },
				{ "AVERAGEIFS", "rrs", "3", "255" },
				{ "CEILING", "nn", "2", "2" },
                { "CEILING.MATH", "n", "1", "3" },
                { "CHAR", "n", "1", "1" },
				{ "CHOOSE", "nn", "2", "255" },
				{ "COLUMN", "", "0", "1" },
				{ "COLUMNS", "n", "1", "1" },
				{ "CONCATENATE", "n", "1", "255" },
				{ "COS", "n", "1", "1" },
				{ "COSH", "n", "1", "1" },
				{ "COT", "n", "1", "1" },
				{ "COTH", "n", "1", "1" },
				{ "COUNT", "n", "1", "255" },
				{ "COUNTA", "n", "1", "255" },
				{ "COUNTBLANK", "r", "1", "1" },
				{ "COUNTIF", "rs", "2", "2" },
                { "COUNTIFS", "rs", "2", "256" },
                { "CSC", "n", "1", "1" },
				{ "CSCH", "n", "1", "1" },
				{ "DATE", "nnn", "3", "3" },
				{ "DATEVALUE", "n", "1", "1" },
				{ "DAVERAGE", "rss", "3", "3" },
				{ "DAY", "n", "1", "1" },
				{ "DAYS", "nn", "2", "2" },
				{ "DAYS360", "nn", "2", "3" },
				{ "DCOUNT", "rss", "3", "3" },
				{ "DCOUNTA", "rss", "3", "3" },
				{ "DEGREES", "n", "1", "1" },
				{ "DGET", "rss", "3", "3" },
				{ "DMAX", "rss", "3", "3" },
				{ "DMIN", "rss", "3", "3" },
				{ "DSUM", "rss", "3", "3" },
				{ "DVAR", "rss", "3", "3" },
				{ "DVARP", "rss", "3", "3" },
				{ "EDATE", "nn", "2", "2" },
				{ "EOMONTH", "nn", "2", "2" },
				{ "ERROR.TYPE", "n", "1", "1" },
				{ "EXACT", "nn", "2", "2" },
				{ "EXP", "n", "1", "1" },
				{ "FACT", "n", "1", "1" },
				{ "FACTDOUBLE", "n", "1", "1" },
				{ "FALSE", "", "0", "0" },
				{ "FIND", "nn", "2", "3" },
				{ "FIXED", "n", "1", "3" },
				{ "FLOOR", "nn", "2", "2" },
                { "FLOOR.MATH", "n", "1", "3" },
                { "GETPIVOTDATA", "nn", "2", "257" },
				{ "HLOOKUP", "nnn", "3", "4" },
				{ "HOUR", "n", "1", "1" },
				{ "HYPERLINK", "n", "1", "2" },
				{ "IF", "nn", "2", "3" },
				{ "IFERROR", "nn", "2", "2" },
				{ "IFNA", "nn", "2", "2" },
				{ "INDEX", "nn", "2", "3" },
				{ "INDIRECT", "n", "1", "2" },
				{ "INT", "n", "1", "1" },
				{ "ISBLANK", "n", "1", "1" },
				{ "ISERR", "n", "1", "1" },
				{ "ISERROR", "n", "1", "1" },
				{ "ISEVEN", "n", "1", "1" },
				{ "ISLOGICAL", "n", "1", "1" },
				{ "ISNA", "n", "1", "1" },
				{ "ISNONTEXT", "n", "1", "1" },
				{ "ISNUMBER", "n", "1", "1" },
				{ "ISODD", "n", "1", "1" },
				{ "ISOWEEKNUM", "n", "1", "1" },
				{ "ISTEXT", "n", "1", "1" },
				{ "LARGE", "nn", "2", "2" },
				{ "LEFT", "n", "1", "2" },
				{ "LEN", "n", "1", "1" },
				{ "LN", "n", "1", "1" },
				{ "LOG", "n", "1", "2" },
				{ "LOG10", "n", "1", "1" },
				{ "LOOKUP", "nn", "2", "3" },
				{ "LOWER", "n", "1", "1" },
				{ "MATCH", "nn", "2", "3" },
				{ "MAX", "n", "1", "255" },
				{ "MAXA", "n", "1", "255" },
				{ "MEDIAN", "n", "1", "255" },
				{ "MID", "nnn", "3", "3" },
				{ "MIN", "n", "1", "255" },
				{ "MINA", "n", "1", "255" },
				{ "MINUTE", "n", "1", "1" },
				{ "MOD", "nn", "2", "2" },
				{ "MONTH", "n", "1", "1" },
				{ "N", "n", "1", "1" },
				{ "NA", "", "0", "0" },
				{ "NETWORKDAYS", "nn", "2", "3" },
				{ "NOT", "n", "1", "1" },
				{ "NOW", "", "0", "0" },
                { "NUMBERVALUE", "s", "1", "3" },
                { "OFFSET", "rnn", "3", "5" },
				{ "OR", "n", "1", "255" },
				{ "PI", "", "0", "0" },
				{ "POWER", "nn", "2", "2" },
				{ "PRODUCT", "n", "1", "255" },
				{ "PROPER", "n", "1", "1" },
				{ "QUOTIENT", "nn", "2", "2" },
				{ "RADIANS", "n", "1", "1" },
				{ "RAND", "", "0", "0" },
				{ "RANDBETWEEN", "nn", "2", "2" },
				{ "RANK", "nr", "2", "3" },
                { "RANK.AVG", "nr", "2", "3" },
                { "RANK.EQ", "nr", "2", "3" },
                { "REPLACE", "nnnn", "4", "4" },
				{ "REPT", "nn", "2", "2" },
				{ "RIGHT", "n", "1", "2" },
				{ "ROUND", "nn", "2", "2" },
				{ "ROUNDDOWN", "nn", "2", "2" },
				{ "ROUNDUP", "nn", "2", "2" },
				{ "ROW", "", "0", "1" },
				{ "ROWS", "n", "1", "1" },
				{ "SEARCH", "nn", "2", "3" },
				{ "SEC", "n", "1", "1" },
				{ "SECH", "n", "1", "1" },
				{ "SECOND", "n", "1", "1" },
				{ "SIGN", "n", "1", "1" },
				{ "SIN", "n", "1", "1" },
				{ "SINH", "n", "1", "1" },
				{ "SMALL", "nn", "2", "2" },
				{ "SQRT", "n", "1", "1" },
				{ "SQRTPI", "n", "1", "1" },
				{ "STDEV", "n", "1", "255" },
				{ "STDEV.P", "n", "1", "255" },
				{ "STDEV.S", "n", "1", "255" },
				{ "STDEVA", "n", "1", "255" },
				{ "STDEVPA", "n", "1", "255" },
				{ "STDEVP", "n", "1", "255" },
				{ "SUBSTITUTE", "nnn", "3", "4" },
				{ "SUBTOTAL", "nr", "2", "255" },
				{ "SUM", "n", "1", "255" },
				{ "SUMIF", "rs", "2", "3" },
				{ "SUMIFS", "rrs", "3", "255" },
				{ "SUMPRODUCT", "n", "1", "255" },
				{ "SUMSQ", "n", "1", "255" },
				{ "T", "n", "1", "1" },
				{ "TAN", "n", "1", "1" },
				{ "TANH", "n", "1", "1" },
				{ "TEXT", "nn", "2", "2" },
				{ "TIME", "nnn", "3", "3" },
				{ "TIMEVALUE", "s", "1", "1" },
				{ "TODAY", "", "0", "0" },
				{ "TRUE", "", "0", "0" },
				{ "TRUNC", "n", "1", "2" },
				{ "UPPER", "n", "1", "1" },
				{ "VALUE", "n", "1", "1" },
				{ "VAR", "n", "1", "255" },
				{ "VARP", "n", "1", "255" },
                { "VAR.S", "n", "1", "255" },
                { "VAR.P", "n", "1", "255" },
                { "VARA", "n", "1", "255" },
                { "VARPA", "n", "1", "255" },
                { "VLOOKUP", "nnn", "3", "4" },
				{ "WEEKDAY", "n", "1", "2" },
				{ "WEEKNUM", "n", "1", "2" },
				{ "WORKDAY", "nn", "2", "3" },
				{ "WORKDAY.INTL", "nn", "2", "4" },
				{ "YEAR", "n", "1", "1" },
				{ "YEARFRAC", "nn", "2", "3" },
                { "IFS", "nn", "2", "255" },
                { "SWITCH", "sss", "3", "254" }
		};

		/// <summary>
		/// Represents a list of Excel Errors
		/// </summary>
		public static readonly string[] ExcelErrorValues = new[] { "#VALUE!", "#NUM!", "#DIV/0!", "#NAME?", "#N/A", "#REF!", "#NULL!" };

		/// <summary>
		/// Represents a collection of Excel boolean values
		/// </summary>
		public static readonly string[] ExcelBooleanValues = new[] { "TRUE", "FALSE" };

		/// <summary>
		/// Represents a collection of excel structured reference specifier values
		/// </summary>
		public static readonly string[] ExcelStructuredReferenceSpecifierValues = new[] { "#THIS ROW", "#ALL", "#DATA", "#HEADERS", "#TOTALS" };

		/// <summary>
		/// Initializes a new instance of the <see cref="InternationalExcelFunctionInfo"/> class.
		/// </summary>
		public InternationalExcelFunctionInfo()
		{
			//We always add supported language pack values. Because some languages don't have language packs, yet don't have
			//the same arguments and conventions as English. We load the english language pack, and then we load the additional
			//formats, which are derived from the by default array of cultures in Windows:
			//http://msdn.microsoft.com/en-us/library/aa242467(v=office.10).aspx

			var supportedExcelfunctions = SupportedExcelFunctionInfo.Cast<string>().Where((x, i) => i % 4 == 0).ToArray();
			var errorValues = ExcelErrorValues.ToArray();
			var booleanValues = ExcelBooleanValues.ToArray();
			var structuredReferenceSpecifierValues = ExcelStructuredReferenceSpecifierValues.ToArray();

			//Load English (US) information
			this.Add(1033, new FunctionLiterals(), new FunctionLiterals(), supportedExcelfunctions);
			//add error names
			this.AddErrorNames(1033, errorValues);

			//add English boolean values
			this.AddBooleanNames(1033, booleanValues);
			// These semicolon and backslash separators back the common non-English entry. They are
			// used for cultures that have no row of their own.
			var defaultLiterals = new FunctionLiterals { ColumnSeparatorLocal = "\\", RowSeparatorLocal = ";", ListSeparatorLocal = ";" };

			//add English structured reference specifiers
			this.AddStructuredReferenceSpecifiers(1033, structuredReferenceSpecifierValues);

			// This is stored with no function names. It exists only to supply separator literals
			// to GetParsingFallbackLiterals.
			this.Add(CommonNonEnglishLiteralsLcid, defaultLiterals, defaultLiterals, new string[0]);
		}
		#region Load

		/// <summary>
		///  Loads available information about supported excel functions from the supplied stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <returns>Returns an InternationalExcelFunctionInfo object. This function will never return null because it will return an instance of itself.</returns>
		/// <exception cref="ArgumentNullException">Thrown when "stream" is null.</exception>
		[NotNull]
		public static InternationalExcelFunctionInfo Load([CheckForNull]Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			// Starting from a new instance guarantees English and the common non-English literals
			// exist before any stream rows are added.
			InternationalExcelFunctionInfo excelinfo = new InternationalExcelFunctionInfo();

			// The reader is not disposed here, so the caller keeps ownership of the stream.
			string fileinformation = new StreamReader(stream).ReadToEnd();
			foreach (var line in fileinformation.Split("\n"))
			{
				// Trim strips the trailing tab WriteNames leaves after the last name, and the
				// carriage return left by splitting Environment.NewLine on "\n". Without it, the
				// last function name would carry those characters.
				var tokens = line.Trim().Split(Tab);
				// Blank lines and lines with a single token carry no data and are skipped.
				if (tokens.Length > 1)
				{
					var index = 0;
					int lcid;
					// Rows for 1033 and CommonNonEnglishLiteralsLcid are skipped, so a stream can
					// never replace the values the constructor built in. Lines whose first token
					// is not an integer are ignored too.
					if (Int32.TryParse(tokens[index++], out lcid) && lcid != 1033 && lcid != CommonNonEnglishLiteralsLcid)
					{
						// The readers below share index by ref, so each starts where the previous
						// one stopped. The token order per line must stay: LCID, language pack
						// literals, non-language pack literals, 7 error names, 2 boolean names, 5
						// structured reference specifiers, then every remaining token as a
						// function name. This mirrors the order Write produces.
						var languagepackLiterals = FunctionLiterals.Load(ref index, tokens);
						var nonlanguagepackLiterals = FunctionLiterals.Load(ref index, tokens);
						var errorNames = LoadErrorNames(ref index, tokens);
						var booleanNames = LoadBooleanNames(ref index, tokens);
						var structuredReferenceSpecifiers = LoadStructuredReferenceSpecifiers(ref index, tokens);
						var functionNames = LoadFunctionNames(ref index, tokens);

						excelinfo.Add(lcid, languagepackLiterals, nonlanguagepackLiterals, functionNames);
						excelinfo.AddErrorNames(lcid, errorNames);
						excelinfo.AddBooleanNames(lcid, booleanNames);
						excelinfo.AddStructuredReferenceSpecifiers(lcid, structuredReferenceSpecifiers);
					}
				}
			}

			return excelinfo;
		}

		/// <summary>
		/// Loads the error names from the given token line.
		/// </summary>
		/// <param name="index">The index of the first token to load.</param>
		/// <param name="line">The line containing the data to load.</param>
		/// <returns>Returns an array containing the error names.</returns>
		/// <exception cref="ArgumentNullException">Thrown when "line" is null.</exception>
		/// <exception cref="ArgumentException">Thrown when the "index" is invalid or there are not enough tokens left in the line to create the error values.</exception>
		[NotNull]
		private static string[] LoadErrorNames(ref int index, [CheckForNull]string[] line)
		{
			if (line == null)
			{
				throw new ArgumentNullException("line");
			}

			// Seven error names must remain. For example, with index 3 the line needs at least 10
			// tokens.
			if (index < 0 || line.Length < index + 7)
			{
				throw new ArgumentException("The index is invalid or there are not enough tokens remaining in the line to contruct the Error Values.");
			}

			var errorNames = new string[7];
			for (int x = 0; x < 7; x++)
			{
				errorNames[x] = line[index++];
			}

			return errorNames;
		}

		/// <summary>
		/// Loads the boolean names from the given token line.
		/// </summary>
		/// <param name="index">The index of the first token to load.</param>
		/// <param name="line">The line containing the data to load.</param>
		/// <returns>Returns array containing the boolean names.</returns>
		/// <exception cref="ArgumentNullException">Thrown when "line" is null.</exception>
		/// <exception cref="ArgumentException">Thrown when the "index" is invalid or there are not enough tokens left in the line to create the boolean names.</exception>
		[NotNull]
		private static string[] LoadBooleanNames(ref int index, [CheckForNull]string[] line)
		{
			if (line == null)
			{
				throw new ArgumentNullException("line");
			}

			// Two boolean names must remain, in the same order as ExcelBooleanValues: TRUE, then
			// FALSE.
			if (index < 0 || line.Length < index + 2)
			{
				throw new ArgumentException("The index is invalid or there are not enough tokens remaining in the line to construct the Boolean Names.");
			}

			return new[] { line[index++], line[index++] };
		}

		/// <summary>
		/// Loads the structured reference specifiers from the given token line.
		/// </summary>
		/// <param name="index">The index of the first token to load.</param>
		/// <param name="line">The line containing the data to load.</param>
		/// <returns>Returns an array containing the structured reference specifiers.</returns>
		/// <exception cref="ArgumentNullException">Thrown when "line" is null.</exception>
		/// <exception cref="ArgumentException">Thrown when the "index" is invalid or there are not enough tokens left in the line to parse the structured reference specifiers.</exception>
		[NotNull]
		private static string[] LoadStructuredReferenceSpecifiers(ref int index, [CheckForNull]string[] line)
		{
			if (line == null)
			{
				throw new ArgumentNullException("line");
			}

			// Five specifiers must remain, in the order of
			// ExcelStructuredReferenceSpecifierValues.
			if (index < 0 || line.Length < index + 5)
			{
				throw new ArgumentException("The index is invalid or there are not enough tokens remaining in the line to construct the structured reference specifiers.");
			}

			var structuredReferenceNames = new string[5];
			for (int x = 0; x < 5; x++)
			{
				structuredReferenceNames[x] = line[index++];
			}

			return structuredReferenceNames;
		}

		/// <summary>
		/// Loads the function names from the given token line.
		/// </summary>
		/// <param name="index">The index of the first token to load.</param>
		/// <param name="line">The line containing the data to load.</param>
		/// <returns>Returns array containing the function names.</returns>
		[NotNull]
		private static string[] LoadFunctionNames(ref int index, [NotNull]string[] line)
		{
			List<string> functionNames = new List<string>();

			// Every token left on the line is a function name. If none remain, the result is
			// empty, and no functions are translated for that LCID.
			while (line.Length > index)
			{
				functionNames.Add(line[index++]);
			}

			return functionNames.ToArray();
		}
		#endregion Load

		#region Write

		/// <summary>
		/// Serializes all the currently stored information to the supplied stream.
		/// </summary>
		/// <param name="stream">The stream to write the information to.</param>
		/// <exception cref="ArgumentNullException">Thrown when "stream" is null.</exception>
		public void Write([CheckForNull]Stream stream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException("stream");
			}

			var writer = new StreamWriter(stream);
			// CommonNonEnglishLiteralsLcid is skipped because Load never reads it back and the
			// constructor always recreates it. The 1033 row is written but is also skipped on
			// Load.
			foreach (int lcid in this.Keys)
			{
				if (lcid != CommonNonEnglishLiteralsLcid)
				{
					writer.Write(lcid);
					writer.Write(Tab);
					// Each literal set must serialize to the tokens FunctionLiterals.Load
					// consumes, or every later field on the line shifts.
					writer.Write(this.Literals[lcid].ToString());
					writer.Write(Tab);
					// The non-language pack entry sits under the complemented key, beside the
					// language pack entry under the LCID.
					var nonlanguagePackLcid = this.GetNonLanguagePackKey(lcid);
					writer.Write(this.Literals[nonlanguagePackLcid].ToString());
					writer.Write(Tab);
					// The name groups are written in the same order Load reads them. Each name is
					// followed by a tab, so the groups join without an extra separator.
					this.WriteNames(this.ErrorNames[lcid], writer);
					this.WriteNames(this.BooleanNames[lcid], writer);
					this.WriteNames(this.StructuredReferenceSpecifiers[lcid], writer);
					this.WriteNames(this.FunctionNames[lcid], writer);
					// Environment.NewLine may be "\r\n". Load splits on "\n" and relies on Trim to
					// remove the "\r".
					writer.Write(Environment.NewLine);
				}
			}

			// The writer is flushed but not disposed, so the stream stays open for the caller.
			writer.Flush();
		}
		#endregion Write

		#region Add

		/// <summary>
		///  Adds the supplied information by the given <param name="lcid"/>.
		/// </summary>
		/// <param name="lcid">The LCID of this culture info from</param>
		/// <param name="languagePackLiterals">The literals that are exposed to the end user (command line or dialog). </param>
		/// <param name="nonLanguagePackLiterals">The literals inside the guts of Excel, e.g. non language pack literals. This is used to support culture specific regions within the UI that don't support that region, e.g. don't use that particular combination for language, price, timezone, currency, and cultural settings.</param>
		/// <param name="functionNames">The names of the functions array in the supplied language.</param>
		/// <exception cref="ArgumentNullException">language pack, non language pack, or function names are null</exception>
		public void Add(int lcid, [CheckForNull]FunctionLiterals languagePackLiterals, [CheckForNull]FunctionLiterals nonLanguagePackLiterals, [CheckForNull]string[] functionNames)
		{
			if (languagePackLiterals == null)
			{
				throw new ArgumentNullException("languagePackLiterals");
			}

			if (nonLanguagePackLiterals == null)
			{
				throw new ArgumentNullException("nonLanguagePackLiterals");
			}

			if (functionNames == null)
			{
				throw new ArgumentNullException("functionNames");
			}

			if (!this.Keys.Contains(lcid))
			{
				this.Keys.Add(lcid);
			}

			// A repeated Add for the same LCID replaces its names and both literal sets. The names
			// are copied into a new list, so later changes to the array do not reach the stored
			// list.
			this.FunctionNames[lcid] = new List<string>(functionNames);
			this.Literals[lcid] = languagePackLiterals;
			// The language pack literals are stored under the LCID and the non-language pack
			// literals under its complement. Both must exist for Write and the fallback order to
			// find them.
			long nonLanguagePackKey = this.GetNonLanguagePackKey(lcid);
			this.Literals[nonLanguagePackKey] = nonLanguagePackLiterals;
			// CommonNonEnglishLiteralsLcid is not a real culture identifier and is not constructed
			// as a CultureInfo, which throws for identifiers it does not know.
			if (lcid != CommonNonEnglishLiteralsLcid)
			{
				var twoLetterISOLanguageName = new System.Globalization.CultureInfo(lcid).TwoLetterISOLanguageName;
				// TryAdd keeps the first LCID seen for a language, so later LCIDs of the same
				// language resolve to the literals loaded for that first one. The constructor adds
				// 1033 first, so "en" always resolves to 1033.
				this.LcidsByLanguage.TryAdd(twoLetterISOLanguageName, () => lcid);
			}
		}

		/// <summary>
		/// Adds the supplied <param name="errorNames"></param> error names to the given <param name="lcid"/>.
		/// </summary>
		/// <param name="lcid">The LCID of this culture info from</param>
		/// <param name="errorNames">The error names that were active at the time of save.</param>
		/// <exception cref="ArgumentNullException">Error names are null</exception>
		public void AddErrorNames(int lcid, [CheckForNull]string[] errorNames)
		{
			if (errorNames == null)
			{
				throw new ArgumentNullException("errorNames");
			}

			this.ErrorNames[lcid] = new List<string>(errorNames);
		}

		/// <summary>
		/// Adds the supplied <param name="booleanNames"></param> boolean names to the given <param name="lcid"/>.
		/// </summary>
		/// <param name="lcid">The LCID of this culture info from</param>
		/// <param name="booleanNames">The boolean names that were active at the time of save.</param>
		/// <exception cref="ArgumentNullException">Boolean names are null</exception>
		public void AddBooleanNames(int lcid, [CheckForNull]string[] booleanNames)
		{
			if (booleanNames == null)
			{
				throw new ArgumentNullException("booleanNames");
			}

			this.BooleanNames[lcid] = new List<string>(booleanNames);
		}

		/// <summary>
		/// Adds the supplied <param name="structuredReferenceSpecifiers"></param> structured reference specifiers names to the given <param name="lcid"/>.
		/// </summary>
		/// <param name="lcid">The LCID of this culture info from</param>
		/// <param name="structuredReferenceSpecifiers">The structured reference specifiers that were active at the time of save.</param>
		/// <exception cref="ArgumentNullException">Structured reference specifiers are null</exception>
		public void AddStructuredReferenceSpecifiers(int lcid, [CheckForNull]string[] structuredReferenceSpecifiers)
		{
			if (structuredReferenceSpecifiers == null)
			{
				throw new ArgumentNullException("structuredReferenceSpecifiers");
			}

			this.StructuredReferenceSpecifiers[lcid] = new List<string>(structuredReferenceSpecifiers);
		}
		#endregion Add

		#region Get

		/// <summary>
		/// Gets the literals for the supplied <paramref name="lcid"/> value.
		/// </summary>
		/// <param name="lcid">The LCID to use when getting the literals.</param>
		/// <returns>Returns the expression literals or null.</returns>
		public FunctionLiterals GetLiterals(int lcid)
		{
			FunctionLiterals literals;

			// An LCID never added returns null, and a complemented key is never produced from
			// here.
			if (!this.Literals.TryGetValue(lcid, out literals))
			{
				return null;
			}

			return literals;
		}

		/// <summary>
		/// Gets the literals to try, in order, when parsing in the current thread culture: the culture's own (or same language)
		/// literals first, then the common non-English literals, and finally the English literals.
		/// </summary>
		/// <returns>
		/// Returns culture fallback rows.
		/// </returns>
		[NotNull]
		public Queue<FunctionLiterals> GetParsingFallbackLiterals()
		{
			var fallbackLiterals = new Queue<FunctionLiterals>();

			int cultureLCID = Thread.CurrentThread.CurrentCulture.LCID;
			// For en-US, only English is tried, followed by the semicolon-separated common set. No
			// culture or same-language lookup is made.
			if (cultureLCID == 1033) //En - US
			{
				return new Queue<FunctionLiterals>(
					new[] {
					this.Literals[1033],
					this.Literals[CommonNonEnglishLiteralsLcid]
				});
			}

			// The exact thread culture wins over a culture that only shares its language.
			if (this.Keys.Contains(cultureLCID))
			{
				// first from the thread
				fallbackLiterals.Enqueue(this.Literals[cultureLCID]);

				// then the non-language pack literals
				var nonLanguagePackLiterals = this.Literals[GetNonLanguagePackKey(cultureLCID)];
				// The language pack and non-language pack entries can be the same literals, so
				// this check keeps one entry from being tried twice.
				if (!fallbackLiterals.Contains(nonLanguagePackLiterals))
				{
					fallbackLiterals.Enqueue(nonLanguagePackLiterals);
				}
			}
			else if (TryGetSameLanguageCulture(cultureLCID, out int sameLanguageLcid))
			{
				fallbackLiterals.Enqueue(Literals[sameLanguageLcid]);
				var nonLanguagePackLiterals = this.Literals[GetNonLanguagePackKey(sameLanguageLcid)];
				if (!fallbackLiterals.Contains(nonLanguagePackLiterals))
				{
					fallbackLiterals.Enqueue(nonLanguagePackLiterals);
				}
			}

			// for we always have non language literals fully written with ; as separator
			var commonNonEnglishLiterals = this.Literals[CommonNonEnglishLiteralsLcid];
			// The common set is tried after any culture-specific literals. The constructor stores
			// the same instance under both of its keys, so it may already be queued.
			if (!fallbackLiterals.Contains(commonNonEnglishLiterals))
			{
				fallbackLiterals.Enqueue(commonNonEnglishLiterals);
			}

			// finally English
			fallbackLiterals.Enqueue(this.Literals[1033]);
			// English is always last, so parsing with English separators is tried only after every
			// local convention has failed.
			return fallbackLiterals;
		}

		/// <summary>
		/// Gets the function names for the supplied <paramref name="lcid"/> value.
		/// </summary>
		/// <param name="lcid">The LCID to use when getting the literals.</param>
		/// <returns>Returns the function names</returns>
		[NotNull]
		public LargeDictionary<string, string> GetFunctionNames(int? lcid)
		{
			// An explicit LCID is used as given, with no same-language fallback.
			if (lcid != null)
			{
				return this.ConstructFunctionNameLookups(lcid.Value);
			}

			// With no LCID, the thread culture is tried first, then another loaded culture of the
			// same language.
			lcid = Thread.CurrentThread.CurrentCulture.LCID;
			if (this.Keys.Contains(lcid.Value))
			{
				return this.ConstructFunctionNameLookups(lcid.Value);
			}

			if (TryGetSameLanguageCulture(lcid.Value, out int sameLanguageLcid))
			{
				return this.ConstructFunctionNameLookups(sameLanguageLcid);
			}

			// English always stays English
			return new LargeDictionary<string, string>();
		}

		/// <summary>
		/// Gets the structured reference specifiers for the given culture.
		/// </summary>
		/// <param name="lcid">The culture to get the structured reference specifiers for. If null is supplied, the threads culture is used.</param>
		/// <returns>The structured reference specifier translations for the given culture.</returns>
		public Dictionary<string, string> GetStructuredReferenceSpecifiers(int? lcid)
		{
			if (lcid != null)
			{
				return this.ConstructStructuredSpecifierLookups(lcid.Value);
			}

			lcid = Thread.CurrentThread.CurrentCulture.LCID;
			if (this.Keys.Contains(lcid.Value))
			{
				return this.ConstructStructuredSpecifierLookups(lcid.Value);
			}

			if (TryGetSameLanguageCulture(lcid.Value, out int sameLanguageLcid))
			{
				return this.ConstructStructuredSpecifierLookups(sameLanguageLcid);
			}

			// English always stays English
			return new Dictionary<string, string>();
		}
		#endregion Get

		/// <summary>
		/// Writes the names.
		/// </summary>
		/// <param name="names">The names.</param>
		/// <param name="writer">The writer.</param>
		private void WriteNames([CheckForNull]List<string> names, [CheckForNull]StreamWriter writer)
		{
			foreach (var value in names)
			{
				writer.Write(value);
				writer.Write(Tab);
			}
		}

		/// <summary>
		/// Compare two function names in a case insensitive way in the current configured culture
		/// </summary>
		/// <param name="name1">The first name on the left of the equivalence operator</param>
		/// <param name="name2">The second name on the right of the equivalence operator</param>
		/// <returns>True if '==', false otherwise</returns>
		private bool CompareFunctionNames(string name1, string name2)
		{
			// The current culture sets the case rules, so the same names can compare differently
			// under another thread culture.
			return string.Equals(name1, name2, StringComparison.CurrentCultureIgnoreCase);
		}

		/// <summary>
		/// Gets a case insensitive hash code for a function name
		/// </summary>
		/// <param name="name">The function name to get a hash code for</param>
		/// <returns>The hash code in the given culture</returns>
		private int GetFunctionNameHashCode(string name)
		{
			// Uppercasing in the current culture makes names that differ only by case hash alike,
			// matching the case-insensitive CompareFunctionNames. A null name hashes to 0.
			return name?.ToUpper()?.GetHashCode() ?? 0;
		}

		/// <summary>
		/// Gets the non-language pack key for the given LCID.  It is the bitwise complement of the LCID.
		/// This is because some cultures not supported by language pack still need to know literals and have rows.
		/// The complement keeps these keys apart from the language pack keys stored under the LCID itself.
		/// </summary>
		/// <param name="lcid">The LCID.</param>
		/// <returns>Returns the non-language pack key.</returns>
		private long GetNonLanguagePackKey(int lcid)
		{
			// The complement of a non-negative LCID is negative, so non-language-pack keys never
			// clash with the language pack keys stored under the LCID itself. For example, 1033
			// maps to -1034, and int.MinValue maps to 2147483647 (int.MaxValue held as a long).
			return ~(long)lcid;
		}

		/// <summary>
		/// Constructs the function name lookups.
		/// </summary>
		/// <param name="lcid">The lcid.</param>
		/// <returns>The function name lookups.</returns>
		[NotNull]
		private LargeDictionary<string, string> ConstructFunctionNameLookups(int lcid)
		{
			// The lookup maps a localized name to its English name. It compares with the current
			// culture ignoring case, so a name typed in any case is found.
			var builder = new LargeDictionary<string, string>(this.CompareFunctionNames, this.GetFunctionNameHashCode);
			// English names need no translation, so English gets an empty map and names pass
			// through unchanged.
			if (lcid == 1033)
			{
				return builder;
			}

			var functionNames = this.FunctionNames[lcid];
			// Translated names are paired with SupportedExcelFunctionInfo by position only.
			// Inserting or reordering rows in that table would pair saved translations with the
			// wrong English function. Surplus translated names are ignored, and a short list
			// leaves the trailing functions untranslated.
			var length = Math.Min(InternationalExcelFunctionInfo.SupportedExcelFunctionInfo.GetLength(0), functionNames.Count);
			for (var i = 0; i < length; i++)
			{
				builder.Add(functionNames[i], InternationalExcelFunctionInfo.SupportedExcelFunctionInfo[i, 0]);
			}

			return builder;
		}

		/// <summary>
		/// Constructs the structured specifier lookups.
		/// </summary>
		/// <param name="lcid">The lcid.</param>
		/// <returns>The structured specifier lookups.</returns>
		[NotNull]
		private Dictionary<string, string> ConstructStructuredSpecifierLookups(int lcid)
		{
			// Matching follows the current culture and ignores case, the same way function names
			// are matched.
			var builder = new Dictionary<string, string>(System.StringComparer.CurrentCultureIgnoreCase);
			if (lcid == 1033)
			{
				return builder;
			}

			var structuredReferenceSpecifiers = this.StructuredReferenceSpecifiers[lcid];
			// Specifiers pair with ExcelStructuredReferenceSpecifierValues by position. A short
			// list leaves the trailing specifiers untranslated.
			var length = Math.Min(InternationalExcelFunctionInfo.ExcelStructuredReferenceSpecifierValues.Length, structuredReferenceSpecifiers.Count);
			for (var i = 0; i < length; i++)
			{
				builder.Add(structuredReferenceSpecifiers[i], InternationalExcelFunctionInfo.ExcelStructuredReferenceSpecifierValues[i]);
			}

			return builder;
		}

		private bool TryGetSameLanguageCulture(int threadLcid, out int lcid)
		{
			// CultureInfo throws for identifiers it does not know, so this call assumes a valid
			// thread or caller LCID.
			var twoLetterISOLanguageName = new System.Globalization.CultureInfo(threadLcid).TwoLetterISOLanguageName;
			return this.LcidsByLanguage.TryGetValue(twoLetterISOLanguageName, out lcid);
		}
	}
}
