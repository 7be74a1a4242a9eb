/*
 * Represents a set of cells as a list of rectangular regions, each held as a start and end CellKey
 * pair. TryParse turns an address into a one-region collection, Add appends another collection's
 * regions, Clone copies the region list, and GetKeys expands every region into single keys. The
 * region list is created on first access.
 */
using System;
using System.Collections.Generic;
using GartaDex;
using Telrirex.Data;
using Telrirex.Functions;

namespace Telrirex.BatchExecution
{
    /// <summary>
    /// Manages a collection or region of cells.
    /// </summary>
    internal class CellKeyCollection
    {
        #region Member variables

        private List<Tuple<CellKey, CellKey>> myRegions;

        #endregion // Member variables


        #region Public variables

        /// <summary>
        /// Returns a new instance on every access, so adding to it never affects another caller.
        /// </summary>
        public static CellKeyCollection Empty { get { return new CellKeyCollection(); } }

        #endregion // Public variables


        #region Properties

        private List<Tuple<CellKey, CellKey>> Regions => myRegions ?? (myRegions = new List<Tuple<CellKey, CellKey>>());

        #endregion // Properties


        #region Constructors

        private CellKeyCollection()
        {

        }

        private CellKeyCollection(CellKey start, CellKey end)
        {
            Regions.Add(new Tuple<CellKey, CellKey>(start, end));
        }

        private CellKeyCollection(CellKeyCollection toClone)
        {
            foreach (var region in toClone.Regions)
                Regions.Add(new Tuple<CellKey, CellKey>(region.Item1, region.Item2));
        }

        #endregion // Constructors


        #region Public methods

        public static bool TryParse(string address, string defaultSheetName, out CellKeyCollection collection)
        {
            collection = null;
            if (string.IsNullOrEmpty(address))
                return false;

            if (!ExcelReference.ParseString(address, out string sheetName, out Location location, out AddressMode mode))
                return false;
            if (string.IsNullOrEmpty(sheetName))
                sheetName = defaultSheetName ?? string.Empty;
            if (string.IsNullOrEmpty(sheetName))
                return false;
            // Y is taken as the row and X as the column. CellKey.Create throws rather than
            // returning false when either lies outside the worksheet limits.
            CellKey start = CellKey.Create(sheetName, location.Start.Y, location.Start.X);
            CellKey end = CellKey.Create(sheetName, location.End.Y, location.End.X);
            collection = new CellKeyCollection(start, end);
            return true;
        }

        public void Add(CellKeyCollection collection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            Regions.AddRange(collection.Regions);
        }

        public IEnumerable<CellKey> GetKeys()
        {
            foreach (var region in Regions)
            {
                // Cells are yielded row by row on the start key's sheet. A region from R1C1 to
                // R2C3 yields six keys, (1,1), (1,2), (1,3), (2,1), (2,2), (2,3), and a region
                // whose end lies above or left of its start yields none.
                for (int referenceRow = region.Item1.Row; referenceRow <= region.Item2.Row; referenceRow++)
                {
                    for (int referenceColumn = region.Item1.Column; referenceColumn <= region.Item2.Column; referenceColumn++)
                        yield return CellKey.Create(region.Item1.SheetName, referenceRow, referenceColumn);
                }
            }
        }

        public CellKeyCollection Clone()
        {
            return new CellKeyCollection(this);
        }

        #endregion // Public methods
    }
}
