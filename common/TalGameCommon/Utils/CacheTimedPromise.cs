using System;
using System.Collections.Generic;
using System.Diagnostics;
using Promises;

namespace TalGameCommon.Utils
{
    /// <summary>
    /// Caches one promise per key for timeout seconds, counted from the request: within that time
    /// Get returns the same promise, pending or resolved; afterwards the next Get calls the loader
    /// again. A rejected promise is dropped at once, so the next Get retries.
    ///
    /// The last value each key resolved with is kept apart from the promises, for synchronous reads
    /// (GetLastResolved, which requests a key that is not cached); it survives Invalidate and
    /// expiry, and is only dropped by Clear.
    /// Thread-safe.
    /// </summary>
    public class CacheTimedPromise<K, V>
    {
        private class Entry
        {
            public Promise<V> Promise;
            public double RequestedAt;
        }

        private readonly Func<K, Promise<V>> loader;
        private readonly double timeout;
        private readonly Dictionary<K, Entry> entries = new Dictionary<K, Entry>();
        private readonly Dictionary<K, V> lastResolved = new Dictionary<K, V>();

        public CacheTimedPromise(Func<K, Promise<V>> loader, int timeoutInSeconds)
        {
            if (loader == null)
            {
                throw new ArgumentNullException("loader");
            }
            this.loader = loader;
            this.timeout = timeoutInSeconds;
        }

        public Promise<V> Get(K key)
        {
            var now = Now();
            lock (entries)
            {
                Entry entry;
                if (entries.TryGetValue(key, out entry) && now - entry.RequestedAt < timeout)
                {
                    return entry.Promise;
                }
            }

            var promise = loader(key);
            var fresh = new Entry { Promise = promise, RequestedAt = now };
            lock (entries)
            {
                entries[key] = fresh;
            }
            promise.Done(value =>
            {
                lock (entries)
                {
                    Entry current;
                    // A promise replaced by a newer request must not overwrite the newer value.
                    if (entries.TryGetValue(key, out current) && current != fresh)
                    {
                        return;
                    }
                    lastResolved[key] = value;
                }
            });
            promise.Fail(() =>
            {
                lock (entries)
                {
                    Entry current;
                    if (entries.TryGetValue(key, out current) && current == fresh)
                    {
                        entries.Remove(key);
                    }
                }
            });
            return promise;
        }

        /// <summary>
        /// The value key last resolved with, or the type's default when it never resolved. Does
        /// not wait: a key that is not cached is asked for (as Get does) for later reads.
        /// </summary>
        public V GetLastResolved(K key)
        {
            Get(key);
            lock (entries)
            {
                V value;
                return lastResolved.TryGetValue(key, out value) ? value : default(V);
            }
        }

        /// <summary>
        /// Makes the next Get of key request it again; the last resolved value stays readable.
        /// </summary>
        public void Invalidate(K key)
        {
            lock (entries)
            {
                entries.Remove(key);
            }
        }

        /// <summary>
        /// Drops all promises and last resolved values.
        /// </summary>
        public void Clear()
        {
            lock (entries)
            {
                entries.Clear();
                lastResolved.Clear();
            }
        }

        private static double Now()
        {
            return Stopwatch.GetTimestamp() / (double)Stopwatch.Frequency;
        }
    }
}
