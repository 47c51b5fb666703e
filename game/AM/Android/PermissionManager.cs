using System;
using System.Collections.Generic;

using UnityEngine;

namespace AM.Android
{
	/// <summary>
	/// Runtime permissions. Only Android asks the user for them; elsewhere every permission is
	/// granted. On Android the requests go through the engine's UnityEngine.Android.Permission, and
	/// the answers given in this run are kept, since the engine reports only granted or not.
	/// </summary>
	public static class PermissionManager
	{
		private static readonly Dictionary<Permission, PermissionState> s_answers = new Dictionary<Permission, PermissionState>();

		public static PermissionState GetPermissionState(Permission permission)
		{
			if (!Platform.IsRunningOnAndroid) return PermissionState.Granted;
			if (UnityEngine.Android.Permission.HasUserAuthorizedPermission(ToAndroidName(permission))) return PermissionState.Granted;

			PermissionState answer;
			return s_answers.TryGetValue(permission, out answer) ? answer : PermissionState.NeverRequested;
		}

		/// <summary>
		/// Calls back with true when the permission is granted. Off Android, or when it is already
		/// granted, the callback runs at once.
		/// </summary>
		public static void RequestPermission(Permission permission, Action<bool> callback)
		{
			if (GetPermissionState(permission) == PermissionState.Granted)
			{
				callback(true);
				return;
			}

			var callbacks = new UnityEngine.Android.PermissionCallbacks();
			callbacks.PermissionGranted += name => Answer(permission, PermissionState.Granted, callback);
			callbacks.PermissionDenied += name => Answer(permission, PermissionState.Denied, callback);
			callbacks.PermissionDeniedAndDontAskAgain += name => Answer(permission, PermissionState.DeniedForever, callback);
			UnityEngine.Android.Permission.RequestUserPermission(ToAndroidName(permission), callbacks);
		}

		private static void Answer(Permission permission, PermissionState state, Action<bool> callback)
		{
			s_answers[permission] = state;
			callback(state == PermissionState.Granted);
		}

		/// <summary>
		/// The enum member names are the manifest names: WRITE_EXTERNAL_STORAGE gives
		/// "android.permission.WRITE_EXTERNAL_STORAGE".
		/// </summary>
		private static string ToAndroidName(Permission permission)
		{
			return "android.permission." + permission;
		}
	}
}
