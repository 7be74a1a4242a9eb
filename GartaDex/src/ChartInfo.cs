using System;

namespace GartaDex
{
    /// <summary>
    /// Container for holding chart information.
    /// </summary>
    [Serializable]
    public class ChartInfo
    {
        #region Properties

        /// <summary>
        /// Gets the name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the unique name.
        /// </summary>
        public string UniqueName { get; }

        /// <summary>
        /// Height proportion.
        /// proportion is determined as row span in table layout panel of sheet where chart is placed.
        /// </summary>
        public double HeightProportion { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// Initialize chart info.
        /// </summary>
        /// <param name="name">Display name of the chart.</param>
        /// <param name="heightProportion">Height proportion of chart.</param>
        /// <param name="uniqueName">Unique name of the chart.</param>
        public ChartInfo(string name, double heightProportion, string uniqueName)
        {
            // No validation is done; null names and any heightProportion value are stored as
            // given.
            Name = name;
            HeightProportion = heightProportion;
            UniqueName = uniqueName;
        }

        #endregion

        #region Equals and GetHashCode Implementation

        /// <summary>
        /// Determines equality with another object.
        /// </summary>
        /// <param name="obj">
        /// The object to compare to.
        /// </param>
        /// <returns>
        /// Returns <c>true</c> if objects are equal.
        /// </returns>
        public override bool Equals(object obj)
        {
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var item = (ChartInfo)obj;
            if (Name != item.Name)
            {
                return false;
            }

            // Doubles are compared exactly, so proportions computed in different ways may not be
            // equal.
            return HeightProportion == item.HeightProportion && UniqueName == item.UniqueName;
        }

        /// <summary>
        /// Gets the hash code of the current object.
        /// </summary>
        /// <returns>
        /// The hash code of the current object.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash adds the field hashes together, so it stays consistent with Equals.
            // Swapping Name and UniqueName gives the same hash.
            return 0 + (Name?.GetHashCode() ?? 0) + HeightProportion.GetHashCode() + (UniqueName?.GetHashCode() ?? 0);
        }

        #endregion
    }
}
