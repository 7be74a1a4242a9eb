/*
 * Checks that FavoriteTableCollection reads its XML format. It also checks that a collection
 * received through DataContractSerializer can be written out with Write and loaded back with the
 * same table and field order.
 */
using System.Runtime.Serialization;
using System.Xml;
using Telrirex.Data.Shared;
using Xunit;

namespace Backend.Tests.DataShared
{
    public class FavoriteTablesTests
    {
        [Fact]
        public void Favourite_tables_file_loads_its_tables_and_fields()
        {
            // One table, Customer, marked as a favourite with two fields in order; the
            // collection's indexer finds tables by their id.
            const string xml = "<favoriteTables xmlns=\"http://www.belrotia.com/jet.common\">"
                + "<favoriteTable id=\"Customer\" isFavorite=\"true\"><favoriteFields>"
                + "<favoriteField id=\"No.\" /><favoriteField id=\"Name\" /></favoriteFields></favoriteTable></favoriteTables>";

            using (var reader = XmlReader.Create(new System.IO.StringReader(xml)))
            {
                var table = FavoriteTableCollection.Load(reader)["Customer"];

                Assert.True(table.IsFavorite);
                Assert.Equal(new[] { "No.", "Name" }, table.Fields);
            }
        }

        [Fact]
        public void Favourite_tables_received_by_data_contract_are_written_to_xml_and_load_back()
        {
            var serializer = new DataContractSerializer(typeof(FavoriteTableCollection));
            var stream = new System.IO.MemoryStream();
            // The collection goes through data contract serialisation first, so Write runs on an
            // instance built by deserialisation, not by the constructor.
            serializer.WriteObject(stream, new FavoriteTableCollection(new[] { new FavoriteTable("Customer", new[] { "No.", "Name" }) }));
            stream.Position = 0;
            var tables = (FavoriteTableCollection)serializer.ReadObject(stream);
            var text = new System.IO.StringWriter();
            var writer = new XmlTextWriter(text);
            tables.Write(writer);
            // Flushes the writer before the text is read, so no buffered output is missing.
            writer.Flush();

            using (var reader = XmlReader.Create(new System.IO.StringReader(text.ToString())))
            {
                Assert.Equal(new[] { "No.", "Name" }, FavoriteTableCollection.Load(reader)["Customer"].Fields);
            }
        }
    }
}
