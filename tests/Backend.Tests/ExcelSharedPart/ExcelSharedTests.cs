/*
 * FormatInfo is round-tripped through its XML form via ToElement and LoadXml, and it is checked
 * for equality and hashing. The tests also check that Copy gives the copy borders of its own.
 * LayoutElementInfo must treat values that differ only in case as equal.
 */
using System.Drawing;
using System.Xml.Linq;
using GartaDex;
using Telrirex.Excel.Shared.Models;
using Xunit;

namespace Backend.Tests.ExcelSharedPart
{
    public class ExcelSharedTests
    {
        [Fact]
        public void Cell_format_with_borders_round_trips_through_the_snippet_XML()
        {
            // The constructor colour's blue part, 30, is what the first border reads back, so this
            // colour reaches the borders.
            var format = new FormatInfo(true, Color.FromArgb(255, 10, 20, 30))
            {
                Bold = true,
                Indent = 2,
                NumberFormat = NumberFormats.Percent,
                HorizontalAlignment = HorizontalAlignments.Right,
                BackgroundColor = Color.FromArgb(255, 200, 100, 50)
            };
            format.Borders[0].Style = BorderStyle.Continuous;

            // The element goes through text and back, so only what is actually written to the XML
            // survives.
            var loaded = FormatInfo.LoadXml(XElement.Parse(format.ToElement().ToString()));

            Assert.Equal(format, loaded);
            Assert.Equal((4, BorderStyle.Continuous, (byte)30), (loaded.Borders.Count, loaded.Borders[0].Style, loaded.Borders[0].Color.B));
        }

        [Fact]
        public void A_copied_format_gets_its_own_borders()
        {
            var original = new FormatInfo(true, Color.Black);
            var copy = new FormatInfo();
            // Copy is given a default FormatInfo, so anything left shared would show in the
            // original once the copy changes.
            copy.Copy(original);

            copy.Borders[0].Style = BorderStyle.Continuous;
            copy.Borders.RemoveAt(3);

            // The original still has four borders and its first is still None, so the copy got its
            // own list and its own border objects.
            Assert.Equal((4, BorderStyle.None), (original.Borders.Count, original.Borders[0].Style));
        }

        [Fact]
        public void A_default_format_and_its_loaded_copy_hash_the_same()
        {
            var format = new FormatInfo(true, Color.White);

            var loaded = FormatInfo.LoadXml(XElement.Parse(format.ToElement().ToString()));

            Assert.Equal(format, loaded);
            // A default format must also hash the same after loading, or equal formats would land
            // apart in hash tables.
            Assert.Equal(format.GetHashCode(), loaded.GetHashCode());
        }

        [Fact]
        public void Layout_elements_whose_values_differ_only_in_case_are_equal_and_hash_the_same()
        {
            var element = new LayoutElementInfo("=nl(\"Rows\")", new Location(1, 2, 3));
            // Only the case of the function name differs; the text and the Location(1, 2, 3) are
            // the same.
            var other = new LayoutElementInfo("=NL(\"Rows\")", new Location(1, 2, 3));

            Assert.Equal(element, other);
            Assert.Equal(element.GetHashCode(), other.GetHashCode());
        }
    }
}
