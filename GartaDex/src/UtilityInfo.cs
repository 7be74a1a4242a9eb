using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace GartaDex
{
  /// <summary>
  /// Parameters for one UtilityEvaluator call. Two instances compare by value.
  /// </summary>
  public class UtilityInfo
  {
    /// <summary>
    /// Gets or sets the function being executed.
    /// </summary>
    public UtilityTypes UtilityType { get; set; }

    /// <summary>
    /// Gets or sets the index used to return an item from <see cref="Lists"/>.
    /// </summary>
    public int ValueIndex { get; set; }

    /// <summary>
    /// Gets or sets the start date used in a date filter.
    /// </summary>
    public string StartDate
    {
      // Never returns null; a null set is read back as an empty string, so Equals and GetHashCode
      // need no null checks.
      get { return myStartDate ?? (myStartDate = string.Empty); }
      set { myStartDate = value; }
    }
    private string myStartDate;

    /// <summary>
    /// Gets or sets the end date used in a date filter.
    /// </summary>
    public string EndDate
    {
      get { return myEndDate ?? (myEndDate = string.Empty); }
      set { myEndDate = value; }
    }
    private string myEndDate;

    /// <summary>
    /// Gets or sets the value of the Eval() formula(".
    /// </summary>
    public string EvalFormula
    {
      get { return myEvalFormula ?? (myEvalFormula = string.Empty); }
      set { myEvalFormula = value; }
    }
    private string myEvalFormula;

    /// <summary>
    /// Gets or sets the object that is to be formatted.
    /// </summary>
    public object FormatExpression { get; set; }

    /// <summary>
    /// Gets or sets a string that describes format.
    /// </summary>
    public string FormatString
    {
      get { return myFormatString ?? (myFormatString = string.Empty); }
      set { myFormatString = value; }
    }
    private string myFormatString;

    /// <summary>
    /// Gets or sets a string used to concatenate the items in a list.
    /// </summary>
    public string JoinString
    {
      get { return myJoinString ?? (myJoinString = string.Empty); }
      set { myJoinString = value; }
    }
    private string myJoinString;

    /// <summary>
    /// Gets or sets the value sets to be compared.
    /// </summary>
    public IList<ValueCollection> Lists
    {
      // Created empty on first read, so an instance whose Lists was never set equals one whose
      // Lists was set to an empty list.
      get { return myLists ?? (myLists = new List<ValueCollection>()); }
      set { myLists = value; }
    }
    private IList<ValueCollection> myLists;

    /// <summary>
    /// Gets or sets the codeunit used to aggregate amounts.
    /// </summary>
    public string Codeunit { get; set; }

    /// <summary>
    /// Gets or sets the codeunit function used to aggregate amounts.
    /// </summary>
    public string CodeunitFunction { get; set; }

    /// <summary>
    /// Gets or sets the slicer name used to aggregate amounts.
    /// </summary>
    public string SlicerName
    {
      get { return mySlicerName ?? (mySlicerName = string.Empty); }
      set { mySlicerName = value; }
    }
    private string mySlicerName;

    /// <summary>
    /// Initializes a utility whose parameter is <paramref name="utilityType"/>.
    /// </summary>
    public UtilityInfo(UtilityTypes utilityType)
    {
      UtilityType = utilityType;
    }

    /// <inheritdoc />
    public override bool Equals(object obj)
    {
      // Types must match exactly, so a subclass instance never equals a UtilityInfo.
      if (obj == null || this.GetType() != obj.GetType())
      {
        return false;
      }
      UtilityInfo other = (UtilityInfo)obj;

      if (UtilityType != other.UtilityType)
      {
        return false;
      }

      if (ValueIndex != other.ValueIndex)
      {
        return false;
      }

      // Date test
      if (StartDate != other.StartDate)
      {
        return false;
      }
      if (EndDate != other.EndDate)
      {
        return false;
      }
      if (EvalFormula != other.EvalFormula)
      {
        return false;
      }

      // Format test
      if (FormatExpression == null ^ other.FormatExpression == null)
      {
        return false;
      }
      // The XOR above rejects one-sided nulls, so here both values are set or both are null.
      if (FormatExpression != null && !FormatExpression.Equals(other.FormatExpression))
      {
        return false;
      }
       if (FormatString != other.FormatString)
      {
        return false;
      }
      if (JoinString != other.JoinString)
      {
        return false;
      }
      // Codeunit and CodeunitFunction take no part in equality.
      return ListsAreEqual(other.Lists) && SlicerName == other.SlicerName;
    }

    /// <inheritdoc />
    public override int GetHashCode()
    {
      // XORs the field hashes. SlicerName, Codeunit and CodeunitFunction are left out, which still
      // keeps equal objects at equal hashes.
      int result = 0;
      result ^= UtilityType.GetHashCode();
      result ^= StartDate.GetHashCode();
      result ^= EndDate.GetHashCode();
      result ^= FormatExpression == null ? 0 : FormatExpression.GetHashCode();
      result ^= FormatString.GetHashCode();
      result ^= EvalFormula.GetHashCode();
      result ^= JoinString.GetHashCode();
      result ^= ValueIndex.GetHashCode();
      foreach (var x in Lists)
      {
        // Null lists are skipped, in line with ListsAreEqual treating two nulls as equal.
        if (x != null)
        {
          result ^= x.GetHashCode();
        }
      }
      return result;
    }

    /// <summary>
    /// Compares whether the lists are equal.
    /// </summary>
    /// <param name="otherLists">Other list used to compare agaisnt.</param>
    /// <returns>Whether the lists are equal.</returns>
    private bool ListsAreEqual(IList<ValueCollection> otherLists)
    {
      if (Lists.Count != otherLists.Count)
      {
        return false;
      }
      for (int index = 0; index < Lists.Count; index++)
      {
        // Lists are compared by position, so their order matters.
        if (Lists[index] == null ^ otherLists[index] == null)
        {
          return false;
        }
        else if (Lists[index] != null && !Lists[index].Equals(otherLists[index]))
        {
          return false;
        }
      }
      return true;
    }
  }
}
