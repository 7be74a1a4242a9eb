namespace Telrirex.Excel
{
    internal partial class ExcelApplication
    {
        /// <summary>
        /// Evaluates formulas with Excel.
        /// </summary>
        public ExcelEvaluator Evaluator => new ExcelEvaluator((formula, local) => Application.Evaluate(formula));
    }
}
