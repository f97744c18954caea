using System;
using System.Collections.Generic;

namespace TalGameCommon.Utils
{
    /// <summary>
    /// Remembers the value the loader gives for each key: the first Get of a key calls the loader,
    /// later Gets return the same value, null included. Thread-safe.
    /// </summary>
    public class UKCache<K, V>
    {
        private readonly Func<K, V> loader;
        private readonly Dictionary<K, V> entries = new Dictionary<K, V>();

        public UKCache(Func<K, V> loader)
        {
            if (loader == null)
            {
                throw new ArgumentNullException("loader");
            }
            this.loader = loader;
        }

        public V Get(K key)
        {
            lock (entries)
            {
                V value;
                if (!entries.TryGetValue(key, out value))
                {
                    value = loader(key);
                    entries[key] = value;
                }
                return value;
            }
        }
    }
}
