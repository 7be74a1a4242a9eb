using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SelviZa.Stelvio.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// A slash is added only when absent: "a/b" gives "/a/b" and "/a" stays as it is. A null
        /// value throws.
        /// </summary>
        public static string AddSlashAtBeginning(this string value)
        {
            if (!value.StartsWith("/")) return ("/" + value);

            return value;
        }

        /// <summary>
        /// Returns true when any keyword occurs anywhere in the input. An empty keyword list gives
        /// false, and an empty keyword string always matches.
        /// </summary>
        public static bool ContainsAny(this string input, IEnumerable<string> containsKeywords,
            StringComparison comparisonType)
        {
            return containsKeywords.Any(keyword => input.IndexOf(keyword, comparisonType) >= 0);
        }

        /// <summary>
        ///		Splits a camel cased property name to separate the words with a space.
        /// </summary>
        /// <param name="value"> The camel cased word to split. </param>
        /// <param name="separator"> The separator to use; default is ' '. </param>
        public static string SplitCamelCase(this string value, char separator = ' ')
        {
            var newText = new StringBuilder();
            // Starting at the separator keeps a leading capital from getting one. "HelloWorld"
            // gives "Hello World", "ABC" gives "A B C" and "a B" stays "a B".
            char lastChar = separator;
            // ReSharper disable once PossibleNullReferenceException
            foreach (char c in value)
            {
                if (char.IsUpper(c) && lastChar != separator)
                {
                    newText.Append(separator);
                }

                newText.Append(c);
                lastChar = c;
            }

            return newText.ToString();
        }

        /// <summary>
        /// Returns the value so the check can be used inline. Whitespace-only strings pass.
        /// </summary>
        public static string ThrowIfNullOrEmpty(this string value, string paramName,
            string message = "Value cannot be null or empty.")
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException(message, paramName);
            }

            return value;
        }

        /// <summary>
        /// Removes all leading occurrences of the specified string from the current string.
        /// </summary>
        public static string TrimStart(this string target, string trimString)
        {
            // Without this guard StartsWith("") is always true and the loop below never ends.
            if (string.IsNullOrEmpty(trimString)) return target;

            // Repeats are removed: "ababc" trimmed of "ab" gives "c".
            string result = target;
            while (result.StartsWith(trimString)) result = result.Substring(trimString.Length);

            return result;
        }

		/// <summary>
		/// Returns true if null, empty or any combination of space, tab, carriage return and line feed
		/// Essentially this method is the same as "System.String.IsNullOrWhiteSpace" but is only included because it is too hard to find otherwise
		/// </summary>
		public static bool IsNullOrWhitespace(this string str)
		{
			return string.IsNullOrWhiteSpace(str);
		}
	}
}
