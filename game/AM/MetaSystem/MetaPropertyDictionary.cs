/*
 * Maps MetaProperty keys to boxed values and lazily caches two FNV-1 style hashes over them: one
 * over keys and values, one over keys alone. Every mutating method clears the cache, and the
 * Hashes getter rebuilds it on the next read, so reads between changes cost no rehash. Equality
 * and GetHashCode rest on the combined hash.
 */
using System.Collections;
using System.Collections.Generic;

namespace AM.MetaSystem
{
    internal sealed class MetaPropertyDictionary : IEnumerable, IEnumerable<KeyValuePair<MetaProperty, object>>
    {
        #region Private Fields

        /// <summary>
        /// Values are stored as object; the typed Add, Set and SetOrAdd keep each value matching
        /// its key's T, which Get's cast relies on.
        /// </summary>
        private readonly Dictionary<MetaProperty, object> m_properties = new Dictionary<MetaProperty, object>();

        #endregion

        #region Private Fields

        /// <summary>
        /// Null means stale: each change resets it and Hashes recomputes on demand.
        /// </summary>
        private HashTuple? m_hashes;

        #endregion

        #region Public Properties

        public int Count => m_properties.Count;

        #endregion

        #region Internal Properties

        /// <summary>
        /// Ignores values: changing a value through Set leaves it unchanged.
        /// </summary>
        internal int KeyHash => Hashes.KeyHash;

        #endregion

        #region Private Properties

        private HashTuple Hashes
        {
            get
            {
                if (!m_hashes.HasValue)
                {
                    m_hashes = CalculateHash();
                }

                return m_hashes.Value;
            }
        }

        #endregion

        #region Inner Types

        private struct HashTuple
        {
            public int AllHash;
            public int KeyHash;
        }

        #endregion

        #region Public Constructors

        public MetaPropertyDictionary()
        {
        }

        /// <summary>
        /// The copy gets its own entry table, so later Adds or Removes on either side don't affect
        /// the other; its hash cache starts empty.
        /// </summary>
        public MetaPropertyDictionary(MetaPropertyDictionary other)
        {
            m_properties = new Dictionary<MetaProperty, object>(other.m_properties);
            m_hashes = null;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Dictionary.Add throws if the key is already present; SetOrAdd overwrites instead.
        /// </summary>
        public void Add<T>(MetaProperty<T> metaProperty, T value)
        {
            m_properties.Add(metaProperty, value);
            m_hashes = null;
        }

        /// <summary>
        /// A missing key is ignored, but the cache is still cleared.
        /// </summary>
        public void Remove(MetaProperty metaProperty)
        {
            m_properties.Remove(metaProperty);
            m_hashes = null;
        }

        public void Clear()
        {
            m_properties.Clear();
            m_hashes = null;
        }

        public bool Contains(MetaProperty metaProperty)
        {
            return m_properties.ContainsKey(metaProperty);
        }

        /// <summary>
        /// A missing key yields default(T), e.g. 0 for int, which looks the same as a stored 0;
        /// check Contains when that matters.
        /// </summary>
        public T Get<T>(MetaProperty<T> metaProperty)
        {
            if (m_properties.TryGetValue(metaProperty, out var value))
            {
                return (T) value;
            }

            return default;
        }

        /// <summary>
        /// Overwrites only an existing key; when the key is absent it returns false and leaves the
        /// cache intact.
        /// </summary>
        public bool Set<T>(MetaProperty<T> metaProperty, T value)
        {
            if (!m_properties.ContainsKey(metaProperty))
            {
                return false;
            }

            m_properties[metaProperty] = value;
            m_hashes = null;
            return true;
        }

        public bool SetOrAdd<T>(MetaProperty<T> metaProperty, T value)
        {
            if (!m_properties.ContainsKey(metaProperty))
            {
                m_properties.Add(metaProperty, value);
            }
            else
            {
                m_properties[metaProperty] = value;
            }

            m_hashes = null;

            return true;
        }

        public bool TryGetValue(MetaProperty metaProperty, out object value)
        {
            return m_properties.TryGetValue(metaProperty, out value);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as MetaPropertyDictionary);
        }

        /// <summary>
        /// Compares the cached AllHash values, not the entries themselves.
        /// </summary>
        public bool Equals(MetaPropertyDictionary other)
        {
            if (other == null)
            {
                return false;
            }

            return GetHashCode() == other.GetHashCode();
        }

        public override int GetHashCode()
        {
            return Hashes.AllHash;
        }

        #endregion

        #region IEnumerable<KeyValuePair<MetaProperty,object>> Implementations

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_properties.GetEnumerator();
        }

        public IEnumerator<KeyValuePair<MetaProperty, object>> GetEnumerator()
        {
            return m_properties.GetEnumerator();
        }

        #endregion

        #region Private Methods

        // FNV-1
        HashTuple CalculateHash()
        {
            // Both start at the FNV offset basis, which as an int is -2128831035; an empty
            // dictionary returns that for both.
            var tuple = new HashTuple {AllHash = unchecked((int) 2166136261u), KeyHash = unchecked((int) 2166136261u)};

            foreach (var pair in m_properties)
            {
                int keyHash = pair.Key?.GetHashCode() ?? 0;
                int valueHash = pair.Value?.GetHashCode() ?? 0;

                // * binds tighter than ^, so this is (hash * prime) ^ keyHash, with overflow
                // wrapping under unchecked.
                tuple.AllHash = unchecked(tuple.AllHash * 16777619 ^ keyHash);
                tuple.KeyHash = unchecked(tuple.KeyHash * 16777619 ^ keyHash);
                // Folding each value right after its key ties it to that key's place in the
                // sequence.
                tuple.AllHash = unchecked(tuple.AllHash * 16777619 ^ valueHash);
            }

            return tuple;
        }

        #endregion
    }
}
