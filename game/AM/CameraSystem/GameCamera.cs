/*
 * Registers its Camera with CameraManager while it is alive, under the role chosen in the
 * inspector, and unregisters it on destruction.
 */
using UnityEngine;

namespace AM.CameraSystem
{
	[RequireComponent(typeof(Camera))]
	public class GameCamera : MonoBehaviour
	{
		[SerializeField]
		private AMCameraType m_cameraType = AMCameraType.None;
		
		private Camera m_camera;

		public AMCameraType CameraType => m_cameraType;
		public Camera CameraObject => m_camera;

		private void Awake()
		{
			if (CameraManager.EarlyInstance == null)
			{
				Debug.LogWarning("There is no CameraManager on scene. Can't register camera!");
				return;
			}

			// Must be set before registering, because the manager reads this camera's depth to
			// place it in its sorted list.
			m_camera = GetComponent<Camera>();
			CameraManager.EarlyInstance.RegisterCamera(this);
		}

		private void OnDestroy()
		{
			if (CameraManager.Instantiated == false)
			{
				return;
			}

			CameraManager.EarlyInstance.UnregisterCamera(this);
		}
	}
}
