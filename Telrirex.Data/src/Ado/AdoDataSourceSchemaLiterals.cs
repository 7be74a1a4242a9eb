/*
 * Builds SQL literal text for one database source. The quote marks, LIKE escapes, date and time
 * formats, boolean values and function names it holds are turned into formatted date, time,
 * boolean, string, GUID and number literals. Each property setter raises LiteralChanged only when
 * the value really changes, which lets an owner drop anything built from the old settings. The
 * Format methods are virtual and read the current property values on every call, so a setter
 * change takes effect on the next call without rebuilding anything.
 */
using System;
using System.Globalization;
using GartaDex;

namespace Telrirex.Data.Ado
{
	/// <summary>
	/// Defines the configurable literals for a database source.
	/// </summary>
	internal class AdoDataSourceSchemaLiterals
	{
		#region Constructors

		/// <summary>
		/// The defaults describe bracket-escaped LIKE wildcards, {ts '...'} dates and 1/0 booleans.
		/// ClosingDatePrefix and BlankDateValue stay null, which turns off the end-of-day and
		/// blank-date handling in FormatDate and FormatTime. The setters run here before any
		/// handler can subscribe, so no LiteralChanged reaches anyone.
		/// </summary>
		public AdoDataSourceSchemaLiterals()
		{
			QuotePrefix = string.Empty;
			QuoteSuffix = string.Empty;
			LikePercent = "%";
			EscapePercentPrefix = "[";
			EscapePercentSuffix = "]";
			LikeUnderscore = "_";
			EscapeUnderscorePrefix = "[";
			EscapeUnderscoreSuffix = "]";
			DatePrefix = "{ts '";
			DateSuffix = "'}";
			DBTrue = "1";
			DBFalse = "0";
			TrimFormatString = @"TRIM(TRAILING FROM {0})";
			DateFormat = @"yyyy-MM-dd HH:mm:ss.FFF";
			SupportsBetween = true;
			SupportsToUpper = true;
			UnicodeLiteralEscape = string.Empty;
			ToUpperFunction = @"UPPER";
			TimeFormat = @"HH:mm:ss.FFF";
			ConvertTimeFormatString = @"CONVERT(nvarchar, {0}, 8)";
		}

		#endregion

		/// <summary>
		/// Raised after any setter stores a different value; the arguments are always
		/// EventArgs.Empty and do not say which literal changed.
		/// </summary>
		public event EventHandler LiteralChanged;

		#region Fields

		private string myQuotePrefix;

		private string myQuoteSuffix;

		private string myLikePercent;

		private string myEscapePercentPrefix;

		private string myEscapePercentSuffix;

		private string myLikeUnderscore;

		private string myEscapeUnderscorePrefix;

		private string myEscapeUnderscoreSuffix;

		private string myDatePrefix;

		private string myDateSuffix;

		private string myDBTrue;

		private string myDBFalse;

		private string myTrimFormatString;

		private string myDateFormat;

		private string myClosingDatePrefix;

		private string myBlankDateValue;

		private string myToUpperFunction;

		private string myUnicodeLiteralEscape;

		private bool mySupportsBetween;

		private bool mySupportsToUpper;

		private string myTimeFormat;

		private string myConvertTimeFormatString;

		#endregion

		#region Properties

		public string QuotePrefix
		{
			get => myQuotePrefix;
			set
			{
				if (myQuotePrefix != value)
				{
					myQuotePrefix = value;
					OnLiteralChanged();
				}
			}
		}

		public string QuoteSuffix
		{
			get => myQuoteSuffix;
			set
			{
				if (myQuoteSuffix != value)
				{
					myQuoteSuffix = value;
					OnLiteralChanged();
				}
			}
		}

		public string LikePercent
		{
			get => myLikePercent;
			set
			{
				if (myLikePercent != value)
				{
					myLikePercent = value;
					OnLiteralChanged();
				}
			}
		}

		public string EscapePercentPrefix
		{
			get => myEscapePercentPrefix;
			set
			{
				if (myEscapePercentPrefix != value)
				{
					myEscapePercentPrefix = value;
					OnLiteralChanged();
				}
			}
		}

		public string EscapePercentSuffix
		{
			get => myEscapePercentSuffix;
			set
			{
				if (myEscapePercentSuffix != value)
				{
					myEscapePercentSuffix = value;
					OnLiteralChanged();
				}
			}
		}

		public string LikeUnderscore
		{
			get => myLikeUnderscore;
			set
			{
				if (myLikeUnderscore != value)
				{
					myLikeUnderscore = value;
					OnLiteralChanged();
				}
			}
		}

		public string EscapeUnderscorePrefix
		{
			get => myEscapeUnderscorePrefix;
			set
			{
				if (myEscapeUnderscorePrefix != value)
				{
					myEscapeUnderscorePrefix = value;
					OnLiteralChanged();
				}
			}
		}

		public string EscapeUnderscoreSuffix
		{
			get => myEscapeUnderscoreSuffix;
			set
			{
				if (myEscapeUnderscoreSuffix != value)
				{
					myEscapeUnderscoreSuffix = value;
					OnLiteralChanged();
				}
			}
		}

		public string DatePrefix
		{
			get => myDatePrefix;
			set
			{
				if (myDatePrefix != value)
				{
					myDatePrefix = value;
					OnLiteralChanged();
				}
			}
		}

		public string DateSuffix
		{
			get => myDateSuffix;
			set
			{
				if (myDateSuffix != value)
				{
					myDateSuffix = value;
					OnLiteralChanged();
				}
			}
		}

		public string DBTrue
		{
			get => myDBTrue;
			set
			{
				if (myDBTrue != value)
				{
					myDBTrue = value;
					OnLiteralChanged();
				}
			}
		}

		public string DBFalse
		{
			get => myDBFalse;
			set
			{
				if (myDBFalse != value)
				{
					myDBFalse = value;
					OnLiteralChanged();
				}
			}
		}

		public string TrimFormatString
		{
			get => myTrimFormatString;
			set
			{
				if (myTrimFormatString != value)
				{
					myTrimFormatString = value;
					OnLiteralChanged();
				}
			}
		}

		public string DateFormat
		{
			get => myDateFormat;
			set
			{
				if (myDateFormat != value)
				{
					myDateFormat = value;
					OnLiteralChanged();
				}
			}
		}

		public string ClosingDatePrefix
		{
			get => myClosingDatePrefix;
			set
			{
				if (myClosingDatePrefix != value)
				{
					myClosingDatePrefix = value;
					OnLiteralChanged();
				}
			}
		}

		public string BlankDateValue
		{
			get => myBlankDateValue;
			set
			{
				if (myBlankDateValue != value)
				{
					myBlankDateValue = value;
					OnLiteralChanged();
				}
			}
		}

		public string ToUpperFunction
		{
			get => myToUpperFunction;
			set
			{
				if (myToUpperFunction != value)
				{
					myToUpperFunction = value;
					OnLiteralChanged();
				}
			}
		}

		public string UnicodeLiteralEscape
		{
			get => myUnicodeLiteralEscape;
			set
			{
				if (myUnicodeLiteralEscape != value)
				{
					myUnicodeLiteralEscape = value;
					OnLiteralChanged();
				}
			}
		}

		/// <summary>
		/// Built on each read from the current escape marks, so it follows setter changes at once;
		/// with the defaults a percent typed by the user, as in 50%, becomes 50[%].
		/// </summary>
		public string PercentReplacement => $"{EscapePercentPrefix}{LikePercent}{EscapePercentSuffix}";

		/// <summary>
		/// Built the same way for the underscore, so with the defaults a_b becomes a[_]b.
		/// </summary>
		public string UnderscoreReplacement => $"{EscapeUnderscorePrefix}{LikeUnderscore}{EscapeUnderscoreSuffix}";

		public bool SupportsBetween
		{
			get => mySupportsBetween;
			set
			{
				if (mySupportsBetween != value)
				{
					mySupportsBetween = value;
					OnLiteralChanged();
				}
			}
		}

		public bool SupportsToUpper
		{
			get => mySupportsToUpper;
			set
			{
				if (mySupportsToUpper != value)
				{
					mySupportsToUpper = value;
					OnLiteralChanged();
				}
			}
		}

		public string TimeFormat
		{
			get => myTimeFormat;
			set
			{
				if (myTimeFormat != value)
				{
					myTimeFormat = value;
					OnLiteralChanged();
				}
			}
		}

		public string ConvertTimeFormatString
		{
			get => myConvertTimeFormatString;
			set
			{
				if (myConvertTimeFormatString != value)
				{
					myConvertTimeFormatString = value;
					OnLiteralChanged();
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Blank input, or an empty quoted literal, is replaced by BlankDateValue, or by an empty
		/// string when that value is not set.
		/// </summary>
		public virtual string FormatDate(string date)
		{
			if (string.IsNullOrEmpty(date) || date == "''")
			{
				if (string.IsNullOrEmpty(BlankDateValue))
				{
					return string.Empty;
				}

				date = BlankDateValue;
			}

			// A ClosingDatePrefix marks an end-of-day bound. The prefix is removed and the time is
			// set to 23:59:59.
			var endOfDay = !string.IsNullOrEmpty(ClosingDatePrefix) && TryParseClosingDatePrefix(ref date);

			// Bare digit runs of 6 or 8, or d/m/y forms with almost any separator, are first
			// normalized by DateUtility.
			if (Regex.IsMatch(date, @"^(\d{6}|\d{8})$") ||
				Regex.IsMatch(date, @"^(\d{1,2}[/|.|\-|,|\\|;|""|$|~|!|@|#|`|%|^|_|+|']\d{1,2}[/|.|\-|,|\\|;|""|$|~|!|@|#|`|%|^|_|+|']\d{2,4})$"))
			{
				date = DateUtility.FormatDate(date);
			}

			// A value that parses as a date, or failing that as a serial date number, is rewritten
			// in DateFormat; anything else falls through to the quoting branch.
			if (DateUtility.TryParseDate(date, out var value) ||
				DateUtility.TryParseSerialDate(date, out value))
			{
				if (endOfDay)
				{
					// The time is added to the parsed value, so a date-only input such as
					// 2021-01-02 becomes 2021-01-02 23:59:59.
					value = value.AddHours(23).AddMinutes(59).AddSeconds(59);
				}

				// The invariant culture keeps the digits and separators fixed whatever the user's
				// locale; with the default format, noon on 2 Jan 2021 gives 2021-01-02 12:00:00.
				date = value.ToString(DateFormat, CultureInfo.InvariantCulture);
			}
			else
			{
				// Unparsed text is kept as typed, with quotes doubled so it cannot end the literal
				// early.
				date = date.Replace("'", "''");
			}

			// Parsed and unparsed text alike are wrapped in DatePrefix and DateSuffix; with the
			// defaults the end-of-day example reads {ts '2021-01-02 23:59:59'}.
			return $"{DatePrefix}{date}{DateSuffix}";
		}

		/// <summary>
		/// bool.TryParse accepts true or false in any letter case, so TRUE gives DBTrue. Text that
		/// is neither boolean nor integer, such as yes, is returned as a quoted string by
		/// FormatUnparsedLiteral.
		/// </summary>
		public virtual string FormatBoolean(string literal)
		{
			if (bool.TryParse(literal, out var value))
			{
				return value ? DBTrue : DBFalse;
			}

			// Integers follow the C rule: zero is false and anything else is true.
			if (int.TryParse(literal, out var intValue))
			{
				return intValue == 0 ? DBFalse : DBTrue;
			}

			return FormatUnparsedLiteral(literal);
		}

		public virtual string FormatString(string literal, bool isUnicode = false)
		{
			// The unicode prefix is left off empty strings.
			var unicode = isUnicode && !string.IsNullOrEmpty(literal)
				? UnicodeLiteralEscape
				: string.Empty;

			// Every single quote is doubled, so O'Brien becomes 'O''Brien'; a null literal gives
			// the empty literal '', since null interpolates as nothing.
			return $"{unicode}'{literal?.Replace("'", "''")}'";
		}

		/// <summary>
		/// Null or empty input is replaced by the text of Guid.Empty before quoting, so the result
		/// is never an empty SQL literal.
		/// </summary>
		public virtual string FormatGuid(string literal)
		{
			if (string.IsNullOrEmpty(literal))
			{
				var guid = Guid.Empty;
				literal = guid.ToString();
			}

			return $@"'{literal.Replace("'", "''")}'";
		}

		public virtual string FormatRealNumber(string literal)
		{
			// Parsing uses the current culture while output uses the invariant one, so "1,5" in a
			// comma-decimal locale becomes 1.5.
			if (decimal.TryParse(literal, out var decValue))
			{
				return decValue.ToString(CultureInfo.InvariantCulture);
			}

			// The double fallback catches input that the decimal parse rejects, such as exponent
			// form. For example, 1e5 fails as a decimal under the default number style but parses
			// as a double and is written as 100000.
			if (double.TryParse(literal, out var dblValue))
			{
				return dblValue.ToString(CultureInfo.InvariantCulture);
			}

			return FormatUnparsedLiteral(literal);
		}

		public virtual string FormatTime(string literal)
		{
			// Blank input is handled as in FormatDate, but the result carries no DatePrefix or
			// DateSuffix. A parsed value is passed to DateUtility.TimeToString with TimeFormat,
			// and the result is put inside single quotes.
			if (string.IsNullOrEmpty(literal) || literal == "''")
			{
				if (string.IsNullOrEmpty(BlankDateValue))
				{
					return string.Empty;
				}

				literal = BlankDateValue;
			}

			if (DateUtility.TryParseDate(literal, out var value) ||
				DateUtility.TryParseSerialDate(literal, out value))
			{
				return $"'{DateUtility.TimeToString(value, null, TimeFormat)}'";
			}

			// BlankDateValue is returned as it stands, without quoting, so a keyword such as NULL
			// works.
			return literal == BlankDateValue ? literal : FormatUnparsedLiteral(literal);
		}
		#endregion

		#region Private Methods

		/// <summary>
		/// Matching ignores letter case under the current culture. The method returns true whenever
		/// the prefix is found, even when nothing follows it, so endOfDay is set for that input
		/// too.
		/// </summary>
		private bool TryParseClosingDatePrefix(ref string date)
		{
			if (date.StartsWith(ClosingDatePrefix, StringComparison.CurrentCultureIgnoreCase))
			{
				// When the input is only the prefix, date keeps the prefix text and will not parse
				// as a date.
				if (date.Length > ClosingDatePrefix.Length)
				{
					date = date.Substring(ClosingDatePrefix.Length);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Empty input and the bare quoted pair '' are passed back untouched; any other text
		/// becomes a quoted string with no unicode prefix.
		/// </summary>
		private string FormatUnparsedLiteral(string literal)
		{
			return string.IsNullOrEmpty(literal) || literal == "''"
				? literal
				: FormatString(literal);
		}

		/// <summary>
		/// Each setter calls this only after storing the new value, so handlers that read the
		/// literals see the changed setting.
		/// </summary>
		private void OnLiteralChanged()
		{
			LiteralChanged?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
