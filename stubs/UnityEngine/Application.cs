// Stand-in for Unity's Time, Application, Debug and PlayerPrefs. The data folder is the environment variable
// UNITY_DATA_PATH (default: a folder under the system's temp folder); PlayerPrefs are kept in a file there.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		static readonly Stopwatch s_clock = Stopwatch.StartNew();
		static float s_timeScale = 1f;
		public static int frameCount { get; private set; }
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		/// <summary>
		/// fixedTime is just time here; in Unity it is the time of the latest FixedUpdate, which
		/// advances in fixedDeltaTime steps.
		/// </summary>
		public static float fixedTime { get { return time; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float fixedUnscaledTime { get { return unscaledTime; } }
		/// <summary>
		/// smoothDeltaTime is not smoothed here, unlike Unity's; it equals deltaTime.
		/// </summary>
		public static float smoothDeltaTime { get { return deltaTime; } }
		/// <summary>
		/// timeSinceLevelLoad is the total time here; Unity restarts it at each scene load.
		/// </summary>
		public static float timeSinceLevelLoad { get { return time; } }
		/// <summary>
		/// maximumDeltaTime is only stored: Advance never caps deltaTime with it, unlike Unity.
		/// </summary>
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get { return s_timeScale; } set { s_timeScale = Math.Max(0f, value); } }
		/// <summary>
		/// The stopwatch starts when the Time class is initialized, not when the game starts as in
		/// Unity.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
		public static double realtimeSinceStartupAsDouble { get { return s_clock.Elapsed.TotalSeconds; } }
		public static double timeAsDouble { get { return time; } }
		public static double unscaledTimeAsDouble { get { return unscaledTime; } }
		internal static void Advance()
		{
			frameCount++;
			unscaledDeltaTime = EngineLoop.FrameTime; unscaledTime += unscaledDeltaTime;
			deltaTime = unscaledDeltaTime * s_timeScale; time += deltaTime;
		}
		internal static void ResetTime() { frameCount = 0; time = unscaledTime = deltaTime = unscaledDeltaTime = 0; s_timeScale = 1f; }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17 }
	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }
	public enum LogType { Error, Assert, Warning, Log, Exception }
	public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }
	public enum ApplicationSandboxType { Unknown, NotSandboxed, Sandboxed, SandboxBroken }
	public enum ThreadPriority { Low, BelowNormal, Normal, High = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public delegate void LowMemoryCallback();
		public static event LogCallback logMessageReceived;
		public static event LogCallback logMessageReceivedThreaded;
		public static event LowMemoryCallback lowMemory;
		public static event Action quitting;
		public static event Action<bool> focusChanged;

		/// <summary>The data folder: UNITY_DATA_PATH, else a folder under the temp folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				var path = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Path.GetTempPath(), "game-data");
				Directory.CreateDirectory(path);
				return path;
			}
		}
		public static string temporaryCachePath { get { var p = Path.Combine(persistentDataPath, "cache"); Directory.CreateDirectory(p); return p; } }
		public static string dataPath { get { return Path.Combine(persistentDataPath, "Data"); } }
		public static string streamingAssetsPath { get { return Environment.GetEnvironmentVariable("UNITY_STREAMING_ASSETS") ?? Path.Combine(dataPath, "StreamingAssets"); } }
		public static bool isPlaying { get { return true; } }
		public static ApplicationInstallMode installMode { get { return ApplicationInstallMode.DeveloperBuild; } }
		public static ApplicationSandboxType sandboxType { get { return ApplicationSandboxType.NotSandboxed; } }
		public static bool genuine { get { return true; } }
		public static bool genuineCheckAvailable { get { return false; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		public static bool isFocused { get; internal set; } = true;
		public static bool isBatchMode { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static string identifier { get { return Environment.GetEnvironmentVariable("UNITY_APP_IDENTIFIER") ?? "com.am.game"; } }
		public static string version { get { return Environment.GetEnvironmentVariable("UNITY_APP_VERSION") ?? "1.0.0"; } }
		public static string productName { get { return "Game"; } }
		public static string companyName { get { return "AM"; } }
		public static string unityVersion { get { return "2019.4.0f1"; } }
		public static string buildGUID { get { return ""; } }
		public static SystemLanguage systemLanguage
		{
			get
			{
				// Picks the first value, in value order, whose name begins the current UI
				// culture's English name, else English: "German (Germany)" gives German, and a
				// Chinese culture gives Chinese, never ChineseSimplified or ChineseTraditional,
				// since Chinese comes first; Unity reads the operating system's language.
				var n = System.Globalization.CultureInfo.CurrentUICulture.EnglishName;
				foreach (SystemLanguage l in Enum.GetValues(typeof(SystemLanguage))) if (n.StartsWith(l.ToString())) return l;
				return SystemLanguage.English;
			}
		}
		/// <summary>
		/// Settable here, while Unity's internetReachability is read-only; no network is checked.
		/// </summary>
		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
		public static int targetFrameRate { get; set; } = -1;
		public static bool runInBackground { get; set; }
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static readonly List<string> OpenedUrls = new List<string>();
		/// <summary>
		/// OpenURL opens nothing: it records the URL in OpenedUrls and logs it, where Unity hands
		/// it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { OpenedUrls.Add(url); Debug.Log("OpenURL: " + url); }
		public static void Quit() { quitting?.Invoke(); EngineLoop.Quit(); }
		/// <summary>
		/// The exit code is ignored, where Unity's player exits with it.
		/// </summary>
		public static void Quit(int exitCode) { Quit(); }
		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
		internal static void RaiseLowMemory() { lowMemory?.Invoke(); }
		internal static void RaiseFocus(bool f) { isFocused = f; focusChanged?.Invoke(f); }
	}

	public static class StackTraceUtility
	{
		public static string ExtractStackTrace() { return Environment.StackTrace; }
		public static string ExtractStringFromException(object exception) { return exception == null ? "" : exception.ToString(); }
	}

	public static class Debug
	{
		static readonly object s_lock = new object();
		public static bool isDebugBuild { get { return true; } }
		public static bool developerConsoleVisible { get; set; }
		static void Write(LogType type, object message, Object context)
		{
			var text = message == null ? "Null" : message.ToString();
			var stack = type == LogType.Error || type == LogType.Exception ? Environment.StackTrace : "";
			lock (s_lock)
			{
				var writer = type == LogType.Log ? Console.Out : Console.Error;
				writer.WriteLine(type == LogType.Log ? text : type + ": " + text);
			}
			Application.RaiseLog(text, stack, type);
		}
		public static void Log(object message) { Write(LogType.Log, message, null); }
		public static void Log(object message, Object context) { Write(LogType.Log, message, context); }
		public static void LogFormat(string format, params object[] args) { Write(LogType.Log, string.Format(format, args), null); }
		public static void LogFormat(Object context, string format, params object[] args) { Write(LogType.Log, string.Format(format, args), context); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, context); }
		public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), null); }
		public static void LogWarningFormat(Object context, string format, params object[] args) { Write(LogType.Warning, string.Format(format, args), context); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, context); }
		public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, string.Format(format, args), null); }
		public static void LogErrorFormat(Object context, string format, params object[] args) { Write(LogType.Error, string.Format(format, args), context); }
		public static void LogException(Exception exception) { LogException(exception, null); }
		public static void LogException(Exception exception, Object context) { EngineLoop.ExceptionCount++; Write(LogType.Exception, exception, context); }
		public static void LogAssertion(object message) { Write(LogType.Assert, message, null); }
		/// <summary>
		/// The asserts here check in every build; Unity compiles Debug.Assert calls only when
		/// UNITY_ASSERTIONS is defined.
		/// </summary>
		public static void Assert(bool condition) { if (!condition) Write(LogType.Assert, "Assertion failed", null); }
		public static void Assert(bool condition, object message) { if (!condition) Write(LogType.Assert, message, null); }
		public static void Assert(bool condition, string message) { if (!condition) Write(LogType.Assert, message, null); }
		public static void Assert(bool condition, object message, Object context) { if (!condition) Write(LogType.Assert, message, context); }
		public static void AssertFormat(bool condition, string format, params object[] args) { if (!condition) Write(LogType.Assert, string.Format(format, args), null); }
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
		public static void Break() { }
	}

	/// <summary>PlayerPrefs kept in a JSON file in the data folder, written on every change.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, object> Values
		{
			get
			{
				if (s_values == null)
					s_values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) : new Dictionary<string, object>();
				return s_values;
			}
		}
		/// <summary>Stand-in only: forget the values read, so the next read comes from the data folder (another run's prefs).</summary>
		public static void Reload() { s_values = null; }
		static void Set(string key, object value) { Values[key] = value; Save(); }
		public static void SetInt(string key, int value) { Set(key, (long)value); }
		public static void SetFloat(string key, float value) { Set(key, (double)value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue; }
		public static float GetFloat(string key, float defaultValue = 0f) { return Values.TryGetValue(key, out var v) && v is double d ? (float)d : defaultValue; }
		public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
	}
}
