/*
 * Turns a flat list of filter conditions into a filter tree. Each condition becomes a comparison
 * node with a field child followed by a value child, and several comparisons are joined under one
 * AND node.
 */
namespace SelviZa.Stelvio.Core.Replication.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Filtering;

    public static class FilterConditionExtension
    {
        public static FilterNodeBase BuildTree(this List<FilterCondition> conditions)
        {
            var comparisonNodes = conditions.Select(CreateComparisonNode).ToList();
            // An empty list gives null rather than an empty node, so callers must handle the
            // no-filter case.
            if (!comparisonNodes.Any())
                return null;

            if (comparisonNodes.Count == 1)
                return comparisonNodes[0];

            FilterNodeBase logicalNode = new LogicalNode(FilterLogicalOperator.And);
            logicalNode.ChildNodes.AddRange(comparisonNodes);

            return logicalNode;
        }

        private static ComparisonNode CreateComparisonNode(FilterCondition condition)
        {
            var filterComparisonOperator = condition.ComparisonOperator;
            var fieldNode = new FieldNode(condition.FieldName);
            var valueNode = new ValueNode();

            // A month-count condition becomes a "greater than or equal" test against midnight UTC
            // on the first day of the month that many months back. For example, 3 evaluated in
            // month M gives day 1 of month M-3, and 0 gives the start of the current month.
            if (condition.ComparisonOperator.Equals(FilterComparisonOperator.LastNumberOfMonths))
            {
                filterComparisonOperator = FilterComparisonOperator.GreaterThanOrEqual;
                // A value that is not a whole number throws here.
                var monthDiff = -int.Parse(condition.Value);
                var filterDateTime = DateTime.UtcNow.AddMonths(monthDiff);
                filterDateTime = new DateTime(filterDateTime.Year, filterDateTime.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                valueNode.SetDateTimeValue(new DateTimeOffset(filterDateTime, TimeSpan.Zero));
            }
            else
                valueNode.SetStringValue(condition.Value);

            var comparisonNode = new ComparisonNode(filterComparisonOperator);
            comparisonNode.ChildNodes.Add(fieldNode);
            comparisonNode.ChildNodes.Add(valueNode);

            return comparisonNode;
        }
    }
}
