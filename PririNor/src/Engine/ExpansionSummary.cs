using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PririNor.Engine {
  /// <summary>
  /// This is a class used for keeping track of what sorts of changes happened
  /// when a cell got expanded.
  /// </summary>
  [DebuggerDisplay("Index:{" + nameof(Index) + "}, Reg:{" + nameof(Region) + "}, #{" + nameof(Count) + "}")]
  class ExpansionSummary {
    /// <summary>
    /// The index of the cell without respect to other expanded cells.   Starts at
    /// 1.
    /// </summary>
    public int Index { get; private set; }
    /// <summary>
    /// The number of cells originally occupied by this cell before expansion.
    /// </summary>
    public int Region { get; private set; }
    /// <summary>
    /// The number of direct child replicators.  Each child is in the 
    /// ExpansionSummary.Children list.
    /// </summary>
    public int ChildReplicatorCount { get; private set; }
    /// <summary>
    /// Gets or sets the number of results this cell generated.
    /// </summary>
    public int Count { get; set; }
    /// <summary>
    /// Gets the children of this replicator.
    /// </summary>
    public List<ExpansionSummary> Children { get; } = new List<ExpansionSummary>();

    /// <summary>
    /// Initializes a new instance of the <see cref="ExpansionSummary"/> class.
    /// </summary>
    /// <param name="index">The index of this replicator.</param>
    /// <param name="region">The number of cells this replicator occupied before
    /// being expanded.</param>
    /// <param name="childReplicatorCount">The number of child replicators that
    /// this replicator holds.</param>
    /// <param name="resultCount">The number of results this replicator
    /// generated (and therefore, the size of the replicator).</param>
    public ExpansionSummary(int index, int region, int childReplicatorCount, int resultCount) {
      // Index and Region start at 1; ChildReplicatorCount and resultCount may be zero.
      if (index < 1) {
        throw new ArgumentOutOfRangeException(nameof(index));
      }
      if (region < 1) {
        throw new ArgumentOutOfRangeException(nameof(region));
      }
      if (childReplicatorCount < 0) {
        throw new ArgumentOutOfRangeException(nameof(childReplicatorCount));
      }
      if (resultCount < 0) {
        throw new ArgumentOutOfRangeException(nameof(resultCount));
      }
      Index = index;
      Region = region;
      ChildReplicatorCount = childReplicatorCount;
      Count = resultCount;
    }

    /// <summary>
    /// Returns the total number of cells below this cell changed as a result
    /// of this cell's expansion.
    /// </summary>
    /// <returns>The number of cells affected.</returns>
    public int TotalShift() {
      // Zero when the cell produced at most one result and its children did not grow, e.g. Region
      // 2 with Count 0 gives 2 - 2.
      return TotalSize() - Region;
    }

    /// <summary>
    /// Returns the total number of cells that this cell took up after expansion
    /// (including all children).
    /// </summary>
    /// <returns>The number of cells affected.</returns>
    public int TotalSize() {
      // A cell with no results still keeps its original region, so Count 0 counts as 1. For
      // example, Region 2 with Count 3 gives 6. A child with Region 1, Count 4 and no children
      // adds a shift of 3, so the total is 9 and TotalShift is 7.
      var total = Region * Math.Max(Count, 1);
      foreach (var child in Children) {
        // Only the growth of each child is added, since a child's original cells already lie
        // inside this cell's region.
        total += child.TotalShift();
      }
      return total;
    }

    /// <summary>
    /// Determines whether the specified object is equal to the current object.
    /// </summary>
    /// <param name="obj">The object to compare with the current object.</param>
    /// <returns>
    /// true if the specified object  is equal to the current object; otherwise, false.
    /// </returns>
    public override bool Equals(object obj) {
      if (obj == null || GetType() != obj.GetType()) {
        return false; // obj is null or wrong type
      }
      var that = (ExpansionSummary)obj;
      if (Index != that.Index) {
        return false;
      }
      if (Region != that.Region) {
        return false;
      }
      // ChildReplicatorCount and Children are compared separately, because the constructor does
      // not tie the count to the list.
      if (ChildReplicatorCount != that.ChildReplicatorCount) {
        return false;
      }
      if (Count != that.Count) {
        return false;
      }
      if (Children.Count != that.Children.Count) {
        return false;
      }
      // Children are compared position by position, so the same children in a different order are
      // not equal.
      return !Children.Where(
        (t, i) => !t.Equals(that.Children[i])).Any(); // check children
    }

    /// <summary>Serves as the default hash function.</summary>
    /// <returns>A hash code for the current object.</returns>
    public override int GetHashCode() {
      // The sum ignores child order. Equal objects therefore hash alike, and int addition wraps on
      // overflow without throwing. Count and Children can change after construction, and the hash
      // changes with them.
      var hash = Index.GetHashCode() + Region.GetHashCode() +
        ChildReplicatorCount.GetHashCode() + Count.GetHashCode();

      foreach (var child in Children) {
        hash += child.GetHashCode(); // add children
      }
      return hash;
    }
  }
}
