/*
 * Reads saved data back into values and objects on top of abstract cursor operations that a
 * concrete format supplies. Key and Index select an entry and report its token type, Begin/End
 * Object and Array enter and leave containers, and Value reads a primitive at the selected entry.
 * Public entry points first call Init, which opens the root lazily and reads the version unless
 * one was given. Serialize overloads select a key, then either read a primitive or hand the token
 * to ValueDispatcher, which picks a strategy from the requested type and recurses into containers,
 * ISavable objects and reflectively loaded fields. Internal wrappers let MultiLoadingArchive drive
 * other archives.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;

namespace AM.SaveSystem
{
    /// <inheritdoc cref="IArchive"/>
    /// <summary>
    /// Represents an archive for loading purposes.
    /// </summary>
    public abstract class LoadingArchive : Archive, IArchive
    {
        #region Fields / Properties

        /// <summary>
        /// Number of entries in the root, as returned by BeginArchive during Init. It is exposed
        /// through ElementCount, which MultiLoadingArchive uses to map a flat index onto its
        /// sub-archives.
        /// </summary>
        private int m_elementCount;
        /// <summary>
        /// Holds either the version passed to the constructor or the one read from the data under
        /// ArchiveVersionKey in Init. If that key is absent, the read returns false and this keeps
        /// its default value.
        /// </summary>
        private ArchiveVersion m_version;
        /// <summary>
        /// Set at the start of Init, before anything is read, because reading the version goes
        /// through Serialize, which calls Init again. Setting it any later would recurse without
        /// end.
        /// </summary>
        private bool m_initialized;
        /// <summary>
        /// True only when the constructor received a version, in which case Init skips reading one
        /// from the data.
        /// </summary>
        private readonly bool m_versionProvided;

        /// <summary>
        /// Gets the <see cref="TokenType"/> for the given <paramref name="key"/>.
        /// </summary>
        /// <param name="key">The key to get.</param>
        /// <returns>Token type of the value at the specified key.</returns>
        protected abstract TokenType Key(string key);

        /// <summary>
        /// Gets the <see cref="TokenType"/> for the given <paramref name="index"/>.
        /// </summary>
        /// <param name="index">The index of the key to get.</param>
        /// <param name="key">The key at the given index.</param>
        /// <returns>Token type of the value at the specified index.</returns>
        protected abstract TokenType Key(int index, out string key);

        /// <summary>
        /// Gets the <see cref="TokenType"/> for the given value in the current collection.
        /// </summary>
        /// <param name="index">The index of the value to get.</param>
        /// <returns>Token type of the value prepared for reading.</returns>
        /// <remarks>
        ///     The <see cref="Key(string)"/> or <see cref="Key(int, out string)"/> method must be called before calling
        ///     this method.
        /// </remarks>
        protected abstract TokenType Index(int index);

        /// <summary>
        /// Gets the object element count.
        /// </summary>
        /// <returns>element count in a given token.</returns>
        /// <remarks>
        ///     The <see cref="Key(string)"/> or <see cref="Key(int, out string)"/> method must be called before calling
        ///     this method.
        ///     <see cref="BeginObject"/> or <see cref="BeginArray"/> must not be called before calling this method.
        /// </remarks>
        protected abstract int BeginObject();

        /// <summary>
        /// Ends reading the object.
        /// </summary>
        /// <remarks> <see cref="BeginObject"/> must be called before calling this method.</remarks>
        protected abstract void EndObject();

        /// <summary>
        /// Gets the array element count.
        /// </summary>
        /// <returns>element count in a give token.</returns>
        /// <remarks>
        ///     The <see cref="Key(string)"/> or <see cref="Key(int, out string)"/> method must be called before calling
        ///     this method.
        ///     <see cref="BeginObject"/> or <see cref="BeginArray"/> must not be called before calling this method.
        /// </remarks>
        protected abstract int BeginArray();

        /// <summary>
        /// Ends reading the array.
        /// </summary>
        /// <remarks>
        ///     <see cref="BeginArray"/> must be called before calling this method.
        /// </remarks>
        protected abstract void EndArray();

        /// <summary>
        /// Each Value overload reads the currently selected entry into the ref argument and reports
        /// success. The keyed Serialize overloads return that result to their caller, while
        /// ValueDispatcher ignores it and returns whatever its local holds, which starts at zero,
        /// false, null or default.
        /// </summary>
        protected abstract bool Value(ref bool value);
        protected abstract bool Value(ref byte value);
        protected abstract bool Value(ref ushort value);
        protected abstract bool Value(ref uint value);
        protected abstract bool Value(ref ulong value);
        protected abstract bool Value(ref sbyte value);
        protected abstract bool Value(ref short value);
        protected abstract bool Value(ref int value);
        protected abstract bool Value(ref long value);
        protected abstract bool Value(ref float value);
        protected abstract bool Value(ref double value);
        protected abstract bool Value(ref decimal value);
        protected abstract bool Value(ref char value);
        protected abstract bool Value(ref string value);
        protected abstract bool Value(ref byte[] value);
        protected abstract bool Value(ref DateTime value);
        protected abstract bool Value(ref DateTimeOffset value);
        protected abstract bool Value(ref TimeSpan value);
        protected abstract bool Value(ref Guid value);

        #endregion

        #region Construction

        /// <summary>
        /// Default initialization.
        /// </summary>
        /// <param name="resolver">Optional resolver instance.</param>
        protected LoadingArchive(IReferenceResolver resolver = null) : base(resolver) { }

        /// <summary>
        /// Initialization with a given version.
        /// </summary>
        /// <param name="version">The <see cref="ArchiveVersion"/> to set.</param>
        /// <param name="resolver">Optional resolver instance.</param>
        protected LoadingArchive(ArchiveVersion version, IReferenceResolver resolver = null) : base(resolver)
        {
            // A supplied version takes precedence over the data: Init will not look up
            // ArchiveVersionKey for this instance.
            m_version = version;
            m_versionProvided = true;
        }

        #endregion

        #region Imlpementation of IArchive

        /// <summary>
        /// Triggers Init, so querying the count opens the root. MultiLoadingArchive relies on this
        /// when it sums or walks the counts of sub-archives it has not yet read from.
        /// </summary>
        public int ElementCount
        {
            get
            {
                Init();

                return m_elementCount;
            }
        }

        /// <summary>
        /// Lazy like ElementCount: the first access opens the root and, when no version was
        /// supplied, reads it from the data.
        /// </summary>
        public sealed override ArchiveVersion Version
        {
            get
            {
                Init();

                return m_version;
            }
        }

        public sealed override bool IsLoading => true;

        /// <summary>
        /// Calling Init first ensures the root was opened, so EndArchive has a matching
        /// BeginArchive even for an archive that was disposed without any read.
        /// </summary>
        protected sealed override void OnBeforeDispose()
        {
            Init();

            EndArchive();
        }

        /// <summary>
        /// Runs at most once per instance. The reading entry points call it before touching the
        /// cursor, so the root is opened when it is first needed.
        /// </summary>
        private void Init()
        {
            if (m_initialized) return;

            m_initialized = true;
            // BeginArchive has to run before the version lookup below, because Key searches inside
            // the opened root.
            m_elementCount = BeginArchive();

            if (!m_versionProvided)
                Serialize<ArchiveVersion>(ArchiveVersionKey, ref m_version);
        }

        /// <summary>
        /// Opens the archive if needed and lets the root object read its own members through this
        /// archive's Serialize overloads. The result is whatever root.Serialize returns.
        /// </summary>
        public bool Load(ISavable root)
        {
            Init();

            return root.Serialize(this);
        }

        /// <summary>
        /// Same as the ISavable overload, for loading code that is not an ISavable: the function
        /// receives this archive and its result is returned unchanged.
        /// </summary>
        public bool Load(Func<IArchive, bool> loadFunction)
        {
            Init();

            return loadFunction(this);
        }

        #endregion

        #region Implementation of ILoadingArchive

        /// <summary>
        /// Shared pattern of the primitive overloads: select the key in the current container. When
        /// the key is missing (TokenType.None), return false and leave value untouched; otherwise
        /// return the result of reading it. The token type is not checked against the requested
        /// type here, which is left to the Value implementation.
        /// </summary>
        public bool Serialize(string key, ref bool value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref byte value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref ushort value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref uint value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref ulong value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref sbyte value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref short value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref int value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref long value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref float value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref double value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref decimal value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref char value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref string value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref byte[] value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref DateTime value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref DateTimeOffset value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref TimeSpan value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        public bool Serialize(string key, ref Guid value)
        {
            Init();

            if (Key(key) == TokenType.None) return false;

            return Value(ref value);
        }

        /// <summary>
        /// Untyped form used by ValueLegacy for each field. The requested type drives
        /// ValueDispatcher, and the current content of value is passed along so ISavable instances,
        /// lists and dictionaries can be filled in place. Returns true whenever the key exists,
        /// even if the dispatcher produced null, which then replaces value.
        /// </summary>
        public bool Serialize(string key, ref object value, Type type)
        {
            Init();

            var token = Key(key);

            if (token ==
                TokenType.None)
                return false;

            value = ValueDispatcher(token, type, value);

            return true;
        }

        public bool Serialize<T>(string key, ref T value)
        {
            Init();

            var token = Key(key);

            if (token == TokenType.None) return false;

            // Generic form of the same path. Passing the current value lets an existing ISavable
            // or collection be reused rather than replaced.
            value = (T) ValueDispatcher(token, typeof(T), value);

            return true;
        }

        /// <summary>
        /// Positional array read. An Array token yields a fresh element per index, and a Null token
        /// sets value to null. Any other token leaves value unchanged yet still returns true.
        /// </summary>
        public bool Serialize<T>(string key, ref T[] value)
        {
            Init();

            var token = Key(key);

            if (token == TokenType.None) return false;

            switch (token)
            {
                case TokenType.Array:

                    var length = BeginArray();

                    // The existing array is reused only when its length matches. For example, a
                    // 3-element array with 5 stored items is replaced by a new T[5], while a
                    // 5-element array is overwritten in place.
                    if (value == null || value.Length != length)
                        value = new T[length];

                    for (var i = 0; i < value.Length; i++)
                    {
                        var itemToken = Index(i);

                        // Null is passed as the existing value, so even with a reused array each
                        // ISavable element is a newly created instance rather than the one
                        // previously in that slot.
                        value[i] = (T) ValueDispatcher(itemToken, typeof(T), null);
                    }

                    EndArray();

                    break;
                case TokenType.Null:
                    value = null;

                    break;
            }

            return true;
        }

        /// <summary>
        /// Keyed array read: the stored object is matched against the elements already in value,
        /// with each element naming its own key through keySelector. Element count and order come
        /// from value, not from the data.
        /// </summary>
        public bool Serialize<T>(string key, ref T[] value, Func<T, string> keySelector)
        {
            Init();

            var token = Key(key);

            if (token == TokenType.None) return false;

            switch (token)
            {
                case TokenType.Object:

                    BeginObject();

                    // value must be non-null when the token is Object, since its length drives the
                    // loop. Stored entries whose key no element produces are never read. Elements
                    // with a null or empty key, or whose key is missing, keep their current
                    // content.
                    for (var i = 0; i < value.Length; i++)
                    {
                        var itemKey = keySelector(value[i]);

                        if (!string.IsNullOrEmpty(itemKey))
                        {
                            var itemToken = Key(itemKey);

                            // The element itself is passed as the existing value, so an ISavable
                            // element is loaded in place instead of being recreated.
                            if (itemToken != TokenType.None)
                                value[i] = (T) ValueDispatcher(itemToken, typeof(T), value[i]);
                        }
                    }

                    EndObject();

                    break;
                case TokenType.Null:
                    value = null;

                    break;
            }

            return true;
        }

        /// <summary>
        /// Positional list read. On an Array token an existing list is kept and cleared, so its
        /// identity survives the load. A new list, sized to the stored length, is created only when
        /// value is null.
        /// </summary>
        public bool Serialize<T>(string key, ref List<T> value)
        {
            Init();

            var token = Key(key);

            if (token == TokenType.None) return false;

            switch (token)
            {
                case TokenType.Array:

                    var length = BeginArray();

                    if (value == null)
                        value = new List<T>(length);

                    value.Clear();

                    for (var i = 0; i < length; i++)
                    {
                        var itemToken = Index(i);

                        // Items are dispatched with no existing value, so ISavable items are
                        // created anew.
                        value.Add((T) ValueDispatcher(itemToken, typeof(T), null));
                    }

                    EndArray();

                    break;
                case TokenType.Null:
                    value = null;

                    break;
            }

            return true;
        }

        /// <summary>
        /// Keyed list read, following the same rules as the keyed array overload. value must be
        /// non-null for an Object token, the list keeps its count and order, and each element is
        /// refreshed in place from the entry named by keySelector.
        /// </summary>
        public bool Serialize<T>(string key, ref List<T> value, Func<T, string> keySelector)
        {
            Init();

            var token = Key(key);

            if (token == TokenType.None) return false;

            switch (token)
            {
                case TokenType.Object:

                    BeginObject();

                    for (var i = 0; i < value.Count; i++)
                    {
                        var itemKey = keySelector(value[i]);

                        if (!string.IsNullOrEmpty(itemKey))
                        {
                            var itemToken = Key(itemKey);

                            if (itemToken != TokenType.None)
                                value[i] = (T) ValueDispatcher(itemToken, typeof(T), value[i]);
                        }
                    }

                    EndObject();

                    break;
                case TokenType.Null:
                    value = null;

                    break;
            }

            return true;
        }

        /// <summary>
        /// Reads every entry of a stored object into a string-keyed dictionary. An existing
        /// dictionary is reused and cleared, and entries are visited by index, with Key(i, out
        /// itemKey) yielding both the token and the key name.
        /// </summary>
        public bool Serialize<T>(string key, ref Dictionary<string, T> value)
        {
            Init();

            var token = Key(key);

            if (token == TokenType.None) return false;

            switch (token)
            {
                case TokenType.Object:

                    var count = BeginObject();

                    if (value == null)
                        value = new Dictionary<string, T>();

                    value.Clear();

                    // Example: an object with entries hp, mp and xp gives a count of 3, so Key is
                    // called with 0, 1 and 2 and three pairs are added.
                    for (var i = 0; i < count; i++)
                    {
                        var itemToken = Key(i, out var itemKey);

                        // Entries reported as None are skipped. Dictionary.Add throws if the same
                        // key name comes back twice.
                        if (itemToken != TokenType.None)
                            value.Add(itemKey, (T) ValueDispatcher(itemToken, typeof(T), null));
                    }

                    EndObject();

                    break;
                case TokenType.Null:
                    value = null;

                    break;
            }

            return true;
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Central type switch. The token comes from the preceding Key or Index call, and value is
        /// the caller's existing instance, if any. Checks run in order, so earlier branches win:
        /// byte[] is caught by a primitive branch before the array branch, and a UnityEngine.Object
        /// that also implements ISavable is resolved as a reference rather than loaded. Types that
        /// match nothing fall through to ValueLegacy.
        /// </summary>
        private object ValueDispatcher(TokenType token, Type type, object value = null)
        {
            // A Null token gives null for every requested type, and nothing is read from the
            // cursor in that case.
            if (token == TokenType.Null)
                return null;

            // Primitive branches read into a local that starts at zero, false, null or default,
            // then box the result. The bool returned by Value is not checked, and the token type
            // is not compared with the requested type.
            if (type == typeof(bool))
            {
                var boolValue = false;
                Value(ref boolValue);

                return boolValue;
            }
            
            if (type == typeof(byte))
            {
                byte intValue = 0;
                Value(ref intValue);

                return intValue;
            }

            if (type == typeof(ushort))
            {
                ushort intValue = 0;
                Value(ref intValue);

                return intValue;
            }

            if (type == typeof(uint))
            {
                uint intValue = 0;
                Value(ref intValue);

                return intValue;
            }

            if (type == typeof(ulong))
            {
                ulong intValue = 0;
                Value(ref intValue);

                return intValue;
            }

            if (type == typeof(sbyte))
            {
                sbyte intValue = 0;
                Value(ref intValue);

                return intValue;
            }

            if (type == typeof(short))
            {
                short intValue = 0;
                Value(ref intValue);

                return intValue;
            }

            if (type == typeof(int))
            {
                int intValue = 0;
                Value(ref intValue);

                return intValue;
            }

            if (type == typeof(long))
            {
                long intValue = 0;
                Value(ref intValue);

                return intValue;
            }

            if (type == typeof(float))
            {
                float floatValue = 0;
                Value(ref floatValue);

                return floatValue;
            }

            if (type == typeof(double))
            {
                double doubleValue = 0;
                Value(ref doubleValue);

                return doubleValue;
            }

            if (type == typeof(decimal))
            {
                decimal decimalValue = 0;

                Value(ref decimalValue);

                return decimalValue;
            }

            if (type == typeof(char))
            {
                var charValue = '\0';
                Value(ref charValue);

                return charValue;
            }

            if (type == typeof(string))
            {
                string stringValue = null;
                Value(ref stringValue);

                return stringValue;
            }

            if (type == typeof(byte[]))
            {
                byte[] byteArrayValue = null;
                Value(ref byteArrayValue);

                return byteArrayValue;
            }

            if (type == typeof(DateTime))
            {
                DateTime dateTimeValue = default;
                Value(ref dateTimeValue);

                return dateTimeValue;
            }

            if (type == typeof(DateTimeOffset))
            {
                DateTimeOffset dateTimeOffsetValue = default;
                Value(ref dateTimeOffsetValue);

                return dateTimeOffsetValue;
            }

            if (type == typeof(TimeSpan))
            {
                TimeSpan timeSpanValue = default;
                Value(ref timeSpanValue);

                return timeSpanValue;
            }

            if (type == typeof(Guid))
            {
                Guid guidValue = default;
                Value(ref guidValue);

                return guidValue;
            }

            // Unity objects are not read from saved content here: they are looked up through the
            // reference resolver by a stored key.
            if (type == typeof(UnityEngine.Object) || type.IsSubclassOf(typeof(UnityEngine.Object)))
                return ValueReference(token, type);

            // ISavable types load themselves inside a nested object. The existing instance is
            // handed on so it can be filled in place.
            if (typeof(ISavable).IsAssignableFrom(type))
                return ValueSavable(token, type, value);

            // Arrays other than byte[] are rebuilt element by element, and the existing array is
            // not reused on this path.
            if (type.IsArray)
                return ValueArray(token, type, value);

            // Enums accept either a name string or, via ValueLegacy, an object.
            if (type.IsEnum)
                return ValueEnum(token, type);

            // Generic lists reuse the existing instance.
            if ((type.IsGenericType) && (type.GetGenericTypeDefinition() == typeof(List<>)))
                return ValueList(token, type, value);

            // Nullable types are unwrapped and dispatched again with the same token; a Null token
            // has already returned null above.
            if ((type.IsGenericType) && (type.GetGenericTypeDefinition() == typeof(Nullable<>)))
                return ValueNullable(token, type, value);

            // Dictionaries are read from an object's entries, reusing the existing instance.
            if ((type.IsGenericType) && (type.GetGenericTypeDefinition() == typeof(Dictionary<,>)))
                return ValueDictionary(token, type, value);

            // Anything else is built field by field through reflection.
            return ValueLegacy(token, type, value);
        }

        /// <summary>
        /// Resolves a stored key into a UnityEngine.Object. Returns null without reading anything
        /// when no resolver is set or the token is not a String. Otherwise the string is read and
        /// passed to the resolver's KeyToReference, and the resolved object is not checked against
        /// the requested type here.
        /// </summary>
        private object ValueReference(TokenType token, Type type)
        {
            if (token == TokenType.Null)
                return null;

            if (ReferenceResolver == null)
                return null;

            if (token != TokenType.String)
                return null;

            string key = null;
            Value(ref key);

            return ReferenceResolver.KeyToReference(key);
        }

        /// <summary>
        /// Loads an ISavable from a nested object, and any token other than Object yields null.
        /// When no instance exists, one is created with Activator.CreateInstance, which needs a
        /// public parameterless constructor. An existing instance is filled in place, so other
        /// references to it see the loaded data.
        /// </summary>
        private object ValueSavable(TokenType token, Type type, object value)
        {
            if (token == TokenType.Null)
                return null;

            if (token != TokenType.Object)
                return null;

            if (value == null)
                value = Activator.CreateInstance(type);

            // BeginObject moves the cursor into the nested object so the instance's own Key
            // lookups resolve there, and EndObject must follow to return to the parent. The bool
            // returned by Serialize is ignored.
            BeginObject();
            ((ISavable) value).Serialize(this);
            EndObject();

            return value;
        }

        /// <summary>
        /// Reads an enum. A String token is parsed by name, an Object token is loaded like any
        /// other object via ValueLegacy, and other tokens, such as a plain number, give null.
        /// </summary>
        private object ValueEnum(TokenType token, Type type)
        {
            if (token == TokenType.Null)
                return null;

            if (token == TokenType.Object)
                return ValueLegacy(token, type, null);

            if (token != TokenType.String)
                return null;

            string stringValue = null;
            Value(ref stringValue);

            // Parsing ignores case, so a stored "fast" matches a member named Fast. A string that
            // is neither a member name nor a number makes Enum.Parse throw.
            return Enum.Parse(type, stringValue, true);
        }

        /// <summary>
        /// Builds a new array of the stored length, whatever value held, and fills it by position.
        /// Only an Array token is accepted; anything else gives null.
        /// </summary>
        private object ValueArray(TokenType token, Type type, object value)
        {
            if (token == TokenType.Null)
                return null;

            if (token != TokenType.Array)
                return null;

            var elementType = type.GetElementType();
            var length = BeginArray();

            // Activator.CreateInstance with the length as argument creates a one-dimensional array
            // of that size; for example, int[] with 4 stored items becomes new int[4]. The
            // non-generic IList indexer then stores each boxed element.
            value = Activator.CreateInstance(type, length);

            var collection = (IList) value;

            for (var i = 0; i < length; i++)
            {
                var itemToken = Index(i);

                // Elements are dispatched with no existing value, so nested ISavable elements are
                // always new.
                collection[i] = ValueDispatcher(itemToken, elementType);
            }

            EndArray();

            return value;
        }

        /// <summary>
        /// Reads a generic list from an Array token, reusing value when present. The element type
        /// comes from the list's single generic argument.
        /// </summary>
        private object ValueList(TokenType token, Type type, object value)
        {
            if (token == TokenType.Null)
                return null;

            if (token != TokenType.Array)
                return null;

            var elementType = type.GetGenericArguments()[0];
            var length = BeginArray();

            if (value == null)
                value = Activator.CreateInstance(type);

            var collection = (IList) value;

            // Clearing before adding means the list ends with exactly the stored items; for
            // example, a list of 5 loaded from 2 stored items ends with 2.
            collection.Clear();

            for (var i = 0; i < length; i++)
            {
                var itemToken = Index(i);
                collection.Add(ValueDispatcher(itemToken, elementType));
            }

            EndArray();

            return value;
        }

        /// <summary>
        /// Reads the underlying value type in place of Nullable&lt;T&gt;. The boxed result converts
        /// back to the nullable when the caller casts it.
        /// </summary>
        private object ValueNullable(TokenType token, Type type, object value)
        {
            var valueType = Nullable.GetUnderlyingType(type);

            return ValueDispatcher(token, valueType, value);
        }

        /// <summary>
        /// Reads a Dictionary&lt;,&gt; from an Object token, with the value type taken from the
        /// second generic argument. Keys are taken from the entry names as strings, so the
        /// dictionary's key type has to accept a string for the non-generic Add. Existing instances
        /// are reused and cleared.
        /// </summary>
        private object ValueDictionary(TokenType token, Type type, object value)
        {
            if (token == TokenType.Null)
                return null;

            if (token != TokenType.Object)
                return null;

            var valueType = type.GetGenericArguments()[1];
            var count = BeginObject();

            if (value == null)
                value = Activator.CreateInstance(type);

            var collection = (IDictionary) value;

            collection.Clear();

            for (var i = 0; i < count; i++)
            {
                var itemToken = Key(i, out var itemKey);
                // A repeated key name makes Add throw.
                collection.Add(itemKey, ValueDispatcher(itemToken, valueType));
            }

            EndObject();

            return value;
        }

        /// <summary>
        /// Fallback loader for plain types: creates an uninitialized instance, reads each
        /// serializable field using the field's own name as the key, then writes the values back.
        /// Any existing value is discarded, and only an Object token is accepted.
        /// </summary>
        private object ValueLegacy(TokenType token, Type type, object value)
        {
            if (token == TokenType.Null)
                return null;

            if (token != TokenType.Object)
                return null;

            // Entering the object first makes the per-field Key lookups search the nested object
            // rather than the parent.
            BeginObject();

            // No constructor runs, so field initializers do not apply, and fields whose key is
            // missing in the data stay zero or null.
            value = FormatterServices.GetSafeUninitializedObject(type);

            // GetSerializableMembers returns the type's instance fields that are not marked
            // NonSerialized, and throws for a type that is not marked Serializable.
            var serializableMembers = FormatterServices.GetSerializableMembers(type);
            // objectData holds the current field values, index-aligned with serializableMembers.
            // The loop updates it by ref, and PopulateObjectMembers copies it back.
            var objectData = FormatterServices.GetObjectData(value, serializableMembers);

            for (var i = 0; i < objectData.Length; i++)
            {
                // Members that are not fields are skipped and keep their current entry in
                // objectData.
                if (!(serializableMembers[i] is FieldInfo fieldInfo))
                    continue;

                // Recurses through the untyped Serialize, so each field gets the full dispatch for
                // its declared type.
                Serialize(fieldInfo.Name, ref objectData[i], fieldInfo.FieldType);
            }

            // For a struct, the values are written into the boxed copy created above, and that box
            // is what is returned.
            FormatterServices.PopulateObjectMembers(value, serializableMembers, objectData);

            EndObject();

            return value;
        }

        #endregion

        #region For Inheritor Calls

        /// <summary>
        /// Opens the root. By default the root is treated as an object and its entry count becomes
        /// ElementCount; MultiLoadingArchive overrides this to take the root archive from its
        /// selector instead.
        /// </summary>
        protected virtual int BeginArchive()
        {
            return BeginObject();
        }

        /// <summary>
        /// Counterpart of BeginArchive, run from OnBeforeDispose.
        /// </summary>
        protected virtual void EndArchive()
        {
            EndObject();
        }

        #endregion

        #region For MultiLoadingArchive Calls

        /// <summary>
        /// Internal wrappers give MultiLoadingArchive access to the protected cursor operations of
        /// the archives it combines. Each first runs Init on that archive, so a sub-archive opens
        /// its own root, and reads its own version, on first use.
        /// </summary>
        internal TokenType InternalKey(string key)
        {
            Init();

            return Key(key);
        }

        internal TokenType InternalKey(int index, out string key)
        {
            Init();

            return Key(index, out key);
        }

        internal TokenType InternalIndex(int index)
        {
            Init();

            return Index(index);
        }

        internal int InternalBeginObject()
        {
            Init();

            return BeginObject();
        }

        internal void InternalEndObject()
        {
            Init();

            EndObject();
        }

        internal int InternalBeginArray()
        {
            Init();

            return BeginArray();
        }

        internal void InternalEndArray()
        {
            Init();

            EndArray();
        }

        /// <summary>
        /// InternalValue overloads forward a primitive read to the selected entry of this archive.
        /// MultiLoadingArchive calls them on whichever sub-archive answered the last key.
        /// </summary>
        internal bool InternalValue(ref bool value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref byte value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref ushort value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref uint value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref ulong value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref sbyte value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref short value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref int value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref long value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref float value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref double value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref decimal value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref char value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref string value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref byte[] value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref DateTime value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref DateTimeOffset value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref TimeSpan value)
        {
            Init();

            return Value(ref value);
        }

        internal bool InternalValue(ref Guid value)
        {
            Init();

            return Value(ref value);
        }

        #endregion
    }
}
