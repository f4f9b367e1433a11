/*
 * Keeps key/value pairs in the order in which they were last added and supports lookup by key.
 * Entries live in a BackingMap, a KeyedCollection keyed by each pair's Key, so its list order is
 * the insertion order. Add and the indexer setter first remove any entry for the same key, so
 * storing a key again moves it to the end. Most reads and writes take a per-instance lock. That
 * lock is re-entrant, which lets Add call Remove while holding it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace tordaVel
{
    public class OrderedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly BackingMap<TKey, TValue> map = new BackingMap<TKey, TValue>();
        private readonly object thisLock = new object();

        /// <summary>
        /// Wraps the arguments in a pair so that both Add overloads share the move-to-end
        /// behaviour.
        /// </summary>
        public void Add(TKey key, TValue value)
        {
            Add(new KeyValuePair<TKey, TValue>(key, value));
        }

        public override string ToString()
        {
            return map.ToString();
        }

        public TValue this[TKey key]
        {
            get
            {
                lock (thisLock)
                {
                    // Unlike TryGetValue, a missing key makes the KeyedCollection indexer throw
                    // KeyNotFoundException.
                    return map[key].Value;
                }
            }
            set
            {
                lock (thisLock)
                {
                    // Works the same as Add: an existing key is removed and re-appended, so
                    // setting it moves the entry to the end.
                    Add(key, value);
                }
            }
        }

        public int Count
        {
            get
            {
                lock (thisLock)
                {
                    return map.Count;
                }
            }
        }

        public bool IsReadOnly => false;

        public ICollection<TKey> Keys
        {
            get
            {
                lock (thisLock)
                {
                    // Builds a new list in entry order; changing it does not change the
                    // dictionary.
                    var keyList = new List<TKey>();
                    foreach (var entry in map)
                    {
                        keyList.Add(entry.Key);
                    }
                    return keyList;
                }
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                lock (thisLock)
                {
                    // Builds a new list in entry order, oldest first; changing it does not change
                    // the dictionary.
                    var values = new List<TValue>();
                    foreach (var entry in map)
                    {
                        values.Add(entry.Value);
                    }
                    return values;
                }
            }
        }

        /// <summary>
        /// For example, with entries a, b, c, adding b again gives a, c, b, with b holding the new
        /// value.
        /// </summary>
        public void Add(KeyValuePair<TKey, TValue> item)
        {
            lock (thisLock)
            {
                Remove(item.Key); // if item already exists, remove it to force order to be most recent
                map.Add(item);
            }
        }

        public void Clear()
        {
            lock (thisLock)
            {
                map.Clear();
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            // Only the key is compared, so a pair with the same key and a different value still
            // counts as contained.
            return ContainsKey(item.Key);
        }

        public bool ContainsKey(TKey key)
        {
            lock (thisLock)
            {
                return map.Contains(key);
            }
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            lock (thisLock)
            {
                map.CopyTo(array, arrayIndex);
            }
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            // Enumerates in entry order, least recently added first.
            return map.GetEnumerator();
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removes by key alone; the value in item is not compared.
            return Remove(item.Key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            lock (thisLock)
            {
                // Checking first avoids the indexer's exception for a missing key. On a miss,
                // value is default, which is null for reference types.
                if (map.Contains(key))
                {
                    value = map[key].Value;
                    return true;
                }

                value = default(TValue);
                return false;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return map.GetEnumerator();
        }

        public bool Remove(TKey key)
        {
            lock (thisLock)
            {
                return map.Remove(key);
            }
        }
    }

    // This class exists because KeyedCollection's key is Key and we need a KVP.
    // It's backed by a KeyValuePair<TKey, TValue> value, but also stores a Key to be used in KeyForItem.
    internal class BackingMap<TKey, TValue> : KeyedCollection<TKey, KeyValuePair<TKey, TValue>>
    {
        /// <summary>
        /// Uses each pair's own Key as its lookup key, so pairs are stored without a separate key.
        /// </summary>
        protected override TKey GetKeyForItem(KeyValuePair<TKey, TValue> item)
        {
            return item.Key;
        }
    }
}
