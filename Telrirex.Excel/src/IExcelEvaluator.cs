namespace Telrirex.Excel
{
    /// <summary>
    /// Evaluates a formula the way Excel would, in English or in the user's local syntax.
    /// </summary>
    internal interface IExcelEvaluator
    {
        object Evaluate(object formula);

        object Evaluate(object formula, bool local);
    }
}
