// Stand-in for SRF's SRF.SRFIListExtensions: Random() picks an element of a list or array (UnityEngine.Random).
using System;
using System.Collections.Generic;

namespace SRF
{
	public static class SRFIListExtensions
	{
		public static T Random<T>(this IList<T> list)
		{
			if (list == null) throw new ArgumentNullException(nameof(list));
			if (list.Count == 0) throw new InvalidOperationException("Random() needs a list with at least one element");
			return list[UnityEngine.Random.Range(0, list.Count)];
		}
	}
}
