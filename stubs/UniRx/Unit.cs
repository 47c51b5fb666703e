// Stands in for UniRx's Unit: the value of a stream whose items carry no data.
using System;

namespace UniRx
{
	[Serializable]
	public struct Unit
	{
		public static readonly Unit Default = new Unit();
	}
}
