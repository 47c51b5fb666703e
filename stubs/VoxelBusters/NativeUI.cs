// Stand-in for VoxelBusters Cross Platform Native Plugins' native UI (NPBinding.UI): an OS alert dialog. With no one
// to look at it, a one-button dialog is logged and closed with its only button on the next frame of the frame loop.
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public class NativeUI
	{
		public delegate void AlertDialogCompletion(string buttonPressed);

		internal NativeUI() { }

		public void ShowAlertDialogWithSingleButton(string title, string message, string button, AlertDialogCompletion onCompletion)
		{
			Debug.Log("[Native dialog] " + title + ": " + message + " [" + button + "]");
			EngineLoop.Post(() => onCompletion?.Invoke(button));
		}
	}
}
