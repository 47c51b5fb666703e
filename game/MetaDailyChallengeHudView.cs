/*
 * Keeps the HUD entry for the daily challenge in step with the challenge: button visibility, next
 * level number and a won or lost marker. Both object replacement and property changes go through
 * MatchUIToChallengeStatus, which reads the cached m_challenge. A click opens either the challenge
 * window for the next level or the finished window.
 */
using AM.MetaSystem;
using AM.WindowSystem;
using MetaModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MetaDailyChallengeHudView : MetaView<MetaDailyChallenge>
{
	[SerializeField] private Button m_exploreButton;
	[SerializeField] private TextMeshProUGUI m_levelNumber;
	[SerializeField] private GameObject m_lost;
	[SerializeField] private GameObject m_won;

	private MetaDailyChallenge m_challenge;

	#region UI methods
	protected override void OnChanged()
	{
		base.OnChanged();

		MatchUIToChallengeStatus();
	}

	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();

		// Cached here because MatchUIToChallengeStatus and the click handler read this field
		// rather than calling GetObject.
		m_challenge = GetObject();
		MatchUIToChallengeStatus();
	}

	private void Awake()
	{
		m_exploreButton.onClick.AddListener(OnChallengeExploreButtonClick);
	}
	#endregion

	#region private methods
	private void MatchUIToChallengeStatus()
	{
		if (m_challenge != null)
		{
			ChangeButtonVisibility(m_challenge.EverActivated);
			if (m_levelNumber != null)
				m_levelNumber.text = m_challenge.NextLevelNumberString;

			// The markers only show once the challenge is inactive. Active false with Won true
			// shows m_won and hides m_lost; an active challenge hides both.
			Utils.Helpers.SetActive(m_lost, !m_challenge.Active && !m_challenge.Won);
			Utils.Helpers.SetActive(m_won, !m_challenge.Active && m_challenge.Won);
		}
		else
		{
			ChangeButtonVisibility(false);
		}
	}

	private void ChangeButtonVisibility(bool visible)
	{
		Utils.Helpers.SetActiveGameObject(m_exploreButton, visible);
	}

	private void OnChallengeExploreButtonClick()
	{
		WindowManager windowManager = WindowManager.Instance;

		// A null or inactive challenge falls through to the finished window.
		if(m_challenge != null && m_challenge.Active)
		{

			MetaMatch3Level currentLevel = m_challenge.GetNextChallengeLevel();
			windowManager.OpenWindow<MetaWindow_DailyChallenge>(context: currentLevel);
		}
		else
		{
			windowManager.OpenWindow<MetaWindow_DailyChallengeFinished>();
		}

	}
	#endregion
}
