using System.Collections;
using AM;
using AM.LocaleSystem;
using AM.WindowSystem;
using UnityEngine;
using UnityEngine.UI;
using Utils;

/// <summary>
/// The Language window.
/// </summary>
[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/System/MetaWindow_Language.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/System/MetaWindow_Language.unity")]
public class MetaWindow_Language : LandaBexWindow
{
	/// <summary>
	/// Holds Locale - GameObject relation.
	/// </summary>
	[System.Serializable]
	private struct LocaleToggle
	{
		public string LocaleCode;
		public Toggle Toggle;
	}

	// Inspector Assigned
	[SerializeField]
	private LocaleToggle[] m_localeButtons;

	/// <summary>
	/// Toggles are set before listeners are attached, so highlighting the current locale does not
	/// trigger a switch. Listeners are cleared first so reopening does not stack handlers.
	/// </summary>
	public override IEnumerator WindowBeforeOpen()
	{
		//Highlight the correct locale toggle
		SetInitialLocale();

		// Add listener to all locale toggles
		if (m_localeButtons != null)
		{
			foreach (var lb in m_localeButtons)
			{
				lb.Toggle.onValueChanged.RemoveAllListeners();
				lb.Toggle.onValueChanged.AddListener(x => OnLocaleToggleChanged(lb, x));
			}
		}
		yield return base.WindowBeforeOpen();
	}

	private void OnLocaleToggleChanged(LocaleToggle lt, bool isOn)
	{
		if (lt.Toggle == null)
		{
			return;
		}

		// Toggling a locale off is ignored; only the newly selected toggle switches the locale.
		if (isOn)
		{
			SetLocale(lt.LocaleCode);
		}
	}

	/// <summary>
	/// Sets the language toggle based on the current locale (from preferences or system).
	/// </summary>
	private void SetInitialLocale()
	{
		if (Singleton<LocaleSystem>.Initialized == false)
		{
			return;
		}

		LocaleData currentLocale = Singleton<LocaleSystem>.Instance.currentLocale;

		foreach (var btn in m_localeButtons)
		{
			Toggle toggle = btn.Toggle;
			if (toggle != null)
			{
				// Codes must match exactly for a toggle to be shown as on.
				toggle.SetValue(btn.LocaleCode == currentLocale.localeCode);
			}
		}
	}

	/// <summary>
	/// Sets the locale.
	/// </summary>
	/// <returns><c>true</c>, if locale was set, <c>false</c> if it was already active or locale code is invalid.</returns>
	/// <param name="localeCode">Locale code.</param>
	private bool SetLocale(string localeCode)
	{
		if (Singleton<LocaleSystem>.Initialized == false)
		{
			return false;
		}
		
        LocaleSystem ls = LocaleSystem.Instance;
        var locales = ls.locales;
        if (locales == null) return false;

        //Validate
        LocaleData ld = locales.Find(l => l.localeCode == localeCode);
		if (ld == null)
		{
			return false;
		}

		//Check current
		if (ld == ls.currentLocale)
		{
			return false;
		}

		//Swap
		ls.SwitchLocale(ld);
		return true;
	}
}
