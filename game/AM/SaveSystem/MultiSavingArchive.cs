using System.Collections.Generic;

namespace AM.SaveSystem
{
    /// <inheritdoc />
    /// <summary>
    /// Saving archive the uses multiple archives.
    /// </summary>
    public class MultiSavingArchive : SavingArchive
    {
        #region Fields

        /// <see cref="ISavingArchiveSelector"/>
        private readonly ISavingArchiveSelector m_selector;

        /// <summary>
        /// Keeps track of the recently saved keys.
        /// </summary>
        /// <remarks>
        /// This stack is updated every key write.
        /// </remarks>
        private readonly Stack<string> m_keys = new Stack<string>();

        /// <summary>
        /// Keeps track of the currently used save archive.
        /// </summary>
        /// <remarks>
        /// This stack is updated on every Begin/EndObject call.
        /// </remarks>
        private readonly Stack<SavingArchive> m_archives = new Stack<SavingArchive>();

        /// <summary>
        /// The current used save archive.
        /// </summary>
        private SavingArchive m_currentArchive;

        /// <summary>
        /// The current used key save archive.
        /// </summary>
        private SavingArchive m_keyArchive;

        #endregion

        #region Construction

        /// <inheritdoc />
        /// <param name="selector">The <see cref="ISavingArchiveSelector"/> this instance is going to use.</param>
        /// <param name="version">The custom version this archive is going to save.</param>
        /// <param name="resolver">Optional resolver instance.</param>
        public MultiSavingArchive(ISavingArchiveSelector selector, ArchiveVersion version,
                                  IReferenceResolver resolver = null)
            : base(version, resolver)
        {
            m_selector = selector;
            // An initial key archive is picked for the empty path so an object begun before any
            // key has a target.
            m_keyArchive = selector.GetSavingArchiveForKeys(m_keys);
        }

        #endregion

        #region Implementation of Saving Archive

        protected override void Key(string key)
        {
            m_keys.Push(key);
            // With no selector match, the key stays in whichever archive is current; a split key is
            // not written, as its own archive holds only the object's body.
            m_keyArchive = m_selector.GetSavingArchiveForKeys(m_keys);
            if (m_keyArchive == null)
            {
                m_keyArchive = m_currentArchive;
                m_keyArchive.InternalKey(key);
            }
        }

        protected override void BeginArchive()
        {
            m_currentArchive = m_selector.GetRootSavingArchive();
        }

        protected override void EndArchive()
        {
            m_currentArchive = null;
        }

        protected override void BeginObject()
        {
            m_archives.Push(m_currentArchive);
            // The archive chosen for the last key becomes current, so the object's contents go to
            // that archive.
            m_currentArchive = m_keyArchive;

            // A split object's body is the root of its own archive, so only an object in the
            // enclosing archive is opened there.
            if (m_currentArchive == m_archives.Peek())
                m_currentArchive.InternalBeginObject();

            m_keyArchive = null;
        }

        protected override void EndObject()
        {
            if (m_currentArchive == m_archives.Peek())
                m_currentArchive.InternalEndObject();
            m_currentArchive = m_archives.Pop();

            // Pops the key of the object just closed, matching the push in Key.
            PopKey();
        }

        protected override void BeginArray()
        {
            // A fixed marker for the array in the key path, popped again in EndArray.
            m_keys.Push("[]");

            m_currentArchive.InternalBeginArray();
        }

        protected override void EndArray()
        {
            m_currentArchive.InternalEndArray();

            // Pops the array marker, then the key of the array itself.
            m_keys.Pop();
            PopKey();
        }

        protected override void Value()
        {
            m_currentArchive.InternalValue();

            // The key is popped after the write, so the selector never sees a value key left on
            // the path.
            PopKey();
        }

        protected override void Value(bool value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(byte value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(ushort value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(uint value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(ulong value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(sbyte value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(short value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }
        
        protected override void Value(int value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(long value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }
        
        protected override void Value(float value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(double value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(decimal value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(char value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(string value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(byte[] value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(System.DateTime value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(System.DateTimeOffset value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(System.TimeSpan value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        protected override void Value(System.Guid value)
        {
            m_currentArchive.InternalValue(value);

            PopKey();
        }

        #endregion

        /// <summary>
        /// Array items are written without a key, so inside an array the array marker stays for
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
