using GartaDex;
using Telrirex.Excel;
using Telrirex.Functions;

namespace Telrirex.Jfx
{
    internal static class ExcelApplicationExtensions
    {
        /// <summary>
        /// The invariant form of a formula written with the host's local separators and function
        /// names, as Formula (not FormulaLocal) expects it. Throws BelroTiaException when the formula
        /// can't be read.
        /// </summary>
        public static string ConvertFunction(this ExcelApplication application, string formula)
        {
            return new FunctionConverter(true, application?.FunctionLiterals ?? new FunctionLiterals(), null).Convert(formula);
        }
    }
}
