using Sirenix.Utilities;
using UnityEngine;
using UnityEngine.Serialization;

namespace AM.Utils
{
	/// <summary>
	/// Component that registers its game object in unique collection using registration key specified in inspector.
	/// Registered objects can be found via NamedObjectsManager, it maintains a collection of objects by key name.
	/// </summary>
	public sealed class NamedObject : MonoBehaviour
	{
		/// <summary>
		/// Unique global key name.
		/// It is unique in boundaries of single scene. When ad to manager, its key is checked and exception thrown if key already exists.
		/// For this reason, all unnecessary NamedObject'ed must be destroyed before adding new ones.
		/// </summary>
		[FormerlySerializedAs("globalName"), SerializeField]
		private string m_globalName;

		public string GlobalName {
			get { return this.m_globalName; }
			set { this.m_globalName = value; }
		}

		#region Mono

		private void Awake()
		{
			// With no name in the inspector, registration waits until Start so code can assign
			// GlobalName after Awake.
			if (StringExtensions.IsNullOrWhitespace(this.m_globalName)) {
				this.m_addObjectOnStart = true;
				return;
			}

			Singleton<NamedObjectsManager>.Instance.AddGlobalObject(this.m_globalName, this.gameObject);
		}

		private bool m_addObjectOnStart;
		private void Start()
		{
			if (this.m_addObjectOnStart) {
				// If the name is still empty here, the manager throws.
				Singleton<NamedObjectsManager>.Instance.AddGlobalObject(this.m_globalName, this.gameObject);
				this.m_addObjectOnStart = false;
			}
		}

		private void OnDestroy()
		{
			// Checking Initialized avoids creating the manager again while objects are destroyed
			// at scene unload or quit.
			if (Singleton<NamedObjectsManager>.Initialized) {
				// Removal goes by name only, so destroying one object also drops another
				// registered under the same name.
				Singleton<NamedObjectsManager>.Instance.RemoveGlobalObject(this.m_globalName);
			}
		}

		#endregion
	}
}
