/*
 * Supplies sequence helpers: ForEach runs an action per item, optionally with a running index;
 * Join flattens values and nested arrays into one delimited string; and the natural-order sorts
 * plug NaturalComparer into LINQ ordering.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GartaDex
{
    public static class IEnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> list, Action<T> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            if (list == null)
                throw new ArgumentNullException("list");

            foreach (var item in list)
                action(item);
        }

        public static void ForEach<T>(this IEnumerable<T> list, Action<T, int> action)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            if (list == null)
                throw new ArgumentNullException("list");

            // The index starts at zero and rises by one per item, so the action sees 0, 1, 2 and
            // so on in enumeration order.
            var index = 0;
            foreach (var item in list)
                action(item, index++);
        }

        /// <summary>
        /// A null sequence yields an empty string rather than throwing.
        /// </summary>
        public static string Join(this IEnumerable values, string joinString, string quoteString = null)
        {
            var builder = new StringBuilder();

            if (values != null)
            {
                foreach (var value in values)
                {
                    var array = value as Array;
                    // Array elements recurse into a braced group whose items are joined the same
                    // way, and the group is then followed by the separator like any other item.
                    if (array != null)
                    {
                        builder.Append("{");
                        builder.Append(array.Join(joinString, quoteString));
                        builder.Append("}");
                        builder.Append(joinString);
                    }
                    else
                    {
                        // Every item, the last included, is followed by joinString; the trailing
                        // copy is removed once after the loop, and nothing is removed when
                        // joinString is null or empty.
                        builder.Append(Convert.ToString(value).Quote(quoteString));
                        builder.Append(joinString);
                    }
                }
                // remove last join string
                if (!string.IsNullOrEmpty(joinString) && builder.Length >= joinString.Length)
                    builder.Remove(builder.Length - joinString.Length, joinString.Length);
            }

            return builder.ToString();
        }

        public static IEnumerable<TSource> OrderByNatural<TSource, TKey>(this IEnumerable<TSource> list, Func<TSource, TKey> keySelector)
        {
            if (list == null)
                throw new ArgumentNullException("list");

            // OrderBy is deferred, so keys are compared only when the result is enumerated;
            // NaturalComparer orders string keys and treats all other key types as equal, which
            // leaves them in their original order because LINQ ordering is stable.
            if (keySelector != null)
                return list.OrderBy(keySelector, new NaturalComparer<TKey>());

            throw new ArgumentNullException("keySelector");
        }

        public static IEnumerable<TSource> OrderByDescendingNatural<TSource, TKey>(this IEnumerable<TSource> list, Func<TSource, TKey> keySelector)
        {
            if (list == null)
                throw new ArgumentNullException("list");
            
            if (keySelector != null)
                return list.OrderByDescending(keySelector, new NaturalComparer<TKey>());

            throw new ArgumentNullException("keySelector");
        }
    }
}
