using System;
using System.IO;

using UnityEngine;

namespace AM.Android
{
	/// <summary>
	/// State of the Android expansion file (OBB). The native side is reached through Provider,
	/// which a split build sets; Key is what the caller sets before Fetch. Off Android no OBB is
	/// required.
	/// </summary>
	public static class OBBManager
	{
		public static IOBBProvider Provider { get; set; }

		public static string Key { get; set; }

		/// <summary>
		/// Only an Android build with a provider ships its data in an OBB.
		/// </summary>
		public static bool IsOBBRequired
		{
			get { return Platform.IsRunningOnAndroid && Provider != null; }
		}

		/// <summary>
		/// The file the provider names exists.
		/// </summary>
		public static bool IsObbPresent
		{
			get { return Provider != null && File.Exists(Provider.GetOBBPath()); }
		}

		/// <summary>
		/// In a split build that runs from its OBB, Application.dataPath points at the OBB instead of
		/// the APK.
		/// </summary>
		public static bool IsObbMounted
		{
			get { return Application.dataPath.EndsWith(".obb", StringComparison.OrdinalIgnoreCase); }
		}

		/// <summary>
		/// Asks the provider to download the OBB with Key. Without a provider or a key it fails
		/// with an error log.
		/// </summary>
		public static void Fetch()
		{
			if (Provider == null || string.IsNullOrEmpty(Key))
			{
				Debug.LogError("OBBManager.Fetch: needs a Provider and a Key.");
				return;
			}
			Provider.Fetch(Key);
		}
	}
}
