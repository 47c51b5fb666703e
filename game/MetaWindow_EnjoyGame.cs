using AM.MetaSystem;
using MetaModel;
using UnityEngine;
using UnityEngine.UI;
using AM;
using AM.LocaleSystem;
using AM.WindowSystem;
using UniRx;

/// <summary>
/// The Enjoy Game window.
/// </summary>
[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/System/MetaWindow_EnjoyGame.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/System/MetaWindow_EnjoyGame.unity")]
public class MetaWindow_EnjoyGame : LandaBexWindow
{
	// Inspector assigned
	[SerializeField]
	private Button m_rateButton;
	[SerializeField]
	private Button[] m_noButtons;

	[Header("Feedback URL")]
	[SerializeField]
	private LocaleString m_feedbackURL;

	protected override void Start()
	{
		base.Start();
		m_rateButton.OnClickAsObservable().Subscribe(OnRateButtonClicked).AddTo(this);
		foreach (var button in m_noButtons) button.OnClickAsObservable().Subscribe(OnNoButtonClicked).AddTo(this);
	}

	/// <summary>
	/// Handles rate button clicked.
	/// </summary>
	private void OnRateClick()
	{
		// Rating disables future prompts and saves the change before the app hands off to the
		// store.
		MetaPreferences.Instance.EnjoyGameWindowAllow = false;
		MetaManager.RequestSaveIfHasInstance();

		// The market scheme opens the store page for this app's own identifier.
		Application.OpenURL("market://details?id=" + Application.identifier);

		CloseWindow(null, false);
	}

	/// <summary>
	/// Handles no button clicked.
	/// </summary>
	private void OnNoClick()
	{
		if (Singleton<WindowManager>.Initialized)
		{
			// Without a WindowManager nothing opens and this window stays open.
			Singleton<WindowManager>.Instance.OpenWindow<MetaWindow_Feedback>(null, OnFeedbackWindowClosed);
		}
	}

	/// <summary>
	/// Intercepts the Feedback window response.
	/// </summary>
	/// <param name="window">The closed window.</param>
	/// <param name="returnValue">The return value.</param>
	private void OnFeedbackWindowClosed(Window window, object returnValue)
	{
		// Expects a bool result from the feedback window. A null result throws on unboxing.
		if ((bool)returnValue)
		{
			MetaPreferences.Instance.EnjoyGameWindowAllow = false;
			MetaManager.RequestSaveIfHasInstance();

			// Open the feedback page in browser
			if (!string.IsNullOrEmpty((string)m_feedbackURL))
			{
				Application.OpenURL((string)m_feedbackURL);
			}
		}
		// Closes whatever the answer was.
		CloseWindow(null, false);
	}

	/// <summary>
	/// Forwards the rate button click stream.
	/// </summary>
	private void OnRateButtonClicked(Unit unit)
	{
		OnRateClick();
	}

	/// <summary>
	/// Forwards the no button click stream.
	/// </summary>
	private void OnNoButtonClicked(Unit unit)
	{
		OnNoClick();
	}
}
