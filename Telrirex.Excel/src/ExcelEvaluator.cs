/*
 * Evaluates formulas through a delegate supplied at construction and turns the raw result into
 * plain .NET values. Evaluate skips null or empty formulas and wraps COM failures as BadFormula
 * evaluation exceptions. It turns an Excel Range into one value or a value list and releases the
 * COM object, and expands other arrays. It throws when what is left is an Excel error code. Static
 * helpers detect error values, render an error code as translated text, and render a 2-D array as
 * a literal with locale-specific braces and separators. Another helper decides whether a failed
 * evaluation calls for quoting the formula.
 */
using ExcelDna.Integration;
using Telrirex.Excel.Shared.Enums;
using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Telrirex.Excel
{
    internal class ExcelEvaluator : IExcelEvaluator
    {
        private EvaluateFormulaDelegate EvaluateFormula { get; }

        /// <summary>
        /// Compared case-insensitively; a formula equal to one of these words that fails with
        /// #VALUE makes ShouldQuoteOnEvaluationError return true.
        /// </summary>
        private static readonly HashSet<string> myExcelReservedKeywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "Rows",
            "Sum",
            "Lookup",
            "Columns",
            "Sheets",
            "Count",
            "Filter"
        };

        public ExcelEvaluator(EvaluateFormulaDelegate evaluateFormula)
        {
            EvaluateFormula = evaluateFormula ?? throw new ArgumentNullException(nameof(evaluateFormula));
        }

        /// <summary>
        /// Only a boxed int is checked against the enum, so a double with the same numeric value
        /// does not count as an error.
        /// </summary>
        public static bool IsError(object value)
        {
            return (value is int && Enum.IsDefined(typeof(ExcelErrorCodes), value))
                || value is ExcelError;
        }

        public static string ErrorToString(ExcelErrorCodes error)
        {
            // Codes not defined in the enum give an empty string instead of a translated
            // description.
            if (IsError((int)error))
            {
                return JetTags.Translate(EnumUtility.GetDescriptionFromValue(error));
            }

            return string.Empty;
        }

        public static string ArrayToString(object[,] array, bool quoteStrings)
        {
            return ArrayToString(array, quoteStrings, null);
        }

        /// <summary>
        /// Braces and separators come from literals, with defaults when it is null; for a 2x2 array
        /// of 1,2,3,4 the output is left brace, 1, column separator, 2, row separator, 3, column
        /// separator, 4, right brace.
        /// </summary>
        public static string ArrayToString(object[,] array, bool quoteStrings, FunctionLiterals literals)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }
            if (literals == null)
            {
                literals = new FunctionLiterals();
            }

            StringBuilder sb = new StringBuilder(literals.LeftBraceLocal);

            // Despite the names these hold upper bounds, not counts, so the loops are inclusive,
            // follow the array's own lower bounds (1-based Excel arrays work), and separators go
            // before every index but the last.
            int rowCount = array.GetUpperBound(0);
            int columnCount = array.GetUpperBound(1);
            for (int i = array.GetLowerBound(0); i <= rowCount; i++)
            {
                for (int j = array.GetLowerBound(1); j <= columnCount; j++)
                {
                    // Empty cells are written as 0.
                    if (array[i, j] == null)
                    {
                        sb.Append(0);
                    }
                    else
                    {
                        var value = array[i, j];
                        string text = value is DateTime d ? DateUtility.DateTimeToString(d) : Convert.ToString(value);
                        // Values that the IsNumeric extension rejects are quoted when quoteStrings
                        // is set; numbers stay bare.
                        if (quoteStrings && !array[i, j].IsNumeric())
                        {
                            text = text.Quote();
                        }
                        sb.Append(text);
                    }

                    if (j < columnCount)
                    {
                        sb.Append(literals.ColumnSeparatorLocal);
                    }
                }

                if (i < rowCount)
                {
                    sb.Append(literals.RowSeparatorLocal);
                }
            }

            sb.Append(literals.RightBraceLocal);
            return sb.ToString();
        }

        /// <summary>
        /// True for an unterminated string, or for #VALUE when the whole formula text is one of the
        /// reserved keywords; every other code gives false.
        /// </summary>
        public static bool ShouldQuoteOnEvaluationError(ExcelErrorCodes errorCode, string formula)
        {
            switch (errorCode)
            {
                case ExcelErrorCodes.Value:
                    {
                        if (myExcelReservedKeywords.Contains(formula))
                        {
                            return true;
                        }
                    }
                    break;
                case ExcelErrorCodes.UnterminatedString:
                    {
                        return true;
                    }
                default:
                    break;
            }

            return false;
        }

        public object Evaluate(object formula)
        {
            return Evaluate(formula, false);
        }

        public object Evaluate(object formula, bool local)
        {
            // formulae may be nulls since formulae are fields in high-volume structures
            // and nullable strings are used instead of empty ones for efficiency.
            if (IsNull(formula))
            {
                return null;
            }
            object result;
            // Only COM exceptions are wrapped, keeping the COM exception as inner; any other
            // exception from the delegate propagates unchanged.
            try
            {
                result = EvaluateFormula(formula, local);
            }
            catch (COMException e)
            {
                throw new ExcelEvaluationException(ExcelErrorCodes.BadFormula, e, formula.ToString());
            }

            if (result is Microsoft.Office.Interop.Excel.Range range)
            {
                TelrirexRange telrirexRange = new TelrirexRange(range);
                // A multi-cell range becomes its value list; a single cell gives element [1,1],
                // because ValueList is indexed from 1.
                result = telrirexRange.Count > 1 ? telrirexRange.ValueList : telrirexRange.ValueList[1, 1];
                // Released right after its values are read, since result no longer refers to the
                // range.
                Marshal.ReleaseComObject(range);
            }
            else
            {
                if (result is Array arr)
                {
                    result = arr.Expand(true, false);
                }
            }

            // Checked after unwrapping, so an int error code read from a single-cell range also
            // throws, with that code as ErrorCode.
            if (IsError(result))
            {
                throw new ExcelEvaluationException((ExcelErrorCodes)result, formula.ToString());
            }

            return result;
        }

        /// <summary>
        /// Empty strings count as null, so they return null without calling the delegate.
        /// </summary>
        private bool IsNull(object formula)
        {
            if (formula == null)
            {
                return true;
            }

            return formula is string s && string.IsNullOrEmpty(s);
        }
    }
}
