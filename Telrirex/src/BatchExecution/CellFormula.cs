/*
 * Holds a cell's formula and its token list, after bracketed numeric prefixes such as "[12]!" are
 * removed from calls to functions that JetFunction recognizes. The constructor tokenizes the raw
 * text and strips those prefixes from a copy of it. It tokenizes again only when something was
 * removed, so after construction Formula and Tokenizer describe the same text. Equality and
 * hashing use the key and the stripped formula.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using Telrirex.Functions;

namespace Telrirex.BatchExecution
{
    internal class CellFormula
    {
        public CellKey Key { get; }

        public string Formula { get; private set; }

        public FunctionTokenizer Tokenizer { get; private set; }

        public CellFormula(CellKey key, string formula)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key");
            }

            if (string.IsNullOrEmpty(formula))
            {
                throw new ArgumentNullException("formula");
            }

            Key = key;
            Formula = formula;
            Tokenizer = FunctionTokenizer.GetTokenizer(formula);
            StripJetFunctionPrefixes();
        }

        #region Privates

        private void StripJetFunctionPrefixes()
        {
            var formula = new StringBuilder(Formula);
            var hasStrippedAnPrefix = false;

            // Walks tokens from last to first, so each removal only shifts text after the
            // positions still to be visited; going forward would leave later positions pointing at
            // the wrong characters.
            for (var i = Tokenizer.Count - 1; i >= 0; i--)
            {
                var token = Tokenizer[i];
                int addinPrefixLength;

                if (token.Type == FunctionTokenType.Function && 
                    token.Subtype == FunctionTokenSubtype.Start && 
                    this.IsJetFunction(token.Value, out addinPrefixLength))
                {
                    hasStrippedAnPrefix = true;
                    // Position minus Value.Length gives the start of the token's text, and only
                    // the prefix is cut. Example: a start token "[12]!NAME" loses its first 5
                    // characters.
                    formula.Remove(token.Position - token.Value.Length, addinPrefixLength);
                }
            }

            if (hasStrippedAnPrefix)
            {
                Formula = formula.ToString();
                Tokenizer = FunctionTokenizer.GetTokenizer(formula.ToString());
            }
        }

        private bool IsJetFunction(string value, out int addinPrefixLength)
        {
            // Only a leading run of digits in brackets followed by "!" counts, and the rest of the
            // value is then checked with JetFunction. Without a match the length is reported as 0.
            var match = Regex.Match(value, @"^(?<prefix>\[\d+\]!)");
            
            if (match?.Success == true)
            {
                addinPrefixLength = match.Groups["prefix"].Value.Length;
                return JetFunction.IsJetFunction(value.Substring(addinPrefixLength));
            }

            addinPrefixLength = 0;
            return false;
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var compared = (CellFormula)obj;

            if (!Key.Equals(compared.Key))
            {
                return false;
            }

            if (!Formula.Equals(compared.Formula))
            {
                return false;
            }

            return true;
        }

        public override int GetHashCode()
        {
            return Key.GetHashCode() + Formula.GetHashCode();
        }
    }
}
