/*
 * Checks utilities from the shared library. The XML settings serializer keeps serialized members
 * and stores the refresh token encrypted, and reports unreadable files as corrupt. Exceptions
 * round-trip through their text form. Cell references are parsed into sheet, column, row and
 * address mode. Sheet names are made valid and free, and values are turned into formula text.
 * Filter pairs with null values compare and hash, and mixed numeric values sort together. Each
 * test gets its own temporary folder.
 */
using System;
using System.IO;
using GartaDex;
using Xunit;
using static GartaDex.MsalShared;

namespace Backend.Tests.GartaDexPart
{
    public class GartaDexTests : IDisposable
    {
        /// <summary>
        /// The Guid makes the folder unique. xUnit creates a class instance per test, so every test
        /// gets a fresh folder and Dispose deletes it.
        /// </summary>
        private readonly string myFolder = Path.Combine(Path.GetTempPath(), "GartaDexTests" + Guid.NewGuid().ToString("N"));

        public GartaDexTests() => Directory.CreateDirectory(myFolder);

        public void Dispose() => Directory.Delete(myFolder, true);

        [Fact]
        public void Settings_file_keeps_serialized_members_and_stores_the_refresh_token_encrypted()
        {
            var path = Path.Combine(myFolder, "Settings.xml");
            // RedirectUri is given a value only to show it is not saved; it loads back as null.
            var saved = new JetSettingsForMsal { JetHubUri = "https://hub/", ConfigurationServicePort = 8080, RefreshToken = "secret-token", UseWindowsAuth = false, RedirectUri = "not saved" };
            new JetXmlSerializer().Serialize(path, saved);

            var loaded = new JetSettingsForMsal();
            new JetXmlSerializer().Deserialize(path, loaded);

            // The token must not appear as plain text in the file, yet it loads back unchanged.
            Assert.DoesNotContain("secret-token", File.ReadAllText(path));
            Assert.Equal(("https://hub/", 8080, "secret-token", false, (string)null), (loaded.JetHubUri, loaded.ConfigurationServicePort, loaded.RefreshToken, loaded.UseWindowsAuth, loaded.RedirectUri));
            Assert.True(new JetXmlSerializer().GetSettingExists(path, nameof(JetSettingsForMsal.RefreshToken)));
        }

        [Fact]
        public void Unreadable_settings_file_is_reported_as_corrupt()
        {
            var path = Path.Combine(myFolder, "Settings.xml");
            // Truncated XML that cannot be parsed.
            File.WriteAllText(path, "<settings><JetHubUri>");

            var exception = Assert.Throws<CorruptSettingsFileException>(() => new JetXmlSerializer().Deserialize(path, new JetSettingsForMsal()));
            // The exception carries the path of the bad file.
            Assert.Equal(path, exception.Path);
        }

        [Fact]
        public void Exception_info_text_brings_back_the_type_its_data_and_its_members()
        {
            // Serialize, then ToString, Parse and Deserialize restore the concrete type and its
            // custom members.
            var text = new MsalAuthenticationFailedException("sign-in failed", 7, "Sales", MsalErrorCodes.InvalidGrant).Serialize().ToString();

            var exception = Assert.IsType<MsalAuthenticationFailedException>(ExceptionInfo.Parse(text).Deserialize());
            // The id 7 comes back as a long (7L).
            Assert.Equal(("sign-in failed", 7L, "Sales", MsalErrorCodes.InvalidGrant), (exception.Message, exception.DataSourceId, exception.DataSourceName, exception.MsalErrorCode));

            // Framework exceptions round-trip too: the parameter name, file name and message
            // survive.
            var argument = Assert.IsType<ArgumentNullException>(ExceptionInfo.Parse(new ArgumentNullException("defaultDataSourceName").Serialize().ToString()).Deserialize());
            var file = Assert.IsType<FileNotFoundException>(ExceptionInfo.Parse(new FileNotFoundException("not found", "in.xlsx").Serialize().ToString()).Deserialize());

            Assert.Equal(("defaultDataSourceName", new ArgumentNullException("defaultDataSourceName").Message), (argument.ParamName, argument.Message));
            Assert.Equal(("in.xlsx", "not found"), (file.FileName, file.Message));
        }

        [Theory]
        [InlineData("'My Sheet'!$B$3", "My Sheet", 2, 3, AddressMode.Absolute)]
        [InlineData("c$7", "", 3, 7, AddressMode.RowAbsolute)]
        public void Cell_reference_is_parsed_into_sheet_column_row_and_mode(string reference, string sheet, int column, int row, AddressMode mode)
        {
            Assert.True(ExcelReference.ParseString(reference, out var sheetName, out var location, out var addressMode));
            Assert.Equal((sheet, column, row, mode), (sheetName, location.Start.X, location.Start.Y, addressMode));
        }

        [Fact]
        public void Column_past_XFD_is_not_a_reference()
        {
            // XFD is Excel's last column, so XFE is refused.
            Assert.False(ExcelReference.ParseString("XFE1", out _, out _, out AddressMode _));
        }

        [Fact]
        public void Replicated_sheet_name_is_made_valid_and_free_and_values_are_written_back_as_they_are()
        {
            // Quotes are stripped, "/" becomes "_", and because "Sales_EU" is taken the first free
            // suffix " (2)" is added.
            Assert.Equal("Sales_EU (2)", ExcelUtility.GetValidSheetName("'Sales/EU'", name => name == "Sales_EU"));
            // Every candidate except one ending in "(3)" counts as taken, so numbering reaches 3,
            // and the base is cut to "Customers with a very long".
            Assert.Equal("Customers with a very long (3)", ExcelUtility.GetValidSheetName("Customers with a very long name", name => !name.EndsWith("(3)")));
            // "history" gets a suffix even though the predicate reports no name as taken.
            Assert.Equal("history (2)", ExcelUtility.GetValidSheetName("history", name => false));
            // An empty name becomes "Sheet".
            Assert.Equal("Sheet", ExcelUtility.GetValidSheetName("", name => false));

            // Text that looks numeric is written as a string formula so its leading zeros survive.
            Assert.Equal("=\"00123\"", ExcelUtility.ConvertToFormula("00123"));
            // Embedded quotes are doubled inside the string formula.
            Assert.Equal("=\"say \"\"hi\"\"\"", ExcelUtility.ConvertToFormula("say \"hi\""));
            Assert.Equal("1234.5", ExcelUtility.ConvertToFormula(1234.5m));
            Assert.Equal("TRUE", ExcelUtility.ConvertToFormula(true));
            // Dates are written as their serial number.
            Assert.Equal("45292", ExcelUtility.ConvertToFormula(new DateTime(2024, 1, 1)));
            // Null becomes empty text.
            Assert.Equal("", ExcelUtility.ConvertToFormula(null));
        }

        [Fact]
        public void Filter_pairs_without_a_value_compare_and_hash()
        {
            // A pair with a null value must hash and compare without throwing, and it differs from
            // the same name with a value.
            var set = new System.Collections.Generic.HashSet<StringFilterPair> { new StringFilterPair("No", null) };

            Assert.Contains(new StringFilterPair("No", null), set);
            Assert.DoesNotContain(new StringFilterPair("No", "10000"), set);
        }

        [Fact]
        public void Decimal_values_sort_among_doubles_and_ints()
        {
            // A decimal, a double and an int are ordered by numeric value, and each keeps its own
            // type.
            var values = new ValueCollection { 2.5m, 1.25, 3 };

            values.Sort();

            Assert.Equal(new object[] { 1.25, 2.5m, 3 }, values);
        }
    }
}
