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
    }
}
