using System;
using System.Collections.Generic;
using UnityEngine;

namespace AM.Utils
{
	/// <summary>
	/// Object that maintains a collection of global NamedObjects.
	/// </summary>
	public sealed class NamedObjectsManager : Singleton<NamedObjectsManager>
	{
		/// <summary>
		/// Dictionary of NamedObjects.
		/// </summary>
		private readonly Dictionary<string, WeakReference> m_namedObjects = new Dictionary<string, WeakReference>();

		/// <summary>
		/// Finds NamedObject object.
		/// </summary>
		public GameObject Find(string globalName)
		{
			WeakReference namedObject = null;

			// Get named object by specified key
			if (!this.m_namedObjects.TryGetValue(globalName, out namedObject)) {
				// Unknown names return null rather than throwing; a null name throws from the
				// dictionary.
				return null;
			}

			// Check and return unity object
			GameObject result = namedObject.Target as GameObject;
			// Unity's overloaded bool check is false for destroyed objects, so stale entries are
			// pruned on lookup.
			if (!result) {
				// There is no longer any object
				this.m_namedObjects.Remove(globalName);
			}

			return result;
		}

		/// <summary>
		/// Adds global NamedObject.
		/// </summary>
		/// <param name="globalName">Global name.</param>
		/// <param name="gameObj">Associated game object.</param>
		internal void AddGlobalObject(string globalName, GameObject gameObj)
		{
			if (string.IsNullOrEmpty(globalName)) {
				throw new ArgumentException("NamedObject " + gameObj.name + " has no globalName!");
			}

			// Find first prunes a destroyed entry, so a dead holder of the name does not block a
			// new registration.
			if (this.Find(globalName)) {
				throw new ArgumentException($"NamedObject with globalName '{globalName}' already exists!");
			}

			// A weak reference keeps the registry from holding the object alive.
			this.m_namedObjects.Add(globalName, new WeakReference(gameObj));
		}

		/// <summary>
		/// Removes global NamedObject.
		/// </summary>
		/// <param name="globalName">Global name.</param>
		internal void RemoveGlobalObject(string globalName)
		{
			this.m_namedObjects.Remove(globalName);
		}
	}
}
