using System;

using UnityEngine;

namespace AM.Utils
{
	/// <summary>
	/// DateTime that Unity can serialize, stored as ticks. It converts implicitly to and from
	/// DateTime, so it can be used wherever a DateTime is expected. A struct, so it can be nullable.
	/// </summary>
	[Serializable]
	public struct DateTimeSerialized
	{
		[SerializeField] private long m_ticks;

		public static implicit operator DateTime(DateTimeSerialized value)
		{
			return new DateTime(value.m_ticks);
		}

		public static implicit operator DateTimeSerialized(DateTime value)
		{
			return new DateTimeSerialized { m_ticks = value.Ticks };
		}
	}
}
