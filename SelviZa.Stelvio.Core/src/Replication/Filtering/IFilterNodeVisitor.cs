namespace SelviZa.Stelvio.Core.Replication.Filtering
{
    /// <summary>
    ///     A visitor for building filters. At the end of the visit process, the final result is returned as T.
    /// </summary>
    /// <typeparam name="T">The return type</typeparam>
    public interface IFilterNodeVisitor<out T>
    {
        /// <summary>
        ///     The last action to take when traversing the filter tree.
        /// </summary>
        /// <param name="node">The node to visit.</param>
        T Accept(FilterNodeBase node);

        /// <summary>
        ///     Visits a logical node of the filter tree.
        /// </summary>
        /// <param name="node">The node to visit.</param>
        T Visit(LogicalNode node);

        /// <summary>
        /// The overload is chosen by the node's static type. A node held as FilterNodeBase goes
        /// through Accept.
        /// </summary>
        T Visit(ComparisonNode node);

        T Visit(FieldNode node);

        T Visit(ValueNode node);
    }
}
