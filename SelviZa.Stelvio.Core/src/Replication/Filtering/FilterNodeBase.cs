/*
 * Defines filter tree nodes and a visitor base that evaluates a tree into a result of type T.
 * Logical nodes hold comparisons, and each comparison holds a field and a value as children.
 * Accept picks the Visit overload by the node's runtime type, and Visit(ValueNode) sends date and
 * string values to their own hooks.
 */
namespace SelviZa.Stelvio.Core.Replication.Filtering
{
    using System;
    using System.Collections.Generic;

    public class ComparisonNode : FilterNodeBase
    {
        public ComparisonNode(FilterComparisonOperator comparisonOperator)
        {
            ComparisonOperator = comparisonOperator;
        }

        public FilterComparisonOperator ComparisonOperator { get; set; }
    }
    
    public class FieldNode : FilterNodeBase
    {
        public FieldNode(string fieldName)
        {
            if (string.IsNullOrWhiteSpace(fieldName))
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(fieldName));
            FieldName = fieldName;
        }

        public string FieldName { get; set; }
    }

    public abstract class FilterNodeBase
    {
        /// <summary>
        /// Children are kept in insertion order. For a comparison built from a condition, index 0
        /// is the field and index 1 is the value.
        /// </summary>
        public List<FilterNodeBase> ChildNodes { get; set; } = new List<FilterNodeBase>();
    }

    /// <summary>
    /// Filter node visitor implementation which use_case ExpressionVisitor pattern
    /// see https://docs.microsoft.com/en-us/dotnet/api/system.linq.expressions.expressionvisitor?view=netcore-3.1
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class FilterNodeVisitorBase<T> : IFilterNodeVisitor<T>
    {
        public T Accept(FilterNodeBase node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            // Subclasses of these node types are still matched by these checks, and any other node
            // type throws.
            if (node is LogicalNode logicalNode)
                return Visit(logicalNode);
            if (node is ComparisonNode comparisonNode)
                return Visit(comparisonNode);
            if (node is FieldNode fieldNode)
                return Visit(fieldNode);
            if (node is ValueNode valueNode)
                return Visit(valueNode);
            throw new NotSupportedException($"Filter node type is not supported: {node.GetType()}");
        }

        public abstract T Visit(LogicalNode node);
        public abstract T Visit(ComparisonNode node);
        public abstract T Visit(FieldNode node);
        
        public virtual T Visit(ValueNode node)
        {
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            if (node.Value is DateTimeOffset)
                return VisitValueDateTimeOffset(node);

            if (node.Value is string)
                return VisitValueString(node);

            // Values that are neither dates nor strings are cast straight to T, which throws if
            // the boxed type does not fit.
            return (T)node.Value;
        }

        protected abstract T VisitValueDateTimeOffset(ValueNode node);
        protected abstract T VisitValueString(ValueNode node);
    }

    public class LogicalNode : FilterNodeBase
    {
        public LogicalNode(FilterLogicalOperator logicalOperator)
        {
            LogicalOperator = logicalOperator;
        }

        public FilterLogicalOperator LogicalOperator { get; set; }
    }

    public class ValueNode : FilterNodeBase
    {
        /// <summary>
        /// Holds either a DateTimeOffset or a string, set only through the two setters. The typed
        /// getters throw if the stored type differs.
        /// </summary>
        public object Value { get; private set; }

        public DateTimeOffset GetDateTimeValue() => (DateTimeOffset)Value;

        public string GetStringValue() => (string)Value;

        public void SetDateTimeValue(DateTimeOffset value) => Value = value;
        
        public void SetStringValue(string value) => Value = value;
    }
}
