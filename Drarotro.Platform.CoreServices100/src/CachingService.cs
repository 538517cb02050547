/*
 * Keeps values for four hours in one process-wide MemoryCache, each under the key partition + "|"
 * + key. By default values are stored as JSON text with embedded type names; with serialization
 * turned off the object itself is stored, and Get must be called with the same choice. Every call
 * first runs InitCachingService, which creates the cache lazily. While Active is false, every call
 * does nothing or returns default(T).
 */
using System;
using System.Runtime.Caching;

namespace Drarotro.Platform.CoreServices100
{
    public static class CachingService
    {
        /// <summary>
        /// False by default, so caching stays off until a caller sets it. It is also switched off
        /// if creating the cache throws.
        /// </summary>
        public static bool Active { get; set; }

        [Obsolete("This property is not used and maintained only for compatibility reasons")]
        public static string PartitionKey { get; set; }

        private const string CACHENAME = "erp-V10-InMemory-Cache";

        private static MemoryCache cache;

        private static readonly object cacheLock = new object();

        public static void Remove(string PartitionKey, string key)
        {
            InitCachingService();

            if (Active)
            {
                cache.Remove(PartitionKey + "|" + key);
            }
        }

        public static void Add<T>(string PartitionKey, string key, T value, bool serialize = true)
        {
            InitCachingService();

            if (!Active)
            {
                return;
            }

            CacheItem item = null;

            if (serialize)
            {
                string serializedItem = Newtonsoft.Json.JsonConvert.SerializeObject(value, new Newtonsoft.Json.JsonSerializerSettings
                {
                    TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto
                });
                item = new CacheItem(PartitionKey + "|" + key, serializedItem);
            }
            else
            {
                item = new CacheItem(PartitionKey + "|" + key, value);
            }

            // MemoryCache.Add leaves an existing entry in place, so adding under a key that is
            // already present neither replaces the value nor renews its expiry.
            cache.Add(item, new CacheItemPolicy { AbsoluteExpiration = DateTime.Now.AddHours(4) });
        }

        public static T Get<T>(string PartitionKey, string key, bool serialized = true)
        {
            InitCachingService();

            if (!Active)
            {
                return default(T);
            }

            if (serialized)
            {
                // A missing entry gives null, which returns default(T) without parsing, just as an
                // empty string does.
                string serializedResult = (string)cache.Get(PartitionKey + "|" + key);

                return string.IsNullOrEmpty(serializedResult)
                            ? default(T)
                            : Newtonsoft.Json.JsonConvert.DeserializeObject<T>(serializedResult, new Newtonsoft.Json.JsonSerializerSettings
                            {
                                TypeNameHandling = Newtonsoft.Json.TypeNameHandling.Auto
                            });
            }
            else
            {
                return (T)cache.Get(PartitionKey + "|" + key);
            }
        }

        private static void InitCachingService()
        {
            try
            {
                lock (cacheLock)
                {
                    // The lock keeps concurrent first calls from creating two caches.
                    if (Active && cache == null)
                    {
                        cache = new MemoryCache(CACHENAME);
                    }
                }
            }
            catch
            {
                Active = false;
            }
        }
    }
}
