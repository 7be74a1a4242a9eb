using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GartaDex
{
  /// <summary>
  /// Runs the list operation named by UtilityType. Most types read only the first list. Union,
  /// intersect, difference and the aggregates read Lists directly.
  /// </summary>
  public static class UtilityEvaluator
  {
    /// <summary>
    /// The token used in evaluating a FlowField.
    /// </summary>
    private const string FlowField = "FlowField";
    /// <summary>
    /// The token used in aggregating a Link list.
    /// </summary>
    private const string LinkSum = "LinkSum";
    /// <summary>
    /// The token used in aggregating a LinkField list.
    /// </summary>
    private const string LinkField = "LinkField";
    /// <summary>
    /// The token used in evaluating a utility.
    /// </summary>
    private const string Formula = "Formula";

    /// <summary>
    /// Evaluates the variables found in the source collection and makes them available to evaluate to the target collection.
    /// </summary>
    /// <param name="info">The list of variables to evaluate.</param>
    /// <returns>The evaluated value.</returns>
    /// <exception cref="ArgumentNullException">The variables object was null.</exception>
    /// <exception cref="ArgumentException">An unhandled switch case was encountered.</exception>
    public static object Evaluate(UtilityInfo info)
    {
      if (info == null)
      {
        throw new ArgumentNullException("info");
      }
      // A missing or null first list becomes an empty collection. Count and Sum then give 0, and
      // Value gives an empty string.
      var list = GetSourceList(info.Lists, 0);

      switch (info.UtilityType)
      {
        case UtilityTypes.Count:
          return list.Count;
        case UtilityTypes.CountUnique:
          return list.CountUnique;
        case UtilityTypes.DateFilter:
          return DateUtility.BuildDateFilter(info.StartDate, info.EndDate);
        case UtilityTypes.Difference:
          // ItemSelector turns chars into strings, so 'A' in one list matches "A" in the other.
          return EvalDifference(info.Lists, ItemSelector);
        case UtilityTypes.Format:
          return VbFormat(info.FormatExpression, info.FormatString);
        // Default array is same as list
        case UtilityTypes.Companies:
        case UtilityTypes.Dates:
        case UtilityTypes.DataSources:
        case UtilityTypes.Filter:
        case UtilityTypes.Integers:
        case UtilityTypes.Split:
        case UtilityTypes.UnionNonArray:
        case UtilityTypes.DifferenceNonArray:
        case UtilityTypes.IntersectNonArray:
          // These types return a string starting with "||" rather than an array.
          return "||" + list.Join(",", "\"");
        case UtilityTypes.Intersect:
          return EvalIntersect(info.Lists, ItemSelector);
        case UtilityTypes.Join:
          return list.Join(info.JoinString, null);
        case UtilityTypes.Link:
          // Same shape as the non-array types, with a leading "∞".
          return "∞||" + list.Join(",", "\"");
        case UtilityTypes.Sum:
          return list.Sum;
        case UtilityTypes.Union:
          return EvalUnion(info.Lists, ItemSelector);
        case UtilityTypes.Value:
          // ValueIndex is 1-based and negative values count from the end. With three items, 1
          // gives the first, -1 the third, and 4 gives an empty string.
          return list[info.ValueIndex];
        case UtilityTypes.Values:
          return list.ToArray();
        case UtilityTypes.LinkSum:
          return CreateAggregateString(LinkSum, info.Lists);
        case UtilityTypes.FlowField:
          return CreateAggregateString(FlowField, info.Lists);
        case UtilityTypes.LinkField:
          return CreateAggregateString(LinkField, info.Lists);
        case UtilityTypes.Formula:
          return Formula + "(" + info.EvalFormula + ")";
        // Shouldn't get here.
        default:
          throw new ArgumentException(string.Format("Unable to evaluate a utility operation of type '{0}'.", info.UtilityType));
      }
    }

    /// <summary>
    /// Converts null and character items to strings so they compare as text; other items are returned unchanged.
    /// </summary>
    /// <param name="item">The item to select.</param>
    /// <returns>The selected item.</returns>
    private static object ItemSelector(object item)
    {
      if (item != null && !(item is char))
      {
        return item;
      }
      return Convert.ToString(item);
    }

    /// <summary>
    /// Gets the source <see cref="ValueCollection"/> value for a given index.
    /// </summary>
    /// <param name="lists">The original arguments.</param>
    /// <param name="index">The index to retrieve the source from.</param>
    /// <returns>The source list found at the given index.</returns>
    public static ValueCollection GetSourceList(IList<ValueCollection> lists, int index)
    {
      if (lists.Count <= index || lists[index] == null)
      {
        return new ValueCollection();
      }
      return lists[index];
    }

    /// <summary>
    /// Creates an aggregate string formatted for query consumption.
    /// </summary>
    /// <param name="aggregate">The aggregate type.</param>
    /// <param name="lists">The list of variables to evaluate.</param>
    /// <returns>The aggregate string.</returns>
    private static object CreateAggregateString(string aggregate, IList<ValueCollection> lists)
    {
      // Exactly one list is allowed; zero or two lists throw.
      if (lists.Count != 1)
      {
        throw new ArgumentException("An aggregate function must parse to a single list.", "lists");
      }
      var list = lists[0];
      var sb = new StringBuilder(aggregate);
      sb.Append("(");
      // Runs from 1 because the ValueCollection indexer is 1-based, and index 0 also maps to the
      // first item. Items a, b give "LinkSum([a],[b])". An empty list gives "LinkSum()".
      for (int index = 1; index <= list.Count; index++)
      {
        sb.Append("[");
        sb.Append(list[index]);
        sb.Append("]");
        if (index != list.Count)
        {
          sb.Append(",");
        }
      }
      sb.Append(")");
      return sb.ToString();
    }

    /// <summary>
    /// Evaluates an difference operation.
    /// </summary>
    /// <param name="lists">The list of expression lists to be evaluated.</param>
    /// <param name="itemSelector">The function that modifies the value items in the intersection result.</param>
    /// <returns>An object array with the difference intersection.</returns>
    private static object[] EvalDifference(IList<ValueCollection> lists, Func<object, object> itemSelector)
    {
      // One list is also accepted; the missing second list is empty, so the result is the first
      // list.
      if (lists.Count > 2)
      {
        throw new ArgumentException("A difference can be computed between a maximum of two lists.");
      }

      var result = new ValueCollection();
      var list1 = GetSourceList(lists, 0).Select(itemSelector);
      var list2 = GetSourceList(lists, 1).Select(itemSelector);
      // Duplicates in the first list are kept. Contains re-runs the lazy Select over the second
      // list for every item.
      foreach (var item in list1)
      {
        if (!list2.Contains(item))
        {
          result.Add(item);
        }
      }
      if (result.Count > 0)
      {
        result.Sort();
        return result.ToArray();
      }
      // An empty difference gives null, while an empty intersection gives an empty array.
      return null;
    }

    /// <summary>
    /// Evaluates an intersect operation.
    /// </summary>
    /// <param name="lists">The list of expression lists to be evaluated.</param>
    /// <param name="itemSelector">The function that modifies the value items in the intersection result.</param>
    /// <returns>An object array with the union intersection.</returns>
    private static object[] EvalIntersect(IList<ValueCollection> lists, Func<object, object> itemSelector)
    {
      if (lists.Count > 2)
      {
        throw new ArgumentException("An intersection can be computed between a maximum of two lists.");
      }

      var list1 = GetSourceList(lists, 0);
      var list2 = GetSourceList(lists, 1);
      // Intersect uses default equality and returns distinct items, so a boxed int 1 does not
      // match a double 1.0.
      var result = new ValueCollection(list1.Select(itemSelector).Intersect(list2.Select(itemSelector)));
      result.Sort();
      return result.Count > 0 ? result.ToArray() : Array.Empty<object>();
    }

    /// <summary>
    /// Evaluates an union operation.
    /// </summary>
    /// <param name="lists">The list of expression lists to be evaluated.</param>
    /// <param name="itemSelector">The function that modifies the value items in the union result.</param>
    /// <returns>An object array with the union intersection.</returns>
    private static object[] EvalUnion(IEnumerable<ValueCollection> lists, Func<object, object> itemSelector)
    {
      IEnumerable<object> result = Array.Empty<object>();
      // Null lists are skipped and Union drops duplicates. The order of the lists doesn't matter
      // because the result is sorted.
      result = lists.Where(list => list != null).Aggregate(result, (IEnumerable<object> current, ValueCollection list) => list.Select(itemSelector).Union(current));
      ValueCollection resultList = new ValueCollection(result);

      if (resultList.Count > 0)
      {
        resultList.Sort();
        return resultList.ToArray();
      }
      return null;
    }

    /// <summary>
    /// Formats the fields.
    /// </summary>
    /// <param name="expression">Expression for the formatting.</param>
    /// <param name="formatString">String to format.</param>
    /// <returns>The formatted fields.</returns>
    private static string VbFormat(object expression, string formatString)
    {
      // Uses VB6 Format rules, taking the first day of week and week of year from system settings.
      return Microsoft.VisualBasic.Compatibility.VB6.Support.Format(expression, formatString, Microsoft.VisualBasic.FirstDayOfWeek.System, Microsoft.VisualBasic.FirstWeekOfYear.System);
    }
  }
}
