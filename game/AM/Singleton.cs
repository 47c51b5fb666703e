/*
 * Base component for singletons that registers each instance with Cheats while it is enabled,
 * records application quit in a static flag and exposes a shared container Transform.
 */
using UnityEngine;

namespace AM
{
	public abstract class Singleton : MonoBehaviour
	{
		public const string ContainerName = "[Singletons]";

		public static bool IsApplicationQuiting
		{
			get { return s_IsApplicationQuiting; }
		}

		protected virtual void Awake() { }

		protected virtual void Start() { }

		protected virtual void OnEnable()
		{
			Cheats.AddCheats(this);
		}

		protected virtual void OnDisable()
		{
			// During quit, removal from Cheats is skipped.
			if (!IsApplicationQuiting) Cheats.RemCheats(this);
		}

		protected virtual void OnDestroy() { }

		protected virtual void OnApplicationQuit()
		{
			s_IsApplicationQuiting = true;
		}

		private static bool s_IsApplicationQuiting;
		private static Transform s_Container;

		public static Transform Container
		{
			get { return StaticContainer.GetContainer(ref s_Container, ContainerName, true); }
		}
	} 
}
