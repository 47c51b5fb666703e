/*
 * Tracks the live cameras twice: one slot per role for direct lookup, and a list of every
 * registered camera ordered by depth. Each GameCamera adds itself on Awake and removes itself on
 * OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AM.CameraSystem
{
	[StaticPrefabAttribute("Assets/Bundles/Sync/Prefabs/Singletons/(Singleton)CameraManager.prefab")]
	public class CameraManager : Singleton<CameraManager>
	{
		private List<GameCamera> m_sortedCameras = new List<GameCamera>((int)AMCameraType.Count);
		private GameCamera[] m_cameras = new GameCamera[(int)AMCameraType.Count];

		public GameCamera GetCamera(AMCameraType tpe)
		{
			return m_cameras[(int)tpe];
		}

		public void RegisterCamera(GameCamera camera)
		{
			// Takes the slot for this camera's role; the sorted list stays ordered by camera depth.
			m_cameras[(int)camera.CameraType] = camera;
			// Inserting before the first deeper camera keeps cameras of equal depth in arrival
			// order: depths [0, 1, 5] plus a new 1 gives index 2 and [0, 1, 1, 5].
			int index = m_sortedCameras.FindIndex(c => c.CameraObject.depth > camera.CameraObject.depth);
			m_sortedCameras.Insert(index < 0 ? m_sortedCameras.Count : index, camera);
		}

		public void UnregisterCamera(GameCamera camera)
		{
			m_cameras[(int)camera.CameraType] = null;
			m_sortedCameras.Remove(camera);
		}

		public GameCamera GetCameraSorted(int index)
		{
			return m_sortedCameras[index];
		}

		public int GetSortedCameraCount()
		{
			return m_sortedCameras.Count;
		}
	}
}
