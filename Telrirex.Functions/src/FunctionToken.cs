/*
 * Represents one token of formula text with its text, type, subtype and position. Two tokens are
 * equal only when all four match, so the same text at different positions is unequal, and
 * GetHashCode sums those same four values.
 */
using System.Diagnostics;

namespace Telrirex.Functions
{
    [DebuggerDisplay("{Value} ({Type}, {Subtype})")]
    internal class FunctionToken
    {
        public string Value { get; set; }

        public FunctionTokenType Type { get; set; }

        public FunctionTokenSubtype Subtype { get; set; }

        public int Position { get; set; }

        /// <summary>
        /// Tokens built with this constructor get the Nothing subtype.
        /// </summary>
        public FunctionToken(string value, FunctionTokenType type, int position)
            : this(value, type, FunctionTokenSubtype.Nothing, position)
        { }

        public FunctionToken(string value, FunctionTokenType type, FunctionTokenSubtype subtype, int position)
        {
            this.Value = value;
            this.Type = type;
            this.Subtype = subtype;
            this.Position = position;
        }

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var token = (FunctionToken)obj;

            // The exclusive-or rejects a pair where exactly one Value is null. When both are null,
            // the null-conditional check below does not fire, so they count as equal.
            if (Value == null ^ token.Value == null)
            {
                return false;
            }
            if (Value?.Equals(token.Value) == false)
            {
                return false;
            }
            if (Type != token.Type)
            {
                return false;
            }
            if (Subtype != token.Subtype)
            {
                return false;
            }
            if (Position != token.Position)
            {
                return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            return (Value?.GetHashCode() ?? 0) + Type.GetHashCode() + Subtype.GetHashCode() + Position;
        }
    }
}
