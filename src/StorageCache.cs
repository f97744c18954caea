/*
 * Returns cached bytes for a key, stored in the backend under a "cache_"-prefixed name. On a miss,
 * it calls fetchBuffer with the plain key and saves the result before returning it.
 */
using UnityEngine;

public class StorageCache {

    IStorage backend;

    public StorageCache(IStorage backend)
    {
        this.backend = backend;
    }

    string CacheKey(string key)
    {
        return $"cache_{key}";
    }

	public byte[] LoadBinary(string key, System.Func<string, byte[]> fetchBuffer)
    {
        string cacheKey = this.CacheKey(key);

        if(this.backend.Exists(cacheKey))
        {
            return this.backend.LoadBinary(cacheKey);
        }
        else
        {
            var buffer = fetchBuffer(key);
            this.backend.SaveBinary(cacheKey, buffer);
            return buffer;
        }
    }
}
