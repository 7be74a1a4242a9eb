/*
 * Implements the spreadsheet TEXT function on top of the EPPlus function classes. Execute takes a
 * value and a format string. It returns a Value error for scientific and fraction formats, and
 * moves a comma group that follows the decimal part in front of it. Formats made only of '@' or
 * only of '#' are printed directly. Any other format has its date and time letters rewritten from
 * the current UI culture into English letters, is applied with the Visual Basic Strings.Format,
 * and then has AM/PM text translated back. The nested TextFormatTranslationDefinition holds the
 * per-language letters in a static table built on first use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;

using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;
using OfficeOpenXml;
using GartaDex;
using Microsoft.VisualBasic;

namespace PririNor.Functions.ExcelFunctions
{
	/// <summary>
	/// Each instance keeps its own lazily built regexes, while the translation tables in the nested
	/// class are static and shared by all instances.
	/// </summary>
	internal class TextFunction : ExcelFunction
	{
		public const string Name = "TEXT";

		/// <summary>
		/// Matches a whole format made of ?, #, 0 and spaces on both sides of a single slash, such
		/// as "# ?/?" or "??/??".
		/// </summary>
		const string FractionPattern = "^[?#0 ]+/[?#0 ]+$";
		/// <summary>
		/// The pattern is not anchored, so it can match anywhere in the format: "0.00e+00" matches
		/// and is rejected.
		/// </summary>
		const string ScientificNotationPattern = "e[+-]";
		/// <summary>
		/// Captures the text before the first '.', then the '.' up to the next comma, then
		/// everything from that comma on.
		/// </summary>
		const string NumberDecimalFormatPattern = @"^([^.]*)(\.[^,]*)(,.*)$";
		const string PureAtSignFormatPattern = "^[@]+$";
		/// <summary>
		/// Anchored at both ends: "###" matches, but "#,##" and "#.#" do not.
		/// </summary>
		const string PurePoundSignFormatPattern = @"^[\#]+$";

		#region Private Fields

		/// <summary>
		/// Backing fields for the properties below; each one stays null until its property is first
		/// read.
		/// </summary>
		GartaDex.Regex myFractionRegex;
		GartaDex.Regex myScientificNotationRegex;
		GartaDex.Regex myNumberDecimalFormatRegex;
		GartaDex.Regex myPurePoundSignFormatRegex;
		GartaDex.Regex myPureAtSignFormatRegex;

		#endregion

		#region Private Properties

		/// <summary>
		/// Each property builds its regex on first access and reuses it for the rest of this
		/// instance's life.
		/// </summary>
		GartaDex.Regex FractionRegex { get { return myFractionRegex ?? (myFractionRegex = new GartaDex.Regex(FractionPattern)); } }
		GartaDex.Regex ScientificNotationRegex { get { return myScientificNotationRegex ?? (myScientificNotationRegex = new GartaDex.Regex(ScientificNotationPattern)); } }
		GartaDex.Regex NumberDecimalFormatRegex { get { return myNumberDecimalFormatRegex ?? (myNumberDecimalFormatRegex = new GartaDex.Regex(NumberDecimalFormatPattern)); } }
		GartaDex.Regex PurePoundSignFormatRegex { get { return myPurePoundSignFormatRegex ?? (myPurePoundSignFormatRegex = new GartaDex.Regex(PurePoundSignFormatPattern)); } }
		GartaDex.Regex PureAtSignFormatRegex { get { return myPureAtSignFormatRegex ?? (myPureAtSignFormatRegex = new GartaDex.Regex(PureAtSignFormatPattern)); } }

		#endregion

		/// <summary>
		/// Execute reads only the first two arguments, the value and the format.
		/// </summary>
		public override int ArgumentMinLength => 2;

		public override CompileResult Execute(IList<FunctionArgument> arguments, ParsingContext context)
		{
			// The log scope covers the whole evaluation and closes when the using block ends,
			// including on the early error returns.
			using (var functionScope = LogBuilder.BeginMethod(LogLevel.All, $"{nameof(TextFunction)}", nameof(Execute)))
			{
				// ValueFirst gives the first value of the first argument, so a range argument
				// contributes only its first value.
				var value = arguments.First().ValueFirst;
				var inputFormat = ArgToString(arguments, 1);

				LogBuilder.WriteMessage(LogLevel.All, $"Value: {value} -- Format: {inputFormat}");

				// The checks run in this order, so a format with an exponent is rejected before
				// the fraction and comma-reordering checks are tried.
				if (ScientificNotationRegex.IsMatch(inputFormat))
				{
					return new CompileResult(eErrorType.Value);
				}
				else if (FractionRegex.IsMatch(inputFormat))
				{
					// A fraction format such as "# ?/?" gets the same Value error instead of being
					// formatted.
					return new CompileResult(eErrorType.Value);
				}
				else if (NumberDecimalFormatRegex.IsMatch(inputFormat))
				{
					// Reorders the captured groups as first, third, second: "0.00,000" becomes
					// "0,000.00". The reordered format then goes through the checks below like any
					// other format.
					inputFormat = NumberDecimalFormatRegex.Replace(inputFormat, "$1$3$2");
				}

				string formattedText;

				// Formats made only of '@' or only of '#' skip the locale translation and simply
				// print the value as a plain number (rounded to an integer for '#') or as its own text.
				if (PureAtSignFormatRegex.IsMatch(inputFormat))
				{
					// The value is not rounded: 3.7 gives "3.7", and a text value comes back as
					// itself.
					formattedText = HandlePureRoundingFormat(value);
				}
				else if (PurePoundSignFormatRegex.IsMatch(inputFormat))
				{
					// Numbers round half away from zero, so 2.5 gives "3" and -2.5 gives "-3". A
					// value that does not parse as a number falls back to the same text handling
					// as the '@' case.
					formattedText = EPPlus.EPPlusUtility.TryParseObjectToDecimal(value, out double rounded)
						? Math.Round(rounded, MidpointRounding.AwayFromZero).ToString()
						: HandlePureRoundingFormat(value);
				}
				else
				{
					//Convert all tokens to "invariant" format.
					inputFormat = TextFormatTranslationDefinition.GetInvariantFormatString(inputFormat, Thread.CurrentThread.CurrentUICulture);

					//Perform the format.
					formattedText = Strings.Format(value, inputFormat);

					//Handle text tokens, like AM/PM
					formattedText = TextFormatTranslationDefinition.LocalizeAmPm(formattedText, Thread.CurrentThread.CurrentUICulture);
					// This runs after the AM/PM localization, so any '?' left in the final text,
					// including one produced by the format, becomes a space.
					formattedText = formattedText.Replace("?", " ");
				}
				

				LogBuilder.WriteMessage(LogLevel.All, $"Result: {formattedText}"); 

				// The successful result is typed as a string even when the text holds a number.
				return CreateResult(formattedText, DataType.String);
			}
		}

		/// <summary>
		/// Returns the value as a number string when it parses as a number, otherwise the value's
		/// own ToString(). A null value gives empty text.
		/// </summary>
		private string HandlePureRoundingFormat(object value)
		{
			// The EPPlus utility decides what counts as a number; anything it cannot convert is
			// returned as text.
			if (!EPPlus.EPPlusUtility.TryParseObjectToDecimal(value, out double dbl))
			{
				return value?.ToString() ?? string.Empty;
			}

			// Uses the default double ToString, so the current culture picks the decimal
			// separator: under a comma-decimal culture, 3.5 prints as "3,5".
			return dbl.ToString();
		}

		/// <summary>
		/// Defines the formatting text needed for Excel format tokens for different locales.
		/// </summary>
		class TextFormatTranslationDefinition
		{
			/// <summary>
			/// The two-letter language names that use the invariant English letters. They skip the
			/// dictionary lookup and AM/PM localization, so they can never raise the
			/// unsupported-language error.
			/// </summary>
			static readonly string[] InvariantLanguageCodes = new string[] { "en", "zh", "ja", "he", "hi", "th", "ko" };

			/// <summary>
			/// Placeholder marks used halfway through translation. Each local token is first
			/// swapped for a mark, then each mark for its invariant letter, so a letter written by
			/// one step is not caught by a later step. This matters because the invariant month and
			/// minute letters are both "M".
			/// </summary>
			const string AmPmReplacementCharacter = "⏳";
			const string LowercaseAmPmReplacementCharacter = "⏰";
			const string ShortAmPmReplacementCharacter = "⧖";
			const string DayReplacementCharacter = "🂡";
			const string MonthReplacementCharacter = "🂢";
			const string YearReplacementCharacter = "🂣";
			/// <summary>
			/// Marks a pair of year letters; single year marks are also promoted to it, so every
			/// year run ends as whole pairs of "Y".
			/// </summary>
			const string DoubleYearReplacementCharacter = "🂦";
			const string HourReplacementCharacter = "🂱";
			const string MinuteReplacementCharacter = "🂲";

			#region Public Properties

			/// <summary>
			/// Gets the invariant translation definition format. Locale of "EN".
			/// </summary>
			/// <value>The invariant format.</value>
			public static TextFormatTranslationDefinition InvariantFormat
			{
				get
				{
					// Built on first read and then reused. It serves both as the definition for
					// invariant languages and as the target letters of the second translation
					// pass.
					if (myInvariantFormat == null)
					{
						// LocalAm and LocalPm are the strings LocalizeAmPm searches for in the
						// formatted output of other cultures.
						myInvariantFormat = new TextFormatTranslationDefinition
						{
							LocalMonth = "M",
							LocalDay = "D",
							LocalYear = "Y",
							LocalSeparator = "/",
							LocalHour = "H",
							LocalAmPm = "AM/PM",
							LocalShortAmPm = "A/P",
							LocalAm = "AM",
							LocalPm = "PM",
							LocalMinute = "M",
							Language = "en"
						};
					}
					return myInvariantFormat;
				}
			}
			static TextFormatTranslationDefinition myInvariantFormat;

			/// <summary>
			/// Lookups go by the dictionary key, not by this property.
			/// </summary>
			public string Language { get; set; }

			/// <summary>
			/// Every token property must be non-null and non-empty for any culture that reaches
			/// GetInvariantFormatString. ToLower is called on each one, and StringBuilder.Replace
			/// throws on a null or empty search string.
			/// </summary>
			public string LocalMonth { get; set; }

			public string LocalDay { get; set; }

			public string LocalYear { get; set; }

			public string LocalSeparator { get; set; }

			public string LocalHour { get; set; }

			public string LocalMinute { get; set; }

			/// <summary>
			/// Replaced before the date letters so that its letters, such as the A and M in
			/// "AM/PM", are not taken for day, month or year tokens.
			/// </summary>
			public string LocalAmPm { get; set; }

			public string LocalShortAmPm { get; set; }

			/// <summary>
			/// Only the Greek, Vietnamese, Swedish, Hungarian and Estonian entries set this. When
			/// it is true, LocalAm and LocalPm must also be set, because LocalizeAmPm lowercases
			/// them.
			/// </summary>
			public bool CultureSpecificAmPm { get; set; }

			public string LocalAm { get; set; }

			public string LocalPm { get; set; }

			#endregion

			/// <summary>
			/// Gets the definitions "cache". Generated on demand. 
			/// </summary>
			/// <value>The definitions.</value>
			static Dictionary<string, TextFormatTranslationDefinition> Definitions
			{ get { return myDefinitions ?? (myDefinitions = GenerateDefinitions()); } }
			/// <summary>
			/// Filled once by GenerateDefinitions on first access and shared by every caller
			/// afterwards.
			/// </summary>
			static Dictionary<string, TextFormatTranslationDefinition> myDefinitions;

			#region Public Functions

			/// <summary>
			/// Gets the invariant format string, based uponthe provided locale-specific string, and the 
			/// provided culture.
			/// </summary>
			/// <param name="localFormatString">The local format string.</param>
			/// <param name="cultureFrom">The culture from.</param>
			/// <returns>System.String.</returns>
			/// <exception cref="ArgumentNullException">
			/// localFormatString
			/// or
			/// cultureFrom
			/// </exception>
			public static string GetInvariantFormatString(string localFormatString, CultureInfo cultureFrom)
			{
				if (localFormatString == null)
				{
					throw new ArgumentNullException(nameof(localFormatString));
				}

				if (cultureFrom == null)
				{
					throw new ArgumentNullException(nameof(cultureFrom));
				}

				var sb = new StringBuilder(localFormatString);
				// Throws CultureNotFoundException for a language without a definition; nothing
				// here or in Execute catches it.
				var definition = GetTranslationDefinition(cultureFrom);

				// Works in two passes. First, local tokens (upper case, then lower case) become
				// marks, pairs of year marks merge, and lone year marks are promoted. Then the
				// marks become invariant letters. German "TT.MM.JJJJ" traces to day, month and two
				// double-year marks, giving "DD.MM.YYYY"; a single "J" becomes "YY". Lowercase
				// "a/p" comes out as "A/P" because both cases share one mark, and lowercase date
				// letters come out in upper case.
				return sb.Replace(definition.LocalAmPm, AmPmReplacementCharacter)
					.Replace(definition.LocalAmPm.ToLower(), LowercaseAmPmReplacementCharacter)
					.Replace(definition.LocalShortAmPm, ShortAmPmReplacementCharacter)
					.Replace(definition.LocalShortAmPm.ToLower(), ShortAmPmReplacementCharacter)
					.Replace(definition.LocalDay, DayReplacementCharacter)
					.Replace(definition.LocalDay.ToLower(), DayReplacementCharacter)
					.Replace(definition.LocalMonth, MonthReplacementCharacter)
					.Replace(definition.LocalMonth.ToLower(), MonthReplacementCharacter)
					.Replace(definition.LocalYear, YearReplacementCharacter)
					.Replace(definition.LocalYear.ToLower(), YearReplacementCharacter)
					.Replace(definition.LocalHour, HourReplacementCharacter)
					.Replace(definition.LocalHour.ToLower(), HourReplacementCharacter)
					.Replace(definition.LocalMinute, MinuteReplacementCharacter)
					.Replace(definition.LocalMinute.ToLower(), MinuteReplacementCharacter)
					.Replace(YearReplacementCharacter + YearReplacementCharacter, DoubleYearReplacementCharacter)
					.Replace(YearReplacementCharacter, DoubleYearReplacementCharacter)
					.Replace(AmPmReplacementCharacter, InvariantFormat.LocalAmPm)
					.Replace(LowercaseAmPmReplacementCharacter, InvariantFormat.LocalAmPm.ToLower())
					.Replace(ShortAmPmReplacementCharacter, InvariantFormat.LocalShortAmPm)
					.Replace(DayReplacementCharacter, InvariantFormat.LocalDay)
					.Replace(MonthReplacementCharacter, InvariantFormat.LocalMonth)
					.Replace(DoubleYearReplacementCharacter, InvariantFormat.LocalYear + InvariantFormat.LocalYear)
					.Replace(HourReplacementCharacter, InvariantFormat.LocalHour)
					.Replace(MinuteReplacementCharacter, InvariantFormat.LocalMinute)
					.ToString();
			}

			/// <summary>
			/// Works on the finished text, swapping the invariant "AM"/"PM" and their lower-case
			/// forms for the culture's own markers.
			/// </summary>
			public static string LocalizeAmPm(string localResultString, CultureInfo cultureFrom)
			{
				if (localResultString == null)
				{
					throw new ArgumentNullException(nameof(localResultString));
				}

				if (cultureFrom == null)
				{
					throw new ArgumentNullException(nameof(cultureFrom));
				}

				// The same invariant-language test as GetTranslationDefinition, done first so that
				// these cultures return before any lookup or exception.
				if (Array.Exists(InvariantLanguageCodes,
						code => cultureFrom.TwoLetterISOLanguageName.Equals(code, StringComparison.InvariantCultureIgnoreCase)))
				{
					return localResultString; //This is an invariant ISO culture, don't need to do anything.
				}

				var definition = GetTranslationDefinition(cultureFrom);

				// A culture whose AM/PM needs no translation returns the text untouched, and its
				// LocalAm and LocalPm are not read.
				if (!definition.CultureSpecificAmPm)
				{
					return localResultString; //This is an language case where am/pm translations aren't needed.
				}

				var sb = new StringBuilder(localResultString);

				// These are plain substring swaps over the whole text. For Swedish, "10:30 PM"
				// becomes "10:30 EM" and "am" becomes "fm".
				return sb.Replace(InvariantFormat.LocalAm, definition.LocalAm)
						 .Replace(InvariantFormat.LocalAm.ToLower(), definition.LocalAm.ToLower())
						 .Replace(InvariantFormat.LocalPm, definition.LocalPm)
						 .Replace(InvariantFormat.LocalPm.ToLower(), definition.LocalPm.ToLower())
						 .ToString();
			}

			#endregion

			#region Local functions.

			/// <summary>
			/// Gets the translation definition for the given culture. If the culture is a "native" language,
			/// returns the invariant definition.
			/// </summary>
			/// <param name="culture">The culture.</param>
			/// <returns>TranslationDefinition.</returns>
			/// <exception cref="CultureNotFoundException"></exception>
			static TextFormatTranslationDefinition GetTranslationDefinition(CultureInfo culture)
			{
				// The two-letter name is compared without regard to case, so region variants such
				// as "en-GB" or "zh-TW" use the invariant definition.
				if (Array.Exists(InvariantLanguageCodes,
						code => culture.TwoLetterISOLanguageName.Equals(code, StringComparison.InvariantCultureIgnoreCase)))
				{
					return InvariantFormat;
				}

				// Keyed by two-letter name only, so "de-AT" and "de-CH" both get the German entry.
				if (!Definitions.ContainsKey(culture.TwoLetterISOLanguageName))
				{
					// The unsupported language is recorded through the shared telemetry manager
					// before the exception is thrown.
					ExecutionContext.Instance.TelemetryManager.RecordException("TEXT Function was called with unsupported language '" +
						culture.TwoLetterISOLanguageName + "'.", ExecutionContext.Instance.TelemetryManager.RunId, false);

					throw new CultureNotFoundException("The Jet Hub TEXT function does not currently support the language " +
						culture.TwoLetterISOLanguageName + ".");
				}

				return Definitions[culture.TwoLetterISOLanguageName];
			}

			/// <summary>
			/// Generates the dictionary of available local translation formats.
			/// </summary>
			/// <returns>Dictionary&lt;System.String, TranslationDefinition&gt;.</returns>
			static Dictionary<String, TextFormatTranslationDefinition> GenerateDefinitions()
			{
				// Keys are two-letter ISO language names. Dictionary.Add throws on a duplicate
				// key, so each key may be added only once.
				var result = new Dictionary<string, TextFormatTranslationDefinition>();
				#region French
				// "JJ/MM/AAAA" becomes "DD/MM/YYYY". The year letter "A" does not clash with
				// "AM/PM" or "A/P", because those are replaced before the year letters.
				var frenchDefinition = new TextFormatTranslationDefinition
				{
					Language = "fr",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "J",
					LocalYear = "A",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "/"
				};

				result.Add("fr", frenchDefinition);
				#endregion
				#region Ukranian
				var ukranianDefinition = new TextFormatTranslationDefinition
				{
					Language = "uk",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "М",
					LocalDay = "Д",
					LocalYear = "Р",
					LocalHour = "Г",
					LocalMinute = "X",
					LocalSeparator = "-"
				};

				result.Add("uk", ukranianDefinition);
				#endregion
				#region Russian
				var russianDefinition = new TextFormatTranslationDefinition
				{
					Language = "ru",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "М",
					LocalDay = "Д",
					LocalYear = "Г",
					LocalHour = "Ч",
					LocalMinute = "М",
					LocalSeparator = "."
				};

				result.Add("ru", russianDefinition);
				#endregion
				#region Kazakh
				var kazakhDefinition = new TextFormatTranslationDefinition
				{
					Language = "kk",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "A",
					LocalDay = "K",
					LocalYear = "Ж",
					LocalHour = "С",
					LocalMinute = "М",
					LocalSeparator = "."
				};

				result.Add("kk", kazakhDefinition);
				#endregion
				#region Bulgarian
				var bulgarianDefinition = new TextFormatTranslationDefinition
				{
					Language = "bg",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "М",
					LocalDay = "Д",
					LocalYear = "Г",
					LocalHour = "Ч",
					LocalMinute = "С",
					LocalSeparator = "."
				};

				result.Add("bg", bulgarianDefinition);
				#endregion
				#region Greek
				// "ΠΜ/ΜΜ" is replaced before the month letter "Μ", so its letters are not taken
				// for months.
				var greekDefinition = new TextFormatTranslationDefinition
				{
					Language = "el",
					LocalAmPm = "ΠΜ/ΜΜ",
					LocalShortAmPm = "Π/Μ",
					CultureSpecificAmPm = true,
					LocalAm = "πμ",
					LocalPm = "μμ",
					LocalMonth = "Μ",
					LocalDay = "Η",
					LocalYear = "Ε",
					LocalHour = "Ω",
					LocalMinute = "Λ",
					LocalSeparator = "."
				};

				result.Add("el", greekDefinition);
				#endregion
				#region Turkish
				// The minute letter "D" is the invariant day letter, but here it becomes the
				// minute mark: "GG.AA.YYYY SS:DD" becomes "DD.MM.YYYY HH:MM".
				var turkishDefinition = new TextFormatTranslationDefinition
				{
					Language = "tr",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "A",
					LocalDay = "G",
					LocalYear = "Y",
					LocalHour = "S",
					LocalMinute = "D",
					LocalSeparator = "/"
				};

				result.Add("tr", turkishDefinition);
				#endregion
				#region Vietnamese
				// The date letters match English, but CultureSpecificAmPm turns output "AM" into
				// "SA" and "PM" into "CH".
				var vietnameseDefinition = new TextFormatTranslationDefinition
				{
					Language = "vi",
					LocalAmPm = "SA/CH",
					LocalShortAmPm = "S/C",
					CultureSpecificAmPm = true,
					LocalAm = "SA",
					LocalPm = "CH",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "Y",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "/"
				};

				result.Add("vi", vietnameseDefinition);
				#endregion
				#region Swedish
				var swedishDefinition = new TextFormatTranslationDefinition
				{
					Language = "sv",
					LocalAmPm = "FM/EM",
					LocalShortAmPm = "F/E",
					CultureSpecificAmPm = true,
					LocalAm = "FM",
					LocalPm = "EM",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "Å",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "-"
				};

				result.Add("sv", swedishDefinition);
				#endregion
				#region Finnish
				var finnishDefinition = new TextFormatTranslationDefinition
				{
					Language = "fi",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "K",
					LocalDay = "P",
					LocalYear = "V",
					LocalHour = "T",
					LocalMinute = "M",
					LocalSeparator = "."
				};

				result.Add("fi", finnishDefinition);
				#endregion
				#region Serbian
				var serbianDefinition = new TextFormatTranslationDefinition
				{
					Language = "sr",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "G",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "."
				};

				result.Add("sr", serbianDefinition);
				#endregion
				#region Slovenian
				var slovenianDefinition = new TextFormatTranslationDefinition
				{
					Language = "sl",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "L",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "."
				};

				result.Add("sl", slovenianDefinition);
				#endregion
				#region Slovakian
				var slovakianDefinition = new TextFormatTranslationDefinition
				{
					Language = "sk",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "R",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "."
				};

				result.Add("sk", slovakianDefinition);
				#endregion
				#region Romanian
				var romanianDefinition = new TextFormatTranslationDefinition
				{
					Language = "ro",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "L",
					LocalDay = "Z",
					LocalYear = "A",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "."
				};

				result.Add("ro", romanianDefinition);
				#endregion
				#region Portuguese
				var portugueseDefinition = new TextFormatTranslationDefinition
				{
					Language = "pt",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "A",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "/"
				};

				result.Add("pt", portugueseDefinition);
				#endregion
				#region Polish
				var polishDefinition = new TextFormatTranslationDefinition
				{
					Language = "pt",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "R",
					LocalHour = "G",
					LocalMinute = "M",
					LocalSeparator = "-"
				};

				result.Add("pl", polishDefinition);
				#endregion
				#region Norwegian
				var norwegianDefinition = new TextFormatTranslationDefinition
				{
					Language = "nb",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "Å",
					LocalHour = "T",
					LocalMinute = "M",
					LocalSeparator = "/"
				};

				result.Add("nb", norwegianDefinition);
				#endregion
				#region Dutch
				// The hour letter is "U", so "uu:mm" becomes "HH:MM", because the lowercase month
				// letter takes the minutes and both end as "M".
				var dutchDefinition = new TextFormatTranslationDefinition
				{
					Language = "nl",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "J",
					LocalHour = "U",
					LocalMinute = "M",
					LocalSeparator = "-"
				};

				result.Add("nl", dutchDefinition);
				#endregion
				#region Hungarian
				// The AM marker keeps its trailing period: output "AM" becomes "de." and "PM"
				// becomes "du", and the lowercase forms are the same strings.
				var hungarianDefinition = new TextFormatTranslationDefinition
				{
					Language = "hu",
					LocalAmPm = "de./du",
					CultureSpecificAmPm = true,
					LocalAm = "de.",
					LocalPm = "du",
					LocalShortAmPm = "A/P",
					LocalMonth = "H",
					LocalDay = "N",
					LocalYear = "É",
					LocalHour = "Ó",
					LocalMinute = "P",
					LocalSeparator = "-"
				};

				result.Add("hu", hungarianDefinition);
				#endregion
				#region Latvian
				var latvianDefinition = new TextFormatTranslationDefinition
				{
					Language = "lv",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "G",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "/"
				};

				result.Add("lv", latvianDefinition);
				#endregion
				#region Croatian
				var croatianDefinition = new TextFormatTranslationDefinition
				{
					Language = "lv",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "G",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "/"
				};

				result.Add("hr", croatianDefinition);
				#endregion
				#region Italian
				var italianDefinition = new TextFormatTranslationDefinition
				{
					Language = "it",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "G",
					LocalYear = "A",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "/"
				};

				result.Add("it", italianDefinition);
				#endregion
				#region Indonesian
				// "H" means day and "J" means hour here, so "HH/BB/TTTT" becomes "DD/MM/YYYY",
				// while "JJ" becomes "HH".
				var indonesianDefinition = new TextFormatTranslationDefinition
				{
					Language = "id",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "B",
					LocalDay = "H",
					LocalYear = "T",
					LocalHour = "J",
					LocalMinute = "M",
					LocalSeparator = "/"
				};

				result.Add("id", indonesianDefinition);
				#endregion
				#region Spanish
				var spanishDefinition = new TextFormatTranslationDefinition
				{
					Language = "es",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "A",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "/"
				};

				result.Add("es", spanishDefinition);
				#endregion
				#region Estonian
				// The month letter "P" also appears in the short marker "E/P", which is safe only
				// because short AM/PM is replaced before month letters.
				var estonianDefinition = new TextFormatTranslationDefinition
				{
					Language = "et",
					LocalAmPm = "EL/PL",
					LocalShortAmPm = "E/P",
					CultureSpecificAmPm = true,
					LocalAm = "EL",
					LocalPm = "PL",
					LocalMonth = "P",
					LocalDay = "K",
					LocalYear = "A",
					LocalHour = "T",
					LocalMinute = "M",
					LocalSeparator = "."
				};

				result.Add("et", estonianDefinition);
				#endregion
				#region German
				var germanDefinition = new TextFormatTranslationDefinition
				{
					Language = "de",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "T",
					LocalYear = "J",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = "."
				};

				result.Add("de", germanDefinition);
				#endregion
				#region Danish
				var danishDefinition = new TextFormatTranslationDefinition
				{
					Language = "da",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "Å",
					LocalHour = "T",
					LocalMinute = "M",
					LocalSeparator = "."
				};

				result.Add("da", danishDefinition);
				#endregion
				#region Czech
				var czechDefinition = new TextFormatTranslationDefinition
				{
					Language = "da",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "M",
					LocalDay = "D",
					LocalYear = "R",
					LocalHour = "H",
					LocalMinute = "M",
					LocalSeparator = ". "
				};

				result.Add("cs", czechDefinition);
				#endregion
				#region Malay
				var malayDefinition = new TextFormatTranslationDefinition
				{
					Language = "ms",
					LocalAmPm = "AM/PM",
					LocalShortAmPm = "A/P",
					LocalMonth = "B",
					LocalDay = "H",
					LocalYear = "T",
					LocalHour = "J",
					LocalMinute = "M",
					LocalSeparator = "."
				};

				result.Add("ms", malayDefinition);
				#endregion

				// A language missing from this table makes GetTranslationDefinition throw, unless
				// it is one of the invariant languages.
				return result;
			}

			#endregion
		}
	}
}
