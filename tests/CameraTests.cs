/*
 * Tests CameraManager through GameCamera components made on fresh objects. Each camera registers
 * under the role set by reflection on its private field, and the manager answers role lookups and
 * a depth-sorted list, dropping a camera when it is destroyed.
 */
using System.Reflection;
using AM.CameraSystem;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class CameraTests : EngineTest
	{
		static GameCamera MakeCamera(string name, AMCameraType role, float depth)
		{
			var go = new GameObject(name);
			go.SetActive(false);
			var camera = go.AddComponent<GameCamera>();
			// The role and depth are set while the object is inactive, so registration on
			// activation sees them.
			typeof(GameCamera).GetField("m_cameraType", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(camera, role);
			go.GetComponent<Camera>().depth = depth;
			go.SetActive(true);
			return camera;
		}

		[Fact]
		public void GameCamera_RegistersUnderItsRoleAndLeavesOnDestroy()
		{
			var ui = MakeCamera("UI camera", AMCameraType.UI, 10);
			var map = MakeCamera("Map camera", AMCameraType.Map, 0);

			Assert.True(RunUntil(() => CameraManager.Initialized));
			var manager = CameraManager.Instance;
			Assert.Same(ui, manager.GetCamera(AMCameraType.UI));
			// UICamera resolves to the UI camera, and World and MapCamera resolve to the Map one,
			// so several role values share a slot.
			Assert.Same(ui, manager.GetCamera(AMCameraType.UICamera));
			Assert.Same(map, manager.GetCamera(AMCameraType.World));
			Assert.Same(ui.GetComponent<Camera>(), manager.GetCamera(AMCameraType.UI).CameraObject);
			Assert.Null(manager.GetCamera(AMCameraType.Match3_3D));

			Object.DestroyImmediate(ui.gameObject);
			Assert.Null(manager.GetCamera(AMCameraType.UI));
			Assert.Same(map, manager.GetCamera(AMCameraType.MapCamera));
		}

		[Fact]
		public void SortedCameras_FollowDepthWhateverTheOrderOfRegistering()
		{
			var front = MakeCamera("front", AMCameraType.UI, 5);
			var back = MakeCamera("back", AMCameraType.Map, -1);
			var middle = MakeCamera("middle", AMCameraType.Match3_3D, 0);
			// EarlyInstance is used without waiting for Initialized, because the cameras
			// registered on activation.
			var manager = CameraManager.EarlyInstance;

			Assert.Equal(3, manager.GetSortedCameraCount());
			// Sorted by ascending depth: -1, 0, 5, whatever the creation order.
			Assert.Same(back, manager.GetCameraSorted(0));
			Assert.Same(middle, manager.GetCameraSorted(1));
			Assert.Same(front, manager.GetCameraSorted(2));

			Object.DestroyImmediate(middle.gameObject);
			Assert.Equal(2, manager.GetSortedCameraCount());
			Assert.Same(front, manager.GetCameraSorted(1));
		}
	}
}
