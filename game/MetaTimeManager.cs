using System;
using AM;
using UniRx;

/// <summary>
/// The meta game's clock: the device's time moved by the cheat offset (set by the debug cheats to
/// test timers). LocalDayChanged tells the previous local date each time the local date changes,
/// whether by the clock or by the offset, and once at launch when the date is later than the one
/// the previous launch saved (MetaPreferences.LastLoginDate).
/// </summary>
public class MetaTimeManager : Singleton<MetaTimeManager>
{
	private readonly Subject<TimeSpan> m_cheatOffsetChanged = new Subject<TimeSpan>();
	private readonly Subject<DateTime> m_localDayChanged = new Subject<DateTime>();
	private TimeSpan m_cheatOffset;
	private DateTime m_localDate;
	private MetaModel.MetaPreferences m_preferences;

	public DateTime utcNow => DateTime.UtcNow + m_cheatOffset;

	public DateTime localNow => DateTime.Now + m_cheatOffset;

	public TimeSpan cheatOffset
	{
		get => m_cheatOffset;
		set
		{
			if (m_cheatOffset == value)
			{
				return;
			}

			m_cheatOffset = value;
			m_cheatOffsetChanged.OnNext(value);
			CheckLocalDay();
		}
	}

	public IObservable<TimeSpan> OnCheatOffsetChanged => m_cheatOffsetChanged;

	/// <summary>
	/// Each item is the local date before the change.
	/// </summary>
	public IObservable<DateTime> LocalDayChanged()
	{
		return m_localDayChanged;
	}

	protected override System.Collections.IEnumerator OnInitialize()
	{
		m_localDate = localNow.Date;
		return base.OnInitialize();
	}

	protected override void OnAfterInitialize()
	{
		StartCoroutine(ReportLaunchDay());
	}

	/// <summary>
	/// The saved date is known once the meta is loaded; it is compared a frame later, when the
	/// listeners that wait for the meta at start have subscribed. From then on the date is kept in
	/// the saved meta state.
	/// </summary>
	private System.Collections.IEnumerator ReportLaunchDay()
	{
		while (!AM.MetaSystem.MetaManager.Initialized)
		{
			yield return null;
		}

		yield return null;
		m_preferences = MetaModel.MetaPreferences.Instance;
		if (m_preferences == null)
		{
			yield break;
		}

		var previous = m_preferences.LastLoginDate;
		SaveLocalDate();
		if (previous < m_localDate)
		{
			m_localDayChanged.OnNext(previous.Value);
		}
	}

	private void Update()
	{
		CheckLocalDay();
	}

	private void CheckLocalDay()
	{
		var today = localNow.Date;
		if (today == m_localDate)
		{
			return;
		}

		var previous = m_localDate;
		m_localDate = today;
		SaveLocalDate();
		m_localDayChanged.OnNext(previous);
	}

	private void SaveLocalDate()
	{
		if (m_preferences == null)
		{
			return;
		}

		m_preferences.LastLoginDate = m_localDate;
		AM.MetaSystem.MetaManager.RequestSaveIfHasInstance();
	}
}
