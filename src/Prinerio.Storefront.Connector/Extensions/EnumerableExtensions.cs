/*
 * Sequence helpers that build key sets, split sequences into fixed-size chunks, keep the first
 * item per key and remove matches from a collection. Distinct and ToChunks use yield, so they do
 * their work only as the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinerio.Storefront.Connector.Extensions
{
    public static class EnumerableExtensions
    {
        public static HashSet<TKey> ToHashSet<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector, IEqualityComparer<TKey> comparer)
        {
            return new HashSet<TKey>(source.Select(selector), comparer);
        }

        // Lazy: a chunk is read from the source only when it is reached.
        public static IEnumerable<IReadOnlyCollection<T>> ToChunks<T>(this IEnumerable<T> source, int size)
        {
            var chunk = new List<T>(size);
            foreach (var item in source)
            {
                chunk.Add(item);
                if (chunk.Count == size)
                {
                    yield return chunk;
                    // A new list is started rather than the old one cleared, because the caller
                    // may still hold the chunk just yielded. Example: 5 items with size 2 give
                    // chunks of 2, 2 and 1.
                    chunk = new List<T>(size);
                }
            }

            if (chunk.Count > 0)
            {
                yield return chunk;
            }
        }

        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            var seen = new HashSet<TKey>();
            foreach (var item in source.Where(x => seen.Add(keySelector(x))))
            {
                yield return item;
            }
        }

        public static void RemoveWhere<T>(this ICollection<T> source, Func<T, bool> predicate)
        {
            // ToList copies the matches first, because removing items from source while
            // enumerating it would throw.
            foreach (var item in source.Where(predicate).ToList())
            {
                source.Remove(item);
            }
        }
    }
}
