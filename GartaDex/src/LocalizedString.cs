/*
 * Holds a string together with the culture used to compare it without regard to case, with a
 * case-insensitive hash that is worked out once and cached.
 */
using System;
using System.Globalization;

namespace GartaDex
{
    public class LocalizedString
    {
        public CultureInfo Culture { get; private set; }
        public string Value { get; private set; }
        private int? HashCode { get; set; }

        public LocalizedString(CultureInfo culture, string value)
        {
            Culture = culture ?? throw new ArgumentNullException(nameof(culture));
            Value = value;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (obj is string s)
            {
                // A plain string is compared using this instance's culture, so "tag" equals "TAG"
                // under an invariant culture.
                return string.Compare(Value, s, true, Culture) == 0;
            }

            if (obj is LocalizedString ls)
            {
                // Two LocalizedString instances with different cultures are never equal, even when
                // their text matches exactly.
                if (!Culture.Equals(ls.Culture))
                {
                    return false;
                }
                return string.Compare(Value, ls.Value, true, Culture) == 0;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Upper-casing makes "Tag" and "TAG" hash alike, in keeping with the case-insensitive
            // Equals; caching works because Value can only be set by the constructor.
            if (!HashCode.HasValue)
            {
                HashCode = Value.ToUpper().GetHashCode();
            }
            return HashCode.Value;
        }
    }
}
