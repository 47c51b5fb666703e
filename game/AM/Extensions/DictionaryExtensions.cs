/*
 * Helpers for reading and filling an IDictionary: read a key with a fallback, read or insert a
 * fresh value, and copy pairs in bulk. Each rejects a null dictionary before it touches the data.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace AM.Extensions
{
    public static class DictionaryExtensions
    {
        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default(TValue))
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            // A missing key returns defaultValue and leaves the dictionary unchanged.
            return dictionary.TryGetValue(key, out var val) ? val : defaultValue;
        }

        public static TValue GetOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            where TValue : new()
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (dictionary.TryGetValue(key, out var val))
                return val;

            val = new TValue();
            // The new instance is stored before it is returned, so later calls with the same key
            // get this same object.
            dictionary.Add(key, val);

            return val;
        }

        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> rhs, bool overwriteDuplicates = false)
        {
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            if (rhs == null)
                throw new ArgumentNullException(nameof(rhs));

            // With overwriteDuplicates the indexer replaces existing values, so a later pair wins.
            // Otherwise Add throws on a key that is already present, and the pairs copied before
            // it stay in the dictionary.
            if (overwriteDuplicates)
            {
                foreach (var kvp in rhs)
                {
                    dictionary[kvp.Key] = kvp.Value;
                }
            }
            else
            {
                foreach (var kvp in rhs)
                {
                    dictionary.Add(kvp);
                }
            }
        }
    }
}
