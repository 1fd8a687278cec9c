/*
 * Keeps one process-wide, string-keyed store of loaded objects, which ImageControl uses so a
 * bitmap is loaded once per source string and then reused.
 */
using System.Collections.Generic;

namespace Once.CoachBoard.UI.Controls
{
    public static class AssetCacheManager
    {
        private static readonly Dictionary<string, object> cache = new Dictionary<string, object>();

        public static void Add(string key, object data)
        {
            // Dictionary.Add throws when the key is already present.
            cache.Add(key, data);
        }

        public static object? Get(string key)
        {
            if (cache.TryGetValue(key, out var retVal))
            {
                return retVal;
            }

            return null;
        }
    }
}
