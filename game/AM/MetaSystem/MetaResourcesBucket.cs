/*
 * Loads every MetaObject asset under a folder chosen in the inspector through Unity's Resources
 * API, and unloads them individually.
 */
using System.Collections;
using System.Linq;
using UnityEngine;

namespace AM.MetaSystem
{
	public class MetaResourcesBucket : MetaBucket
	{
		[SerializeField, SelectFolder()]
		private string m_resourcesPath;

		private MetaObject[] m_objects;

		public override MetaObject[] Objects => m_objects;

		public override IEnumerator LoadObjects()
		{
			var resourcesPath = ResourcesHelper.ToResourcePath(m_resourcesPath);
			// A folder outside Resources only logs an error, and Objects keeps its previous value.
			if (resourcesPath == null)
			{
				Debug.LogError("MetaResourcesLoader failed to load MetaObjects! '" + m_resourcesPath + "' is not Resources path!");
				yield break;
			}

			m_objects = Resources.LoadAll(resourcesPath, typeof(MetaObject)).Cast<MetaObject>().ToArray();
		}

		/// <summary>
		/// Needs an earlier successful LoadObjects, because m_objects is iterated directly before
		/// it is set back to null.
		/// </summary>
		public override void UnloadObjects()
		{
			foreach (var metaObject in m_objects)
			{
				Resources.UnloadAsset(metaObject);
			}
			m_objects = null;
		}
	}
}
