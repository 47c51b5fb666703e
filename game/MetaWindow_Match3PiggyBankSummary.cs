/*
 * A post-level summary that flies power-gold icons from the HUD element found by name into the
 * piggy bank, then closes itself. Once opened, it reads the first MetaPiggyBank and runs one of
 * two coroutines. The not-full path runs the regular flights and the counter animation. The full
 * path chains each regular flight into its paired refill flight.
 */
using AM.AudioSystem;
using AM.LocaleSystem;
using AM.MetaSystem;
using AM.Utils;
using AM.WindowSystem;
using LinqToGameObject;
using Sirenix.OdinInspector;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using UniRx;
using TMPro;
using Unity.Linq;
using MetaModel;
using System.Linq;
using AM;

[StaticPrefab("Assets/_Bundles/UI/UI_Commons/Prefabs/MetaWindows/Level/MetaWindow_Match3PiggyBankSummary.prefab")]
[StaticPrefabScene("Assets/_Scenes/MetaWindows/Level/MetaWindow_Match3PiggyBankSummary.unity")]
public class MetaWindow_Match3PiggyBankSummary : LandaBexWindow
{
	private const string PowerGoldM3HUDName = "PowerGoldM3HUD";

	[BoxGroup("PB not full")]
	[SerializeField] private FlyTo[] m_flyTo;

	[BoxGroup("PB full")]
	[SerializeField] private FlyTo[] m_flyToFull;

	[SerializeField] private MetaPiggyBankCounterAnimationView m_rewardCounter;
	[SerializeField] private float m_animationFinishDelay = 2f;
	[SerializeField] private AudioSample m_flySound;
	[SerializeField] private AudioSample m_flyDoneSound;

	RectTransform m_powerGoldHUD;

	public override IEnumerator WindowBeforeOpen()
	{
		// If no object has this name, m_powerGoldHUD stays null and the flight starts are left
		// unchanged.
		m_powerGoldHUD = NamedObjectsManager.Instance.Find(PowerGoldM3HUDName)?.GetComponent<RectTransform>();

		if (m_powerGoldHUD != null && m_flyTo != null)
		{
			foreach (FlyTo t in m_flyTo)
			{
				if (t == null) continue;
				t.SetFlightStart(m_powerGoldHUD);
			}
		}

		// The full-set items stay hidden until their paired regular flight lands, which is when
		// PBFullRewardAnimation shows each one.
		foreach (FlyTo flyTo in m_flyToFull) {
			if (flyTo == null) continue;
			Utils.Helpers.SetActiveGameObject(flyTo, false);
		}

		return base.WindowBeforeOpen();
	}

	private IEnumerator PBNotFullRewardAnimation()
    {
		float maxAnimTime = 0f;
		float minAnimTime = float.MaxValue;

		foreach (FlyTo flyTo in m_flyTo)
		{
			if (flyTo == null) continue;
			flyTo.FlyStart();
			maxAnimTime = Mathf.Max(maxAnimTime, flyTo.GetFlyTime());
			minAnimTime = Mathf.Min(minAnimTime, flyTo.GetFlyTime());
		}

		AudioManager.PlayOnce(m_flySound);

		// This waits for the earliest landing; for example, flight times of 0.8, 1.0 and 1.2
		// seconds give a 0.8 second wait.
		var awaiter = Observable.Timer(TimeSpan.FromSeconds(minAnimTime)).GetAwaiter();
		while (!awaiter.IsCompleted)
			yield return null;

		AudioManager.PlayOnce(m_flyDoneSound);

		if (m_rewardCounter != null)
        {
			m_rewardCounter.PlayAnimation(0.5f);
		}

		// The remaining wait is counted from the first landing. With 0.8 and 1.2 seconds and the
		// default 2 second delay, it is 0.4 + 2 = 2.4, so the window closes 3.2 seconds after the
		// start.
		awaiter = Observable.Timer(TimeSpan.FromSeconds(maxAnimTime - minAnimTime + m_animationFinishDelay)).GetAwaiter();
		while (!awaiter.IsCompleted)
			yield return null;

		CloseWindow();
	}

	private IEnumerator PBFullRewardAnimation()
    {
		float maxAnimTime = 0f;
		float minAnimTime = float.MaxValue;

		// Items are paired by index, only up to the shorter array's length; a pair with either
		// side null is skipped and adds no time.
		for (int i = 0; i < Mathf.Min(m_flyTo.Length, m_flyToFull.Length); i++)
		{
			var flyTo = m_flyTo[i];
			var flyFull = m_flyToFull[i];
			if (flyTo == null || flyFull == null) continue;
			flyTo.FlyStart();

			var flyTime = flyTo.GetFlyTime();
			var refillTime = flyFull.GetFlyTime();
			// Each pair's total is its flight plus its refill flight, for example 1.0 + 0.5 = 1.5,
			// and the waits below use the smallest and largest of these totals.
			maxAnimTime = Mathf.Max(maxAnimTime, flyTime + refillTime);
			minAnimTime = Mathf.Min(minAnimTime, flyTime + refillTime);

			// The refill item is shown and launched when its regular flight lands; AddTo(this)
			// ends the subscription if this object is destroyed first.
			Observable.Timer(TimeSpan.FromSeconds(flyTime)).Subscribe(_ =>
			{
				if (flyFull == null) { return; }
				Utils.Helpers.SetActiveGameObject(flyFull, true);
				flyFull.FlyStart();
			}).AddTo(this);
		}

		AudioManager.PlayOnce(m_flySound);

		var awaiter = Observable.Timer(TimeSpan.FromSeconds(minAnimTime)).GetAwaiter();
		while (!awaiter.IsCompleted)
			yield return null;

		AudioManager.PlayOnce(m_flyDoneSound);

		awaiter = Observable.Timer(TimeSpan.FromSeconds(maxAnimTime - minAnimTime + m_animationFinishDelay)).GetAwaiter();
		while (!awaiter.IsCompleted)
			yield return null;

		CloseWindow();
	}

	public override void OnWindowOpened()
	{
		base.OnWindowOpened();

		//check pb full or not
		MetaPiggyBank pb = Singleton<MetaManager>.Instance.FindObjects<MetaPiggyBank>().FirstOrDefault();
		if (pb == null) return;

		// The bank counts as full when something was collected and the overflow covers all of it.
		// For example, 500 collected with 500 overflow gives 0 and the full path, while 500 with
		// 100 overflow gives 400 and the regular path.
		var remainingPower = pb.CollectedPowerGold.Value - pb.Overflow;
		if (pb.CollectedPowerGold.Value > 0 && remainingPower <= 0)
        {
			MainThreadDispatcher.StartEndOfFrameMicroCoroutine(PBFullRewardAnimation());
        }
        else
        {
			MainThreadDispatcher.StartEndOfFrameMicroCoroutine(PBNotFullRewardAnimation());
        }
    }
}
