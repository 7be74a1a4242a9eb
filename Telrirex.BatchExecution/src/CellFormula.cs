/*
 * Holds one cell's formula text and its tokens, with add-in prefixes removed from recognized
 * function names. The constructor tokenizes the text, then StripJetFunctionPrefixes checks each
 * function-start token with IsJetFunction for a bracketed numeric prefix followed by a name that
 * JetFunction recognizes. It deletes those prefixes and tokenizes the text again. Equality and
 * hashing use the key and the resulting formula.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Telrirex.Functions;
using GartaDex;

namespace Telrirex.BatchExecution
{
    /// <summary>
    /// Describes formula text in a particular cell.
    /// </summary>
    internal class CellFormula
    {
        public CellKey Key { get; }
        public string Formula { get; private set; }
        public FunctionTokenizer Tokenizer { get; private set; }

        public CellFormula(CellKey key, string formula)
        {
            // An empty string is rejected as well, with the same exception as null.
            if (string.IsNullOrEmpty(formula))
                throw new ArgumentNullException(nameof(formula));
            Key = key ?? throw new ArgumentNullException(nameof(key));
            Formula = formula;
            Tokenizer = FunctionTokenizer.GetTokenizer(formula);
            // Runs after Tokenizer is set because stripping reads its tokens.
            StripJetFunctionPrefixes();
        }

        private void StripJetFunctionPrefixes()
        {
            StringBuilder text = new StringBuilder(Formula);
            bool stringPrefixesFound = false;

            // Remove all jet add-in prefixes from formula and remember whether there were any prefixes
            for (int i = Tokenizer.Count - 1; i >= 0; i--)
            {
                FunctionToken token = Tokenizer[i];
                int prefixLength;
                // Walking from the last token backwards means each removal only shifts text after
                // the tokens still to be visited, so their positions stay valid.
                if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start && IsJetFunction(token.Value, out prefixLength))
                {
                    stringPrefixesFound = true;
                    text.Remove(token.Position - token.Value.Length, prefixLength);
                }
            }

            // Rebuild tokenizer if any prefixes were found
            if (stringPrefixesFound)
            {
                Formula = text.ToString();
                Tokenizer = FunctionTokenizer.GetTokenizer(text.ToString());
            }
        }

        private bool IsJetFunction(string value, out int addinPrefixLength)
        {
            // For a token value such as "[12]!NAME" the prefix group is "[12]!", so the length is
            // 5 and "NAME" is checked.
            Match match = GartaDex.Regex.Match(value, @"^(?<prefix>\[\d+\]!)");
            if (match?.Success == true)
            {
                addinPrefixLength = match.Groups["prefix"].Value.Length;
                return JetFunction.IsJetFunction(value.Substring(addinPrefixLength));
            }
            addinPrefixLength = 0; // Function does not refer to a jet add-in
            return false;
        }

        #region Object interface

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            CellFormula other = (CellFormula)obj;
            if (!Key.Equals(other.Key))
                return false;
            // Compares the stripped text, so formulas that differ only in removed prefixes are
            // equal.
            return Formula.Equals(other.Formula);
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode() + Formula.GetHashCode();
        }

        #endregion // Object interface
    }
}
