/*
 * Implements NUMBERVALUE: the first argument is the text, and optional second and third arguments
 * give the decimal and group separators, of which only the first character is used. A nested
 * converter fills in missing separators from the current culture, strips trailing percent signs,
 * removes whitespace and group separators while validating the rest, then rewrites the decimal
 * separator as a period, parses an invariant double and divides by 100 for each percent sign. Any
 * failed step yields a value error.
 */
using OfficeOpenXml.FormulaParsing.Excel.Functions;
using OfficeOpenXml.FormulaParsing.ExpressionGraph;
using System.Collections.Generic;
using System.Linq;
using OfficeOpenXml.FormulaParsing.ExcelUtilities;
using OfficeOpenXml.FormulaParsing;
using System;
using System.Globalization;

namespace PririNor.Functions.ExcelFunctions
{
    /// <summary>
    /// Converts text to a number in a syntax-agnostic way.
    /// </summary>
    internal class NumberValueFunction : ExcelFunction
    {
        public const string Name = "NUMBERVALUE";

        public override int ArgumentMinLength => 1;

        public override CompileResult Execute(IList<FunctionArgument> arguments, ParsingContext context)
        {
            using (LogBuilder.BeginMethod(LogLevel.All, nameof(NumberValueFunction), nameof(Execute)))
            {
                var argCount = arguments.Count();

                // A lone null argument and more than three arguments are both rejected before any
                // parsing.
                if ((argCount == 1 && arguments.ElementAt(0).Value == null) || argCount > 3)
                {
                    return new CompileResult(OfficeOpenXml.eErrorType.Value);
                }

                var text = ArgToString(arguments, 0);
                string decimalSeparator = null;
                string groupSeparator = null;

                // An empty separator argument is a value error, while a longer one such as ",x"
                // acts as ",".
                if (argCount > 1 && !TryGetSeparator(arguments, 1, out decimalSeparator))
                {
                    return new CompileResult(OfficeOpenXml.eErrorType.Value);
                }

                if (argCount == 3 && !TryGetSeparator(arguments, 2, out groupSeparator))
                {
                    return new CompileResult(OfficeOpenXml.eErrorType.Value);
                }

                var converter = new NumberValueConverter(text, decimalSeparator, groupSeparator);

                if (converter.TryConvertValue(out object result))
                {
                    return GetResultByObject(result);
                }

                return new CompileResult(OfficeOpenXml.eErrorType.Value);
            }
        }

        private bool TryGetSeparator(IList<FunctionArgument> arguments, int index, out string separator)
        {
            separator = null;
            var passedArg = ArgToString(arguments, index);
            if (string.IsNullOrEmpty(passedArg))
            {
                return false;
            }

            separator = passedArg[0].ToString();

            return true;
        }

        /// <summary>
        /// Converts a string representation of a number to a double using the supplied separators.
        /// </summary>
        private class NumberValueConverter
        {
            private string Text { get; set; }
            private string DecimalSeparator { get; set; }
            private string GroupSeparator { get; set; }
            private int AffixedPercentageSigns { get; set; }

            private string LocaleDecimalSeparator => CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
            private string LocaleGroupSeparator => CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator;

            public NumberValueConverter(string text, string decimalSeparator = null, string groupSeparator = null)
            {
                Text = text;

                DecimalSeparator = decimalSeparator == null ? LocaleDecimalSeparator : decimalSeparator[0].ToString();
                GroupSeparator = groupSeparator == null ? LocaleGroupSeparator : groupSeparator[0].ToString();
            }

            public bool TryConvertValue(out object result)
            {
                result = null;

                // Only one-character separators are supported; a culture separator of any other
                // length makes the conversion fail here.
                if (DecimalSeparator?.Length != 1 || GroupSeparator?.Length != 1)
                {
                    return false;
                }

                // Validation has to run first because it strips percent signs, whitespace and
                // group separators from Text before the parse.
                if (TryValidateText() && TryConvertToNumber(out result))
                {
                    return true;
                }

                return false;
            }

            private bool TryValidateText()
            {
                RemoveAffixedPercentageSigns();

                var affixedDecimalSeperators = 0;

                for (int i = 0; i < Text.Length; i++)
                {
                    var character = Text[i];
                    var characterStr = character.ToString();

                    if (!char.IsNumber(character))
                    {
                        if (char.IsWhiteSpace(character))
                        {
                            // Stepping i back after Remove makes the loop examine the character
                            // that shifted into this position.
                            Text = Text.Remove(i, 1);
                            i--;
                            continue;
                        }

                        // The decimal check comes before the group check, so if both separators
                        // are the same character it is always treated as decimal.
                        if (characterStr == DecimalSeparator)
                        {
                            affixedDecimalSeperators++;
                            continue;
                        }

                        if (characterStr == GroupSeparator)
                        {
                            // A group separator after a decimal separator fails: with "," as
                            // decimal and "." as group, "1.234,5" becomes "1234,5" but "1,234.5"
                            // is rejected.
                            if (affixedDecimalSeperators > 0)
                            {
                                return false;
                            }

                            Text = Text.Remove(i, 1);
                            i--;
                            continue;
                        }

                        // A leading minus sign marks a negative number and is left for the parse.
                        if (character == '-' && i == 0)
                        {
                            continue;
                        }

                        return false;
                    }
                }

                // Two or more decimal separators, as in "1.2.3" with "." as decimal, fail.
                return affixedDecimalSeperators <= 1;
            }

            /// <summary>
            /// Removes percent signs from the end only, one at a time: "50%%" becomes "50" with a
            /// count of 2 and later yields 50 / 100 / 100 = 0.005, while "50% " keeps its sign and
            /// fails validation.
            /// </summary>
            private void RemoveAffixedPercentageSigns()
            {
                var i = Text.Length - 1;

                while (Text.Length > 0)
                {
                    if (Text[i] != '%')
                    {
                        break;
                    }

                    AffixedPercentageSigns++;
                    Text = Text.Remove(i, 1);
                    i--;
                }
            }

            private bool TryConvertToNumber(out object result)
            {
                // Text left empty, as from "", "%" or only spaces, converts to 0.
                if (string.IsNullOrEmpty(Text))
                {
                    result = 0.0d;
                    return true;
                }

                Text = Text.Replace(DecimalSeparator, NumberFormatInfo.InvariantInfo.NumberDecimalSeparator);

                var parseResult = double.TryParse(Text, NumberStyles.Float, CultureInfo.InvariantCulture, out double resultDouble);
                // The scaled value is stored even when parsing fails; the returned flag is what
                // callers check.
                result = CalculatePercentageSigns(resultDouble);

                return parseResult;
            }

            private double CalculatePercentageSigns(double value)
            {
                for (int i = 0; i < AffixedPercentageSigns; i++)
                {
                    value /= 100;
                }

                return value;
            }
        }
    }
}
