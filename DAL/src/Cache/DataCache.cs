/*
 * Caches values by string key with a fixed lifetime and purges expired entries on every lookup. A
 * miss returns a callback that stores a value under the key that was looked up, so the caller
 * fetches the data first and then decides whether to insert it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DAL.Cache
{
    public class DataCache<T>
    {
        #region Fields
        readonly TimeSpan _expirationTime;
        readonly Dictionary<string, CacheItemInfo<T>> _cache;
        #endregion  Fields

        #region Ctor
        public DataCache(TimeSpan expirationTime, int capacity)
        {
            _expirationTime = expirationTime;
            _cache = new Dictionary<string, CacheItemInfo<T>>(capacity);
        }
        #endregion Ctor

        #region Methods
        public T GetItemOrCallBack(string key, out Action<T> callback)
        {
            // Expired entries are dropped before the lookup, so a stale value is never returned.
            ClearCache();
            CacheItemInfo<T> result;
            if (_cache.TryGetValue(key, out result))
            {
                callback = null;
                return result.Data;
            }
            callback = (o) => Add(key, o);
            return default(T);
        }

        private void ClearCache()
        {
            // An entry expires once its creation time plus the lifetime is earlier than now; with
            // 15 minutes, an entry made at 10:00 is removed from 10:15 onward.
            List<string> removingItems = _cache.Where(c => c.Value.CreationTime.Add(_expirationTime) < DateTime.UtcNow).Select(c => c.Key).ToList();
            foreach (string itemKey in removingItems)
            {
                _cache.Remove(itemKey);
            }
        }

        private void Add(string key, T obj)
        {
            // If the key was added in the meantime, the value already stored is kept.
            if (!_cache.ContainsKey(key))
                _cache.Add(key, new CacheItemInfo<T>(obj));
        }
        #endregion Methods
    }
}
