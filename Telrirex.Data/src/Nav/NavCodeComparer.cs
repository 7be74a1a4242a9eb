/*
 * Orders NAV code strings. Empty sorts before non-empty, and non-negative integers sort before all
 * other text, by length and then by value. Remaining text is compared character by character,
 * ranking whitespace, then letters, then digits, then everything else.
 */
using System;
using System.Collections.Generic;

namespace Telrirex.Data.Nav
{
    internal class NavCodeComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // Empty strings sort first, and two empty strings compare equal.
            if (x.Length == 0 || y.Length == 0)
            {
                return x.Length - y.Length;
            }
            int i, j;
            // Anything int.TryParse accepts with a value of zero or more counts as numeric.
            // Negative numbers fall through to the text comparison.
            if (int.TryParse(x, out i) && i >= 0)
            {
                // Is numeric
                if (!int.TryParse(y, out j) || j < 0)
                {
                    return -1;
                }
                // Shorter numbers sort first, so "9" precedes "10" and "7" precedes "007". Numbers
                // of equal length compare by value.
                if (y.Length != x.Length)
                {
                    return x.Length - y.Length;
                }
                return i - j;
            }
            else if (int.TryParse(y, out j) && j >= 0)
            {
                return 1;
            }
            return CompareTextCodes(x, y);
        }

        /// <summary>
        /// At the first differing character, the two characters' classes decide the order, and
        /// characters of the same class use ordinal char comparison. For "AB" against "A1", 'B' is
        /// a letter and '1' is a digit, so "AB" sorts first. When one string is a prefix of the
        /// other, the shorter one sorts first.
        /// </summary>
        private int CompareTextCodes(string x, string y)
        {
            for (var i = 0; i < x.Length; i++)
            {
                if (i >= y.Length)
                {
                    return 1;
                }
                var comp = x[i].CompareTo(y[i]);
                if (comp != 0)
                {
                    if (char.IsWhiteSpace(x[i]))
                    {
                        if (!char.IsWhiteSpace(y[i]))
                        {
                            return -1;
                        }
                        return comp;
                    }
                    if (char.IsLetter(x[i]))
                    {
                        if (char.IsWhiteSpace(y[i]))
                        {
                            return 1;
                        }
                        if (!char.IsLetter(y[i]))
                        {
                            return -1;
                        }
                        return comp;
                    }
                    if (char.IsDigit(x[i]))
                    {
                        if (char.IsWhiteSpace(y[i]) || char.IsLetter(y[i]))
                        {
                            return 1;
                        }
                        if (!char.IsDigit(y[i]))
                        {
                            return -1;
                        }
                        return comp;
                    }

                    if (char.IsWhiteSpace(y[i]) || char.IsLetter(y[i]) || char.IsDigit(y[i]))
                    {
                        return 1;
                    }
                    return comp;
                }
            }
            if (y.Length > x.Length)
            {
                return -1;
            }
            return 0;
        }
    }
}
