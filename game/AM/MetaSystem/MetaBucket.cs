/*
 * Abstract Unity component, one per GameObject, exposing meta objects that subclasses load through
 * a coroutine and unload.
 */
using System.Collections;
using UnityEngine;

namespace AM.MetaSystem
{
	[DisallowMultipleComponent]
	public abstract class MetaBucket : MonoBehaviour
	{
		public abstract MetaObject[] Objects { get; }

		public abstract IEnumerator LoadObjects();
		public abstract void UnloadObjects();
	}
}
