using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using AM.LocaleSystem;
using AM.MetaSystem;
using MetaModel;
using TMPro;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class LocaleTests : EngineTest
	{
		/// <summary>
		/// Both values are read before the constructor changes them and are restored in Dispose.
		/// </summary>
		readonly string m_previousResources = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
		readonly CultureInfo m_previousCulture = CultureInfo.CurrentUICulture;

		/// <summary>The game's language tables: the Resources folder beside the locale code.</summary>
		static string GameResources()
		{
			return Path.Combine(RepositoryRoot, "game", "AM", "LocaleSystem", "Resources");
		}

		public LocaleTests()
		{
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", GameResources());
			Resources.Clear();
		}

		public override void Dispose()
		{
			base.Dispose();
			Resources.Clear();
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", m_previousResources);
			CultureInfo.CurrentUICulture = m_previousCulture;
		}

		/// <summary>
		/// The UI culture stands for the device language that the locale system picks from.
		/// </summary>
		static void Device(string culture) { CultureInfo.CurrentUICulture = new CultureInfo(culture); }

		/// <summary>A text as the prefabs hold it: a TextMesh Pro text with a LocaleText beside it.</summary>
		static TextMeshProUGUI Label(string key)
		{
			var go = new GameObject(key);
			var label = go.AddComponent<TextMeshProUGUI>();
			// The LocaleText fills the TextMesh Pro text beside it from its key.
			go.AddComponent<LocaleText>().key = new LocaleString(key);
			return label;
		}

		[Theory]
		[InlineData("zh-CN", "zh-Hans", "语言")]
		[InlineData("de-DE", "en", "Language")]
		public void TheGameStartsInTheDeviceLanguageWhenItHasItElseInTheFallback(string device, string locale, string title)
		{
			// zh-CN maps to the shipped zh-Hans. de-DE has no table, so the fallback en is used.
			Device(device);
			var label = Label("META_LANGUAGE_TITLE");

			Assert.True(LocaleSystem.Initialized);
			Assert.Equal(locale, LocaleSystem.Instance.currentLocale.localeCode);
			Assert.Equal(title, label.text);
		}

		[Fact]
		public void SwitchingTheLanguageChangesEveryShownTextAndIsKeptForTheNextStart()
		{
			Device("en-US");
			var title = Label("META_LANGUAGE_TITLE");
			var other = Label("META_LANGUAGE_TITLE");
			Assert.Equal("Language", title.text);

			// MetaWindow_Language.SetLocale's path.
			var ls = LocaleSystem.Instance;
			var chinese = ls.locales.Find(l => l.localeCode == "zh-Hans");
			ls.SwitchLocale(chinese);
			// Without instantly, the switch applies on the next frame, so the text is unchanged
			// until then.
			Assert.Equal("Language", title.text);
			EngineLoop.RunFrames(1);
			Assert.Same(chinese, ls.currentLocale);
			Assert.Equal("语言", title.text);
			Assert.Equal("语言", other.text);

			// Reset and Reload stand for a new start: the language comes from the saved
			// PlayerPrefs pick.
			EngineLoop.Reset();
			PlayerPrefs.Reload();
			Assert.Equal("语言", Label("META_LANGUAGE_TITLE").text);
		}

		[Fact]
		public void AMissingKeyShowsNothing()
		{
			Device("en-US");
			var label = Label("META_NO_SUCH_KEY");

			Assert.Equal("", label.text);
			// A missing key gives an empty text, and a null LocaleString converts to a null
			// string.
			Assert.True(string.IsNullOrEmpty((string)new LocaleString("META_NO_SUCH_KEY")));
			Assert.Null((string)(LocaleString)null);
		}

		[Fact]
		public void AFormattedStringFillsItsArgumentsAndLeavesUnknownOnes()
		{
			Device("en-US");
			var days = new LocaleString("META_OFFERS_REMAININGTIMEFORMAT_DAYS");
			// The format's argument "offer.totalDays" is resolved through the delegate.
			Assert.Equal("3 days", days.Resolve(key => key == "offer.totalDays" ? (object)3 : null));

			LocaleSystem.Instance.AddResolver((string key, out bool mutable) =>
			{
				mutable = false;
				return key == "offer.hours" ? "05" : null;
			});
			// Arguments no resolver knows are left as their "{name}" placeholders.
			Assert.Equal("05:{offer.minutes}:{offer.seconds}", Label("META_OFFERS_REMAININGTIMEFORMAT_LESSTHANONEDAY").text);
		}

		[Fact]
		public void AMutableValueIsReadAgainEachTimeAndAFixedOneOnlyAfterASwitch()
		{
			Device("en-US");
			int reads = 0;
			bool isMutable = true;
			LocaleSystem.Instance.AddResolver((string key, out bool mutable) =>
			{
				mutable = isMutable;
				return key == "offer.totalDays" ? (object)++reads : null;
			});
			var days = new LocaleString("META_OFFERS_REMAININGTIMEFORMAT_DAYS");
			// A mutable value is read on every access, so the counter shows 1, then 2.
			Assert.Equal("1 days", days.text);
			Assert.Equal("2 days", days.text);

			isMutable = false;
			// The value now reports itself fixed. It is read once more (3) and then kept.
			Assert.Equal("3 days", days.text);
			Assert.Equal("3 days", days.text);

			var ls = LocaleSystem.Instance;
			ls.SwitchLocale(ls.locales.Find(l => l.localeCode == "zh-Hans"), instantly: true);
			// A locale switch drops kept values, so the next access reads again (4), in the
			// Chinese format.
			Assert.Equal("4天", days.text);
		}

		[Fact]
		public void AHiddenTextShowsTheNewLanguageWhenShownAgain()
		{
			Device("en-US");
			var label = Label("META_LANGUAGE_TITLE");
			label.gameObject.SetActive(false);

			var ls = LocaleSystem.Instance;
			ls.SwitchLocale(ls.locales.Find(l => l.localeCode == "zh-Hans"), instantly: true);
			// A hidden label is not updated by the switch. It takes the new language when
			// activated.
			Assert.Equal("Language", label.text);
			label.gameObject.SetActive(true);
			Assert.Equal("语言", label.text);
		}

		[Fact]
		public void ASavedLanguageThatIsNoLongerShippedFallsBackToTheDevicePick()
		{
			// "fr" has no table, so the saved pick is ignored in favour of the device language.
			PlayerPrefs.SetString("AM_LOCALE_SYSTEM_LOCALE", "fr");
			Device("zh-CN");

			Assert.Equal("zh-Hans", LocaleSystem.Instance.currentLocale.localeCode);
		}

		[Fact]
		public void ASwitchToALocaleOutsideTheTablesIsRefused()
		{
			Device("en-US");
			var ls = LocaleSystem.Instance;
			var english = ls.currentLocale;

			// A LocaleData outside ls.locales is refused, as is null. Nothing is saved to
			// PlayerPrefs.
			ls.SwitchLocale(ScriptableObject.CreateInstance<LocaleData>(), instantly: true);
			ls.SwitchLocale(null);
			EngineLoop.RunFrames(1);

			Assert.Same(english, ls.currentLocale);
			Assert.False(PlayerPrefs.HasKey("AM_LOCALE_SYSTEM_LOCALE"));
		}

		/// <summary>The LocaleStrings a meta object's data holds: its serialized fields, in the values, lists and arrays they hold.</summary>
		static IEnumerable<LocaleString> LocaleStrings(object value)
		{
			if (value is LocaleString text) { yield return text; yield break; }
			// Lists are walked item by item. Unity objects are not, so references to other assets
			// are not followed.
			if (value is IList list && !(value is UnityEngine.Object))
			{
				foreach (var item in list)
					foreach (var found in LocaleStrings(item)) yield return found;
				yield break;
			}
			// Walks each class level up to object or ScriptableObject, leaving out the engine's
			// own fields.
			for (var t = value?.GetType(); t != null && t != typeof(object) && t != typeof(ScriptableObject); t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// This follows Unity's serialization rule: public or [SerializeField], and not
					// [NonSerialized].
					var serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized;
					// For arrays and generic lists, the element type decides whether the field is
					// walked.
					var type = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType.IsGenericType ? f.FieldType.GetGenericArguments()[0] : f.FieldType;
					// A LocaleString field passes this filter as any serializable class does, and
					// is caught by the first check on recursion.
					if (serialized && !typeof(UnityEngine.Object).IsAssignableFrom(type) && (type.IsSerializable && !type.IsPrimitive && !type.IsEnum && type != typeof(string)))
						foreach (var found in LocaleStrings(f.GetValue(value))) yield return found;
				}
		}

		[Fact]
		public void EveryTextTheShippedMetaDataNamesIsInEnglish_AndANewGameNamesThePlayerByTheTablesDefaultName()
		{
			Device("en-US");
			// Every Resources folder of the checkout: the language tables and the shipped meta data.
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", null);
			var warnings = new List<string>();
			Application.LogCallback listen = (message, stack, type) => { if (type == LogType.Warning) warnings.Add(message); };
			Application.logMessageReceived += listen;
			// Enables the Locale channel, so its "Missing key" warnings reach the listener.
			DevelopmentBase.SetEnabledChannels(new[] { new DevelopmentChannelSetting { name = "Locale", mode = DevelopmentChannelModes.ConsoleAndFile } }, null);
			try
			{
				var go = new GameObject("Meta");
				// Inactive while the components are added, so the bucket's path is set before Meta
				// starts.
				go.SetActive(false);
				// m_resourcesPath is set through its serialized form, as the scene would set it.
				JsonUtility.FromJsonOverwrite("{\"m_resourcesPath\": \"Assets/Resources/Meta\"}", go.AddComponent<MetaResourcesBucket>());
				go.AddComponent<MetaLocalSaveReader>();
				go.AddComponent<MetaLocalSaveWriter>();
				go.AddComponent<Meta>();
				go.SetActive(true);
				// The call only touches EarlyInstance, so the locale system starts beside Meta.
				LocaleSystem.EarlyInstance.ToString();
				Assert.True(RunUntil(() => Meta.Initialized && LocaleSystem.Initialized));

				var keys = new List<string>();
				foreach (var obj in Meta.Instance.FindObjects<MetaObject>())
					foreach (var text in LocaleStrings(obj))
					{
						// A field the data leaves unset holds no key: an empty text, and no look-up.
						if (text.empty) continue;
						keys.Add(text.key);
						// The message names the object and key that gave an empty text.
						Assert.False(text.text == "", obj.MetaID + ": " + text.key);
					}
				Assert.Contains("RESOURCE_COINS", keys);
				Assert.Contains("NOTIFICATION_LIVES_CONTENT", keys);
				Assert.DoesNotContain(warnings, w => w.Contains("Missing key"));
				Assert.Equal("Player", MetaPreferences.Instance.ObjectName);
			}
			finally
			{
				Application.logMessageReceived -= listen;
				DevelopmentBase.SetEnabledChannels(new DevelopmentChannelSetting[0], null);
			}
		}

		[Fact]
		public void WithoutLanguageTablesTheSystemFailsAndTextsStayEmpty()
		{
			// DataPath holds no language tables, so initialization fails.
			Environment.SetEnvironmentVariable("UNITY_RESOURCES_PATH", DataPath);
			var label = Label("META_LANGUAGE_TITLE");

			Assert.True(LocaleSystem.InitializationFailed);
			Assert.False(LocaleSystem.Initialized);
			Assert.Equal("", label.text);
		}
	}
}
