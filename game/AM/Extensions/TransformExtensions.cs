/*
 * Extension methods on Transform that build a slash-separated hierarchy path, copy placement from
 * one transform to another, and create child objects. Children come from a named resource loaded
 * through DevelopmentExtensions.LoadResource, from a given component prefab, or from a new empty
 * GameObject. Most overloads only fill in defaults and forward: the resource name defaults to the
 * component's type name, and the prefab pose defaults to the parent's pose combined with the
 * prefab's own. A missing prefab or component throws InvalidOperationException instead of
 * returning null.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

// ReSharper disable TooManyArguments

namespace AM.Extensions
{
	public static class TransformExtensions
	{
		/// <summary>
		/// Collects names from this transform up through each parent, then reverses them, so Hand
		/// under Arm under Player yields "Player/Arm/Hand"; a root yields just its own name.
		/// </summary>
		public static string GetPath(this Transform transform)
		{
			var paths = new List<string>();

			for (var dig = transform; dig != null; dig = dig.parent)
				paths.Add(dig.name);

			paths.Reverse();

			return string.Join("/", paths.ToArray());
		}

		/// <summary>
		/// Copies position, rotation and local scale of transform to another transform.
		/// </summary>
		/// <param name="source">Takes position, rotation and local scale values of source.</param>
		/// <param name="target">Sets position, rotation and local scale values of target.</param>
		/// <returns>Returns target transform.</returns>
		public static Transform CopyTo(this Transform source, Transform target)
		{
			// Position and rotation are copied in world space but scale is local, so the target
			// matches visually only when both parents have the same scale.
			target.position   = source.position;
			target.rotation   = source.rotation;
			target.localScale = source.localScale;

			return target;
		}

		/// <summary>
		/// Copies position, rotation, local scale, pivot and anchors of transform to another transform.
		/// </summary>
		/// <param name="source">Takes transform, rotation, local scale, pivot and anchors values of source.</param>
		/// <param name="target">Sets position, rotation and local scale values of target.</param>
		/// <returns>Returns target transform.</returns>
		public static Transform CopyTo(this RectTransform source, RectTransform target)
		{
			// sizeDelta is measured against the anchor rectangle, so with stretched anchors the
			// target gets the same size only if its parent's rect matches the source's parent.
			target.position   = source.position;
			target.rotation   = source.rotation;
			target.localScale = source.localScale;
			target.pivot      = source.pivot;
			target.anchorMin  = source.anchorMin;
			target.anchorMax  = source.anchorMax;
			target.sizeDelta = source.sizeDelta;

			return target;
		}

		public static T InstantiateChildFromResource<T>(this Transform transform, string resourceName, Vector3 position, Quaternion rotation) where T : Component
		{
			// The as-cast gives null for an asset of another type, so a wrong asset type is
			// reported as not found.
			var prefab = DevelopmentExtensions.LoadResource(resourceName) as GameObject;
			if (!prefab)
				throw new System.InvalidOperationException("Prefab " + resourceName + " not found");

			var gameObject = DevelopmentExtensions.InstantiateObject(prefab, position, rotation);
			gameObject.name = resourceName;

			// Setting parent keeps the world pose just applied, so the position and rotation
			// passed in are world values, not values local to the parent.
			gameObject.transform.parent = transform;

			var other = gameObject.GetComponent<T>();
			if (!other)
				throw new System.InvalidOperationException("Prefab " + resourceName + " doesn't have " + typeof(T) + " component");

			return other;
		}

		public static T InstantiateChildFromResource<T>(this Transform transform, string resourceName) where T : Component
		{
			var prefab = DevelopmentExtensions.LoadResource(resourceName) as GameObject;
			if (!prefab)
				throw new System.InvalidOperationException("Prefab " + resourceName + " not found");

			var gameObject = DevelopmentExtensions.InstantiateObject(prefab);
			gameObject.name = resourceName;

			gameObject.transform.parent = transform;

			var other = gameObject.GetComponent<T>();
			if (!other)
				throw new System.InvalidOperationException("Prefab " + resourceName + " doesn't have " + typeof(T) + " component");

			return other;
		}

		public static void InstantiateChildFromResource<T>(this Transform transform, out T result, string resourceName) where T : Component
		{
			result = transform.InstantiateChildFromResource<T>(resourceName);
		}

		public static void InstantiateChildFromResource<T>(this Transform transform, out T result, string resourceName, Vector3 position, Quaternion rotation) where T : Component
		{
			result = transform.InstantiateChildFromResource<T>(resourceName, position, rotation);
		}

		public static void InstantiateChildFromResource<T>(this Transform transform, out T result) where T : Component
		{
			// With no name given, the resource is looked up by the component's type name; a Door
			// component loads the resource "Door".
			result = transform.InstantiateChildFromResource<T>(typeof(T).Name);
		}

		public static T InstantiateChildFromResource<T>(this Transform transform) where T : Component
		{
			return transform.InstantiateChildFromResource<T>(typeof(T).Name);
		}

		public static void InstantiateChildFromResource<T>(this Transform transform, out T result, Vector3 position, Quaternion rotation) where T : Component
		{
			result = transform.InstantiateChildFromResource<T>(typeof(T).Name, position, rotation);
		}

		public static void InstantiateChildFromPrefab<T>(this Transform transform, out T result, T prefab) where T : Component
		{
			// The prefab's stored position is added to the parent's world position without being
			// rotated by the parent: a parent at (10,0,0) turned 90° and a prefab at (0,0,1) give
			// a child at (10,0,1).
			result = transform.InstantiateChildFromPrefab(prefab, transform.position + prefab.transform.position, transform.rotation * prefab.transform.rotation);
		}

		public static void InstantiateChildFromPrefab<T>(this Transform transform, out T result, T prefab, Vector3 position, Quaternion rotation) where T : Component
		{
			result = transform.InstantiateChildFromPrefab(prefab, position, rotation);
		}

		public static T InstantiateChildFromPrefab<T>(this Transform transform, T prefab) where T : Component
		{
			return transform.InstantiateChildFromPrefab(prefab, transform.position + prefab.transform.position, transform.rotation * prefab.transform.rotation);
		}

		public static T InstantiateChildFromPrefab<T>(this Transform transform, T prefab, Vector3 position, Quaternion rotation) where T : Component
		{
			// Parenting is handed to InstantiateObject in the same call, while the resource
			// overloads reparent afterwards; the clone then takes the prefab's name.
			var result = DevelopmentExtensions.InstantiateObject(prefab, position, rotation, transform);
			result.name = prefab.name;
			return result;
		}

		public static GameObject InstantiateChild(this Transform transform, string name)
		{
			var gameObject = new GameObject
			{
				name = name
			};

			// SetParent keeps the world pose by default, so the new object stays at the world
			// origin rather than at the parent's position.
			gameObject.transform.SetParent(transform);

			return gameObject;
		}

		public static T InstantiateChild<T>(this Transform transform) where T : Component
		{
			var gameObject = new GameObject
			{
				name = typeof(T).Name
			};

			gameObject.transform.SetParent(transform);

			return gameObject.AddComponent<T>();
		}

		public static void InstantiateChild<T>(this Transform transform, out T result) where T : Component
		{
			result = transform.InstantiateChild<T>();
		}
	}
}
