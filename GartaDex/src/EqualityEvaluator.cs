/*
 * Adapts a pair of delegates to IEqualityComparer<T>, so a caller-supplied equality test and
 * optional hash function can be handed to collections and LINQ.
 */
using System;
using System.Collections.Generic;

namespace GartaDex
{
    internal class EqualityEvaluator<T> : IEqualityComparer<T>
    {
        private Func<T, T, bool> Comparer { get; set; }
        private Func<T, int> GetHashCodeFunction { get; set; }

        public EqualityEvaluator(Func<T, T, bool> comparer, Func<T, int> getHashCode = null)
        {
            Comparer = comparer ?? throw new ArgumentNullException(nameof(comparer));
            // Without a hash delegate, the object's own GetHashCode is used, so callers must keep
            // it consistent with the comparer.
            GetHashCodeFunction = getHashCode ?? (obj => obj.GetHashCode());
        }

        public bool Equals(T x, T y)
        {
            return Comparer(x, y);
        }

        public int GetHashCode(T obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            return GetHashCodeFunction(obj);
        }
    }
}
