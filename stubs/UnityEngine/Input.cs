// Stand-in for Unity's Input: buttons and keys, typed text, and the multitouch switch. Nothing is pressed or typed unless
// a start or a test says so through the stand-in-only PressButton/PressKey/TypeText: during the next frame only.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, DoubleQuote = 34, Hash = 35,
		Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93,
		Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109, N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		Delete = 127, Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265, KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270,
		KeypadEnter = 271, KeypadEquals = 272, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279,
		PageUp = 280, PageDown = 281, F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		RightCommand = 309, LeftCommand = 310, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Menu = 319
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum TouchType { Direct, Indirect, Stylus }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 rawPosition { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
		public TouchType type { get; set; }
		public float pressure { get; set; }
		public float radius { get; set; }
	}

	public static class Input
	{
		static readonly Dictionary<string, int> s_buttonsDown = new Dictionary<string, int>();
		static readonly Dictionary<KeyCode, int> s_keysDown = new Dictionary<KeyCode, int>();

		public static bool multiTouchEnabled { get; set; } = true;

		/// <summary>Stand-in only: the named virtual button (such as "Cancel", Back on Android) goes down in the next frame.</summary>
		public static void PressButton(string buttonName) { s_buttonsDown[buttonName] = Time.frameCount + 1; }
		/// <summary>Stand-in only: the key goes down in the next frame.</summary>
		public static void PressKey(KeyCode key) { s_keysDown[key] = Time.frameCount + 1; }
		/// <summary>Stand-in only: the text (Input.inputString: characters, '\b' backspace, '\n' enter) is typed in the next frame.</summary>
		public static void TypeText(string text) { s_typed = new KeyValuePair<string, int>(text, Time.frameCount + 1); }
		static KeyValuePair<string, int> s_typed;

		public static bool GetButtonDown(string buttonName) { return s_buttonsDown.TryGetValue(buttonName, out var frame) && frame == Time.frameCount; }
		public static bool GetKeyDown(KeyCode key) { return s_keysDown.TryGetValue(key, out var frame) && frame == Time.frameCount; }
		/// <summary>A pressed key is held during its frame only, and released the frame after.</summary>
		public static bool GetKey(KeyCode key) { return GetKeyDown(key); }
		public static bool GetKeyUp(KeyCode key) { return s_keysDown.TryGetValue(key, out var frame) && frame + 1 == Time.frameCount; }
		public static bool GetButton(string buttonName) { return GetButtonDown(buttonName); }
		public static bool GetButtonUp(string buttonName) { return s_buttonsDown.TryGetValue(buttonName, out var frame) && frame + 1 == Time.frameCount; }
		public static bool anyKey { get { foreach (var f in s_keysDown.Values) if (f == Time.frameCount) return true; return false; } }
		public static bool anyKeyDown { get { return anyKey; } }

		// No mouse or touch screen here: no button is down, no touch is on the screen.
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static Vector2 mouseScrollDelta { get { return Vector2.zero; } }
		public static bool mousePresent { get { return false; } }
		public static bool touchSupported { get { return false; } }
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static int touchCount { get { return 0; } }
		public static Touch[] touches { get { return new Touch[0]; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
		public static string inputString { get { return (s_typed.Value == Time.frameCount ? s_typed.Key : null) ?? ""; } }
		public static float GetAxis(string axisName) { return 0f; }
		public static float GetAxisRaw(string axisName) { return 0f; }

		/// <summary>Forgets presses at EngineLoop.Reset: frame numbers start again, so an old press would go down anew.</summary>
		internal static void ResetInput() { s_buttonsDown.Clear(); s_keysDown.Clear(); s_typed = default(KeyValuePair<string, int>); }
	}
}
