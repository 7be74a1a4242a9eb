using GartaDex;

namespace Telrirex.Excel
{
    /// <summary>
    /// Expands a replicator cell of a worksheet once per value. Info holds the replicator's type
    /// and region (rows or columns per copy); the region is 1 until the caller sets it.
    /// </summary>
    internal abstract class Replicator
    {
        protected Replicator(TelrirexRange cell)
        {
            Cell = cell;
            Info = new ReplicatorInfo(ReplicatorType, 1);
        }

        public TelrirexRange Cell { get; protected set; }

        public ReplicatorInfo Info { get; set; }

        public TelrirexWorksheet Worksheet => (TelrirexWorksheet)Cell.Parent;

        protected abstract ReplicatorTypes ReplicatorType { get; }

        public virtual void Expand(object[] values)
        {
            ExpandReplicator(values);
        }

        protected abstract void ExpandReplicator(object[] values);
    }
}
