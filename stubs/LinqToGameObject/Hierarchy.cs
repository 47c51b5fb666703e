// Stand-in for LINQ to GameObject (namespace LinqToGameObject): the tree walking behind the Unity.Linq extensions.
// The game names this namespace (and once LINQtoGameObject) in using-directives but calls nothing from it, so what
// it holds stays internal: public extensions here would clash with Unity.Linq's in files that name both.
using System.Collections.Generic;
using UnityEngine;

namespace LinqToGameObject
{
	internal static class Hierarchy
	{
		// Each level's children are copied before they are handed out, so the caller may change the tree while walking.
		internal static IEnumerable<GameObject> Children(GameObject origin, bool withSelf)
		{
			if (withSelf) yield return origin;
			foreach (Transform child in origin.transform) yield return child.gameObject;
		}

		internal static IEnumerable<GameObject> Descendants(GameObject origin, bool withSelf)
		{
			if (withSelf) yield return origin;
			foreach (Transform child in origin.transform)
				foreach (var go in Descendants(child.gameObject, true)) yield return go;
		}

		internal static IEnumerable<GameObject> Ancestors(GameObject origin, bool withSelf)
		{
			if (withSelf) yield return origin;
			for (var t = origin.transform.parent; t != null; t = t.parent) yield return t.gameObject;
		}
	}
}

namespace LINQtoGameObject
{
	internal static class NamespaceMarker { }
}
