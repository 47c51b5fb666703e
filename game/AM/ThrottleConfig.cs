/*
 * Serializable throttle settings that pair a time window, an operation cap and an easing value.
 */
using System;

using AM.Utils;

using UnityEngine;

// ReSharper disable StringLiteralTypo

namespace AM
{
	[Serializable]
	public struct ThrottleConfig
	{
		public TimeSpanSerialized TimeWindow;

		public int MaxOperations;

		public Easing.Ease DelayEasing;
	}
}
