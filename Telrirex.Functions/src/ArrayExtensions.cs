/*
 * Turns a one- or two-dimensional Array into either a flat object array or a zero-based
 * two-dimensional object array. Flatten picks a path by rank and, for 2-D input, by the byRow
 * flag. The 1-D path calls Flatten again on any element that is itself an Array, so jagged input
 * ends up as one flat list. Expand goes the other way: 1-D input becomes a single column or a
 * single row, a 1×N 2-D array can be turned into an N×1 column, and any other 2-D array is copied
 * with its bounds rebased to zero. Both directions handle non-zero lower bounds by reading through
 * GetValue with offsets.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Telrirex.Functions
{
    internal static class ArrayExtensions
    {
        public static object[] Flatten(this Array array, bool byRow = false)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            if (array.Rank > 2)
            {
                throw new ArgumentException("Array to flatten must not contain more than two dimensions.");
            }

            if (array.Rank == 1)
            {
                return Flatten1DimensionalArray(array);
            }

            if (byRow)
            {
                return Flatten2DimensionalArrayByRow(array);
            }

            return Flatten2DimensionalArrayByColumn(array);
        }
        /// <summary>
        /// Nested arrays are flattened through Flatten with its default byRow = false, so a nested
        /// 2-D element is always flattened in the column order below. Example: {1, {2, 3}, 4}
        /// becomes {1, 2, 3, 4}.
        /// </summary>
        private static object[] Flatten1DimensionalArray(

            Array array)
        {
            var list = new ArrayList();

            var firstElement = array.GetLowerBound(0);
            var lastElement = array.GetUpperBound(0);
            for (var element = firstElement; element <= lastElement; element++)
            {
                var elementValue = array.GetValue(element);
                if (elementValue is Array elementValueArray)
                {
                    list.AddRange(Flatten(elementValueArray));
                }
                else
                {
                    list.Add(elementValue);
                }
            }

            return list.ToArray();
        }

        /// <summary>
        /// Dimension 0 is treated as the column and dimension 1 as the row, and the outer loop runs
        /// over dimension 1, so dimension 0 changes fastest. For a[2,3] the order is a[0,0],
        /// a[1,0], a[0,1], a[1,1], a[0,2], a[1,2].
        /// </summary>
        private static object[] Flatten2DimensionalArrayByColumn(Array array)
        {
            var count = 0;
            var firstColumn = array.GetLowerBound(0);
            var firstRow = array.GetLowerBound(1);
            var lastColumn = array.GetUpperBound(0);
            var lastRow = array.GetUpperBound(1);

            // array.Length is the product of both dimension lengths, so count finishes exactly at
            // the last slot.
            var flattened = new object[array.Length];
            for (var row = firstRow; row <= lastRow; row++)
            {
                for (var column = firstColumn; column <= lastColumn; column++)
                {
                    flattened[count] = array.GetValue(column, row);
                    ++count;
                }
            }

            return flattened;
        }

        /// <summary>
        /// Uses the same naming, but dimension 1 changes fastest here. For a[2,3] the order is
        /// a[0,0], a[0,1], a[0,2], a[1,0], a[1,1], a[1,2].
        /// </summary>
        private static object[] Flatten2DimensionalArrayByRow(Array array)
        {
            var count = 0;
            var firstColumn = array.GetLowerBound(0);
            var firstRow = array.GetLowerBound(1);
            var lastColumn = array.GetUpperBound(0);
            var lastRow = array.GetUpperBound(1);

            var flattened = new object[array.Length];
            for (var column = firstColumn; column <= lastColumn; column++)
            {
                for (var row = firstRow; row <= lastRow; row++)
                {
                    flattened[count] = array.GetValue(column, row);
                    ++count;
                }
            }

            return flattened;
        }

        /// <summary>
        /// convertSingleRowToColumn applies only when dimension 0 has length 1 and dimension 1 has
        /// length greater than 1. A 1×1 array falls through to the plain copy.
        /// </summary>
        public static object[,] Expand(this Array array, bool byRow = false, bool convertSingleRowToColumn = false)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            if (array.Rank == 1)
            {
                // Have to return a 2-D array, but keep the 1-D one transposed either as a row or column
                if (!byRow)
                {
                    // Example: a 1-D array of length 3 becomes a [3,1] column by default, and a
                    // [1,3] row when byRow is set.
                    return ExpandArrayByColumn(array);
                }

                return ExpandArrayByRow(array);
            }

            if (array.Rank == 2 && convertSingleRowToColumn && array.GetLength(0) == 1 && (array.GetLength(1) > 1))
            {
                return ExpandSingleRow(array);
            }

            if (array.Rank == 2)
            {
                // The result is always zero-based, and i + lowerBound maps back into the source. A
                // source with lower bounds 1,1 is read from [1,1] into [0,0].
                var expandedArray = new object[array.GetLength(0), array.GetLength(1)];
                var lowerBound = array.GetLowerBound(0);
                var lowerBound2 = array.GetLowerBound(1);
                for (var i = 0; i < expandedArray.GetLength(0); i++)
                {
                    for (var j = 0; j < expandedArray.GetLength(1); j++)
                    {
                        expandedArray[i, j] = array.GetValue(i + lowerBound, j + lowerBound2);
                    }
                }

                return expandedArray;
            }

            // Reached only for rank 3 or higher, because ranks 1 and 2 both return above.
            throw new ArgumentException("Array rank must be less than or equal to 2.");
        }

        private static object[,] ExpandArrayByRow(Array array)
        {
            var expandedArray = new object[1, array.Length];
            var lowerBound = array.GetLowerBound(0);
            for (var i = 0; i < array.Length; i++)
            {
                expandedArray[0, i] = array.GetValue(i + lowerBound);
            }

            return expandedArray;
        }

        private static object[,] ExpandArrayByColumn(Array array)
        {
            var expandedArray = new object[array.Length, 1];
            var lowerBound = array.GetLowerBound(0);
            for (var i = 0; i < array.Length; i++)
            {
                expandedArray[i, 0] = array.GetValue(i + lowerBound);
            }

            return expandedArray;
        }

        /// <summary>
        /// Converts a 2-D array holding a single row into a 2-D array holding a single column
        /// </summary>
        /// <param name="array">2-D array with a single row</param>
        /// <returns>The expanded array</returns>
        private static object[,] ExpandSingleRow(Array array)
        {
            // The lower bound of dimension 0 is the index of the single row, so only dimension 1
            // is walked.
            var row = array.GetLowerBound(0);
            var lowerBound1 = array.GetLowerBound(1);
            var expandedArray = new object[array.GetLength(1), 1];
            
            for (var i = 0; i < array.GetLength(1); i++)
            {
                expandedArray[i, 0] = array.GetValue(row, i + lowerBound1);
            }

            return expandedArray;
        }
    }
}
