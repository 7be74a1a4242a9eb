using System;
using System.Collections.Generic;
using System.Linq;

namespace GartaDex
{
    /// <summary>
    /// Provides static extension methods for arrays.
    /// </summary>
    internal static class ArrayExtensions
    {
        /// <summary>
        /// Converts a rectangular array to jagged array of the same data type.
        /// </summary>
        /// <param name="array">
        /// The rectangular array.
        /// </param>
        /// <returns>
        /// An array of arrays that mirrors the rectangular array.
        /// </returns>
        public static object[][] ToJaggedArray(this object[,] array)
        {
            // A null array gives back null rather than throwing, so callers must check the result.
            if (array == null)
            {
                return null;
            }

            // Every row gets the full second-dimension length, so the jagged result is never
            // ragged.
            var result = new object[array.GetLength(0)][];
            for (var index0 = 0; index0 < array.GetLength(0); index0++)
            {
                result[index0] = new object[array.GetLength(1)];
                for (var index1 = 0; index1 < array.GetLength(1); index1++)
                {
                    result[index0][index1] = array[index0, index1];
                }
            }

            return result;
        }

        /// <summary>
        /// Converts a jagged array to a 2-dimensional rectangular array of the same data type.
        /// </summary>
        /// <param name="array">
        /// The jagged array to convert.
        /// </param>
        /// <returns>
        /// A rectangular array that contains the contents of the jagged array.
        /// </returns>
        public static object[,] ToRectangularArray(this object[][] array)
        {
            if (array == null)
            {
                return null;
            }

            var maxRow1 = 0;
            // An empty outer array produces a 0 by 0 result.
            if (array.Length != 0)
            {
                // Assume all rows are the same length
                maxRow1 = array[0].Length;
            }

            var result = new object[array.Length, maxRow1];
            for (var index0 = 0; index0 < array.Length; index0++)
            {
                for (var index1 = 0; index1 < maxRow1; index1++)
                {
                    // Rows shorter than the first row throw IndexOutOfRangeException here. Rows
                    // longer than the first are silently cut short.
                    result[index0, index1] = array[index0][index1];
                }
            }

            return result;
        }

        /// <summary>
        /// Slices a 2-dimensional array.
        /// </summary>
        /// <param name="array">
        /// The array.
        /// </param>
        /// <param name="targetRank0">
        /// The target first rank.
        /// </param>
        /// <param name="targetRank1">
        /// The target second rank.
        /// </param>
        /// <returns>
        /// The sliced array.
        /// </returns>
        public static object[,] Slice(this object[,] array, int targetRank0, int targetRank1)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (targetRank0 < 0)
            {
                throw new ArgumentOutOfRangeException("targetRank0");
            }

            if (targetRank1 < 0)
            {
                throw new ArgumentOutOfRangeException("targetRank1");
            }

            // A target equal to length is allowed, so the full array can be copied. For example, a
            // 3x4 array accepts targetRank0 values from 0 to 3.
            if (targetRank0 > array.GetUpperBound(0) + 1)
            {
                throw new ArgumentOutOfRangeException("targetRank0");
            }

            if (targetRank1 > array.GetUpperBound(1) + 1)
            {
                throw new ArgumentOutOfRangeException("targetRank1");
            }

            var result = new object[targetRank0, targetRank1];
            // The copy always begins at index 0, so the array is assumed to have zero lower
            // bounds.
            for (var index0 = 0; index0 < targetRank0; index0++)
            {
                for (var index1 = 0; index1 < targetRank1; index1++)
                {
                    result[index0, index1] = array[index0, index1];
                }
            }

            return result;
        }

        /// <summary>
        /// Slices a 2-dimensional array row.
        /// </summary>
        /// <typeparam name="T">
        /// The type of the array.
        /// </typeparam>
        /// <param name="array">
        /// The array.
        /// </param>
        /// <param name="row">
        /// The row to slice.
        /// </param>
        /// <returns>
        /// The sliced array row.
        /// </returns>
        public static IEnumerable<T> SliceRow<T>(this T[,] array, int row)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            if (row < 0)
            {
                throw new ArgumentOutOfRangeException("row");
            }

            // A row equal to the length still passes this check, and the iterator then throws
            // IndexOutOfRangeException on its first element.
            if (row > array.GetUpperBound(0) + 1)
            {
                throw new ArgumentOutOfRangeException("row");
            }

            // The argument checks above run only when enumeration starts, because this method is
            // an iterator.
            for (var index1 = array.GetLowerBound(1); index1 <= array.GetUpperBound(1); index1++)
            {
                yield return array[row, index1];
            }
        }

        /// <summary>
        /// This returns the Cartesian product, with the first collection varying slowest. For
        /// example, {1,2} and {a,b} give 1a, 1b, 2a, 2b.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GetCombinations<T>(this IEnumerable<IEnumerable<T>> elementCollections)
        {
            if (elementCollections == null)
            {
                throw new ArgumentNullException(nameof(elementCollections));
            }

            // Each Count(), First() and Skip() call can enumerate the source again, so lazy or
            // single-use sequences should be materialised first.
            if (elementCollections.Count() == 0)
            {
                return Enumerable.Empty<IEnumerable<T>>();
            }

            if (elementCollections.Count() == 1)
            {
                // A single collection yields one single-element combination per value. If any
                // collection is empty, the whole result is empty.
                return elementCollections.First().Select(value => new[] { value });
            }

            var first = elementCollections.First();
            var result = new List<IEnumerable<T>>();
            var combinations = GetCombinations(elementCollections.Skip(1));
            foreach (var element in first)
            {
                foreach (var combination in combinations)
                {
                    // Each combination is a lazy Concat over shared tails, built from the inner
                    // list that the recursion returns.
                    result.Add(new[] { element }.Concat(combination));
                }
            }

            return result;
        }
    }
}
