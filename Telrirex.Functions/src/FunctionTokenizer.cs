/*
 * Turns a formula string into an ordered token list in two passes run from the constructor.
 * Tokenize scans left to right, switching into modes for quoted text, quoted sheet names,
 * bracketed references and error literals. It keeps a stack of open functions, subexpressions and
 * array rows so each Start token gets its Stop. Classify then rewrites the same list in place,
 * deciding what whitespace and signs mean and giving each plain operand a subtype. The literal
 * sets decide which separators are recognised and which are written, and bad nesting or an
 * unterminated quote or bracket makes the constructor throw ArgumentException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using GartaDex;

namespace Telrirex.Functions
{
    /// <summary>
    /// Splits a formula ("=..." text) into <see cref="FunctionToken"/>s. Array constants become the
    /// functions ARRAY and ARRAYROW, text operands lose their quotes unless keepQuotes is set, and
    /// each token's Position is the offset just past its text. Text that does not start with "="
    /// gives no tokens. Converting reads the formula with the source literals and writes the
    /// separators, function names and booleans of the target (invariant) form.
    /// </summary>
    internal class FunctionTokenizer : IReadOnlyList<FunctionToken>
    {
        /// <summary>
        /// InArrayRow and Close recognise open arrays by comparing stack token values with these
        /// two names.
        /// </summary>
        private const string ArrayName = "ARRAY";
        private const string ArrayRowName = "ARRAYROW";

        /// <summary>
        /// Filled by Add during Tokenize, then edited in place by Classify, which removes
        /// whitespace tokens and changes types and values; the indexer and enumerator expose the
        /// result.
        /// </summary>
        private readonly List<FunctionToken> myTokens = new List<FunctionToken>();

        /// <summary>
        /// Reads with default literals, strips quotes from text operands and does not convert.
        /// </summary>
        public FunctionTokenizer(string formula)
            : this(formula, new FunctionLiterals(), false)
        {
        }

        /// <summary>
        /// Passes the same literals as source and target without conversion, so booleans are
        /// matched as TRUE/FALSE and function names stay as written.
        /// </summary>
        public FunctionTokenizer(string formula, FunctionLiterals literals, bool keepQuotes)
            : this(formula, literals, literals, keepQuotes, false, null, null, null)
        {
        }

        /// <param name="formula">The formula, starting with "=".</param>
        /// <param name="sourceLiterals">The separators the formula is written with when converting.</param>
        /// <param name="targetLiterals">The separators of the result; the formula is read with them when not converting.</param>
        /// <param name="keepQuotes">Whether text operands keep their quotes (and doubled inner quotes) as written.</param>
        /// <param name="convert">Whether to convert from the source form to the target form.</param>
        /// <param name="trueValue">The source name of TRUE.</param>
        /// <param name="falseValue">The source name of FALSE.</param>
        /// <param name="functionNames">Source function names to invariant names.</param>
        public FunctionTokenizer(string formula, FunctionLiterals sourceLiterals, FunctionLiterals targetLiterals, bool keepQuotes,
            bool convert, string trueValue, string falseValue, LargeDictionary<string, string> functionNames)
        {
            Formula = formula;
            // When not converting, the formula is read with the target literals, which are also
            // the ones written, so separators pass through unchanged; a null literal set falls
            // back to a new FunctionLiterals.
            Source = (convert ? sourceLiterals : targetLiterals) ?? new FunctionLiterals();
            Target = targetLiterals ?? new FunctionLiterals();
            KeepQuotes = keepQuotes;
            Convert = convert;
            // Caller-supplied boolean names are used only when converting; a null or empty name,
            // or no conversion, means TRUE and FALSE as written.
            TrueValue = convert && !string.IsNullOrEmpty(trueValue) ? trueValue : "TRUE";
            FalseValue = convert && !string.IsNullOrEmpty(falseValue) ? falseValue : "FALSE";
            // A null map turns off name translation at '('.
            FunctionNames = convert ? functionNames : null;
            // Null, empty or text without a leading "=" leaves the list empty and throws nothing;
            // Classify needs the complete list from Tokenize, so the order of the two calls
            // matters.
            if (!string.IsNullOrEmpty(formula) && formula[0] == '=')
            {
                Tokenize();
                Classify();
            }
        }

        public static FunctionTokenizer GetTokenizer(string formula)
        {
            return new FunctionTokenizer(formula);
        }

        public string Formula { get; }

        public int Count => myTokens.Count;

        public FunctionToken this[int index] => myTokens[index];

        private FunctionLiterals Source { get; }

        private FunctionLiterals Target { get; }

        private bool KeepQuotes { get; }

        private bool Convert { get; }

        private string TrueValue { get; }

        private string FalseValue { get; }

        private LargeDictionary<string, string> FunctionNames { get; }

        public IEnumerator<FunctionToken> GetEnumerator() => myTokens.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // First pass: splits the text and pairs every opening token with its closing one.
        private void Tokenize()
        {
            // Each Function or Subexpression Start token is pushed here and popped by its closing
            // ')' or brace; an array pushes ARRAY then ARRAYROW, so the top is ARRAYROW while
            // inside array braces.
            var stack = new Stack<FunctionToken>();
            var value = new StringBuilder();
            // At most one mode is active at a time, since each is entered only from the ordinary
            // branch; while one is set, characters go to value instead of being matched as
            // separators or operators.
            bool inString = false, inPath = false, inError = false;
            // Nesting depth of square brackets; 0 means outside them.
            int rangeDepth = 0;
            // Starts at 1 to skip the leading "=".
            int i = 1;

            // Emits pending characters as an operand whose subtype Classify fills in; the position
            // passed is the index where the operand text ended.
            void Flush(int position)
            {
                if (value.Length > 0)
                {
                    Add(value.ToString(), FunctionTokenType.Operand, FunctionTokenSubtype.Nothing, position);
                    value.Clear();
                }
            }

            // Row and column separators are recognised only when the innermost open construct is
            // an array row; elsewhere the same characters fall through to the list separator or to
            // operand text.
            bool InArrayRow() => stack.Count > 0 && stack.Peek().Value == ArrayRowName;

            while (i < Formula.Length)
            {
                char c = Formula[i];
                if (inString)
                {
                    // A doubled quote inside text is one literal quote: "a""b" yields a"b, or a""b
                    // with KeepQuotes.
                    if (c == '"' && i + 1 < Formula.Length && Formula[i + 1] == '"')
                    {
                        value.Append(KeepQuotes ? "\"\"" : "\"");
                        i += 2;
                        continue;
                    }
                    if (c == '"')
                    {
                        inString = false;
                        if (KeepQuotes)
                        {
                            value.Append(c);
                        }
                        // The pre-increment moves past the closing quote; an empty "" still yields
                        // an empty Text operand.
                        Add(value.ToString(), FunctionTokenType.Operand, FunctionTokenSubtype.Text, ++i);
                        value.Clear();
                        continue;
                    }
                    value.Append(c);
                    i++;
                    continue;
                }

                if (inPath)
                {
                    // Quoted sheet names keep their quotes; '' inside the name stays doubled.
                    value.Append(c);
                    // A doubled apostrophe is copied as two and does not end the name, so
                    // 'It''s'!A1 stays one piece; after the closing apostrophe the reference keeps
                    // accumulating until a separator flushes it.
                    if (c == '\'' && i + 1 < Formula.Length && Formula[i + 1] == '\'')
                    {
                        value.Append('\'');
                        i++;
                    }
                    else if (c == '\'')
                    {
                        inPath = false;
                    }
                    i++;
                    continue;
                }

                if (rangeDepth > 0)
                {
                    // Brackets (structured references, external workbooks) are kept whole,
                    // separators included.
                    value.Append(c);
                    // Nested brackets are counted: Table1[[#Headers],[Col]] goes through depths
                    // 1,2,1,2,1,0 and stays one operand, commas and '#' included.
                    rangeDepth += c == '[' ? 1 : c == ']' ? -1 : 0;
                    i++;
                    continue;
                }

                if (inError)
                {
                    // The terminator is not consumed: the loop continues without advancing, so the
                    // separator, ')', whitespace or brace is handled on the next turn.
                    if (IsAt(i, Source.ListSeparatorLocal) || c == ')' || char.IsWhiteSpace(c) || IsAt(i, Source.RightBraceLocal))
                    {
                        inError = false;
                        Add(value.ToString(), FunctionTokenType.Operand, FunctionTokenSubtype.Error, i);
                        value.Clear();
                        continue;
                    }
                    value.Append(c);
                    i++;
                    // After appending, the literal ends at '!' or '?' or once the text equals an
                    // entry of ExcelErrorValues, so #REF! stops at '!' and the next character is
                    // read normally.
                    if (c == '!' || c == '?' || InternationalExcelFunctionInfo.ExcelErrorValues.Contains(value.ToString()))
                    {
                        inError = false;
                        Add(value.ToString(), FunctionTokenType.Operand, FunctionTokenSubtype.Error, i);
                        value.Clear();
                    }
                    continue;
                }

                // An exponent sign belongs to the number, as in 1E+5.
                if ((c == '+' || c == '-') && value.Length > 1 && char.ToUpperInvariant(value[value.Length - 1]) == 'E'
                    && value.ToString(0, value.Length - 1).All(ch => char.IsDigit(ch) || ch == '.' || ch == ','))
                {
                    // The text before the E must be non-empty and hold only digits, '.' or ',', so
                    // 1.5E-3 stays one operand while A1E followed by '+' still splits.
                    value.Append(c);
                    i++;
                    continue;
                }

                // Only a quote flushes first; an apostrophe or '[' joins pending characters, so
                // Table1[Col] or a sheet prefix stays in one operand.
                if (c == '"')
                {
                    Flush(i);
                    inString = true;
                    if (KeepQuotes)
                    {
                        value.Append(c);
                    }
                    i++;
                }
                else if (c == '\'')
                {
                    inPath = true;
                    value.Append(c);
                    i++;
                }
                else if (c == '[')
                {
                    rangeDepth = 1;
                    value.Append(c);
                    i++;
                }
                else if (c == '#' && value.Length == 0)
                {
                    // '#' opens an error literal only at the start of an operand; after other
                    // characters, as in A1#, it is ordinary operand text.
                    inError = true;
                    value.Append(c);
                    i++;
                }
                else if (IsAt(i, Source.LeftBraceLocal))
                {
                    Flush(i);
                    i += Source.LeftBraceLocal.Length;
                    // Both tokens get the position just past the brace; ARRAY is pushed first so
                    // ARRAYROW is on top for the separator checks.
                    stack.Push(Add(ArrayName, FunctionTokenType.Function, FunctionTokenSubtype.Start, i));
                    stack.Push(Add(ArrayRowName, FunctionTokenType.Function, FunctionTokenSubtype.Start, i));
                }
                else if (InArrayRow() && IsAt(i, Source.RowSeparatorLocal))
                {
                    Flush(i);
                    i += Source.RowSeparatorLocal.Length;
                    // With ';' as row and ',' as column separator, {1,2;3,4} gives ARRAY,
                    // ARRAYROW, 1, ',', 2, Stop, ';', ARRAYROW, 3, ',', 4, Stop, Stop.
                    Close(stack, ArrayRowName, i);
                    Add(Convert ? Target.RowSeparatorLocal : Source.RowSeparatorLocal, FunctionTokenType.Argument, FunctionTokenSubtype.Nothing, i);
                    stack.Push(Add(ArrayRowName, FunctionTokenType.Function, FunctionTokenSubtype.Start, i));
                }
                else if (InArrayRow() && IsAt(i, Source.ColumnSeparatorLocal))
                {
                    // Checked before the list separator, so inside an array row the column
                    // separator wins even when both literals are the same.
                    Flush(i);
                    i += Source.ColumnSeparatorLocal.Length;
                    Add(Convert ? Target.ColumnSeparatorLocal : Source.ColumnSeparatorLocal, FunctionTokenType.Argument, FunctionTokenSubtype.Nothing, i);
                }
                else if (IsAt(i, Source.RightBraceLocal))
                {
                    Flush(i);
                    i += Source.RightBraceLocal.Length;
                    // Row closes before array; a brace with no open array row, or with a function
                    // still open inside it, throws from Close.
                    Close(stack, ArrayRowName, i);
                    Close(stack, ArrayName, i);
                }
                else if (IsAt(i, Source.ListSeparatorLocal))
                {
                    Flush(i);
                    i += Source.ListSeparatorLocal.Length;
                    string separator = Convert ? Target.ListSeparatorLocal : Source.ListSeparatorLocal;
                    // Inside a function call the separator splits arguments; anywhere else,
                    // including inside a plain parenthesised subexpression such as =(A1,B1), it is
                    // the union operator.
                    if (stack.Count > 0 && stack.Peek().Type == FunctionTokenType.Function)
                    {
                        Add(separator, FunctionTokenType.Argument, FunctionTokenSubtype.Nothing, i);
                    }
                    else
                    {
                        Add(separator, FunctionTokenType.OperatorInfix, FunctionTokenSubtype.Union, i);
                    }
                }
                else if (char.IsWhiteSpace(c))
                {
                    Flush(i);
                    // A run of whitespace becomes one " " token positioned after the run; Classify
                    // later decides whether it is an intersection.
                    while (i < Formula.Length && char.IsWhiteSpace(Formula[i]))
                    {
                        i++;
                    }
                    Add(" ", FunctionTokenType.Whitespace, FunctionTokenSubtype.Nothing, i);
                }
                else if (i + 1 < Formula.Length && (Formula.Substring(i, 2) == ">=" || Formula.Substring(i, 2) == "<=" || Formula.Substring(i, 2) == "<>"))
                {
                    Flush(i);
                    // Two-character comparisons are matched before single characters, so ">=" is
                    // one Logical token rather than ">" then "=".
                    Add(Formula.Substring(i, 2), FunctionTokenType.OperatorInfix, FunctionTokenSubtype.Logical, i += 2);
                }
                else if ("+-*/^&=><".IndexOf(c) >= 0)
                {
                    Flush(i);
                    // '&' is Concatenation, '=', '>' and '<' are Logical, the rest Math; a '+' or
                    // '-' may still become a prefix operator in Classify.
                    var subtype = c == '&' ? FunctionTokenSubtype.Concatenation : "=><".IndexOf(c) >= 0 ? FunctionTokenSubtype.Logical : FunctionTokenSubtype.Math;
                    Add(c.ToString(), FunctionTokenType.OperatorInfix, subtype, ++i);
                }
                else if (c == '%')
                {
                    Flush(i);
                    Add("%", FunctionTokenType.OperatorPostfix, FunctionTokenSubtype.Nothing, ++i);
                }
                else if (c == '(')
                {
                    // Pending characters before '(' are the function name and are not flushed as
                    // an operand; with none, the parenthesis opens a subexpression.
                    if (value.Length > 0)
                    {
                        string name = value.ToString();
                        value.Clear();
                        if (FunctionNames != null && FunctionNames.TryGetValue(name, out string invariantName))
                        {
                            // When converting, a source-language name found in the map is replaced
                            // by its invariant name; names not in the map are kept as written.
                            name = invariantName;
                        }
                        stack.Push(Add(name, FunctionTokenType.Function, FunctionTokenSubtype.Start, i));
                    }
                    else
                    {
                        stack.Push(Add(string.Empty, FunctionTokenType.Subexpression, FunctionTokenSubtype.Start, i));
                    }
                    i++;
                }
                else if (c == ')')
                {
                    Flush(i);
                    // A ')' with nothing open, or while an array row is open, is unmatched; the
                    // message gives the zero-based index of the ')' in the formula.
                    if (stack.Count == 0 || stack.Peek().Value == ArrayRowName)
                    {
                        throw new ArgumentException(string.Format("The formula has an unmatched ')' at position {0}.", i));
                    }
                    var start = stack.Pop();
                    // The Stop token copies the Type of its Start, so a subexpression closes with
                    // a Subexpression Stop and a function with a Function Stop.
                    Add(string.Empty, start.Type, FunctionTokenSubtype.Stop, ++i);
                }
                else
                {
                    value.Append(c);
                    i++;
                }
            }

            // An open quote, sheet name or bracket throws, while an unfinished error literal at
            // the end is still emitted as an Error operand.
            if (inString || inPath || rangeDepth > 0)
            {
                throw new ArgumentException("The formula has an unterminated string, sheet name or bracket.");
            }
            if (inError)
            {
                Add(value.ToString(), FunctionTokenType.Operand, FunctionTokenSubtype.Error, i);
                value.Clear();
            }
            // Emits the last operand, such as the B1 of =A1+B1, which no separator follows.
            Flush(i);
        }

        // Second pass: whitespace between two operands is the intersection operator, other
        // whitespace is dropped; signs become prefix operators; operands get their subtype.
        private void Classify()
        {
            // RemoveAt shifts the list, so the index is decremented to read the same slot again.
            for (int index = 0; index < myTokens.Count; index++)
            {
                var token = myTokens[index];
                var previous = index > 0 ? myTokens[index - 1] : null;
                if (token.Type == FunctionTokenType.Whitespace)
                {
                    var next = index + 1 < myTokens.Count ? myTokens[index + 1] : null;
                    // Whitespace is an intersection only between something that ends an operand
                    // and an operand or Start token, as in =A1:B5 C3:D7; whitespace after "(" or
                    // around "+" is dropped.
                    if (EndsOperand(previous) && next != null &&
                        (next.Type == FunctionTokenType.Operand || next.Subtype == FunctionTokenSubtype.Start))
                    {
                        token.Type = FunctionTokenType.OperatorInfix;
                        token.Subtype = FunctionTokenSubtype.Intersection;
                    }
                    else
                    {
                        myTokens.RemoveAt(index--);
                    }
                }
                else if (token.Type == FunctionTokenType.OperatorInfix && (token.Value == "-" || token.Value == "+") &&
                         !EndsOperand(previous))
                {
                    // A sign with nothing operand-like before it is prefix: in =-A1 and =2*-3 the
                    // minus is prefix, in =(1)-2 it is infix because a Stop precedes it.
                    token.Type = FunctionTokenType.OperatorPrefix;
                }
                else if (token.Type == FunctionTokenType.Operand && token.Subtype == FunctionTokenSubtype.Nothing)
                {
                    // Text and Error operands already have a subtype, so only plain operands are
                    // classified here.
                    ClassifyOperand(token);
                }
            }
        }

        private void ClassifyOperand(FunctionToken token)
        {
            // Booleans are tested before numbers and ranges; when converting, a localized boolean
            // is rewritten as TRUE or FALSE.
            if (token.Value.IsEquivalentTo(TrueValue) || token.Value.IsEquivalentTo(FalseValue))
            {
                token.Subtype = FunctionTokenSubtype.Logical;
                if (Convert)
                {
                    token.Value = token.Value.IsEquivalentTo(TrueValue) ? "TRUE" : "FALSE";
                }
            }
            else if (double.TryParse(token.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
            {
                // NumberStyles.Float accepts signs, '.' and exponents but not thousands
                // separators, so 1.5E3 is a Number here and 1,5 is not.
                token.Subtype = FunctionTokenSubtype.Number;
            }
            else if (Convert && double.TryParse(token.Value, NumberStyles.Float, CultureInfo.CurrentCulture, out _))
            {
                // A local number such as 1,5 is written with the invariant decimal point.
                token.Subtype = FunctionTokenSubtype.Number;
                // With a current-culture decimal separator of ',', the operand 1,5 fails the
                // invariant parse, succeeds here and becomes 1.5.
                token.Value = token.Value.Replace(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator, ".");
            }
            else
            {
                // Anything else, such as A1, Sheet1!A1:B2 or a defined name, is labelled Range.
                token.Subtype = FunctionTokenSubtype.Range;
            }
        }

        private static bool EndsOperand(FunctionToken token)
        {
            // These token kinds end a value, so whitespace after them can be an intersection and a
            // sign after them is binary.
            return token != null && (token.Type == FunctionTokenType.Operand ||
                                     token.Subtype == FunctionTokenSubtype.Stop ||
                                     token.Type == FunctionTokenType.OperatorPostfix);
        }

        private bool IsAt(int index, string literal)
        {
            // Ordinal, case-sensitive match of a possibly multi-character literal at index; a null
            // or empty literal never matches, so an unset separator is not recognised.
            return !string.IsNullOrEmpty(literal) && string.CompareOrdinal(Formula, index, literal, 0, literal.Length) == 0;
        }

        private FunctionToken Add(string value, FunctionTokenType type, FunctionTokenSubtype subtype, int position)
        {
            // Returns the token so callers can push Start tokens onto the nesting stack.
            var token = new FunctionToken(value, type, subtype, position);
            myTokens.Add(token);
            return token;
        }

        private void Close(Stack<FunctionToken> stack, string name, int position)
        {
            // The top must be the named array token; any other open construct, or none, means the
            // braces do not match the nesting.
            if (stack.Count == 0 || stack.Peek().Value != name)
            {
                throw new ArgumentException(string.Format("The formula has an unmatched array brace at position {0}.", position));
            }
            stack.Pop();
            // An array stop is a Function Stop token with an empty value, like a function's
            // closing parenthesis.
            Add(string.Empty, FunctionTokenType.Function, FunctionTokenSubtype.Stop, position);
        }
    }
}
