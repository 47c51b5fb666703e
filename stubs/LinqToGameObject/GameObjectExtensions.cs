// Stand-in for LINQ to GameObject (namespace Unity.Linq): the hierarchy queries and the Destroy the game calls,
// walking the engine stand-in's Transform tree. Like the library, they go by transforms, so inactive objects are included.
using System.Collections.Generic;
using UnityEngine;
using LinqToGameObject;

namespace Unity.Linq
{
	public static class GameObjectExtensions
	{
		/// <summary>The direct children, in sibling order.</summary>
		public static IEnumerable<GameObject> Children(this GameObject origin) { return Hierarchy.Children(origin, false); }
		/// <summary>The object itself, then its direct children.</summary>
		public static IEnumerable<GameObject> ChildrenAndSelf(this GameObject origin) { return Hierarchy.Children(origin, true); }
		/// <summary>Every object below, depth first (a child, then its descendants, then the next child).</summary>
		public static IEnumerable<GameObject> Descendants(this GameObject origin) { return Hierarchy.Descendants(origin, false); }
		/// <summary>The object itself, then every object below, depth first.</summary>
		public static IEnumerable<GameObject> DescendantsAndSelf(this GameObject origin) { return Hierarchy.Descendants(origin, true); }
		/// <summary>The parent, its parent, … up to the root.</summary>
		public static IEnumerable<GameObject> Ancestors(this GameObject origin) { return Hierarchy.Ancestors(origin, false); }
		/// <summary>The object itself, then its parent, … up to the root.</summary>
		public static IEnumerable<GameObject> AncestorsAndSelf(this GameObject origin) { return Hierarchy.Ancestors(origin, true); }

		/// <summary>DescendantsAndSelf of each object in turn.</summary>
		public static IEnumerable<GameObject> DescendantsAndSelf(this IEnumerable<GameObject> source)
		{
			foreach (var go in source)
				foreach (var d in Hierarchy.Descendants(go, true)) yield return d;
		}

		/// <summary>The first component of type T on each object that has one (objects without it are skipped).</summary>
		public static IEnumerable<T> OfComponent<T>(this IEnumerable<GameObject> source) where T : Component
		{
			foreach (var go in source)
			{
				if (go == null) continue;
				var component = go.GetComponent<T>();
				if (component != null) yield return component;
			}
		}

		/// <summary>Destroys every object (Object.Destroy, or DestroyImmediate when asked), first taking it out of its parent when detachParent is set.</summary>
		public static void Destroy(this IEnumerable<GameObject> source, bool useDestroyImmediate = false, bool detachParent = false)
		{
			// The list is taken first: destroying or detaching changes the hierarchy the query walks.
			foreach (var go in new List<GameObject>(source))
			{
				if (go == null) continue;
				if (detachParent) go.transform.SetParent(null);
				if (useDestroyImmediate) Object.DestroyImmediate(go);
				else Object.Destroy(go);
			}
		}
	}
}
