/*
 * A match-3 level summary that plays one of three timeline scenarios, shows the coin reward and
 * closes through the matching end timeline when continue is pressed. On close, the context decides
 * whether to advance the initial flow, open the TLE cake window or return to the meta scene.
 */
using AM.AudioSystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using LandaBex;
using LinqToGameObject;
using Sirenix.OdinInspector;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UniRx;
using TMPro;
using Unity.Linq;
using MetaModel;
using AM;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Level/MetaWindow_Match3Summary.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Level/MetaWindow_Match3Summary.unity")]
public class MetaWindow_Match3Summary : MetaWindow_LevelBase
{
	[Header("Match 3 summary properties")]
	[SerializeField] private PlayableDirector m_scenarioMain;
	[SerializeField] private PlayableDirector m_scenarioMainEnd;
	[SerializeField] private PlayableDirector m_scenarioAlternative;
	[SerializeField] private PlayableDirector m_scenarioAlternativeEnd;
	[SerializeField] private PlayableDirector m_scenarioChallenge;
	[SerializeField] private PlayableDirector m_scenarioChallengeEnd;

	[SerializeField] private TextMeshProUGUI m_coinsRewardLabel;
	[SerializeField] private MetaResourceFakeView m_coinFakeView;
	[SerializeField] private MetaResourceFakeView m_flamesFakeView;

	[SerializeField] private GameObject[] m_mainGroup;
	[SerializeField] private GameObject[] m_alternativeGroup;
	[SerializeField] private GameObject[] m_challengeGroup;
	
	[SerializeField] private Button m_continueButton;

	[BoxGroup("TLE")]
	[SerializeField] private LazyMetaObject m_tleCakeLazy;

	private MetaTLEWinLevels m_tleCake;

	private PlayableDirector m_selectedScenario;

	public override IEnumerator WindowBeforeOpen()
	{
		if (m_tleCakeLazy != null)
		{
			// Any other object type leaves m_tleCake null, which means no cake window opens on
			// close.
			MetaObject _prize = m_tleCakeLazy.MetaObject;
			if (_prize is MetaTLEWinLevels)
				m_tleCake = _prize as MetaTLEWinLevels;
		}

		yield break;
	}

	public override void OnWindowOpened()
	{
		base.OnWindowOpened();

		//subscribe on buttons
		if (m_continueButton)
			m_continueButton.onClick.AddListener(() => Continue());

		// Without a level view or a path view, no scenario plays and the reward label keeps its
		// prefab text.
		if (!m_levelView)
			return;

		if (!m_levelView.LevelPathView)
			return;

		// Main paths use the main timeline except at level number 2. Challenge paths use the
		// challenge timeline. Every other case, including main level 2, uses the alternative
		// timeline.
		MetaLevelPath _path = m_levelView.LevelPathView.GetObject();

		//select current scenario
		if (_path.PathType == MetaLevelPathType.Main && _path.CurrLevelNumber != 2)
			m_selectedScenario = m_scenarioMain;
		else if (_path.PathType == MetaLevelPathType.Challenge)
			m_selectedScenario = m_scenarioChallenge;
		else
			m_selectedScenario = m_scenarioAlternative;

		//start current scenario
		StartScenario();

		//set coins reward
		m_coinsRewardLabel.text = (m_levelView.LevelPathView.GetObject().BonusCoinsReward + m_levelView.LevelPathView.GetObject().CoinsReward).ToString();
		// The label shows bonus plus base coins, so 50 + 20 displays 70.
		SetCoinAddedValue();
	}

	void StartScenario()
	{
		if (!m_selectedScenario)
			return;

		m_selectedScenario.Play();

		// Only the group matching the played scenario is turned on; with no scenario, the method
		// returns earlier and the groups keep their prefab state.
		Utils.Helpers.SetActive(m_mainGroup, m_selectedScenario == m_scenarioMain);
		Utils.Helpers.SetActive(m_challengeGroup, m_selectedScenario == m_scenarioChallenge);
		Utils.Helpers.SetActive(m_alternativeGroup, m_selectedScenario == m_scenarioAlternative);
	}

	void Continue()
	{
		StartCoroutine(EndPath());
	}

	IEnumerator EndPath()
	{
		PlayableDirector end = null;
		if(m_selectedScenario == m_scenarioMain)
        {
			end = m_scenarioMainEnd;
		}
		else if(m_selectedScenario == m_scenarioChallenge)
        {
			end = m_scenarioChallengeEnd;
		}
		else if(m_selectedScenario == m_scenarioAlternative)
        {
			end = m_scenarioAlternativeEnd;
		}

		// With no matching end timeline, for example when no scenario was selected, the window
		// closes at once.
		if (end)
		{
			end.Play();
			yield return new WaitForSeconds((float)end.duration);
		}

		CloseWindow();
	}

	IEnumerator EndAlternativePath()
	{
		//start scenario end
		if (m_scenarioAlternativeEnd)
		{
			m_scenarioAlternativeEnd.Play();
			yield return new WaitForSeconds((float)m_scenarioAlternativeEnd.duration);
		}

		CloseWindow();
	}

	public override void OnWindowClosed()
	{
		base.OnWindowClosed();

		// The context is expected to be a Match3LevelContext, and its initialFlow flag decides
		// whether closing advances the initial flow instead of leaving the level.
		var context = (base.context as Match3LevelContext);
		if (context.initialFlow)
		{
			Debug.Log("MetaWindow_Match3Summary: OnWindowClosed, calling NextStep");
			// Level number 1 moves the flow to AfterPlayLevelOne; any other number moves it to
			// AfterPlayLevelFour.
			MetaInitialFlow.Instance.SetStep(context.metaLevel.Number == 1 ? MetaInitialFlowState.AfterPlayLevelOne : MetaInitialFlowState.AfterPlayLevelFour);
		}
		else
		{
			if (m_tleCake != null && m_tleCake.IsRewardPending != null)
			{
				//da se otvori windowto tle cake
				Singleton<WindowManager>.Instance.OpenWindow(
					m_tleCake.WindowType, new MetaWindow_TLECake.TLECakeContext(MetaWindow_TLECake.OpenFrom.M3Summary, context)
				);
			}
			else
			{
				Singleton<SceneLoader>.Instance.SwitchToMeta(SceneLoader.Priority.Default, context);
			}
		}
	}

	public void DebugRestart()
	{
		(base.context as Match3LevelContext).metaLevel.Explore(null, true, false);
		Singleton<WindowManager>.Instance.CloseWindow(this, null, true);
	}
	
	//yet another dirty hack
	public void SetCoinAddedValue()
    {
		var path = m_levelView.LevelPathView.GetObject();
		if (path == null || !Singleton<MetaControllers>.Initialized)
			return;

		if(m_coinFakeView != null)
        {
			var reward = path.BonusCoinsReward + path.CoinsReward;
			// The fake view gets the reward as a negative added value, so 50 bonus plus 20 base
			// gives -70.
			m_coinFakeView.AddedValue = -reward;
        }

		if (m_flamesFakeView != null)
		{
			var flames = Singleton<MetaControllers>.Instance.Flames.GetObject()?.Count;
			// A null flames object gives a null count, and the lifted comparison null > 0 is
			// false, so the flames view is left unchanged.
			if (flames > 0)
            {
				m_flamesFakeView.AddedValue = -path.m_flamesReward;
			}
		}
	}
}
