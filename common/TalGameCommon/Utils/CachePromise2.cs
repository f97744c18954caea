using System;
using System.Collections.Generic;
using Promises;

namespace TalGameCommon.Utils
{
    /// <summary>
    /// <see cref="CachePromise{K, V}"/> whose loader takes two arguments besides the key, e.g. a
    /// cache keyed by "context.name" whose request needs context and name separately. The arguments
    /// only matter on a miss; a hit is decided by the key alone.
    /// </summary>
    public class CachePromise2<K, V, A, B>
    {
        private readonly Func<K, A, B, Promise<V>> loader;
        private readonly Dictionary<K, Promise<V>> entries = new Dictionary<K, Promise<V>>();

        public CachePromise2(Func<K, A, B, Promise<V>> loader)
        {
            if (loader == null)
            {
                throw new ArgumentNullException("loader");
            }
            this.loader = loader;
        }

        public Promise<V> Get(K key, A a, B b)
        {
            Promise<V> promise;
            lock (entries)
            {
                if (entries.TryGetValue(key, out promise))
                {
                    return promise;
                }
            }

            promise = loader(key, a, b);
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
