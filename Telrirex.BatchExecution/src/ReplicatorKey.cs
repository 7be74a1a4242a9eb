/*
 * Describes a replicator by its anchor row and column and the size of its region.
 * ReplicationJetFunctionToken treats rows Row through Row + Region - 1 as replicated. The key also
 * carries region formulas and a map of cell ranges keyed by position, and disposing the key
 * disposes every range in that map.
 */
using System;
using System.Collections.Generic;
using Telrirex.Excel.Shared.Interfaces;

namespace Telrirex.BatchExecution
{
    internal class ReplicatorKey : IDisposable
    {
        #region Properties

        public int Row { get; }

        public int Column { get; }

        public int Region { get; }

        public object[,] RegionFormulas { get; set; }

        public Dictionary<Tuple<int, int>, IJetRange> RegionCells { get; } = new Dictionary<Tuple<int, int>, IJetRange>();

        #endregion

        #region Constructors

        public ReplicatorKey(int row, int column, int region)
        {
            Row = row;
            Column = column;
            Region = region;
        }

        #endregion

        #region Methods

        public override string ToString()
        {
            return $"ReplicatorKey: R{Row}C{Column} Region:{Region}";
        }
        #endregion

        #region IDisposable implementation
        public void Dispose()
        {
            foreach (var range in RegionCells.Values)
            {
                range.Dispose();
            }
        }
        #endregion
    }
}
