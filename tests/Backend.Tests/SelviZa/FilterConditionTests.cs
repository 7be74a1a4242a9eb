/*
 * Tests the replication query's filter trees, file replacement with a backup, and type name
 * parsing. Each filter condition becomes a comparison node whose children are a field node and a
 * value node. Two or more conditions are joined under a logical And node. The incremental tree
 * takes the rebuild conditions unless ApplyRebuildFilterToIncremental is false. A query with no
 * conditions gives no tree.
 */
using System;
using System.IO;
using System.IO.Abstractions;
using SelviZa.Stelvio.Core.Configuration.Serializer;
using SelviZa.Stelvio.Core.IO;
using SelviZa.Stelvio.Core.Replication;
using SelviZa.Stelvio.Core.Replication.Filtering;
using Xunit;

namespace Backend.Tests.SelviZa
{
    public class FilterConditionTests
    {
        [Fact]
        public void LastNumberOfMonthsFiltersFromTheFirstOfThatMonth()
        {
            var query = new Query { TableName = "Ledger" };
            // LastNumberOfMonths with the value "3" is turned into a greater-or-equal comparison
            // on a date.
            query.RebuildFilter.Add(new FilterCondition { FieldName = "Posted", ComparisonOperator = FilterComparisonOperator.LastNumberOfMonths, Value = "3" });

            // The incremental run reuses the rebuild filter unless told otherwise.
            var node = Assert.IsType<ComparisonNode>(query.CreateIncrementalFilterTree());

            // For example, if now is 15 May, three months back is 15 February, and the expected
            // bound is 1 February at midnight UTC.
            var threeMonthsAgo = DateTime.UtcNow.AddMonths(-3);
            Assert.Equal(FilterComparisonOperator.GreaterThanOrEqual, node.ComparisonOperator);
            Assert.Equal("Posted", Assert.IsType<FieldNode>(node.ChildNodes[0]).FieldName);
            // The bound is built from year and month only, so the day and time of now drop out.
            Assert.Equal(new DateTimeOffset(threeMonthsAgo.Year, threeMonthsAgo.Month, 1, 0, 0, 0, TimeSpan.Zero),
                Assert.IsType<ValueNode>(node.ChildNodes[1]).GetDateTimeValue());
        }

        [Fact]
        public void SeveralConditionsAreJoinedWithAnd()
        {
            // With reuse turned off, the rebuild condition on Ignored must not appear in the
            // incremental tree.
            var query = new Query { ApplyRebuildFilterToIncremental = false };
            query.RebuildFilter.Add(new FilterCondition { FieldName = "Ignored", ComparisonOperator = FilterComparisonOperator.Equal, Value = "x" });
            query.IncrementalFilter.Add(new FilterCondition { FieldName = "Company", ComparisonOperator = FilterComparisonOperator.Equal, Value = "10" });
            query.IncrementalFilter.Add(new FilterCondition { FieldName = "Year", ComparisonOperator = FilterComparisonOperator.GreaterThanOrEqual, Value = "2020" });

            var node = Assert.IsType<LogicalNode>(query.CreateIncrementalFilterTree());

            Assert.Equal(FilterLogicalOperator.And, node.LogicalOperator);
            // Children keep the order in which the conditions were added.
            Assert.Equal(new[] { "Company", "Year" }, node.ChildNodes.ConvertAll(c => ((FieldNode)c.ChildNodes[0]).FieldName));
            // The value stays the string "2020" rather than being converted.
            Assert.Equal("2020", ((ValueNode)node.ChildNodes[1].ChildNodes[1]).GetStringValue());
            // An empty query yields null, not an empty And node.
            Assert.Null(new Query().CreateRebuildFilterTree());
        }

        [Fact]
        public void ReplacingWithNoWorkingFileWrittenKeepsTheOriginal()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllText(path, "kept");

                // Disposing before any working file is written must leave the original content in
                // place.
                new ReplaceFileWithBackup(new FileSystem(), path).Dispose();

                Assert.Equal("kept", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ATypeNameWithAnUnclosedArraySuffixIsRefused()
        {
            // The array suffix opens with "[" and never closes.
            Assert.Throws<FormatException>(() => TypeInfoParser.ParseFullTypeName("System.Int32[,"));
        }
    }
}
