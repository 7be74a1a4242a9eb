/*
 * Evaluates a designer query's calculated-field formula for one record by looking up the worksheet
 * registered for that formula text in the current thread's ExecutionContext and calculating it
 * there. The record key is pushed onto the context's RecordStack for the whole calculation and
 * popped in a finally block, so nested or failing evaluations leave the stack balanced. Excel
 * error results become thrown ExcelErrorValueExceptions after LastResult is cleared.
 */
using System;
using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;
using OfficeOpenXml.FormulaParsing.Exceptions;
using Telrirex.DynamicWebServices;
using PririNor.EPPlus;


namespace PririNor
{
    internal static class CalcFormulaHandler
    {
        /// <summary>
        /// Evaluates the CalcFormula field in a designer query
        /// </summary>
        /// <returns>The value computed by the CalcFormula (Can be a double, int or string).</returns>
        public static object EvaluateCalcFormula(string calcFormula, Telrirex.Data.Shared.RecordKey key)
        {
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            if (string.IsNullOrEmpty(calcFormula))
                throw new ArgumentNullException(nameof(calcFormula));

            object result = null;

            ExecutionContext context = ExecutionContext.Instance;

            // The raw formula text is the dictionary key. A missing context, a missing sheet
            // dictionary or an unregistered formula all fall through to the
            // InvalidOperationException branch.
            if (context?.CalcFormulaSheets?.TryGetValue(calcFormula, out ExcelWorksheet targetSheet) == true)
            {
                ExecutionContext.Instance.RecordStack.Push(key);
                try
                {
                    // Conversion happens only after the lookup, so CalcFormulaSheets must be keyed
                    // by the formula exactly as the data source passes it, not by its invariant
                    // form.
                    calcFormula = ExecutionContext.Instance.ConvertToInvariant(calcFormula);

                    result = targetSheet == null ? null : targetSheet.CalculateUtil(calcFormula, new ExcelCalculationOption { AllowCirculareReferences = true }, -1, -1);

                    // An error can come back as an ExcelErrorValueException object or as an
                    // ExcelErrorValue. Both end as a thrown ExcelErrorValueException.
                    if (result is ExcelErrorValueException excelErrorValueException)
                    {
                        ExecutionContext.Instance.LastResult = null;
                        throw excelErrorValueException;
                    }
                    else if (result is ExcelErrorValue)
                    {
                        ExecutionContext.Instance.LastResult = null;
                        throw new ExcelErrorValueException(((ExcelErrorValue)result).Type);
                    }
                }
                finally
                {
                    ExecutionContext.Instance.RecordStack.Pop();
                }
            }
            else
                throw new System.InvalidOperationException("An attempt was made by the data source to access an unknown worksheet.");
            return result;
        }
    }
}
