using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using UnityEngine;

namespace AM.LocaleSystem
{
	/// <summary>
	/// Holds the language tables (the LocaleData assets under Resources/Locales) and the current
	/// one. At the start it picks the language of the last switch, else the best match for the
	/// device locale (LocaleHelper, with the LocaleDataProvider when one is set, else the
	/// platform's locale), else the fallback language. LocaleString and LocaleText read their
	/// texts here; LocaleChanged tells when the language has changed.
	/// </summary>
	public class LocaleSystem : Singleton<LocaleSystem>
	{
		[DevelopmentChannel("Locale")]
		public class Development : DevelopmentBase<Development> { }

		/// <summary>
		/// Gives the value of a {key} in a text, or null when it doesn't know the key. mutable tells
		/// that the value can change, so a text that used it is resolved again on each read.
		/// </summary>
		public delegate object Resolver(string key, out bool mutable);

		public const string LocalesPath = "Locales";
		public const string FallbackLocaleCode = "en";

		private const string c_localePrefsKey = "AM_LOCALE_SYSTEM_LOCALE";

		/// <summary>
		/// Stands in for the device settings when set; null uses the platform's locale.
		/// </summary>
		[SerializeField]
		private LocaleDataProvider m_localeDataProvider;

		private readonly List<LocaleData> m_locales = new List<LocaleData>();
		private readonly List<Resolver> m_resolvers = new List<Resolver>();
		private readonly HashSet<string> m_reportedMissingKeys = new HashSet<string>();
		private LocaleData m_currentLocale;
		private LocaleData m_pendingLocale;
		private Coroutine m_pendingSwitch;

		/// <summary>
		/// Counts the changes that can change a resolved text (locale, resolvers); LocaleString keeps
		/// a text only while it stays the same. Static, so a new instance never matches an old text.
		/// </summary>
		private static int s_revision;

		/// <summary>
		/// Raised when a language is set: the first one at initialization, then on each switch.
		/// </summary>
		public event Action LocaleChanged;

		public List<LocaleData> locales
		{
			get { return m_locales; }
		}

		public LocaleData currentLocale
		{
			get { return m_currentLocale; }
		}

		internal static int Revision
		{
			get { return s_revision; }
		}

		/// <summary>
		/// Switches to one of locales and keeps it for the next start. Unless instantly, the switch
		/// is applied at the end of the frame: the rest of the frame (the language window's toggle
		/// events) still sees the old language, and the last request of the frame wins.
		/// </summary>
		public void SwitchLocale(LocaleData locale, bool instantly = false)
		{
			if (locale == null || !m_locales.Contains(locale))
			{
				Development.LogError("SwitchLocale: " + (locale ? locale.name : "null") + " is not one of the locales.");
				return;
			}

			m_pendingLocale = locale;
			if (instantly)
			{
				ApplyPendingLocale();
			}
			else if (m_pendingSwitch == null)
			{
				m_pendingSwitch = StartCoroutine(SwitchAtEndOfFrame());
			}
		}

		/// <summary>
		/// Resolvers are asked in the order they were added, after the caller's own resolveKey.
		/// </summary>
		public void AddResolver(Resolver resolver)
		{
			if (resolver == null || m_resolvers.Contains(resolver)) return;
			m_resolvers.Add(resolver);
			++s_revision;
		}

		/// <summary>
		/// The current language's text for key with its {key}s filled; empty for a missing key (or
		/// with no language), which is reported once per key and language.
		/// </summary>
		internal string ResolveText(string key, Func<string, object> resolveKey, out bool mutable)
		{
			mutable = false;
			string text;
			if (m_currentLocale == null || !m_currentLocale.TryGetText(key, out text))
			{
				if (m_reportedMissingKeys.Add(key))
				{
					Development.LogWarning("Missing key '" + key + "' in locale " + (m_currentLocale ? m_currentLocale.localeCode : "none") + ".");
				}
				return string.Empty;
			}

			return text.IndexOf('{') < 0 ? text : FillKeys(text, resolveKey, ref mutable);
		}

		protected override IEnumerator OnInitialize()
		{
			m_locales.AddRange(Resources.LoadAll<LocaleData>(LocalesPath));
			if (m_locales.Count == 0)
			{
				Development.LogError("No LocaleData in Resources/" + LocalesPath + ".");
				InitializationFailed = true;
				return null;
			}

			string savedCode = PlayerPrefs.GetString(c_localePrefsKey, null);
			LocaleData locale = FindLocale(savedCode);
			if (locale == null && !string.IsNullOrEmpty(savedCode))
			{
				Development.LogWarning("Saved locale " + savedCode + " is not shipped any more.");
			}

			locale = locale ?? PickDeviceLocale() ?? FindLocale(FallbackLocaleCode) ?? m_locales[0];
			ApplyLocale(locale);
			return null;
		}

		private LocaleData FindLocale(string localeCode)
		{
			if (string.IsNullOrEmpty(localeCode)) return null;
			return m_locales.Find(locale => locale.localeCode == localeCode);
		}

		private LocaleData PickDeviceLocale()
		{
			var byCode = new Dictionary<string, LocaleData>();
			foreach (var locale in m_locales)
			{
				if (!byCode.ContainsKey(locale.localeCode)) byCode.Add(locale.localeCode, locale);
			}
			return LocaleHelper.PickLocale(byCode, m_localeDataProvider);
		}

		private IEnumerator SwitchAtEndOfFrame()
		{
			yield return new WaitForEndOfFrame();
			m_pendingSwitch = null;
			ApplyPendingLocale();
		}

		private void ApplyPendingLocale()
		{
			// An instant switch may have applied the request already.
			if (m_pendingLocale == null) return;
			LocaleData locale = m_pendingLocale;
			m_pendingLocale = null;
			PlayerPrefs.SetString(c_localePrefsKey, locale.localeCode);
			PlayerPrefs.Save();
			ApplyLocale(locale);
		}

		private void ApplyLocale(LocaleData locale)
		{
			if (locale == m_currentLocale) return;
			m_currentLocale = locale;
			m_reportedMissingKeys.Clear();
			++s_revision;
			Development.Log("Locale: " + locale.localeCode);
			if (LocaleChanged != null) LocaleChanged();
		}

		/// <summary>
		/// Replaces each {key} whose value some resolver knows; a {key} none knows, such as the {0}
		/// of a string.Format text, stays as it is.
		/// </summary>
		private string FillKeys(string text, Func<string, object> resolveKey, ref bool mutable)
		{
			var sb = new StringBuilder(text.Length);
			int index = 0;
			while (index < text.Length)
			{
				int open = text.IndexOf('{', index);
				int close = open < 0 ? -1 : text.IndexOf('}', open + 1);
				if (close < 0) break;

				sb.Append(text, index, open - index);
				object value = ResolveValue(text.Substring(open + 1, close - open - 1), resolveKey, ref mutable);
				if (value != null)
				{
					sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
				}
				else
				{
					sb.Append(text, open, close - open + 1);
				}
				index = close + 1;
			}
			sb.Append(text, index, text.Length - index);
			return sb.ToString();
		}

		private object ResolveValue(string key, Func<string, object> resolveKey, ref bool mutable)
		{
			object value = resolveKey != null ? resolveKey(key) : null;
			for (int i = 0; value == null && i < m_resolvers.Count; i++)
			{
				bool resolverMutable;
				value = m_resolvers[i](key, out resolverMutable);
				mutable |= resolverMutable;
			}
			return value;
		}
	}
}
