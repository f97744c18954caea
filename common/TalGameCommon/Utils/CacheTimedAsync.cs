using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TalGameCommon.Utils
{
    /// <summary>
    /// Cache of values that are fetched in the background and read without waiting. Get returns
    /// the stored value of a key (the type's default while none is stored) and, when the key has no
    /// value or its value is older than timeout seconds, calls the fetcher with the key and the
    /// cache; the fetcher stores its result later with Set. A fetch that was asked for is not asked
    /// again until it has delivered or timeout seconds have passed, and an outdated value keeps
    /// being returned while its refresh runs. Thread-safe.
    /// </summary>
    public class CacheTimedAsync<K, V>
    {
        private class Entry
        {
            public bool HasValue;
            public V Value;
            public double SetAt;
            public bool IsFetching;
            public double FetchStartedAt;
        }

        private readonly Action<K, CacheTimedAsync<K, V>> fetcher;
        private readonly double timeout;
        private readonly Dictionary<K, Entry> entries = new Dictionary<K, Entry>();

        public CacheTimedAsync(Action<K, CacheTimedAsync<K, V>> fetcher, int timeoutInSeconds)
        {
            if (fetcher == null)
            {
                throw new ArgumentNullException("fetcher");
            }
            this.fetcher = fetcher;
            this.timeout = timeoutInSeconds;
        }

        public V Get(K key)
        {
            var now = Now();
            bool fetch = false;
            V value;
            lock (entries)
            {
                Entry entry;
                if (!entries.TryGetValue(key, out entry))
                {
                    entry = new Entry();
                    entries[key] = entry;
                }
                bool outdated = !entry.HasValue || now - entry.SetAt >= timeout;
                bool fetchRunning = entry.IsFetching && now - entry.FetchStartedAt < timeout;
                if (outdated && !fetchRunning)
                {
                    entry.IsFetching = true;
                    entry.FetchStartedAt = now;
                    fetch = true;
                }
                value = entry.HasValue ? entry.Value : default(V);
            }

            if (fetch)
            {
                fetcher(key, this);
                // A fetcher that answers at once has already stored its value.
                lock (entries)
                {
                    Entry entry;
                    if (entries.TryGetValue(key, out entry) && entry.HasValue)
                    {
                        value = entry.Value;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Stores value for key, e.g. from a fetcher that has finished; it counts as fresh from now.
        /// </summary>
        public void Set(K key, V value)
        {
            lock (entries)
            {
                Entry entry;
                if (!entries.TryGetValue(key, out entry))
                {
                    entry = new Entry();
                    entries[key] = entry;
                }
                entry.HasValue = true;
                entry.Value = value;
                entry.SetAt = Now();
                entry.IsFetching = false;
            }
        }

        public void Clear()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }

        private static double Now()
        {
            return Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;
        }
    }
}
