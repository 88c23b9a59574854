using System;
using System.Linq;
using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
    /// <summary>
    /// CMS Data Lookup for caching CMS Data
    /// </summary>
    public static class CMSDataLookup
    {
        /// <summary>
        /// Add an item to the cache
        /// </summary>
        /// <param name="key"></param>
        /// <param name="toStore"></param>
        public static void Set(Guid key, iDCMSData toStore)
        {
            var existing = CacheableKeyValuePair.GetPair(key.ToString());

            if (existing != null)
                if (existing.Pair.Value != null)
                    if (existing.Pair.Value.Equals(toStore.SerializedFullObject)) return;

            var cachedItem = new CacheableKeyValuePair(key.ToString(), toStore.SerializedFullObject);
            cachedItem.Save();
        }

        /// <summary>
        /// Get the item based on the key from the cache, or null when the key has none
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static iDCMSData Get(Guid key)
        {
            var cachedItem = CacheableKeyValuePair.GetPair(key.ToString());
            if (cachedItem == null) return null;
            return new iDCMSData(cachedItem.Pair.Value);
        }

    }
}
