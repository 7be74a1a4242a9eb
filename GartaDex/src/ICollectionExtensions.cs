/*
 * Adds every element of a sequence to any collection, one Add call per item, in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace GartaDex
{
    static class ICollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
                throw new ArgumentNullException("items");

            foreach (var item in items)
                collection.Add(item);
        }
    }
}
