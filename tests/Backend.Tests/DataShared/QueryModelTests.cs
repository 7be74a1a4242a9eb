/*
 * Checks that LinkFilterInfo stays equal after an XML round trip through LinkFilterCollection and
 * after Clone. The cases cover string filters, links, key fields, the inclusive flag and the
 * indexed-view flag.
 */
using System.Linq;
using Telrirex.Data.Shared;
using Xunit;

namespace Backend.Tests.DataShared
{
    public class QueryModelTests
    {
        [Fact]
        public void Link_filter_written_to_xml_reads_back_equal()
        {
            var link = new LinkFilterInfo { LinkTable = "Cust. Ledger Entry", IsInclusive = true };
            link.StringFilters.Add("Posting Date", "01/01/24..12/31/24");
            link.Links.Add("Customer No.", "No.");
            link.KeyFields.Add("Customer No.");
            var links = new LinkFilterCollection();
            links.Add(link);

            var loaded = new LinkFilterCollection();
            // ToElement writes the collection as a linkFilters element; LoadXml fills an empty
            // collection from it.
            loaded.LoadXml(links.ToElement("linkFilters", "http://www.belrotia.com/jet.data"));

            // Assert.Equal uses LinkFilterInfo equality, so every member set above must come back
            // from the XML.
            Assert.Equal(link, loaded.Single());
        }

        [Fact]
        public void Link_filter_on_an_indexed_view_clones_equal()
        {
            var link = new LinkFilterInfo { LinkTable = "Item Ledger View", TableIsIndexedView = true };

            // Apart from the table name, only TableIsIndexedView is set, so Clone must copy that
            // flag.
            Assert.Equal(link, link.Clone());
        }
    }
}
