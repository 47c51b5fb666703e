// Stand-in for Unity's UnityEngine.Android permissions API. This build is not Android: nothing is ever asked of a device.
using System;

namespace UnityEngine.Android
{
	public class PermissionCallbacks
	{
		public event Action<string> PermissionGranted;
		public event Action<string> PermissionDenied;
		public event Action<string> PermissionDeniedAndDontAskAgain;
		internal void Granted(string p) { PermissionGranted?.Invoke(p); }
	}

	public struct Permission
	{
		public const string ExternalStorageRead = "android.permission.READ_EXTERNAL_STORAGE";
		public const string ExternalStorageWrite = "android.permission.WRITE_EXTERNAL_STORAGE";
		public static bool HasUserAuthorizedPermission(string permission) { return true; }
		public static void RequestUserPermission(string permission) { }
		public static void RequestUserPermission(string permission, PermissionCallbacks callbacks) { callbacks?.Granted(permission); }
	}
}
