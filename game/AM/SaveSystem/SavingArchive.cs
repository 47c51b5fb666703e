/*
 * Abstract writer that turns IArchive calls into a stream of structural events (Key, Begin/End
 * Object or Array, Value) that subclasses encode in their own format. Every entry point calls Init
 * first, which only on its first call emits BeginArchive, so the root opener always comes before
 * any data. OnBeforeDispose calls Init then EndArchive, so the closing event pairs with the
 * opening one even if nothing was written. Typed overloads go straight to a Value overload.
 * Generic and object-typed calls pass through ValueDispatcher, which chooses an encoding from the
 * declared type and recurses into containers.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using UnityEngine;

namespace AM.SaveSystem
{
	public abstract class SavingArchive : Archive, IArchive
	{
		#region Fields
		/// <summary>
		/// Held in a field so Save can pass it by ref to Serialize.
		/// </summary>
		private ArchiveVersion m_version;
		/// <summary>
		/// Set once by Init and never reset, so BeginArchive is emitted at most once per instance.
		/// </summary>
		private bool m_initialized = false;

		/// <summary>
		/// Abstract event sinks for subclasses. Key is emitted before each entry inside an object,
		/// including the elements of keyed collections.
		/// </summary>
		protected abstract void Key(string key);
		protected abstract void BeginObject();
		protected abstract void EndObject();
		protected abstract void BeginArray();
		protected abstract void EndArray();
		/// <summary>
		/// Writes the null marker, which stands for every null reference, container, nullable or
		/// missing savable.
		/// </summary>
		protected abstract void Value();
		protected abstract void Value(bool value);
		protected abstract void Value(byte value);
		protected abstract void Value(ushort value);
		protected abstract void Value(uint value);
		protected abstract void Value(ulong value);
		protected abstract void Value(sbyte value);
		protected abstract void Value(short value);
		protected abstract void Value(int value);
		protected abstract void Value(long value);
		protected abstract void Value(float value);
		protected abstract void Value(double value);
		protected abstract void Value(decimal value);
		protected abstract void Value(char value);
		protected abstract void Value(string value);
		protected abstract void Value(byte[] value);
		protected abstract void Value(DateTime value);
		protected abstract void Value(DateTimeOffset value);
		protected abstract void Value(TimeSpan value);
		protected abstract void Value(Guid value);
		#endregion
		#region Properties
		public sealed override ArchiveVersion Version => m_version;
		/// <summary>
		/// Always false: no overload here assigns through its ref parameter.
		/// </summary>
		public sealed override bool IsLoading => false;
		#endregion
		#region Constructors
		protected SavingArchive(ArchiveVersion version, IReferenceResolver resolver = null) : base(resolver)
		{
			m_version = version;
		}
		#endregion
		#region Methods
		/// <summary>
		/// Lazy start. Every public and internal method calls it, so the opener is written before
		/// the first key, whichever method runs first.
		/// </summary>
		private void Init()
		{
			if (m_initialized) {
				return;
			}
			m_initialized = true;
			BeginArchive();
		}
		/// <summary>
		/// Init runs before EndArchive so that an archive disposed unused still gets a matching
		/// open and close.
		/// </summary>
		protected sealed override void OnBeforeDispose()
		{
			Init();
			EndArchive();
		}
		// IArchive
		public bool Save(ISavable root)
		{
			// The version is written under ArchiveVersionKey before any root data. The result of
			// root.Serialize is ignored, and this method always returns true.
			Init();
			this.Serialize(ArchiveVersionKey, ref m_version);
			root.Serialize(this);
			return true;
		}
		public bool Save(Func<IArchive, bool> saveFunction)
		{
			// Same sequence as Save(ISavable), but the caller's function writes the data. Its
			// return value is discarded.
			Init();
			this.Serialize(ArchiveVersionKey, ref m_version);
			saveFunction(this);
			return true;
		}
		/// <summary>
		/// Each primitive overload emits Key then Value and returns true. The ref value is only
		/// read.
		/// </summary>
		public bool Serialize(string key, ref bool value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref byte value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref ushort value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref uint value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref ulong value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref sbyte value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref short value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref int value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref long value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref float value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref double value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref decimal value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref char value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref string value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref byte[] value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref DateTime value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref DateTimeOffset value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref TimeSpan value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		public bool Serialize(string key, ref Guid value)
		{
			Init();
			Key(key);
			Value(value);
			return true;
		}
		/// <summary>
		/// Dispatch uses the given type rather than the runtime type of value, so the type must
		/// match the boxed object exactly.
		/// </summary>
		public bool Serialize(string key, ref object value, Type type)
		{
			Init();
			Key(key);
			ValueDispatcher(value, type);
			return true;
		}
		/// <summary>
		/// typeof(T) is the static type. For example, Serialize&lt;int?&gt; with 5 goes to
		/// ValueNullable, where the boxed int is dispatched as int and Value(5) is written.
		/// </summary>
		public bool Serialize<T>(string key, ref T value)
		{
			Init();
			Key(key);
			ValueDispatcher(value, typeof(T));
			return true;
		}
		/// <summary>
		/// A null array becomes the null marker, and an empty array becomes an empty array, so the
		/// two stay distinct.
		/// </summary>
		public bool Serialize<T>(string key, ref T[] value)
		{
			Init();
			Key(key);
			if (value != null) {
				BeginArray();
				for (int i = 0; i < value.Length; i++) {
					ValueDispatcher(value[i], typeof(T));
				}
				EndArray();
			} else {
				Value();
			}
			return true;
		}
		/// <summary>
		/// Each element is stored under keySelector's result. Elements with a null or empty key are
		/// dropped silently, and duplicate keys are passed to Key again without any check.
		/// </summary>
		public bool Serialize<T>(string key, ref T[] value, Func<T, string> keySelector)
		{
			Init();
			Key(key);
			if (value != null) {
				BeginObject();
				for (int i = 0; i < value.Length; i++) {
					string t = keySelector(value[i]);
					if (string.IsNullOrEmpty(t)) {
						continue;
					}
					Key(t);
					ValueDispatcher(value[i], typeof(T));
				}
				EndObject();
			} else {
				Value();
			}
			return true;
		}
		/// <summary>
		/// Same encoding as the array overload.
		/// </summary>
		public bool Serialize<T>(string key, ref List<T> value)
		{
			Init();
			Key(key);
			if (value != null) {
				BeginArray();
				for (int i = 0; i < value.Count; i++) {
					var t = value[i];
					ValueDispatcher(t, typeof(T));
				}
				EndArray();
			} else {
				Value();
			}
			return true;
		}
		public bool Serialize<T>(string key, ref List<T> value, Func<T, string> keySelector)
		{
			Init();
			Key(key);
			if (value != null) {
				BeginObject();
				for (int i = 0; i < value.Count; i++) {
					var t = value[i];
					string s = keySelector(t);
					if (string.IsNullOrEmpty(s)) {
						continue;
					}
					Key(s);
					ValueDispatcher(t, typeof(T));
				}
				EndObject();
			} else {
				Value();
			}
			return true;
		}
		/// <summary>
		/// Entries are written in the dictionary's enumeration order.
		/// </summary>
		public bool Serialize<T>(string key, ref Dictionary<string, T> value)
		{
			Init();
			Key(key);
			if (value != null) {
				BeginObject();
				foreach (var pair in value) {
					Key(pair.Key);
					ValueDispatcher(pair.Value, typeof(T));
				}
				EndObject();
			} else {
				Value();
			}
			return true;
		}
		/// <summary>
		/// Check order matters. Exact primitive types come first, then UnityEngine.Object
		/// references, ISavable, arrays, enums, List&lt;&gt;, Nullable&lt;&gt; and
		/// Dictionary&lt;,&gt;, with ValueLegacy as the fallback. The casts unbox, so a boxed int
		/// dispatched as long throws InvalidCastException.
		/// </summary>
		private void ValueDispatcher(object value, Type type)
		{
			if (type == typeof(bool)) {
				Value((bool)value);
				return;
			}
			if (type == typeof(byte)) {
				Value((byte)value);
				return;
			}
			if (type == typeof(ushort)) {
				Value((ushort)value);
				return;
			}
			if (type == typeof(uint)) {
				Value((uint)value);
				return;
			}
			if (type == typeof(ulong)) {
				Value((ulong)value);
				return;
			}
			if (type == typeof(sbyte)) {
				Value((sbyte)value);
				return;
			}
			if (type == typeof(short)) {
				Value((short)value);
				return;
			}
			if (type == typeof(int)) {
				Value((int)value);
				return;
			}
			if (type == typeof(long)) {
				Value((long)value);
				return;
			}
			if (type == typeof(float)) {
				Value((float)value);
				return;
			}
			if (type == typeof(double)) {
				Value((double)value);
				return;
			}
			if (type == typeof(decimal)) {
				Value((decimal)value);
				return;
			}
			if (type == typeof(char)) {
				Value((char)value);
				return;
			}
			if (type == typeof(string)) {
				Value((string)value);
				return;
			}
			// Checked before the generic array branch, so byte[] is written as a single blob value
			// and not as an array of numbers.
			if (type == typeof(byte[])) {
				Value((byte[])value);
				return;
			}
			if (type == typeof(DateTime)) {
				Value((DateTime)value);
				return;
			}
			if (type == typeof(DateTimeOffset)) {
				Value((DateTimeOffset)value);
				return;
			}
			if (type == typeof(TimeSpan)) {
				Value((TimeSpan)value);
				return;
			}
			if (type == typeof(Guid)) {
				Value((Guid)value);
				return;
			}
			// Unity objects are stored only as a resolver key, never by content. This check
			// precedes the ISavable one, so a Unity object that is also ISavable is still written
			// as a reference.
			if (type == typeof(UnityEngine.Object) || type.IsSubclassOf(typeof(UnityEngine.Object))) {
				ValueReference(ref value);
				return;
			}
			// IsAssignableFrom also matches interface types, so a field declared as ISavable is
			// accepted.
			if (typeof(ISavable).IsAssignableFrom(type)) {
				ValueSavable(value);
				return;
			}
			if (type.IsArray) {
				ValueArray(value, type);
				return;
			}
			if (type.IsEnum) {
				ValueEnum(value);
				return;
			}
			// The Nullable<> check comes after the List<> check but before Dictionary<,>. Each
			// check tests a distinct generic definition, so their order among themselves does not
			// change the result.
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>)) {
				ValueList(value, type);
				return;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Nullable<>)) {
				ValueNullable(value, type);
				return;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>)) {
				ValueDictionary(value, type);
				return;
			}
			ValueLegacy(value);
		}
		/// <summary>
		/// Without a ReferenceResolver the key stays null, and Value(string) receives null.
		/// </summary>
		private void ValueReference<T>(ref T value)
		{
			if (value == null) {
				Value();
				return;
			}
			string key = null;
			if (ReferenceResolver != null) {
				key = ReferenceResolver.ReferenceToKey(value);
			}
			Value(key);
		}
		/// <summary>
		/// The object's own Serialize writes keyed entries inside a nested object. Its return value
		/// is ignored.
		/// </summary>
		private void ValueSavable<T>(T value)
		{
			if (value == null) {
				Value();
				return;
			}		
			BeginObject();
			((ISavable)value).Serialize(this);
			EndObject();
		}
		/// <summary>
		/// Enums are written by name through ToString, for example Red. A value with no named
		/// member comes out as digits.
		/// </summary>
		private void ValueEnum(object value)
		{
			if (value == null) {
				Value();
				return;
			}
			Value(value.ToString());
		}
		/// <summary>
		/// GetElementType drives recursion, so a jagged int[][] becomes an array of arrays of ints.
		/// </summary>
		private void ValueArray(object value, Type type)
		{
			if (value == null) {
				Value();
				return;
			}
			Type t2 = type.GetElementType();
			var list = (System.Collections.IList)value;
			BeginArray();
			for (int i = 0; i < list.Count; i++) {
				ValueDispatcher(list[i], t2);
			}
			EndArray();
		}
		/// <summary>
		/// The element type is the single generic argument.
		/// </summary>
		private void ValueList(object value, Type type)
		{
			if (value == null) {
				Value();
				return;
			}
			Type t2 = type.GetGenericArguments()[0];
			var list = (System.Collections.IList)value;
			BeginArray();
			for (int i = 0; i < list.Count; i++) {
				ValueDispatcher(list[i], t2);
			}
			EndArray();
		}
		/// <summary>
		/// Boxing a Nullable gives either null or the underlying value, so only those two cases
		/// reach this method.
		/// </summary>
		private void ValueNullable(object value, Type type)
		{
			if (value == null) {
				Value();
				return;
			}
			ValueDispatcher(value, Nullable.GetUnderlyingType(type));
		}
		/// <summary>
		/// Index 1 is the dictionary's value type. Keys are enumerated as string, so only
		/// string-keyed dictionaries pass this loop.
		/// </summary>
		private void ValueDictionary(object value, Type type)
		{
			if (value == null) {
				Value();
				return;
			}
			Type t2 = type.GetGenericArguments()[1];
			var list = (System.Collections.IDictionary)value;
			BeginObject();
			foreach (string k in list.Keys) {
				Key(k);
				ValueDispatcher(list[k], t2);
			}
			EndObject();
		}
		/// <summary>
		/// Fallback for any other type. FormatterServices.GetSerializableMembers requires the type
		/// to be marked Serializable and skips NonSerialized fields. Each field is written through
		/// Serialize under its field name and re-dispatched by its declared FieldType, so nested
		/// fields recurse.
		/// </summary>
		private void ValueLegacy<T>(T value)
		{
			if (value == null) {
				Value();
				return;
			}
			BeginObject();
			var members = FormatterServices.GetSerializableMembers(value.GetType());
			var formatters = FormatterServices.GetObjectData(value, members);
			for (int i = 0; i < formatters.Length; i++) {
				if (members[i] is FieldInfo f) {
					Serialize(f.Name, ref formatters[i], f.FieldType);
				}
			}
			EndObject();
		}

		/// <summary>
		/// Default root wrapper is one object. An override must keep BeginArchive and EndArchive
		/// paired.
		/// </summary>
		protected virtual void BeginArchive() => BeginObject();
		protected virtual void EndArchive() => EndObject();
		#endregion

		#region Internal
		/// <summary>
		/// Let assembly code emit raw events directly. Init still runs first, so the root opener
		/// precedes them.
		/// </summary>
		internal void InternalKey(string key) { Init(); Key(key); }
		internal void InternalBeginObject() { Init(); BeginObject(); }
		internal void InternalEndObject() { Init(); EndObject(); }
		internal void InternalBeginArray() { Init(); BeginArray(); }
		internal void InternalEndArray() { Init(); EndArray(); }
		internal void InternalValue() { Init(); Value(); }
		internal void InternalValue(bool value) { Init(); Value(value); }
		internal void InternalValue(byte value) { Init(); Value(value); }
		internal void InternalValue(ushort value) { Init(); Value(value); }
		internal void InternalValue(uint value) { Init(); Value(value); }
		internal void InternalValue(ulong value) { Init(); Value(value); }
		internal void InternalValue(sbyte value) { Init(); Value(value); }
		internal void InternalValue(short value) { Init(); Value(value); }
		internal void InternalValue(int value) { Init(); Value(value); }
		internal void InternalValue(long value) { Init(); Value(value); }
		internal void InternalValue(float value) { Init(); Value(value); }
		internal void InternalValue(double value) { Init(); Value(value); }
		internal void InternalValue(decimal value) { Init(); Value(value); }
		internal void InternalValue(char value) { Init(); Value(value); }
		internal void InternalValue(string value) { Init(); Value(value); }
		internal void InternalValue(byte[] value) { Init(); Value(value); }
		internal void InternalValue(DateTime value) { Init(); Value(value); }
		internal void InternalValue(DateTimeOffset value) { Init(); Value(value); }
		internal void InternalValue(TimeSpan value) { Init(); Value(value); }
		internal void InternalValue(Guid value) { Init(); Value(value); }
		#endregion
	}
}
