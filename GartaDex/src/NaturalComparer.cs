/*
 * Orders strings by splitting them into runs of letters, digits and other characters and comparing
 * them run by run, with digit runs compared as numbers, so "a9" sorts before "a10". Non-string
 * values and equal strings compare as 0.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace GartaDex
{
    public class NaturalComparer<T> : IComparer<T>
    {
        public int Compare(T x, T y)
        {
            //do on strings only if possible
            var result = 0;
            if (x is string xstring && y is string ystring && !xstring.Equals(ystring))
            {
                var left = ParseNumberStrings(xstring);
                var right = ParseNumberStrings(ystring);

                // For "b1" against "a2", run 0 gives 1, the offset raises that to 2, and run 1
                // adds -1, leaving 1; an earlier difference therefore keeps its sign against later
                // ones.
                for (var i = 0; i < left.Length && i < right.Length; i++)
                {
                    //offset the value to keep real sorting order integrity
                    if (i > 0 && result != 0)
                        result = result > 0 ? result + 1 : result - 1;

                    // Digit runs too long for int fail TryParse and fall back to a
                    // case-insensitive ordinal comparison.
                    if (int.TryParse(left[i], out var leftNum) && int.TryParse(right[i], out var rightNum))
                        result += (leftNum.CompareTo(rightNum));
                    else
                        result += (string.CompareOrdinal(left[i].ToLower(), right[i].ToLower()).CompareTo(0));
                }

                if (result != 0) return result;
                // When all shared runs tie, the string with fewer runs sorts first, so "a" comes
                // before "a1".
                return (left.Length.CompareTo(right.Length));
            }

            return 0;
        }

        private string[] ParseNumberStrings(string str)
        {
            var m = Regex.Matches(str, @"([^a-zA-Z0-9]+)|(\d+)|([a-zA-Z]+)");

            var parts = new List<string>();

            foreach (var sm in m)
                foreach (Capture s in ((Match)sm).Captures)
                    parts.Add(s.Value);

            return parts.ToArray();
        }
    }
}
