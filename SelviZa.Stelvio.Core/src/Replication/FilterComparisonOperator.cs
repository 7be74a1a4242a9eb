namespace SelviZa.Stelvio.Core.Replication
{
    /// <summary>
    /// How a filter field compares its value.
    /// </summary>
    public enum FilterComparisonOperator
    {
        /// <summary>
        /// The comparison operator should be ignored.
        /// </summary>
        None,

        /// <summary>
        /// Only pertainant to the first date time field specified.  Converted to (A >= 'yyyy-mm-dd').  The second date time field specified will be used to create an upper bounds date.
        /// </summary>
        LastNumberOfMonths,

        /// <summary>
        /// Greater than or equal to
        /// </summary>
        GreaterThanOrEqual,

        /// <summary>
        /// Equal to
        /// </summary>
        Equal
    }
}
