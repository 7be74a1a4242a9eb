/*
 * Builds table reports over the Customer table of the SQLite data-source tests. It checks the
 * generated layout, the template round trip through XML, filter cloning, formula headers after a
 * duplicate header, and link-table validity. Each test opens and disposes its own data source
 * through the shared fixture object, which is itself disposed with the test class. NewReport makes
 * Customer the primary table and adds the named fields in order.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using Backend.Tests.TelrirexData;
using Telrirex.Data.Ado;
using Telrirex.TableUI;
using Telrirex.TableUI.ViewModels;
using Xunit;

namespace Backend.Tests.TableBuilder
{
    public class TableBuilderTests : IDisposable
    {
        // The SQLite Customer table of the data source tests.
        private readonly SqliteDataSourceTests mySource = new SqliteDataSourceTests();

        public void Dispose() => mySource.Dispose();

        private SqliteDataSource Open() => mySource.Open();

        /// <summary>
        /// Fields are added in the order given, which is also the order of the layout columns. A
        /// name the Customer table lacks fails at the field lookup.
        /// </summary>
        private static ReportViewModel NewReport(SqliteDataSource dataSource, params string[] fields)
        {
            var report = new ReportViewModel(dataSource);
            var table = dataSource.Schema.Tables["Customer"];
            report.PrimaryTable = new ReportTableViewModel(dataSource.Schema, table, report.IsReportField, false);
            foreach (string field in fields)
            {
                report.ReportFields.Add(new ReportFieldViewModel(report.PrimaryTable, table.Fields[field]));
            }
            return report;
        }

        [Fact]
        public void Chosen_fields_of_a_table_become_a_hidden_header_and_field_row_and_a_table_function()
        {
            using (var dataSource = Open())
            {
                var report = NewReport(dataSource, "Name", "City");

                // Running the command fills report.Layout. The assertions read row 2 right of
                // column 2 as headers, row 3 as the field row, and the last element as the table
                // function.
                report.GenerateReportCommand.Execute(null);

                var elements = report.Layout.GetLayoutElements().ToList();
                Assert.Equal(new[] { "Name", "City" }, elements.Where(e => e.Location.Start.Y == 2 && e.Location.Start.X > 2).Select(e => e.Value));
                Assert.Equal(new[] { "Name", "City" }, elements.Where(e => e.Location.Start.Y == 3 && e.Location.Start.X > 2).Select(e => e.Value));
                var table = elements.Last();
                Assert.StartsWith("=NL(\"Table\",\"Customer\",{0}", table.Value);
                // The function's first reference id maps, through the reference cache, to the
                // field row at columns 3 to 4 on row 3: one column for each of the two chosen
                // fields.
                var fieldRow = report.Layout.ReferenceCache.GetLocationsAt(table.ReferenceIds.First()).Single().Location;
                Assert.Equal((3, 3, 4, 3), (fieldRow.Start.X, fieldRow.Start.Y, fieldRow.End.X, fieldRow.End.Y));
            }
        }

        [Fact]
        public void Saved_template_opens_to_the_same_report()
        {
            using (var dataSource = Open())
            {
                var template = NewReport(dataSource, "No", "Name").GenerateTemplate();
                var text = new StringWriter();
                // The using block disposes the writer so that all of the XML is flushed into the
                // StringWriter before it is read back.
                using (var writer = XmlWriter.Create(text))
                {
                    template.WriteXml(writer);
                }

                var loaded = TableReportInfo.LoadXml(XmlReader.Create(new StringReader(text.ToString())));
                var reopened = new ReportViewModel(dataSource, loaded, "Customers.xml");

                Assert.Equal(new[] { "No", "Name" }, reopened.ReportFields.Select(f => f.Header));
                // Assert.Equal goes through Equals on two separate objects, so this passes only if
                // templates compare by value and nothing is lost in the round trip.
                Assert.Equal(template, reopened.GenerateTemplate());
            }
        }

        [Fact]
        public void Changing_the_field_of_a_cloned_filter_leaves_the_original_filter_values_on_their_field()
        {
            using (var dataSource = Open())
            {
                var report = NewReport(dataSource, "Name");
                var filter = new FilterViewModel(report.PrimaryTable.AllFields);
                filter.FilterFieldLookup.SelectedObject = report.PrimaryTable.AllFields.Single(f => f.FieldId == "City");
                filter.FilterValue1.SelectedValue = "Paris";

                // The clone's field is switched to Name. The original must keep its City value
                // editor holding Paris, so Clone must not leave both filters sharing one value
                // editor.
                var clone = (FilterViewModel)filter.Clone();
                clone.FilterFieldLookup.SelectedObject = clone.FilterFieldLookup.AvailableObjects.Cast<ReportFieldViewModel>().Single(f => f.FieldId == "Name");

                Assert.Equal("City", ((FilterLookupViewModel)filter.FilterValue1).ReportField.FieldId);
                Assert.Equal("Paris", filter.FilterValue1.SelectedValue);
                Assert.Equal("Name", ((FilterLookupViewModel)clone.FilterValue1).ReportField.FieldId);
                Assert.Equal("Paris", clone.FilterValue1.SelectedValue);
            }
        }

        [Fact]
        public void Adding_a_field_with_a_duplicate_header_leaves_formulas_on_the_original_field()
        {
            using (var dataSource = Open())
            {
                var report = NewReport(dataSource, "Name");
                var first = new FormulaFieldViewModel();
                report.ReportFields.Add(first);
                var total = new FormulaFieldViewModel { Formula = "=[@[" + first.Header + "]]*2" };
                report.ReportFields.Add(total);

                // Adding another field with the same default header must not rewrite the existing
                // formula, which still has to point at the first field.
                report.ReportFields.Add(new FormulaFieldViewModel());

                Assert.Equal("=[@[" + first.Header + "]]*2", total.Formula);
            }
        }

        [Fact]
        public void Primary_table_is_valid_again_once_its_only_unlinked_table_is_removed()
        {
            using (var dataSource = Open())
            {
                var report = NewReport(dataSource, "Name");
                var primary = report.PrimaryTable;
                var linked = new ReportLinkTableViewModel(dataSource.Schema, primary.DataSourceTable, primary, report.IsReportField, false);
                // AddCommand gives the linked table one link, while the other table has none. The
                // primary table is invalid until that unlinked table is removed.
                linked.Links.AddCommand.Execute(null);
                var unlinked = new ReportLinkTableViewModel(dataSource.Schema, primary.DataSourceTable, primary, report.IsReportField, false);
                primary.LinkTables.Add(linked);
                primary.LinkTables.Add(unlinked);

                primary.LinkTables.Remove(unlinked);

                Assert.True(primary.LinksAreValid);
            }
        }

        [Fact]
        public void Primary_table_stays_invalid_while_one_of_its_two_link_tables_has_no_link()
        {
            using (var dataSource = Open())
            {
                var report = NewReport(dataSource, "Name");
                var primary = report.PrimaryTable;
                var unlinked = new ReportLinkTableViewModel(dataSource.Schema, primary.DataSourceTable, primary, report.IsReportField, false);
                var linked = new ReportLinkTableViewModel(dataSource.Schema, primary.DataSourceTable, primary, report.IsReportField, false);
                primary.LinkTables.Add(unlinked);
                primary.LinkTables.Add(linked);

                // Adding a link to one table makes that table valid, but the primary table stays
                // invalid while any of its link tables still has no link.
                linked.Links.AddCommand.Execute(null);

                Assert.True(linked.LinksAreValid);
                Assert.False(primary.LinksAreValid);
            }
        }
    }
}
