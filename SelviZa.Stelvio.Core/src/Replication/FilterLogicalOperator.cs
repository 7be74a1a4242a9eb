namespace SelviZa.Stelvio.Core.Replication
{
    /// <summary>
    /// How filter fields are joined.
    /// </summary>
    public enum FilterLogicalOperator
    {
        /// <summary>
        /// The logical operator should be ignored.
        /// </summary>
        None,

        /// <summary>
        /// Combine the filter field 
        /// </summary>
        And
    }
}
