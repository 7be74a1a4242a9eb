using Telrirex.Excel.Shared.Interfaces;
using GartaDex;

namespace Telrirex.Excel.Shared.Replication
{
    /// <summary>
    /// Base of the replicators: expands the sheet around the cell that holds the replicator formula.
    /// </summary>
    internal abstract class Replicator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Replicator"/> class.
        /// </summary>
        /// <param name="formulaCell">The range containing the replicator formula.</param>
        protected Replicator(IJetRange formulaCell)
        {
            Cell = formulaCell;
        }

        /// <summary>
        /// Gets the cell that holds the replicator.
        /// </summary>
        public IJetRange Cell { get; protected set; }

        /// <summary>
        /// Gets the worksheet of the replicator cell.
        /// </summary>
        public IJetWorksheet Worksheet => Cell.Parent;

        /// <summary>
        /// Gets the type of replicator.
        /// </summary>
        protected abstract ReplicatorTypes ReplicatorType { get; }

        /// <summary>
        /// Expands the replicator once per value.
        /// </summary>
        /// <param name="values">The values that should be used in the replication.</param>
        public virtual void Expand(object[] values)
        {
            ExpandReplicator(values);
        }

        /// <summary>
        /// Does the expansion for the given values.
        /// </summary>
        protected abstract void ExpandReplicator(object[] values);
    }
}
