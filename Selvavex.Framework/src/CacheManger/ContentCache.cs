/*
 * Wraps the application-wide ASP.NET Cache so each key is stored with the current thread culture's
 * LCID appended, giving each culture its own copy of an entry. Instantiate hands out one wrapper
 * per request, kept in HttpContext.Items, so reads, inserts and removals in that request all go
 * through the same suffixing. RemoveStartingWith and enumeration instead work on the raw, suffixed
 * keys.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.Caching;

namespace Selvavex.Framework.CacheManger
{
    internal class ContentCache : IEnumerable
    {
        private Cache cache;

        /// <summary>
        /// Needs a live HttpContext. The first call in a request creates the wrapper, and later
        /// calls in the same request return that instance.
        /// </summary>
        public static ContentCache Instantiate()
        {
            const string Key = "Selvavex.MVC.Cache";

            ContentCache store = HttpContext.Current.Items[Key] as ContentCache;
            if (store != null) return store;

            store = new ContentCache(HttpContext.Current.Cache);
            HttpContext.Current.Items[Key] = store;

            return store;
        }

        private ContentCache(Cache cache)
        {
            this.cache = cache;
        }

        private static string GetCacheKey(string key)
        {
            // Key "posts" under en-US (LCID 1033) becomes "posts:1033". The same key read under
            // another culture therefore misses.
            return key + ":" + Thread.CurrentThread.CurrentCulture.LCID.ToString(CultureInfo.InvariantCulture);
        }

        #region Public Methods

        public object this[string key]
        {
            get
            {
                return cache[GetCacheKey(key)];
            }
            set
            {
                cache.Insert(GetCacheKey(key), value);
            }
        }

        public void Insert(string key, object value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            cache.Insert(GetCacheKey(key), value);
        }

        public void Insert(string key, object value, CacheDuration cacheDuration)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            // The enum value is read as seconds of absolute expiry, so a member worth 60 drops the
            // entry a minute after insertion. TimeSpan.Zero turns off sliding expiration.
            cache.Insert(GetCacheKey(key), value, null, DateTime.Now.AddSeconds((int)cacheDuration),
                                  System.TimeSpan.Zero, CacheItemPriority.Normal, null);
        }

        public void Insert(string key, object value, CacheDependency cacheDependency)
        {
            if (value == null)
                throw new ArgumentNullException("value");

            cache.Insert(GetCacheKey(key), value, cacheDependency);
        }

        public object Get(string key)
        {
            return cache.Get(GetCacheKey(key));
        }

        public object Remove(string key)
        {
            return cache.Remove(GetCacheKey(key));
        }

        /// <summary>
        /// Removes every entry whose key begins with prefix, in every culture.
        /// </summary>
        public void RemoveStartingWith(string prefix)
        {
            // Matching keys are collected first and removed afterwards, so the cache is not
            // changed while it is enumerated. The prefix is tested against stored suffixed keys,
            // so "posts" removes every culture's copy.
            var keys = new System.Collections.Generic.List<string>();
            foreach (DictionaryEntry entry in cache)
            {
                if (((string)entry.Key).StartsWith(prefix, StringComparison.Ordinal))
                    keys.Add((string)entry.Key);
            }
            foreach (string key in keys)
                cache.Remove(key);
        }

        /// <summary>
        /// Yields the whole application cache with suffixed keys, including entries not inserted
        /// through this class.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return cache.GetEnumerator();
        }

        #endregion
    }
}
