/*
 * Wraps a ConcurrentDictionary behind a small cache API. Each call is one thread-safe dictionary
 * operation. Set overwrites any existing entry, so the last write for a key wins. Values is a
 * snapshot, so later changes do not affect an enumeration already taken.
 */
namespace SelviZa.Stelvio.Core.Configuration.Serializer
{
    using System.Collections.Concurrent;
    using System.Collections.Generic;

    internal class CacheStore<TKey, TValue>
    {
        private readonly ConcurrentDictionary<TKey, TValue> _cache = new ConcurrentDictionary<TKey, TValue>();

        public ICollection<TValue> Values => _cache.Values;

        public bool Any()
        {
            return _cache.Count > 0;
        }

        public void Clear()
        {
            _cache.Clear();
        }

        public bool ContainsKey(TKey key)
        {
            return _cache.ContainsKey(key);
        }

        public void Set(in TKey key, TValue value)
        {
            _cache[key] = value;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _cache.TryGetValue(key, out value);
        }
    }
}
