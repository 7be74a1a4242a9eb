/*
 * Adds a RemoveWhere extension that deletes every element matching a predicate from any
 * ICollection, and throws ArgumentNullException when either argument is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelviDor.Accounts.Core.Extensions
{
    internal static class ICollectionExtensions
    {
        public static void RemoveWhere<T>(this ICollection<T> collection, Func<T, bool> predicate)
        {
            if (collection == null)
            {
                throw new ArgumentNullException(nameof(collection));
            }
            if (predicate == null)
            {
                throw new ArgumentNullException(nameof(predicate));
            }

            // The matches are copied into an array first, because removing items while enumerating
            // the collection itself would invalidate the enumerator on collections such as
            // List<T>.
            var itemsToRemove = collection.Where(predicate).ToArray();

            foreach (var itemToRemove in itemsToRemove)
            {
                collection.Remove(itemToRemove);
            }
        }
    }
}
