/*
 * Checks tokenized spreadsheet formulas, function by function. Each function-start token must name
 * either a supported spreadsheet function or a Telrirex function; anything else throws a
 * NimbusNotSupportedException. The same pass reports through an out flag whether any function from
 * the listed set appears, because such formulas are marked as unable to precede Telrirex
 * functions. The sequence overload ANDs the result for each token, so one listed function makes
 * the whole formula report false.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using OfficeOpenXml;
using OfficeOpenXml.FormulaParsing;

using Telrirex.Functions;
using GartaDex;
using GartaDex.Resources;

namespace PririNor.Conversion
{
	internal static class ExcelFormulaValidator
	{
		/// <summary>
		/// Names are matched without regard to case through the lookup table below, after any
		/// "_xlfn." prefix is removed.
		/// </summary>
		static readonly string[] FunctionsThatMayNotPrecedeTelrirexFunctionNames = new[] { "GETPIVOTDATA" };


		static System.Collections.Hashtable myFunctionsThatMayNotPrecedeTelrirexFunctionTokenValues;
		static System.Collections.Hashtable FunctionsThatMayNotPrecedeTelrirexFunctionTokenValues
		{
			get
			{				
				if (myFunctionsThatMayNotPrecedeTelrirexFunctionTokenValues is null)
				{
					myFunctionsThatMayNotPrecedeTelrirexFunctionTokenValues = new System.Collections.Hashtable(StringComparer.OrdinalIgnoreCase);
					FunctionsThatMayNotPrecedeTelrirexFunctionNames.ForEach(n => myFunctionsThatMayNotPrecedeTelrirexFunctionTokenValues.Add(n, n));
				}
				return myFunctionsThatMayNotPrecedeTelrirexFunctionTokenValues;
			}
		}

		public static void Validate(IEnumerable<FunctionToken> tokens, out bool canPrecedeTelrirexFunctions)
		{
			canPrecedeTelrirexFunctions = true;
			if (tokens is null)
				throw new ArgumentNullException(nameof(tokens));

			// An empty sequence leaves the flag true. The first unsupported function throws and
			// ends the loop.
			foreach (var token in tokens)
			{
				Validate(token, out var canTokenPrecedeTelrirexFunctions);
				canPrecedeTelrirexFunctions &= canTokenPrecedeTelrirexFunctions;
			}
		}
		public static void Validate(FunctionToken token, out bool canPrecedeTelrirexFunctions)
		{
			canPrecedeTelrirexFunctions = true;

			if (token is null)
				throw new ArgumentNullException(nameof(token));

			if (token.Type == FunctionTokenType.Function && token.Subtype == FunctionTokenSubtype.Start)
			{
				// Removing "_xlfn." means "_xlfn.GETPIVOTDATA" is looked up as "GETPIVOTDATA" in
				// both tables.
				var functionName = token.Value?.Replace("_xlfn.", string.Empty);
				canPrecedeTelrirexFunctions &= FunctionsThatMayNotPrecedeTelrirexFunctionTokenValues.Contains(functionName) == false;

				// Any function that is neither a supported spreadsheet function nor a Telrirex
				// function rejects the whole formula.
				if (InternationalExcelFunctionInfo.SupportedExcelFunctionTokenValues.Contains(functionName) == false 
					&& TelrirexFunction.IsJetFunction(functionName) == false)
				{
					throw new NimbusNotSupportedException(string.Format(StringResources.NimbusExcelFunctionNotSupportedMessage, functionName),
						NimbusNotSupportedException.ErrorCode.NimbusExcelFunctionNotSupported, functionName);
				}
			}
		}
	}
}
