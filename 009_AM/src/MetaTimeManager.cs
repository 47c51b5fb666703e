using System;
using AM;
using UniRx;

/// <summary>
/// The meta game's clock: the device's time moved by the cheat offset (set by the debug cheats to
/// test timers). LocalDayChanged tells the previous local date each time the local date changes,
/// whether by the clock or by the offset.
/// </summary>
public class MetaTimeManager : Singleton<MetaTimeManager>
{
	private readonly Subject<TimeSpan> m_cheatOffsetChanged = new Subject<TimeSpan>();
	private readonly Subject<DateTime> m_localDayChanged = new Subject<DateTime>();
	private TimeSpan m_cheatOffset;
	private DateTime m_localDate;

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
		m_localDayChanged.OnNext(previous);
	}
}
