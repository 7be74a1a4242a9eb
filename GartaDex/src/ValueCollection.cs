using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;

namespace GartaDex
{
  /// <summary>
  /// Represents value sets to be compared, combined, or used as is..
  /// </summary>
  [Serializable]
  public class ValueCollection : List<object>
  {
    /// <summary>
    /// Gets the number of unique items in the list.
    /// </summary>
    public int CountUnique
    {
      get
      {
        // Uses default Equals, so a boxed 1 and 1.0 count as two unique items. The cost grows with
        // the square of Count.
        var list = new List<object>();
        foreach (var i in this)
        {
          if (!list.Contains(i))
          {
            list.Add(i);
          }
        }
        return list.Count;
      }
    }

    /// <summary>
    /// Gets the sum of the elements of the list.
    /// </summary>
    public double Sum
    {
      get
      {
        double result = 0;
        foreach (var i in this)
        {
          double item = 0;
          var s = i as string;
          if (s != null)
          {
            // A string that doesn't parse adds 0, because TryParse leaves item at 0. Parsing uses
            // the current culture.
            double.TryParse(s, out item);
          }
          else if (i is ValueType)
          {
            // Value types that can't convert, such as DateTime, add 0. Reference types other than
            // string also add 0.
            try
            {
              item = Convert.ToDouble(i);
            }
            catch (System.InvalidCastException)
            {
              item = 0;
            }
          }
          result += item;
        }
        return result;
      }
    }

    /// <summary>
    /// Gets the item at the specified index from the list.
    /// </summary>
    /// <param name="index">Index to return item from.</param>
    /// <returns>Item from list</returns>
    public new object this[int index]
    {
      get
      {
        // This indexer is 1-based and hides the List indexer. Code holding a List<object> or IList
        // reference still gets 0-based access. Empty or out-of-range gives an empty string.
        if (Count > 0)
        {
          var listIndex = UpdateIndex(index, Count);
          if (listIndex >= 0)
          {
            return base[listIndex];
          }
        }
        return string.Empty;
      }
    }

    /// <summary>
    /// Initializes an instance of the <see cref="ValueCollection"/> class.
    /// </summary>
    public ValueCollection()
    {
    }

    /// <summary>
    /// Initializes an instance of the <see cref="ValueCollection"/> class.
    /// </summary>
    /// <param name="values">The enumeration to test.</param>
    public ValueCollection(IEnumerable<object> values)
      : base((values != null) ? values.Count() : 0)
    {
      // Count() above has already enumerated values once, so a lazy query runs twice.
      AddRange(values);
    }

    /// <summary>
    /// Initializes an instance of the <see cref="ValueCollection"/> class.
    /// </summary>
    /// <param name="values">The enumerator to test.</param>
    public ValueCollection(IEnumerator values)
    {
      if (values != null)
      {
        while (values.MoveNext())
        {
          Add(values.Current);
        }
      }
    }

    /// <summary>
    /// Updates the index marker based upon the <paramref name="count"/>.
    /// </summary>
    /// <param name="index">Index to check.</param>
    /// <param name="count">Current length of set.</param>
    /// <returns>Valid index.</returns>
    public static int UpdateIndex(int index, int count)
    {
      // With count 3: 2 gives 1, 0 gives 0, -1 gives 2, -3 gives 0, and 4 or -4 give -1.
      if (count > 0 && Math.Abs(index) <= count)
      {
        if (index > 0)
        {
          return index - 1;
        }
        else if (index >= 0)
        {
          return 0;
        }
        return count + index;
      }
      return -1;
    }

    /// <summary>
    /// Adds an object to the end of the list.
    /// </summary>
    /// <param name="value">The object to be added to the end of the collection.</param>
    public new void Add(object value)
    {
      // Add and AddRange store null as an empty string.
      base.Add(value ?? string.Empty);
    }

    /// <summary>
    /// Adds the elements of the specified collection to the end of the collection.
    /// </summary>
    /// <param name="values">The collection whose elements should be added to the end of the collection.</param>
    public new void AddRange(IEnumerable<object> values)
    {
      if (values != null)
      {
        int start = this.Count;
        // start marks the first appended item, so only the new items are checked for null.
        base.AddRange(values);
        for (; start < this.Count; start++)
        {
          if (base[start] == null)
          {
            base[start] = string.Empty;
          }
        }
      }
    }

    /// <summary>
    /// Sorts the elements in the collection using the specified comparer.
    /// </summary>
    public new void Sort()
    {
      // Hides List.Sort. A call made through a List<object> reference uses the default comparer
      // instead.
      base.Sort(new ValueComparer());
    }

    /// <inheritdoc />
    public override string ToString()
    {
      var s = new StringBuilder("{");
      for (int i = 0; i < Count; i++)
      {
        if (base[i] != null)
        {
          s.Append(base[i]);
        }
        else
        {
          s.Append("null");
        }
        s.Append(", ");
      }
      if (s.Length > "{".Length)
      {
        s.Remove(s.Length - ", ".Length, ", ".Length);
      }
      s.Append("}");
      return s.ToString();
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      if (obj == null || this.GetType() != obj.GetType())
      {
        return false;
      }

      var other = (ValueCollection)obj;
      if (this.Count != other.Count)
      {
        return false;
      }
      // Runs from 1 because this[] is 1-based here.
      for (int index = 1; index <= other.Count; index++)
      {
        if (this[index] == null ^ other[index] == null)
        {
          return false;
        }
        else if (this[index] != null && !this[index].Equals(other[index]))
        {
          return false;
        }
      }
      return true;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
      var result = 0;
      foreach (var x in this)
      {
        result ^= x.GetHashCode();
      }
      return result;
    }

    /// <summary>
    /// Defines a method that a type implements to compare two values.
    /// </summary>
    private class ValueComparer : IComparer<object>
    {
      /// <summary>
      /// Gets a given list of items into sorted order with <paramref name="x"/> and <paramref name="y"/>.
      /// </summary>
      /// <param name="x">The first object to compare.</param>
      /// <param name="y">The second object to compare.</param>
      /// <returns>A signed integer that indicates the relative values of <paramref name="x"/> and <paramref name="y"/>, as shown in the following table.</returns>
      public int Compare(object x, object y)
      {
        // Handle a "empty" value.
        if (IsEmpty(x))
        {
          // Null and "" sort before every other value, and two empties are equal. The overall
          // order is: empties, numbers, dates, strings.
          return CompareEmpty(y);
        }
        else if (IsEmpty(y))
        {
          return 1;
        }

        // Passed the eariler checks so the types are non-null.
        var result = 0;
        var xType = x.GetType();
        var yType = y.GetType();
        Debug.Assert(xType != null);
        Debug.Assert(yType != null);
        if (xType == yType)
        {
          // Comparer.Default needs IComparable and compares strings with the current culture.
          return Comparer.Default.Compare(x, y);
        }
        else if (x.IsNumeric() && y.IsNumeric())
        {
          // Mixed numeric types, such as int and double, are compared through dynamic subtraction.
          return CompareNumeric(x, y);
        }
        else if (x.IsNumeric())
        {
          return CompareNumeric(y);
        }
        else if (x is DateTime)
        {
          return CompareDateTime(y);
        }
        else if (x is string)
        {
          return CompareString(y);
        }
        // Pairs not covered above count as equal. List.Sort is unstable, so their relative order
        // is not kept.
        return result;
      }

      /// <summary>
      /// Compares the given object's emptiness with an empty object.
      /// </summary>
      /// <param name="o">The second object to compare.</param>
      /// <returns>The comparison same as <see cref="int"/> but for numbers and empty objects.</returns>
      private int CompareEmpty(object o)
      {
        if (!IsEmpty(o))
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// Compares the given object with a numeric <paramref name="x"/> and <paramref name="y"/>.
      /// </summary>
      /// <param name="x">The first object to compare.</param>
      /// <param name="y">The second object to compare.</param>
      /// <returns>The comparison same as <see cref="int"/> but for numbers and empty objects.</returns>
      private int CompareNumeric(object x, object y)
      {
        // Decimal has no operators shared with double, so such pairs are compared as doubles.
        if (x is decimal || y is decimal)
        {
          return Convert.ToDouble(x).CompareTo(Convert.ToDouble(y));
        }
        dynamic a = x;
        dynamic b = y;
        dynamic difference = a - b;
        // Differences below double.Epsilon count as equal; for integer types this means exact
        // equality.
        if (Math.Abs(difference) < double.Epsilon)
        {
          return 0;
        }
        else if (difference > 0)
        {
          return 1;
        }
        return -1;
      }

      /// <summary>
      /// Compares the given object with a numeric <paramref name="o"/>.
      /// </summary>
      /// <param name="o">The second object to compare.</param>
      /// <returns>The comparison same as <see cref="int"/> but for numbers and empty objects.</returns>
      private int CompareNumeric(object o)
      {
        if (!o.IsNumeric())
        {
          return -1;
        }
        return 0;
      }

      /// <summary>
      /// Compares the given object with a <see cref="DateTime"/> <paramref name="o"/>.
      /// </summary>
      /// <param name="o">The second object to compare.</param>
      /// <returns>The comparison same as <see cref="int"/> but for date and empty objects.</returns>
      private int CompareDateTime(object o)
      {
        if (!o.IsNumeric())
        {
          return -1;
        }
        return 1;
      }

      /// <summary>
      /// Compares the given object with a string <paramref name="o"/>.
      /// </summary>
      /// <param name="o">The second object to compare.</param>
      /// <returns>The comparison same as <see cref="int"/> but for strings and empty objects.</returns>
      private int CompareString(object o)
      {
        if (!o.IsNumeric() && !(o is DateTime))
        {
          return -1;
        }
        return 1;
      }

      /// <summary>
      /// Determines whether the specified object <paramref name="o"/> is null or an empty string.
      /// </summary>
      /// <param name="o">The object to test.</param>
      /// <returns>Whether the object is empty or not.</returns>
      private bool IsEmpty(object o)
      {
        if (o != null)
        {
          var s = o as string;
          // Only null and "" count as empty; whitespace does not.
          if (s != null && string.IsNullOrEmpty(s))
          {
            return true;
          }
          return false;
        }
        return true;
      }
    }
  }
}
