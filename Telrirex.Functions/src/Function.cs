/*
 * Decides whether a formula function call has an acceptable number of arguments. At construction
 * the name is looked up in the supported Excel function table, and the matching row is kept; that
 * row's columns 2 and 3 hold the minimum and maximum argument counts. IsArgumentCountValid first
 * parses each non-empty string argument as a nested formula and requires every function found
 * there to be valid too. It then applies either the Telrirex rule of 2 to 255 arguments or the
 * Excel table rule.
 */
using GartaDex;
using System;
using System.Linq;

namespace Telrirex.Functions
{
    // ReSharper disable once InconsistentNaming
    internal class Function
    {
        /// <summary>
        /// Null when the name is not in the table, which makes IsSupportedExcelFunction false.
        /// </summary>
        private readonly string[]? mySupportedExcelFunctionInfo;

        public string Name { get; set; }

        public object?[] Args { get; set; }

        private string[]? SupportedExcelFunctionInfo => mySupportedExcelFunctionInfo;

        public Function(string name, object?[] args)
        {
            Name = name;
            Args = args;
            mySupportedExcelFunctionInfo = SupportedExcelLookup();
        }

        public bool IsArgumentCountValid()
        {
            foreach (var arg in Args)
            {

                // This sits inside the loop, so for a zero-argument Excel function the first
                // argument alone decides the result: it is valid only if it is an empty string.
                if (MaxNumberOfArgumentsIsZero())
                {
                    // ReSharper disable once CanSimplifyStringEqualsWithEmpty
                    return arg is string && string.IsNullOrEmpty((string)arg);
                }

                if (arg is string listOfFunctionsInArgString && !string.IsNullOrEmpty(listOfFunctionsInArgString))
                {
                    // Adding "=" lets the argument text be parsed as a formula, and calling
                    // IsArgumentCountValid on each parsed function checks nested calls to any
                    // depth.
                    var functionsInArg = FunctionParser.ParseFormula("=" + listOfFunctionsInArgString);
                    if (functionsInArg.Any(f => !f.IsArgumentCountValid()))
                    {
                        return false;
                    }
                }
            }

            if (IsTelrirexFunction())
            {
                return Args.Length >= 2 && Args.Length <= 255;
            }

            return IsSupportedExcelFunction() && IsValidNumberOfArgumentsForSupportedExcelFunction(); 
        }

        private string?[]? SupportedExcelLookup()
        {
            for (var i = 0; i < InternationalExcelFunctionInfo.SupportedExcelFunctionInfo.GetLength(0); i++)
            {
                // Column 0 of the table holds the function name.
                if (InternationalExcelFunctionInfo.SupportedExcelFunctionInfo[i, 0].IsEquivalentTo(Name))
                {
                    return InternationalExcelFunctionInfo.SupportedExcelFunctionInfo.SliceRow(i).ToArray();
                }
            }

            return null;
        }

        private bool IsSupportedExcelFunction()
        {
            return SupportedExcelFunctionInfo != null;
        }

        private bool IsTelrirexFunction()
        {
            // Enum.TryParse also accepts numeric strings, so a name made of digits counts as a
            // Telrirex function.
            return Enum.TryParse(Name, out TelrirexFunctionNames _);
        }

        private bool IsValidNumberOfArgumentsForSupportedExcelFunction()
        {
            var minNumberOfArgs = int.Parse(SupportedExcelFunctionInfo![2]);
            var maxNumberOfArgs = int.Parse(SupportedExcelFunctionInfo![3]);

            var numberOfNonNullOrEmptyStringArgs = NumberOfNonNullOrEmptyStringArgs();
            // With no non-empty string arguments, only a minimum of 0 passes. Otherwise
            // Args.Length counts every argument, including empty ones. Example: with min 1 and max
            // 3, {"", ""} fails, while {"A1", "B1"} passes.
            if (maxNumberOfArgs == 0)
            {
                return numberOfNonNullOrEmptyStringArgs == maxNumberOfArgs;
            }

            if (numberOfNonNullOrEmptyStringArgs == 0)
            {
                return numberOfNonNullOrEmptyStringArgs >= minNumberOfArgs;
            }

            return Args.Length >= minNumberOfArgs && Args.Length <= maxNumberOfArgs;
        }

        private int NumberOfNonNullOrEmptyStringArgs()
        {
            var i = 0;
            foreach (var arg in Args)
            {
                if (arg is string s && !string.IsNullOrEmpty(s)) 
                {
                    ++i;
                }
            }

            return i;
        }

        private bool MaxNumberOfArgumentsIsZero()
        {
            return IsSupportedExcelFunction() && int.Parse(SupportedExcelFunctionInfo![3]) == 0;
        }
    }
}
