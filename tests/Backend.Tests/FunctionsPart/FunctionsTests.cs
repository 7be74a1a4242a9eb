/*
 * Covers the formula toolkit. FunctionParser splits a call into its name and arguments, or finds a
 * call inside a larger formula. FunctionBuilder writes a call back. FunctionTokenizer and
 * FunctionConverter tokenize a formula, rewrite it and convert local function names and separators
 * to the invariant form. The checks also cover argument-count validation for nested calls and
 * errors on unclosed or unbalanced parentheses.
 */
using System;
using System.Linq;
using GartaDex;
using Telrirex.Functions;
using Xunit;

namespace Backend.Tests.FunctionsPart
{
    public class FunctionsTests
    {
        [Fact]
        public void NL_formula_parses_into_its_function_and_builds_back()
        {
            const string formula = "=NL(\"Rows\",\"Customer\",\"Name\",\"Country\",\"US|CA\")";

            var function = FunctionParser.Parse(formula);

            Assert.Equal("NL", function.Name);
            // Parsed arguments keep their surrounding quotes.
            Assert.Equal(new object[] { "\"Rows\"", "\"Customer\"", "\"Name\"", "\"Country\"", "\"US|CA\"" }, function.Args);
            var builder = new FunctionBuilder(function.Name);
            foreach (string arg in function.Args)
            {
                // Each argument is unquoted because AddArgument quotes text again; skipping
                // Unquote would double the quotes.
                builder.AddArgument(arg.Unquote());
            }
            Assert.Equal(formula, builder.ToString());
        }

        [Fact]
        public void GL_call_is_located_in_a_larger_formula_with_its_nested_call_array_and_reference()
        {
            const string formula = "=1+GL(\"Balance\",\"1000..1999\",DATE(2024,1,31),{1,2;3,4},A1)*2";

            // end is exclusive: the substring from start to end is exactly the GL call, without
            // "=1+" or "*2".
            var function = FunctionParser.Parse(formula, out int start, out int end, JetFunction.FunctionNames);

            // The nested DATE call and the A1 reference stay single arguments.
            Assert.Equal("GL(\"Balance\",\"1000..1999\",DATE(2024,1,31),{1,2;3,4},A1)", formula.Substring(start, end - start));
            Assert.Equal("DATE(2024,1,31)", function.Args[2]);
            // An array constant becomes a 2D string array, with commas separating columns and
            // semicolons separating rows.
            Assert.Equal(new[,] { { "1", "2" }, { "3", "4" } }, (string[,])function.Args[3]);
            Assert.Equal("A1", function.Args[4]);
        }

        [Fact]
        public void Tokenizer_keeps_separators_inside_quotes_and_sheet_names_and_writes_the_formula_back()
        {
            const string formula = "=NF(\"a,\"\"b\"\")\", 'My, Sheet'!A1:B2,SUM(1,-2)%)";

            var tokens = new FunctionTokenizer(formula);

            // Doubled quotes are unescaped in the text token, and the comma inside the quoted
            // sheet name does not split the range. The two empty values stand where SUM and NF
            // close.
            Assert.Equal(new[] { "NF", "a,\"b\")", ",", "'My, Sheet'!A1:B2", ",", "SUM", "1", ",", "-", "2", "", "%", "" }, tokens.Select(t => t.Value));
            Assert.Equal((FunctionTokenType.Operand, FunctionTokenSubtype.Text), (tokens[1].Type, tokens[1].Subtype));
            Assert.Equal((FunctionTokenType.Operand, FunctionTokenSubtype.Range), (tokens[3].Type, tokens[3].Subtype));
            // Token 8 is the minus before 2, read as a prefix operator, not subtraction.
            Assert.Equal(FunctionTokenType.OperatorPrefix, tokens[8].Type);
            // Writing back drops the space after the comma that precedes the sheet name.
            Assert.Equal(formula.Replace(", '", ",'"), FunctionConverter.GetFormula(tokens, true));
        }

        [Fact]
        public void Local_formula_is_converted_to_the_invariant_form()
        {
            // German literals: ";" separates arguments and array rows, and "." separates array
            // columns.
            var german = new FunctionLiterals { ListSeparatorLocal = ";", ColumnSeparatorLocal = ".", RowSeparatorLocal = ";" };
            var converter = new FunctionConverter(true, german, 1031);

            // Function names and TRUE are translated, the list separator becomes ",", and the
            // array becomes {1,2;3,4}.
            Assert.Equal("=IF(TRUE,SUM(1,2),{1,2;3,4})", converter.Convert("=WENN(WAHR;SUMME(1;2);{1.2;3.4})"));
            // The semicolon inside the string literal stays as it is.
            Assert.Equal("=IF(A1=\"x;y\",1,0)", converter.Convert("=WENN(A1=\"x;y\";1;0)"));
        }

        [Fact]
        public void Argument_counts_are_checked_for_the_call_and_the_calls_nested_in_it()
        {
            Assert.True(FunctionParser.Parse("=NL(\"Rows\",\"Customer\",ROUND(A1,2))").IsArgumentCountValid());
            Assert.False(FunctionParser.Parse("=NL(\"Rows\")").IsArgumentCountValid());
            // The outer call has enough arguments, but the nested ROUND with one argument makes
            // the whole formula invalid.
            Assert.False(FunctionParser.Parse("=NL(\"Rows\",\"Customer\",ROUND(A1))").IsArgumentCountValid());
        }

        [Fact]
        public void Excel_calls_with_their_usual_argument_counts_are_valid()
        {
            // IF with two arguments, OR with two, REPLACE with four and SWITCH with three all
            // pass.
            Assert.True(FunctionParser.Parse("=NL(\"Rows\",\"Customer\",IF(A1,1),OR(A1,A2),REPLACE(A1,1,2,\"x\"),SWITCH(A1,1,2))").IsArgumentCountValid());
        }

        [Fact]
        public void Parenthesized_argument_stays_one_argument_with_its_parentheses()
        {
            // A parenthesized expression is one argument and keeps its parentheses.
            Assert.Equal(new object[] { "\"Rows\"", "\"Customer\"", "(1+2)*3" }, FunctionParser.Parse("=NL(\"Rows\",\"Customer\",(1+2)*3)").Args);
        }

        [Fact]
        public void Unclosed_or_unbalanced_formulas_are_rejected()
        {
            // A missing closing parenthesis throws ArgumentException from the parser.
            Assert.Throws<ArgumentException>(() => FunctionParser.Parse("=NL(\"Rows\",\"Customer\""));
            // An extra closing parenthesis throws BelroTiaException from the converter.
            Assert.Throws<BelroTiaException>(() => new FunctionConverter(true, new FunctionLiterals(), 1033).Convert("=SUM(1))"));
        }
    }
}
