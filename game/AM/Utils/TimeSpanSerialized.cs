using System;

using UnityEngine;

namespace AM.Utils
{
	/// <summary>
	/// TimeSpan that Unity can serialize, stored as ticks. It converts implicitly to and from
	/// TimeSpan, so it can be used wherever a TimeSpan is expected.
	/// </summary>
	[Serializable]
	public class TimeSpanSerialized
	{
		[SerializeField] private long m_ticks;

		public static implicit operator TimeSpan(TimeSpanSerialized value)
		{
			return new TimeSpan(value.m_ticks);
		}

		public static implicit operator TimeSpanSerialized(TimeSpan value)
		{
			return new TimeSpanSerialized { m_ticks = value.Ticks };
		}
	}
}
