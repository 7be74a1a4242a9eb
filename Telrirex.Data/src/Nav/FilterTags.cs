/*
 * Collects the token strings of a NAV filter expression in one class. The or, and, parenthesis and
 * range tokens are taken from FilterTokenizer, the three comparison tokens are literal, and the
 * case-insensitive marker is the escape defined in FilterConstants.
 */
using GartaDex;
using Telrirex.Data.Shared;

namespace Telrirex.Data.Nav
{
    /// <summary>
    /// The tokens of a NAV filter expression, as the filter tokenizer splits them.
    /// </summary>
    internal static class FilterTags
    {
        public const string OrToken = FilterTokenizer.OrToken;
        public const string AndToken = FilterTokenizer.AndToken;
        public const string LeftParenthesis = FilterTokenizer.LeftParenthesisToken;
        public const string RightParenthesis = FilterTokenizer.RightParenthesisToken;
        public const string RangeToken = FilterTokenizer.RangeToken;
        public const string LessThanToken = "<";
        public const string LessThanEqualsToken = "<=";
        public const string NotEqualsToken = "<>";
        public const string CaseInsensitiveToken = FilterConstants.CaseInsensitiveEscape;
    }
}
