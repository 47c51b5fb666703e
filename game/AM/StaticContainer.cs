using UnityEngine;

namespace AM
{
	/// <summary>
	/// Shared parent objects for runtime-created objects, such as "[Singletons]" and "[Pools]".
	/// </summary>
	public static class StaticContainer
	{
		/// <summary>
		/// Returns the container held in the field, creating a new GameObject named name when the
		/// field is empty or its object has been destroyed (a scene container goes with its scene).
		/// A persistent container is kept with DontDestroyOnLoad. Containers are never looked up by
		/// name, so a scene and a persistent container of the same name stay separate.
		/// </summary>
		public static Transform GetContainer(ref Transform container, string name, bool persistent)
		{
			if (container) return container;

			var gameObject = new GameObject(name);
			if (persistent) Object.DontDestroyOnLoad(gameObject);
			container = gameObject.transform;
			return container;
		}
	}
}
