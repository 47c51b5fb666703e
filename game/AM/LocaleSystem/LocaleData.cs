using System;
using System.Collections.Generic;

using UnityEngine;

namespace AM.LocaleSystem
{
	/// <summary>
	/// One language's table: its code (language-script_region, as LocaleHelper names locales) and
	/// its texts by key. The tables are the assets under Resources/Locales (LocaleSystem.LocalesPath).
	/// </summary>
	public class LocaleData : ScriptableObject
	{
		[Serializable]
		public struct Entry
		{
			public string key;
			public string text;
		}

		[SerializeField]
		private string m_languageCode;

		[SerializeField]
		private string m_scriptCode;

		[SerializeField]
		private string m_regionCode;

		[SerializeField]
		private List<Entry> m_entries;

		[NonSerialized]
		private Dictionary<string, string> m_texts;

		public string localeCode
		{
			get { return LocaleHelper.ToLocaleName(m_languageCode, m_scriptCode, m_regionCode); }
		}

		public string languageCode
		{
			get { return m_languageCode; }
		}

		public string scriptCode
		{
			get { return m_scriptCode; }
		}

		public string regionCode
		{
			get { return m_regionCode; }
		}

		/// <summary>
		/// The entries are indexed on the first look-up; of two entries with one key the later wins.
		/// </summary>
		internal bool TryGetText(string key, out string text)
		{
			if (m_texts == null)
			{
				m_texts = new Dictionary<string, string>();
				if (m_entries != null)
				{
					foreach (var entry in m_entries)
					{
						if (!string.IsNullOrEmpty(entry.key)) m_texts[entry.key] = entry.text ?? string.Empty;
					}
				}
			}
			return m_texts.TryGetValue(key, out text);
		}
	}
}
