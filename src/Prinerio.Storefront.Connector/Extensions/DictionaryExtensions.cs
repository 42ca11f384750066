/*
 * Extension helpers for IDictionary that look a key up once with TryGetValue and then fall back,
 * add or append.
 */
using System;
using System.Collections.Generic;

namespace Prinerio.Storefront.Connector.Extensions
{
    public static class DictionaryExtensions
    {
        public static TValue GetOrAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> factory)
        {
            if (!dictionary.TryGetValue(key, out var value))
            {
                // The factory runs only on a miss, and its result is stored, null included, so the
                // factory is not called again for that key.
                value = factory(key);
                dictionary[key] = value;
            }

            return value;
        }

        public static TValue GetValueOr<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TKey, TValue> fallback)
        {
            // Unlike GetOrAdd, the fallback result is returned but not stored.
            return dictionary.TryGetValue(key, out var value) ? value : fallback(key);
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            // On a miss gives default(TValue), e.g. 0 for int or null for a class.
            return dictionary.TryGetValue(key, out var value) ? value : default(TValue);
        }

        public static void AddOrInsert<TKey, TValue>(this IDictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
        {
            if (dictionary.TryGetValue(key, out var values))
            {
                values.Add(value);
            }
            else
            {
                // The first value for a key creates its list; later values are appended to that
                // same list.
                dictionary[key] = new List<TValue> { value };
            }
        }
    }
}
