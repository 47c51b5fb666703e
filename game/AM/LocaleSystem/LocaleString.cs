using System;

using UnityEngine;

namespace AM.LocaleSystem
{
	/// <summary>
	/// A key into the language tables, kept in serialized fields. Its text is the current
	/// language's text with its {key}s filled by the LocaleSystem's resolvers; it is kept until the
	/// language or the key changes, unless a resolver called its value mutable. An empty key gives
	/// an empty text, as does a key the language lacks.
	/// </summary>
	[Serializable]
	public class LocaleString
	{
		[SerializeField]
		private string m_key;

		[NonSerialized]
		private string m_text;

		[NonSerialized]
		private int m_textRevision;

		public LocaleString() { }

		public LocaleString(string key)
		{
			m_key = key;
		}

		/// <summary>
		/// Setting the key (even to itself) drops the kept text.
		/// </summary>
		public string key
		{
			get { return m_key; }
			set
			{
				m_key = value;
				m_text = null;
			}
		}

		public string text
		{
			get { return m_text != null && m_textRevision == LocaleSystem.Revision ? m_text : Resolve(); }
		}

		public bool empty
		{
			get { return string.IsNullOrEmpty(m_key); }
		}

		/// <summary>
		/// Resolves the text again and keeps it as text.
		/// </summary>
		public string Resolve()
		{
			bool mutable;
			string resolved = Lookup(null, out mutable);
			m_text = mutable ? null : resolved;
			m_textRevision = LocaleSystem.Revision;
			return resolved;
		}

		/// <summary>
		/// Resolves with resolveKey asked first for each {key} (a view's own values); the result is
		/// not kept as text.
		/// </summary>
		public string Resolve(Func<string, object> resolveKey)
		{
			bool mutable;
			return Lookup(resolveKey, out mutable);
		}

		public override string ToString()
		{
			return text;
		}

		/// <summary>
		/// Null for a null LocaleString (an unset field), else its text.
		/// </summary>
		public static implicit operator string(LocaleString localeString)
		{
			return localeString != null ? localeString.text : null;
		}

		private string Lookup(Func<string, object> resolveKey, out bool mutable)
		{
			mutable = false;
			if (empty) return string.Empty;
			return LocaleSystem.EarlyInstance.ResolveText(m_key, resolveKey, out mutable);
		}
	}
}
