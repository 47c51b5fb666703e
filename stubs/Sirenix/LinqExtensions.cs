// Stand-in for Odin's Sirenix.Utilities.LinqExtensions (the collection helpers the game calls).
using System;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
	public static class LinqExtensions
	{
		/// <summary>Calls the action on every item, in order.</summary>
		public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source) action(item);
			return source;
		}

		/// <summary>True for a null list and for a list without items.</summary>
		public static bool IsNullOrEmpty<T>(this IList<T> list)
		{
			return list == null || list.Count == 0;
		}

		/// <summary>Adds every item to the list through IList.Add (which a fixed-size list such as an array refuses with NotSupportedException).</summary>
		public static void AddRange<T>(this IList<T> list, IEnumerable<T> collection)
		{
			foreach (var item in collection) list.Add(item);
		}
	}
}
