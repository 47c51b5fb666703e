// Stand-in for Unity's platform-only APIs: AndroidJavaObject/AndroidJavaClass (this is not Android: calls into Java
// fail), UnityEngine.Diagnostics' ForceCrash (ends the process), and IMGUI's Event (only current during OnGUI, which
// the stand-in never calls).
using System;

namespace UnityEngine
{
	public class AndroidJavaObject : IDisposable
	{
		protected readonly string m_className;
		public AndroidJavaObject(string className, params object[] args) { m_className = className; }
		static Exception NotAndroid() { return new Exception("AndroidJavaObject is only supported on Android."); }
		public void Call(string methodName, params object[] args) { throw NotAndroid(); }
		public ReturnType Call<ReturnType>(string methodName, params object[] args) { throw NotAndroid(); }
		public void CallStatic(string methodName, params object[] args) { throw NotAndroid(); }
		public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { throw NotAndroid(); }
		public FieldType Get<FieldType>(string fieldName) { throw NotAndroid(); }
		public void Set<FieldType>(string fieldName, FieldType val) { throw NotAndroid(); }
		public FieldType GetStatic<FieldType>(string fieldName) { throw NotAndroid(); }
		public void SetStatic<FieldType>(string fieldName, FieldType val) { throw NotAndroid(); }
		public void Dispose() { }
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className) { }
	}

	public enum EventType { MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8, Ignore = 11, Used = 12 }
	public enum EventModifiers { None = 0, Shift = 1, Control = 2, Alt = 4, Command = 8 }

	/// <summary>An IMGUI event; Event.current is set only while OnGUI runs (never, here).</summary>
	public sealed class Event
	{
		public static Event current { get; set; }
		public EventType type { get; set; }
		public Vector2 mousePosition { get; set; }
		public Vector2 delta { get; set; }
		public int button { get; set; }
		public int clickCount { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public EventModifiers modifiers { get; set; }
		public bool shift { get { return (modifiers & EventModifiers.Shift) != 0; } }
		public bool control { get { return (modifiers & EventModifiers.Control) != 0; } }
		public bool alt { get { return (modifiers & EventModifiers.Alt) != 0; } }
		public bool isMouse { get { return type <= EventType.MouseDrag || type == EventType.ScrollWheel; } }
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public void Use() { type = EventType.Used; }
	}
}

namespace UnityEngine.Diagnostics
{
	public enum ForcedCrashCategory { AccessViolation, FatalError, Abort, PureVirtualFunction, MonoAbort }

	public static class Utils
	{
		/// <summary>Crashes the program, as asked.</summary>
		public static void ForceCrash(ForcedCrashCategory crashCategory) { Environment.FailFast("ForceCrash: " + crashCategory); }
		public static void NativeAssert(string message) { Debug.LogError(message); }
		public static void NativeError(string message) { Debug.LogError(message); }
		public static void NativeWarning(string message) { Debug.LogWarning(message); }
	}
}
