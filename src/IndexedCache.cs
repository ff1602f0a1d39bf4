/*
 * Maps keys to values and, when given a positive capacity, evicts the least recently used key once
 * that many are held. A list keeps the keys in recency order, and PopUp moves a key to the front
 * on every Add and every successful TryGetValue. With zero or negative capacity the list is null
 * and the cache grows without limit.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalbevan
{
    public class IndexedCache<TKey, TValue>: IEnumerable<KeyValuePair<TKey, TValue>>
    {
        private readonly Int32 _capacity;
        private readonly Dictionary<TKey, TValue> _cache;
        /// <summary>
        /// Null when unbounded. Otherwise each cached key appears once, with the most recently used
        /// key at index 0.
        /// </summary>
        private readonly List<TKey> _order;

        public Int32 Count => this._cache.Count;

        public IndexedCache(): this(-1, null) {}

        public IndexedCache(Int32 capacity): this(capacity, null) {}

        public IndexedCache(Int32 capacity, IEqualityComparer<TKey> comparer)
        {
            this._capacity = capacity;
            this._cache = capacity > 0
                ? new Dictionary<TKey, TValue>(capacity, comparer) : new Dictionary<TKey, TValue>(comparer);
            this._order = capacity > 0 ? new List<TKey>(capacity) : null;
        }

        public void Clear()
        {
            this._cache.Clear();
            this._order?.Clear();
        }

        /// <summary>
        /// With capacity 2, Add a then Add b gives the order b, a. Add c puts c in front, PopUp
        /// reports it as new and the count 2 equals the capacity, so a, now last, is removed before
        /// c is stored. Re-adding a present key replaces its value without eviction.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            if (this.PopUp(key) && (this._cache.Count == this._capacity))
            {
                this._cache.Remove(this._order[this._order.Count - 1]);
                this._order.RemoveAt(this._order.Count - 1);
            }
            this._cache[key] = value;
        }

        public Boolean TryGetValue(TKey key, out TValue value)
        {
            if (this._cache.TryGetValue(key, out value))
            {
                this.PopUp(key);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the key was not in the list before, and a key already first
        /// returns false with no change. Matching uses the dictionary's comparer so both structures
        /// agree on equality. RemoveAll and Insert at index 0 each take time linear in the count.
        /// </summary>
        private Boolean PopUp(TKey key)
        {
            if (this._order != null)
            {
                var found = false;
                if (this._order.Count > 0)
                {
                    if (this._cache.Comparer.Equals(this._order[0], key))
                    {
                        return false;
                    }
                    found = this._order.RemoveAll(k => this._cache.Comparer.Equals(k, key)) > 0;
                }
                this._order.Insert(0, key);
                return !found;
            }
            return false;
        }

        /// <summary>
        /// Yields pairs in dictionary order, not recency order, and leaves recency unchanged.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return this._cache.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._cache.GetEnumerator();
        }
    }

    public class IndexedCacheNoCase<TValue>: IndexedCache<String, TValue>
    {
        public IndexedCacheNoCase(): base(-1, StringExtensions.StringComparerNoCase) {}

        public IndexedCacheNoCase(Int32 capacity): base(capacity, StringExtensions.StringComparerNoCase) {}
    }
}
