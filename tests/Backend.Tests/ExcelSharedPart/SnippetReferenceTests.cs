/*
 * Round-trips a ReferenceCache through its XML form and checks that the loaded cache equals the
 * original. A cell reference and a name reference are used. UpdateLocations moves cell references
 * to where a snippet is placed but leaves name references alone. Ids handed out after loading
 * continue from the loaded ones.
 */
using System.Xml.Linq;
using GartaDex;
using Telrirex.Excel.Shared.Models;
using Xunit;

namespace Backend.Tests.ExcelSharedPart
{
    public class SnippetReferenceTests
    {
        [Fact]
        public void Snippet_references_survive_the_XML_and_unnamed_ones_move_to_where_the_snippet_is_placed()
        {
            var cache = new ReferenceCache();
            // Grid 0, starting at (1, 1) and ending at (4, 5).
            int cellId = cache.Add(new Reference(new Location(0, 1, 1, 4, 5), AddressMode.Absolute));
            int nameId = cache.Add(new Reference("Total"));

            // Serializing to a string and parsing it again exercises the same path as a saved
            // workbook.
            var loaded = ReferenceCache.LoadXml(XElement.Parse(cache.ToElement().ToString()));
            Assert.Equal(cache, loaded);

            // Placing at grid 2, offset (2, 3), sets the grid and adds the offset to both corners.
            // Start (1, 1) becomes (3, 4) and end (4, 5) becomes (6, 8).
            loaded.UpdateLocations(new Location(2, 2, 3));
            var moved = loaded.GetLocationsAt(cellId, nameId);
            Assert.Equal((2, 3, 4, 6, 8), (moved[0].Location.GridIndex, moved[0].Location.Start.X, moved[0].Location.Start.Y, moved[0].Location.End.X, moved[0].Location.End.Y));
            Assert.Equal("Total", moved[1].Name);
        }

        [Fact]
        public void A_reference_added_to_a_loaded_cache_gets_a_new_id_and_keeps_the_loaded_ones()
        {
            var cache = new ReferenceCache();
            cache.Add(new Reference("Start"));
            cache.Add(new Reference("End"));
            var loaded = ReferenceCache.LoadXml(XElement.Parse(cache.ToElement().ToString()));

            // Ids 0 and 1 came from the XML, so the next Add returns 2.
            Assert.Equal(2, loaded.Add(new Reference("Company")));
            Assert.Equal(new[] { "Start", "End", "Company" }, System.Array.ConvertAll(loaded.GetLocationsAt(0, 1, 2), reference => reference.Name));
        }
    }
}
