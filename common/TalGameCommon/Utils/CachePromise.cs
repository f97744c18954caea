using System;
using System.Collections.Generic;
using Promises;

namespace TalGameCommon.Utils
{
    /// <summary>
    /// Caches one promise per key: the first Get of a key calls the loader, later Gets return the
    /// same promise, pending or resolved, so a value is requested once however many callers ask.
    /// A rejected promise is dropped, so the next Get of its key asks again. Clear drops all.
    /// Thread-safe.
    /// </summary>
    public class CachePromise<K, V>
    {
        private readonly Func<K, Promise<V>> loader;
        private readonly Dictionary<K, Promise<V>> entries = new Dictionary<K, Promise<V>>();

        public CachePromise(Func<K, Promise<V>> loader)
        {
            if (loader == null)
            {
                throw new ArgumentNullException("loader");
            }
            this.loader = loader;
        }

        public Promise<V> Get(K key)
        {
            Promise<V> promise;
            lock (entries)
            {
                if (entries.TryGetValue(key, out promise))
                {
                    return promise;
                }
            }

            promise = loader(key);
            lock (entries)
            {
                entries[key] = promise;
            }
            promise.Fail(() =>
            {
                lock (entries)
                {
                    Promise<V> current;
                    if (entries.TryGetValue(key, out current) && current == promise)
                    {
                        entries.Remove(key);
                    }
                }
            });
            return promise;
        }

        public void Clear()
        {
            lock (entries)
            {
                entries.Clear();
            }
        }
    }
}
