using System;
using System.Globalization;
using System.IO;

using UnityEngine;

namespace AM.Android
{
	/// <summary>
	/// Facts about the device and the install, read from the engine (Application, Debug), from .NET
	/// (CultureInfo, DriveInfo) and from the process environment.
	/// The Android-only actions (OpenSettings, ToggleActivity, and the notification switch read by
	/// AreNotificationsEnabled) need the Android native side, which this project does not contain:
	/// on Android they log that it is missing, elsewhere there is nothing for them to act on.
	/// </summary>
	public static class Platform
	{
		public static bool IsRunningOnAndroid
		{
			get { return Application.platform == RuntimePlatform.Android; }
		}

		/// <summary>
		/// True in development builds and in the editor.
		/// </summary>
		public static bool developmentMode
		{
			get { return Debug.isDebugBuild; }
		}

		/// <summary>
		/// The engine's install mode is Store.
		/// </summary>
		public static bool installedFromStore
		{
			get { return Application.installMode == ApplicationInstallMode.Store; }
		}

		/// <summary>
		/// False only when the engine reports a broken sandbox (a jailbroken device).
		/// </summary>
		public static bool securedEnvironment
		{
			get { return Application.sandboxType != ApplicationSandboxType.SandboxBroken; }
		}

		/// <summary>
		/// The engine's integrity check: false if the application was altered after it was built.
		/// </summary>
		public static bool validUser
		{
			get { return Application.genuine; }
		}

		/// <summary>
		/// The app's private data folder, Application.persistentDataPath.
		/// </summary>
		public static string HiddenPersistentDataPath
		{
			get { return Application.persistentDataPath; }
		}

		/// <summary>
		/// Bytes available to the app on the volume holding persistentDataPath.
		/// </summary>
		public static long DiskFreeSpace
		{
			get { return new DriveInfo(Application.persistentDataPath).AvailableFreeSpace; }
		}

		/// <summary>
		/// Language code of the system UI culture, for example "zh" for zh-TW; null for the
		/// invariant culture.
		/// </summary>
		public static string SystemLocaleLanguage
		{
			get
			{
				var language = CultureInfo.CurrentUICulture.Name.Split('-')[0];
				return language.Length > 0 ? language : null;
			}
		}

		/// <summary>
		/// Script code of the system UI culture, taken from its name or, when the name has none,
		/// from its parents: zh-TW gives "Hant" through its parent zh-Hant. Null when none names a
		/// script.
		/// </summary>
		public static string SystemLocaleScript
		{
			get
			{
				for (var culture = CultureInfo.CurrentUICulture; culture.Name.Length > 0; culture = culture.Parent)
				{
					var subtags = culture.Name.Split('-');
					for (var i = 1; i < subtags.Length; i++)
					{
						if (subtags[i].Length == 4) return subtags[i];
					}
				}
				return null;
			}
		}

		/// <summary>
		/// Region code of the system UI culture, for example "TW" for zh-TW; null for a culture
		/// without a region.
		/// </summary>
		public static string SystemLocaleRegion
		{
			get
			{
				var subtags = CultureInfo.CurrentUICulture.Name.Split('-');
				for (var i = 1; i < subtags.Length; i++)
				{
					// Regions are two letters or three digits, scripts four letters.
					if (subtags[i].Length == 2 || subtags[i].Length == 3) return subtags[i];
				}
				return null;
			}
		}

		/// <summary>
		/// Reads the named value from the process environment; null when it is not set.
		/// </summary>
		public static string GetAppProperty(string name)
		{
			return Environment.GetEnvironmentVariable(name);
		}

		/// <summary>
		/// Reads the named value from the process environment; null when it is not set.
		/// </summary>
		public static string GetSystemProperty(string name)
		{
			return Environment.GetEnvironmentVariable(name);
		}

		/// <summary>
		/// Only Android has a per-app notification switch to read; elsewhere notifications count as
		/// enabled.
		/// </summary>
		public static bool AreNotificationsEnabled()
		{
			if (IsRunningOnAndroid) ReportMissingNativeSide("AreNotificationsEnabled");
			return true;
		}

		/// <summary>
		/// Opens the app's page in the Android system settings.
		/// </summary>
		public static void OpenSettings()
		{
			if (IsRunningOnAndroid) ReportMissingNativeSide("OpenSettings");
		}

		/// <summary>
		/// Restarts the Android activity so a fetched OBB gets mounted.
		/// </summary>
		public static void ToggleActivity()
		{
			if (IsRunningOnAndroid) ReportMissingNativeSide("ToggleActivity");
		}

		private static void ReportMissingNativeSide(string member)
		{
			Debug.LogError("Platform." + member + ": the Android native side is not part of this build.");
		}
	}
}
