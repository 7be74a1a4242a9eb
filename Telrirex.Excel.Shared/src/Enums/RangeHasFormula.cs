namespace Telrirex.Excel.Shared.Enums
{
    /// <summary>
    /// Determines if all, some, or no cells in a range have formulas
    /// </summary>
    internal enum RangeHasFormula
    {
        /// <summary>
        /// All cells in range have formulas
        /// </summary>
        True,

        /// <summary>
        /// No cells in range have formulas
        /// </summary>
        False,

        /// <summary>
        /// Some but not all cells have formulas.
        /// </summary>
        Mixed
    }
}
