/*
 * Describes a set of cells as a list of rectangular regions, each held as a start and an end
 * CellKey. TryParse turns one reference text into a single region, and Add appends another
 * collection's regions. GetKeys expands every region into single keys. Overlapping or repeated
 * regions are kept as they are, so GetKeys can return the same key more than once.
 */
using System;
using System.Collections.Generic;
using GartaDex;

namespace Telrirex.BatchExecution
{
    internal class CellKeyCollection
    {
        private List<Tuple<CellKey, CellKey>> myRegions;

        /// <summary>
        /// Returns a new instance on each access, so adding to one Empty result never affects
        /// another.
        /// </summary>
        public static CellKeyCollection Empty => new CellKeyCollection();

        private List<Tuple<CellKey, CellKey>> Regions => myRegions ?? (myRegions = new List<Tuple<CellKey, CellKey>>());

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
            {
                Regions.Add(new Tuple<CellKey, CellKey>(region.Item1, region.Item2));
            }
        }

        public static bool TryParse(string address, string defaultSheetName, out CellKeyCollection collection)
        {
            collection = null;

            if (string.IsNullOrEmpty(address))
            {
                return false;
            }

            if (!ExcelReference.ParseString(
                    address,
                    out string sheetName,
                    out Location location,
                    out AddressMode addressMode))
            {
                return false;
            }

            // A reference without a sheet takes the default; if that is empty too, parsing fails.
            if (string.IsNullOrEmpty(sheetName))
            {
                sheetName = defaultSheetName ?? string.Empty;
            }

            if (string.IsNullOrEmpty(sheetName))
            {
                return false;
            }

            // Y of the parsed location is the row and X the column, and both corners use the same
            // sheet name.
            var start = CellKey.Create(sheetName, location.Start.Y, location.Start.X);
            var end = CellKey.Create(sheetName, location.End.Y, location.End.X);
            collection = new CellKeyCollection(start, end);
            return true;
        }

        public void Add(CellKeyCollection collection)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }

            // Copies the source's region entries into this list without merging, so a later Add on
            // the source does not change this collection.
            Regions.AddRange(collection.Regions);
        }

        public IEnumerable<CellKey> GetKeys()
        {
            foreach (var region in Regions)
            {
                // Rows run outer and columns inner, from start to end inclusive, and a region
                // whose start row or column is past its end yields nothing. Example: R2C1 to R3C2
                // yields R2C1, R2C2, R3C1, R3C2.
                for (var referenceRow = region.Item1.Row; referenceRow <= region.Item2.Row; referenceRow++)
                {
                    for (var referenceColumn = region.Item1.Column; referenceColumn <= region.Item2.Column; referenceColumn++)
                    {
                        yield return CellKey.Create(region.Item1.SheetName, referenceRow, referenceColumn);
                    }
                }
            }
        }

        public CellKeyCollection Clone()
        {
            return new CellKeyCollection(this);
        }
    }
}
