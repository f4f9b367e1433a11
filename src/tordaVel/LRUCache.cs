using System;
using System.Collections.Generic;

namespace tordaVel
{
    /// <summary>
    /// Represents an in-memory cache with a maximum size.
    /// </summary>
    /// <typeparam name="TKey">The type of the keys.</typeparam>
    /// <typeparam name="TValue">The type of the values.</typeparam>
    public class LRUCache<TKey, TValue> where TValue : class
    {
        /// <summary>
        /// Entries keep the order in which they were last stored or read. Put, Get and the indexer
        /// re-add a key at the end, so the first entry is the least recently used.
        /// </summary>
        private readonly LRUMap<TKey, TValue> map;
        private readonly object thisLock = new object();
        /// <summary>
        /// This is the sum of SafeSizeOf over every entry in the map. It is only changed under
        /// thisLock, together with the map.
        /// </summary>
        private int size;
        private int maxSize;

        private int putCount;
        private int createCount;
        private int evictionCount;
        private int hitCount;
        private int missCount;

        /// <summary>
        /// Creates a new <see cref="LRUCache{TKey,TValue}"/> with the specified maximum size.
        /// </summary>
        /// <param name="maxSize">The new maximum size of this cache.</param>
        public LRUCache(int maxSize)
        {
            // A positive bound is required. Only EvictAll passes a lower value, and it goes
            // directly to TrimToSize.
            if (maxSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxSize), "maxSize <= 0");
            }
            this.maxSize = maxSize;
            this.map = new LRUMap<TKey, TValue>();
        }

        /// <summary>
        /// Resizes this cache to the specified maximum size. <see cref="TrimToSize"/> is called immediately with the new maximum size.
        /// </summary>
        /// <param name="maxSize">The new maximum size of this cache.</param>
        public void Resize(int maxSize)
        {
            if (maxSize <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(maxSize), "maxSize <= 0");
            }
            lock (thisLock)
            {
                this.maxSize = maxSize;
            }
            // This runs after the lock is released. TrimToSize takes the lock again for each
            // eviction, so the callbacks run outside it.
            TrimToSize(maxSize);
        }

        /// <summary>
        /// Retrieves the value for the specified key.
        /// </summary>
        /// <param name="key">The key to look for.</param>
        /// <returns>The corresponding value.</returns>
        public TValue Get(TKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            TValue valueToReturn;
            lock (thisLock)
            {
                // The map's indexer returns null for an absent key. This is why null values are
                // refused and TValue must be a class.
                valueToReturn = map[key];
                if (valueToReturn != null)
                {
                    hitCount++;
                    return valueToReturn;
                }

                missCount++;
            }

            /* Attempt to create a value. This may take a long time, and the map
             * may be different when create() returns. If a conflicting value was
             * added to the map while create() was working, we leave that value in
             * the map and release the created value.
             */
            var createdValue = Create(key);
            // Only the miss is counted, because nothing was stored.
            if (createdValue == null)
            {
                return default(TValue);
            }

            lock (thisLock)
            {
                createCount++;
                valueToReturn = map[key];
                // Each write re-adds the key at the end. On a conflict, the value that was already
                // there is restored as the newest entry, and size is left unchanged.
                map[key] = createdValue;

                if (valueToReturn != null)
                {
                    // There was a conflict so undo that last put
                    map[key] = valueToReturn;
                }
                else
                {
                    size += SafeSizeOf(key, createdValue);
                }
            }

            if (valueToReturn != null)
            {
                // The created value is reported as replaced by the existing one, so an override
                // can release it.
                EntryRemoved(false, key, createdValue, valueToReturn);
                return valueToReturn;
            }

            // Trimming is only needed when an entry was actually added.
            TrimToSize(maxSize);
            return createdValue;
        }

        /// <summary>
        /// Caches <paramref name="value"/> for <paramref name="key"/>. The
        /// value is moved to the head of the queue.
        /// </summary>
        /// <param name="key">The key to store.</param>
        /// <param name="value">The value to store.</param>
        public TValue Put(TKey key, TValue value)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            TValue previous;
            lock (thisLock)
            {
                putCount++;
                // The new entry's size is added before the old one is subtracted. For example,
                // replacing a size-3 value with a size-5 value changes size by +5 - 3 = +2.
                size += SafeSizeOf(key, value);
                previous = map[key];
                map[key] = value;
                if (previous != null)
                {
                    size -= SafeSizeOf(key, previous);
                }
            }
            if (previous != null)
            {
                // This runs after the lock is released, with the displaced value as old and the
                // stored value as new.
                EntryRemoved(false, key, previous, value);
            }
            TrimToSize(maxSize);
            return previous;
        }

        /// <summary>
        /// Removes the eldest entries until the total size is no greater than
        /// <paramref name="maxSize"/>, calling <see cref="EntryRemoved"/> on each removed
        /// entry.
        /// </summary>
        /// <param name="maxSize">The maximum size the cache may have afterwards.</param>
        public void TrimToSize(int maxSize)
        {
            while (true)
            {
                TKey key;
                TValue value;
                lock (thisLock)
                {
                    // A negative total, or a non-zero total with an empty map, means SizeOf
                    // returned different results for the same entry over time.
                    if (size < 0 || (map.Count == 0 && size != 0))
                    {
                        throw new InvalidProgramException(GetType().Name + ".SizeOf() is reporting inconsistent results!");
                    }

                    // With maxSize -1 this never holds. Eviction then continues until the map is
                    // empty and Eldest returns null.
                    if (size <= maxSize)
                    {
                        break;
                    }

                    var toEvict = map.Eldest;
                    if (!toEvict.HasValue)
                    {
                        break;
                    }

                    key = toEvict.Value.Key;
                    value = toEvict.Value.Value;
                    map.Remove(key);
                    size -= SafeSizeOf(key, value);
                    evictionCount++;
                }

                // Each eviction is reported separately, outside the lock, with evicted set to true
                // and a null new value.
                EntryRemoved(true, key, value, null);
            }
        }

        /// <summary>
        /// Removes the entry for <paramref name="key"/> if it exists.
        /// </summary>
        /// <param name="key">The key for the entry to remove.</param>
        /// <returns>The value for <paramref name="key"/> if it existed.</returns>
        public TValue Remove(TKey key)
        {
            if (key == null)
            {
                throw new ArgumentNullException(nameof(key));
            }
            TValue previous;
            lock (thisLock)
            {
                // LRUMap.Remove returns null when the key is absent, so nothing is subtracted or
                // reported in that case.
                previous = map.Remove(key);
                if (previous != null)
                {
                    size -= SafeSizeOf(key, previous);
                }
            }
            if (previous != null)
            {
                EntryRemoved(false, key, previous, null);
            }

            return previous;
        }

        /// <summary>
        /// Called for entries that have been evicted or removed. This method is
        /// invoked when a value is evicted to make space, removed by a call to
        /// <see cref="Remove"/>, or replaced by a call to <see cref="Put"/>. The
        /// default implementation does nothing.
        /// </summary>
        /// <param name="key">The key for this entry.</param>
        /// <param name="oldValue">The old value for this entry.</param>
        /// <param name="newValue">The new value for this entry if the entry was removed
        /// due to a <see cref="Put"/>, or null otherwise.</param>
        protected virtual void EntryRemoved(bool evicted, TKey key, TValue oldValue, TValue newValue)
        {
        }

        /// <summary>
        /// Called after a cache miss to compute a value for the corresponding
        /// key. Returns the computed value or null if no value can be computed.
        /// The default implementation returns null.
        /// </summary>
        protected virtual TValue Create(TKey key)
        {
            return null;
        }

        /// <summary>
        /// Refusing negative sizes keeps the running total from going below zero. This holds as
        /// long as SizeOf is consistent for an entry.
        /// </summary>
        private int SafeSizeOf(TKey key, TValue value)
        {
            int result = SizeOf(key, value);
            if (result < 0)
            {
                throw new InvalidProgramException("Negative size: " + key + "=" + value);
            }
            return result;
        }

        /// <summary>
        /// Returns the size of the entry for <paramref name="key"/> and
        /// <paramref name="value"/> in user-defined units.
        /// The default implementation returns 1 so that size is the number of
        /// entries and max size is the maximum number of entries.
        /// </summary>
        protected virtual int SizeOf(TKey key, TValue value)
        {
            // With a size of 1 per entry, size counts entries and maxSize is an entry limit.
            return 1;
        }

        /// <summary>
        /// Clear the cache. 
        /// </summary>
        public void EvictAll()
        {
            TrimToSize(-1); // -1 will evict 0-sized elements
        }

        /// <summary>
        /// Returns the current size of the cache in user-defined units. 
        /// </summary>
        public int Size
        {
            get
            {
                lock (thisLock)
                {
                    return size;
                }
            }
        }

        /// <summary>
        /// Returns the maximum size of the cache in user-defined units. 
        /// </summary>
        public int MaxSize
        {
            get
            {
                lock (thisLock)
                {
                    return maxSize;
                }
            }
        }

        /// <summary>
        /// Returns the hit count of the cache. 
        /// </summary>
        public int HitCount
        {
            get
            {
                lock (thisLock)
                {
                    return hitCount;
                }
            }
        }

        /// <summary>
        /// Returns the miss count of the cache. 
        /// </summary>
        public int MissCount
        {
            get
            {
                lock (thisLock)
                {
                    return missCount;
                }
            }
        }

        /// <summary>
        /// Returns the create count of the cache. 
        /// </summary>
        public int CreateCount
        {
            get
            {
                lock (thisLock)
                {
                    return createCount;
                }
            }
        }

        /// <summary>
        /// Returns the put count of the cache. 
        /// </summary>
        public int PutCount
        {
            get
            {
                lock (thisLock)
                {
                    return putCount;
                }
            }
        }

        /// <summary>
        /// Returns the eviction count of the cache. 
        /// </summary>
        public int EvictionCount
        {
            get
            {
                lock (thisLock)
                {
                    return evictionCount;
                }
            }
        }

        /// <summary>
        /// Returns a copy of the current contents of the cache, least recently used first.
        /// </summary>
        public IDictionary<TKey, TValue> Snapshot()
        {
            lock (thisLock)
            {
                // The copy is made under the cache lock. The copy has its own locks and is not
                // linked to the cache afterwards.
                return new LRUMap<TKey, TValue>(map);
            }
        }

        /// <summary>
        /// A string representing the current state of the cache.
        /// </summary>
        public override string ToString()
        {
            lock (thisLock)
            {
                return "[LRUCache: "
                    + "Size=" + size
                    + ", MaxSize=" + maxSize
                    + ", HitCount=" + hitCount
                    + ", MissCount=" + missCount
                    + ", CreateCount=" + createCount
                    + ", PutCount=" + putCount
                    + ", EvictionCount=" + evictionCount
                    + "]";
            }
        }

        /// <summary>
        /// Represents a LRU (least recently used) map.
        /// </summary>
        /// <typeparam name="K">The type of the keys.</typeparam>
        /// <typeparam name="V">The type of the values.</typeparam>
        private class LRUMap<K, V> : OrderedDictionary<K, V> where V : class
        {
            /// <summary>
            /// This lock is separate from the base class lock and from the cache's lock. The
            /// cache's own lock is what keeps map and size in step.
            /// </summary>
            private readonly object thisLock = new object();

            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="LRUMap{K,V}"/> class that contains no items.
            /// </summary>
            public LRUMap()
            {
            }

            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="LRUMap{K,V}"/> class that contains copies
            /// of the items in the specified dictionary.
            /// </summary>
            /// <param name="map">The dictionary whose items will be copied to this dictionary.</param>
            public LRUMap(IDictionary<K, V> map)
            {
                foreach (var entry in map)
                {
                    Add(entry);
                }
            }

            /// <summary>
            /// Gets or sets the value associated with the specified key.
            /// </summary>
            /// <param name="key">The key to look for in the dictionary.</param>
            public new V this[K key]
            {
                get
                {
                    lock (thisLock)
                    {
                        V result;
                        // TryGetValue leaves null when the key is absent, so this indexer returns
                        // null instead of throwing like the base indexer. A hit re-adds the key at
                        // the end, so the first entry is the least recently used.
                        if (TryGetValue(key, out result))
                        {
                            Add(key, result);
                        }
                        return result;
                    }
                }
                set
                {
                    lock (thisLock)
                    {
                        // Add removes any existing entry first, so setting a key moves it to the
                        // end.
                        Add(key, value);
                    }
                }
            }

            /// <summary>
            /// Removes the value with the specified key from this dictionary.
            /// </summary>
            /// <param name="key">The key of the item to remove.</param>
            public new V Remove(K key)
            {
                lock (thisLock)
                {
                    V result;
                    // An absent key returns null, and the collection is left untouched.
                    if (TryGetValue(key, out result))
                    {
                        base.Remove(key);
                    }
                    return result;
                }
            }

            public KeyValuePair<K, V>? Eldest
            {
                get
                {
                    lock (thisLock)
                    {
                        // Enumeration follows storage order, so the first item is the eldest. An
                        // empty map yields null.
                        var enumerator = GetEnumerator();
                        if (enumerator.MoveNext())
                        {
                            return enumerator.Current;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }
        }
    }
}
