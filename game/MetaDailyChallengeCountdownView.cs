/*
 * Shows the challenge's remaining active time. The text is re-read on a repeating timer while the
 * component is enabled, and again whenever the bound challenge changes.
 */
using AM.MetaSystem;
using MetaModel;
using System;
using TMPro;
using UniRx;
using UnityEngine;

public class MetaDailyChallengeCountdownView : MetaView<MetaDailyChallenge>
{
	[Range(0.1f, 5f)]
	[SerializeField] private float m_refreshTime = 1f;

	[SerializeField] private TextMeshProUGUI m_text;

	private IDisposable m_refreshSub;

	private MetaDailyChallenge m_challenge;

	#region UI Methods
	protected override void OnObjectChanged()
	{
		base.OnObjectChanged();
		m_challenge = GetObject();
		
		RefreshCountdown();
	}

	private void OnEnable()
	{
		// The timer ignores time scale, so the countdown keeps updating when time scale is zero.
		// Its period is read only here, so a change to m_refreshTime takes effect on the next
		// enable.
		m_refreshSub = Observable.Interval(TimeSpan.FromSeconds(m_refreshTime), Scheduler.MainThreadIgnoreTimeScale)
			.Subscribe(_ =>
			{
				RefreshCountdown();
			});

		RefreshCountdown();
	}

	private void OnDisable()
	{
		// Disposing stops the timer; OnEnable creates a fresh one each time.
		m_refreshSub?.Dispose();
		m_refreshSub = null;
	}
	#endregion

	#region Private Methods
	private void RefreshCountdown()
	{
		if(m_challenge != null)
		{
			Utils.Helpers.SetText(m_text, m_challenge.ActiveTimeLeftString);
		}
	}
	#endregion
}
