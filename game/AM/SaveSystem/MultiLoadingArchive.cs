using System.Collections.Generic;
using System.Linq;

namespace AM.SaveSystem
{
    /// <inheritdoc />
    /// <summary>
    /// Loading archive that uses multiple archives.
    /// </summary>
    public class MultiLoadingArchive : LoadingArchive
    {
        #region Fields

        /// <see cref="ILoadingArchiveSelector"/>
        private readonly ILoadingArchiveSelector m_selector;

        /// <summary>
        /// Keeps track of the keys in the currently loaded saves and the saves to be read in the future.
        /// </summary>
        /// <remarks>
        /// This stack is updated every key read.
        /// </remarks>
        private readonly Stack<string> m_keys = new Stack<string>();

        /// <summary>
        /// Keeps track of the currently used loading archive.
        /// </summary>
        /// <remarks>
        /// This stack is updated every Begin/EndObject call.
        /// </remarks>
        private readonly Stack<LoadingArchive> m_archives = new Stack<LoadingArchive>();

        /// <summary>
        /// Keep track of the currently loaded saves in content.
        /// </summary>
        /// <remarks>
        /// This stack is updated every Begin/EndObject call.
        /// </remarks>
        private readonly Stack<IReadOnlyCollection<LoadingArchive>> m_subArchives
            = new Stack<IReadOnlyCollection<LoadingArchive>>();

        /// <summary>
        /// Keep track of the currently loaded saves element count content.
        /// </summary>
        /// <remarks>
        /// This stack is updated every Begin/EndObject call.
        /// </remarks>
        private readonly Stack<int> m_elements = new Stack<int>();

        /// <summary>
        /// The current loaded archive.
        /// </summary>
        private LoadingArchive m_currentArchive;

        /// <summary>
        /// The current selected loaded archive from a key/index.
        /// </summary>
        private LoadingArchive m_keyArchive;

        /// <summary>
        /// The current loaded archive collection.
        /// </summary>
        private IReadOnlyCollection<LoadingArchive> m_currentSubArchives;

        /// <summary>
        /// The current selected loaded archive collection from a key/index.
        /// </summary>
        private IReadOnlyCollection<LoadingArchive> m_keySubArchives;

        /// <summary>
        /// The current loaded saves element count.
        /// </summary>
        private int m_currentElements;

        #endregion

        #region Construction

        /// <inheritdoc />
        /// <param name="selector">The <see cref="ILoadingArchiveSelector"/> this instance is going to use.</param>
        /// <param name="referenceResolver">Optional resolver instance.</param>
        public MultiLoadingArchive(ILoadingArchiveSelector selector, IReferenceResolver referenceResolver = null)
            : base(referenceResolver)
        {
            m_selector = selector;
        }

        #endregion

        #region Implementation of Loading Archive

        protected override TokenType Key(string key)
        {
            // The key is pushed before selection so the selector sees the full path including this
            // key.
            m_keys.Push(key);
            m_keyArchive = null;
            m_keySubArchives = m_selector.GetSubLoadingArchivesForKeys(m_keys);

            // A non-null sub-archive set means this key is split across several archives and is
            // presented as an object; BeginObject then switches to them.
            if (m_keySubArchives != null)
                return TokenType.Object;

            if (m_currentSubArchives != null)
            {
                // The first sub-archive that has the key wins; later ones holding the same key are
                // never read.
                foreach (var archive in m_currentSubArchives)
                {
                    var token = archive.InternalKey(key);

                    if (token == TokenType.None) continue;

                    m_keyArchive = archive;

                    return token;
                }

                // Absent keys are popped here because no Value or EndObject call will follow to
                // pop them.
                m_keys.Pop();

                return TokenType.None;
            }

            m_keyArchive = m_currentArchive;

            var subKeyToken = m_keyArchive.InternalKey(key);

            if (subKeyToken == TokenType.None)
                m_keys.Pop();

            return subKeyToken;
        }

        /// <summary>
        /// Positions are global across the current sub-archives: with counts 3 and 5, index 4 maps
        /// to index 1 of the second archive.
        /// </summary>
        protected override TokenType Key(int index, out string key)
        {
            key = null;
            m_keyArchive = null;
            m_keySubArchives = null;

            // Out-of-range indices return None without pushing a key, so nothing needs popping.
            if (index < 0 || index >= m_currentElements)
                return TokenType.None;

            if (m_currentSubArchives != null)
            {
                foreach (var archive in m_currentSubArchives)
                {
                    if (index >= archive.ElementCount)
                    {
                        index -= archive.ElementCount;
                        continue;
                    }

                    m_keyArchive = archive;

                    var token = archive.InternalKey(index, out key);
                    // The key is pushed only after it is known, keeping the path in step with
                    // Key(string).
                    m_keys.Push(key);

                    return token;
                }

                return TokenType.None;
            }

            m_keyArchive = m_currentArchive;

            var subKeyToken = m_currentArchive.InternalKey(index, out key);
            m_keys.Push(key);

            return subKeyToken;
        }

        /// <summary>
        /// Array items are always read from the current archive, so arrays cannot span several
        /// sub-archives.
        /// </summary>
        protected override TokenType Index(int index)
        {
            m_keyArchive = m_currentArchive;

            return m_currentArchive.InternalIndex(index);
        }

        protected override int BeginArchive()
        {
            // The root archive comes from the selector; its element count becomes the top-level
            // count.
            m_currentArchive = m_selector.GetRootLoadingArchive();
            m_currentElements = m_currentArchive.ElementCount;

            return m_currentElements;
        }

        protected override void EndArchive()
        {
            m_currentArchive = null;
        }

        /// <summary>
        /// The enclosing archive, sub-archive set and count are saved so EndObject can restore
        /// them.
        /// </summary>
        protected override int BeginObject()
        {
            m_archives.Push(m_currentArchive);
            m_subArchives.Push(m_currentSubArchives);
            m_elements.Push(m_currentElements);

            m_currentArchive = m_keyArchive;
            m_currentSubArchives = m_keySubArchives;
            m_keyArchive = null;
            m_keySubArchives = null;

            // For a split object, no sub-archive is opened; the count is the total across the set.
            if (m_currentSubArchives != null)
            {
                m_currentElements = m_currentSubArchives.Sum(it => it.ElementCount);

                return m_currentElements;
            }

            m_currentElements = m_currentArchive.InternalBeginObject();

            return m_currentElements;
        }

        protected override void EndObject()
        {
            // ReSharper disable once ConditionIsAlwaysTrueOrFalse
            m_currentArchive?.InternalEndObject();
            // Pops the key pushed by the Key call that opened this object.
            PopKey();
            m_currentArchive = m_archives.Pop();
            m_currentSubArchives = m_subArchives.Pop();
            m_currentElements = m_elements.Pop();
        }

        protected override int BeginArray()
        {
            // A fixed marker stands in for the array in the key path while its items are read.
            m_keys.Push("[]");

            return m_currentArchive.InternalBeginArray();
        }

        protected override void EndArray()
        {
            m_currentArchive.InternalEndArray();
            // Pops the array marker, then the key of the array itself.
            m_keys.Pop();
            PopKey();
        }

        protected override bool Value(ref bool value)
        {
            // Each Value consumes the key pushed by its Key call, and reads from the archive that
            // answered it (a split object has no current archive).
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref byte value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref ushort value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref uint value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref ulong value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref sbyte value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref short value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref int value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref long value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref float value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref double value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref decimal value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref char value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref string value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref byte[] value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref System.DateTime value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref System.DateTimeOffset value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref System.TimeSpan value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        protected override bool Value(ref System.Guid value)
        {
            PopKey();

            return m_keyArchive.InternalValue(ref value);
        }

        #endregion

        /// <summary>
        /// Array items are read without a key, so inside an array the array marker stays for
        /// EndArray.
        /// </summary>
        private void PopKey()
        {
            if (m_keys.Peek() != "[]")
                m_keys.Pop();
        }

        /// <summary>
        /// The selector is owned by this archive and disposed with it.
        /// </summary>
        protected override void OnDispose()
        {
            m_selector.Dispose();
        }
    }
}
