using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GartaDex
{
    public static class StringExtensions
    {
        #region Public Methods

        /// <summary>
        /// Null and empty count as equal. Otherwise the comparison is culture-aware and ignores
        /// case.
        /// </summary>
        public static bool IsEquivalentTo(this string originalString, string stringToCompare)
        {
            return string.Equals(originalString ?? string.Empty, stringToCompare ?? string.Empty, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Adds the specified quotes around a string.  If the quotes character is already in the string, it first escapes the quote character
        /// by inserting a dummy quote character in front of it.
        /// </summary>
        public static string Quote(this string value, char quoteChar)
        {
            return Quote(value, quoteChar.ToString());
        }

        /// <summary>
        /// Adds the specified quotes around a string.  If the quotes string is already in the string, it first escapes the quote string
        /// by inserting a dummy quote string in front of it.
        /// </summary>
        public static string Quote(this string value, string quoteString = "\"")
        {
            if (value == null)
                value = String.Empty;

            if (String.IsNullOrEmpty(quoteString))
                return value;

            // Doubles each embedded quote, so a"b becomes "a""b" with the default quote.
            var escapedValue = value.Replace(quoteString, quoteString + quoteString);

            return (quoteString + escapedValue + quoteString);
        }

        /// <summary>
        /// Removes the specified quotes from a string.  If the quotes character has already been escaped (e.g. is within the string), it retains it, but removes
        /// the dummy quote character..
        /// </summary>
        public static string Unquote(this string value, char quoteChar)
        {
            return Unquote(value, quoteChar.ToString());
        }

        /// <summary>
        /// Removes the specified quotes from a string.  If the quotes string has already been escaped (e.g. is within the string), it retains it, but removes
        /// the dummy quote string..
        /// </summary>
        public static string Unquote(this string value, string quoteString = "\"")
        {
            if (value == null)
                value = String.Empty;

            // Strip off the quote chars
            if (value.StartsWith(quoteString) && value.EndsWith(quoteString))
            {
                // Removes exactly one character from each end. A value of only one or two quote
                // characters gives an empty string.
                if (value.Length > 2)
                {
                    var result = value.Substring(1, (value.Length - 2));
                    // Reverses the doubling done by Quote: an inner a""b becomes a"b.
                    return result.Replace(quoteString + quoteString, quoteString);
                }
                else
                    return String.Empty;
            }
            else
                return value;
        }

        /// <summary>
        /// Splits the string using the specified delimiter.
        /// </summary>
        public static string[] Split(this string toSplit, string delimiter)
        {
            // Keeps empty entries, so "a,,b" gives three parts.
            return toSplit.Split(new[] { delimiter }, StringSplitOptions.None);
        }

        /// <summary>
        /// Splits the string using the specified delimiter and retains any qualified values along the way.
        /// </summary>
        public static string[] Split(this string toSplit, string delimiter, string qualifier)
        {
            return Split(toSplit, delimiter, qualifier, false, false);
        }

        /// <summary>
        /// Splits the string using the specified delimiter and retains any qualified values along the way.
        /// </summary>
        public static string[] Split(this string toSplit, string delimiter, string qualifier, bool unqualify, bool trim, params string[] toAppend)
        {
            // Optimized logic, just call split directly if possible
            if (String.IsNullOrEmpty(qualifier) && unqualify == false && trim == false)
                return toSplit.Split(new[] { delimiter }, StringSplitOptions.None);

            // lastIndex marks where the current element starts, and quoted tells whether index
            // lies inside a qualifier pair. Each position is compared one character at a time, so
            // only single-character delimiters and qualifiers can match.
            int lastIndex = 0;
            int index = 0;
            var result = new List<string>();
            bool quoted = false;

            // Logic: Split the filter provided into quoted elements (e.g. "hello, world" is one element)
            while (index <= toSplit.Length)
            {
                // Update the quote indicator if a quote character is encountered
                if (index < toSplit.Length && toSplit.Substring(index, 1) == qualifier)
                {
                    // A qualifier is never treated as a delimiter. Example: a,"b,c",d with
                    // unqualify and trim gives a, b,c and d.
                    quoted = !quoted;
                }

                // Only split commas that are not within quotes (e.g. breakup "hello, world" into hello, world)
                else if (quoted == false)
                {
                    // Split at each delimiter and at the end of the string
                    if ((index < toSplit.Length && toSplit.Substring(index, 1) == delimiter)
                            || ((index == toSplit.Length) && (lastIndex < index)))
                    {
                        // Get the element we just split (e.g. the element between the last comma and here)
                        var element = toSplit.Substring(lastIndex, (index - lastIndex));

                        // Trimming first lets padded values such as ' "x" ' lose their qualifiers;
                        // the second trim removes spaces that were inside them.
                        if (trim)
                            element = element.Trim();

                        if (unqualify)
                            element = element.Unquote(qualifier);

                        if (trim)
                            element = element.Trim();

                        // Add the element to the results list
                        result.Add(element);

                        // Track the start of the next value
                        lastIndex = index + 1;
                    }
                }

                // The loop runs one step past the end so the last element is emitted. A trailing
                // delimiter adds no empty element, and an empty input gives an empty array.
                index++;
            }

            // Appended values are added as given, without trimming or unquoting.
            if (toAppend != null && toAppend.Length > 0)
                result.AddRange(toAppend);

            return result.ToArray();
        }

        /// <summary>
        /// Replaces the search pattern with a different string.  Does not use recursion to perform the search.
        /// </summary>
        public static string ReplacePattern(this string input, string pattern, string replacement, CultureInfo culture = null)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (pattern == null)
                throw new ArgumentNullException("pattern");

            if (pattern == String.Empty)
                throw new ArgumentException("pattern");

            if (replacement == null)
                replacement = String.Empty;

            int result_index = 0;
            int search_index = 0;
            int search_limit;

            if (culture == null)
                culture = CultureInfo.InvariantCulture;

            // Convert the strings to a constant value
            string input_upper = input.ToUpper(culture);
            // Matches are found in upper-cased copies but characters are copied from the original,
            // so unmatched text keeps its case. Indexes from input_upper are applied to input,
            // which assumes upper-casing keeps the length.
            string pattern_upper = pattern.ToUpper(culture);

            // estimate internal array size as number of times pattern could occur * replacement length
            var length_delta = replacement.Length - pattern.Length;
            // Room for the worst case, where every possible match is replaced. For input length
            // 10, pattern 2 and replacement 5: 10/2*3 = 15 extra, so the buffer is 25. A shorter
            // replacement gives a negative size, which is clamped to 0.
            int resultSize = input.Length / pattern.Length * length_delta;

            // Using the character array performs much better here than using a string builder
            char[] result = new char[input.Length + Math.Max(0, resultSize)];

            // Iterate through the input string, finding each occurrence of the search value, and then replacing
            // it in the output buffer (e.g. result).
            while ((search_limit = input_upper.IndexOf(pattern_upper, search_index)) != -1)
            {
                for (int i = search_index; i < search_limit; ++i)
                {
                    result[result_index++] = input[i];
                }

                for (int i = 0; i < replacement.Length; ++i)
                    result[result_index++] = replacement[i];

                // Searching resumes after the match, so matches never overlap and inserted text is
                // never rescanned.
                search_index = search_limit + pattern.Length;
            }

            // No matches found
            if (search_index == 0)
                return input;

            // Copy rest of input string into the output buffer
            for (int i = search_index; i < input.Length; ++i)
            {
                result[result_index++] = input[i];
            }

            // Only the filled part of the buffer becomes the result.
            return new String(result, 0, result_index);
        }

        /// <summary>
        /// Determines if the current string represents an email address.
        /// </summary>
        public static bool IsEmailAddress(this string address)
        {
            if (String.IsNullOrEmpty(address))
                return false;

            // Needs a dot and at least two letters after the @. IgnoreCase lets lower-case
            // addresses match the upper-case classes.
            var regex = @"^[A-Z0-9._%#+-]+@[A-Z0-9.-]+\.[A-Z]{2,}$";

            return Regex.IsMatch(address, regex, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Determines if the current string represents valid JSON.  Runs in quick mode by default.
        /// </summary>
        public static bool IsValidJson(this string json, bool quickValidation = true)
        {
            // Quick mode only checks the outer brackets, so "{oops}" passes.
            if (string.IsNullOrWhiteSpace(json))
                return false;

            // Perform a quick (not definitive validation) by ensuring the json starts with { or [ characters and ends with } or ] characters
            if (quickValidation)
                return ((json.StartsWith("{") && json.EndsWith("}")) || (json.StartsWith("[") && json.EndsWith("]")));

            // Perform a definitive validation
            try
            {
                // The parsed document is disposed at once; parsing serves only to detect a
                // JsonException.
                using (System.Text.Json.JsonDocument.Parse(json))
                    return true;
            }
            catch (System.Text.Json.JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Attempts to convert a string to an alternate type (limited to string, bool, int, double, or an enum).
        /// </summary>
        public static bool TryConvertTo(this string toConvert, Type convertToType, out object result)
        {
            // Default the "convert-to" result to be the raw string value
            result = toConvert;

            // If the desired type is a string, return it immediately
            if (convertToType == typeof(string))
                return true;

            // Attempt to convert to an integer (if needed)
            if (convertToType == typeof(Int32))
                return TryConvertToInt(toConvert, ref result);

            // Attemp to convert to a double (if needed)
            if (convertToType == typeof(double))
                return TryConvertToDouble(toConvert, ref result);

            // Attempt to convert to a boolean (if needed)
            if (convertToType == typeof(bool))
                return TryConvertToBool(toConvert, ref result);

            // Attempt to convert to an enumerated value (if needed)
            if (convertToType.BaseType == typeof(Enum))
                return TryConvertToEnum(toConvert, convertToType, ref result);

            // For unsupported target types, result still holds the original string. Each failing
            // helper below also leaves result untouched.
            return false;
        }

        /// <summary>
        /// Removes invalid characters from a string when using them to format an object's key (which are used
        /// to format the user-interface themes).
        /// </summary>
        public static string ToBindableString(this string value)
        {
            // Example: "a.b/[c]" becomes "a_b-c".
            return value.Replace('.', '_').Replace('/', '-').Replace("[", String.Empty).Replace("]", String.Empty).Replace("{", String.Empty).Replace("}", String.Empty);
        }

        /// <summary>
        /// Performs String.GetHashCode(); but accounts for any null values.
        /// </summary>
        public static int SafeGetHashCode(this string value)
        {
            if (value == null)
                return 0;

            // Null maps to 0 instead of throwing.
            return value.GetHashCode();
        }

        /// <summary>
        /// Determines if the filter value is a wildcard ('*', '@@*', or "'*'")
        /// </summary>
        public static bool IsWildcardFilter(this string filter)
        {
            // Exact comparison only; surrounding spaces prevent a match.
            return filter == "*"
                || filter == "@@*"
                || filter == "'*'";
        }

        /// <summary>
        /// Converts a name into it's initials.
        /// </summary>
        public static string ToInitials(this string value)
        {
            // Return nothing immediately
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            // Split by the spaces a single time (to guarantee the splits will be in the name in order)
            string[] split = value.ToUpper().Trim().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            // A string of only spaces is non-empty but has no parts after trimming. "alpha beta
            // gamma" gives "AG".
            if (split.Length == 0)
                return string.Empty;

            // If there are no spaces, use only the first letter of the name
            if (split.Length <= 1)
                return split[0].Substring(0, 1);

            // Otherwise, use first letter on the first word, and the first letter of the last word
            return split[0].Substring(0, 1) + split[split.Length - 1].Substring(0, 1);
        }

        /// <summary>
        /// Performs the regular expression validation of the specified value (e.g. ToCheck) and insures that the 
        /// password is at least 8 characters in length and contains one capital letter, one lower case letter,
        /// and either one number or one special character (^$+!*?%#@.,:;()=_&lt;&gt;-{}[]`~|/).
        /// </summary>
        public static bool IsValidPasswordFormat(this string value)
        {
            string PatternCapital = "(?=.*?[A-Z])";
            string PatternLower = "(?=.*?[a-z])";
            string PatternNumber = "(?=.*?[0-9])";
            string PatternSpecialChar = @"(?=.*?[ \\!#$%""&'()*+,-./:;<=>?@\[\]^_`{|}~])";
            string PatternLength = ".{8,}";
            // The lookaheads all test from the start, and ".{8,}$" enforces the length. "." does
            // not match a newline, so multi-line values fail. "Abcdefg1" passes; "abcdefg1" fails
            // for lack of a capital.
            string PatternOverallPolicy = "^" + PatternCapital + PatternLower + "(" + PatternNumber + "|" + PatternSpecialChar + ")" + PatternLength + "$";

            if (value == null)
                return false;
            else
                return Regex.IsMatch(value, PatternOverallPolicy);
        }

        /// <summary>
        /// Retrieve the enumerated value index and caption values for a business-central defined enumeration type.
        /// </summary>
        internal static LargeDictionary<int, string> GetEnumValues(this string optionStr)
        {
            if (String.IsNullOrEmpty(optionStr))
                return new LargeDictionary<int, string>();

            var result = new LargeDictionary<int, string>();
            // Expects a JSON array. If two entries share an Index, the later caption overwrites
            // the earlier one through the indexer.
            var optionModel = JsonConvert.DeserializeObject<NavEnumValueModel[]>(optionStr);

            foreach (var optionValue in optionModel)
                result[optionValue.Index] = optionValue.Caption;

            return result;
        }

        /// <summary>
        /// Convert a comma delimited option string into an array of option values.
        /// </summary>
        public static string[] GetFieldOptions(this string optionStr)
        {
            // Parts are not trimmed, so "a, b" gives "a" and " b".
            if (!String.IsNullOrEmpty(optionStr))
                return optionStr.Split(new char[] { ',' });

            return new string[0];
        }

        /// <summary>
        /// Convert a pair of option properties (that have been serialized to a json array) into a option values list.
        /// </summary>
        public static List<string> GetFieldOptionCaptionValues(this string optionStr)
        {
            List<string> optionLst = new List<string>();

            if (!String.IsNullOrEmpty(optionStr))
            {
                try
                {
                    // A JSON object instead of an array also raises JsonReaderException and ends
                    // up as an empty list.
                    var optionModel = JArray.Parse(optionStr);

                    foreach (var optionValue in optionModel)
                    {
                        JObject jsonODataModel = (JObject)optionValue;
                        if (jsonODataModel["Caption"] != null)
                        {
                            string fldevalue = jsonODataModel["Caption"].ToString();

                            // Blank captions are left out, so the list can be shorter than the
                            // array.
                            if (!String.IsNullOrWhiteSpace(fldevalue))
                            {
                                optionLst.Add(fldevalue);
                            }
                        }
                    }

                    return optionLst;
                }
                catch (JsonReaderException)
                {
                    return new List<string>();
                }
            }

            return optionLst;
        }

        /// <summary>
        /// Helper function to check if an option string maps to a specific text value.
        /// This is helpful in accounting for an empty string value.
        /// </summary>
        public static bool IsOptionValueEquivalent(this string optionName, string name)
        {
            // Null on either side never matches. An empty name also matches an option name that is
            // whitespace only.
            return optionName != null
                && name != null
                && (optionName.IsEquivalentTo(name) || (name.Length == 0 && optionName.Trim().Length == 0));
        }

        /// <summary>
        /// Converts a hex string into a byte array. 
        /// </summary>
        public static byte[] ConvertToBytesFromHex(this string hexString)
        {
            // Static strings to display when and exception is thrown
            const string exCannotBeNullOrEmpty = "The hex string cannot be null or empty.";
            const string exMalformedHexString = "Hex string contains illegal characters or is not in the correct format.";

            // Check the hex string value
            if (string.IsNullOrWhiteSpace(hexString))
                throw new ArgumentException(exCannotBeNullOrEmpty, "hexString");

            // Normalize the hex string before converting it
            var cleanHexSpan = hexString.Trim().AsSpan();
            // Trimming happens first, so " 0x1F " is accepted. A bare "0x" leaves no digits and
            // returns an empty array.
            if (cleanHexSpan.Length >= 2 && cleanHexSpan[0] == '0' && (cleanHexSpan[1] == 'x' || cleanHexSpan[1] == 'X'))
                cleanHexSpan = cleanHexSpan.Slice(2);

            // Count octets in the hex string checking that the string length is not malformed
            if (cleanHexSpan.Length % 2 != 0)
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "The hex string cannot have an odd number of digits: {0}", hexString));

            try
            {
                // Each pair of digits becomes one byte: "1F2a" gives 0x1F and 0x2A.
                var byteCount = cleanHexSpan.Length / 2;
                var binary = new byte[byteCount];
                for (int i = 0; i < byteCount; i++)
                {
                    // Convert the pair of chars into each octet row
                    int hi = HexValue(cleanHexSpan[i * 2]);
                    int lo = HexValue(cleanHexSpan[i * 2 + 1]);

                    // Check for malformed inputs
                    if (hi < 0 || lo < 0)
                        throw new ArgumentException(exMalformedHexString, "hexString");

                    // Move the first value to the high bits, x_xxxx, move the second value to the low bits xxxx_x
                    binary[i] = (byte)((hi << 4) | lo);
                }

                return binary;
            }
            catch (ArgumentException)
            {
                // Argument errors thrown above pass through unchanged instead of being wrapped
                // again by the general handler.
                throw;
            }
            catch (Exception ex)
            {
                throw new ArgumentException(exMalformedHexString, "hexString", ex);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// ArgumentNullException derives from ArgumentException, so a null string also returns
        /// false. Names are matched case-sensitively.
        /// </summary>
        private static bool TryConvertToEnum(string toConvert, Type convertToType, ref object result)
        {
            try
            {
                result = Enum.Parse(convertToType, toConvert);
                return true;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private static bool TryConvertToBool(string toConvert, ref object result)
        {
            bool intValue;
            if (bool.TryParse(toConvert, out intValue))
            {
                result = intValue;
                return true;
            }
            else
                return false;
        }

        private static bool TryConvertToDouble(string toConvert, ref object result)
        {
            double intValue;
            // Both numeric parsers use the current culture, so whether "1,5" or "1.5" parses
            // depends on the locale.
            if (double.TryParse(toConvert, out intValue))
            {
                result = intValue;
                return true;
            }
            else
                return false;
        }

        private static bool TryConvertToInt(string toConvert, ref object result)
        {
            int intValue;
            if (int.TryParse(toConvert, out intValue))
            {
                result = intValue;
                return true;
            }
            else
                return false;
        }

        private static int HexValue(char c)
        {
            // Returns -1 for any non-hex character; the caller treats that as malformed input.
            if (c >= '0' && c <= '9')
                return c - '0';
            else if (c >= 'A' && c <= 'F')
                return c - 'A' + 10;
            else if (c >= 'a' && c <= 'f')
                return c - 'a' + 10;
            else
                return -1;
        }
        #endregion
    }
}
