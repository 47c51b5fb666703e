// Stand-in for Unity's Input: buttons and keys, and the multitouch switch. Nothing is pressed unless a start or a test
// says so through the stand-in-only PressButton/PressKey: the press is "down" during the next frame only.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode { H = 104 }

	public static class Input
	{
		static readonly Dictionary<string, int> s_buttonsDown = new Dictionary<string, int>();
		static readonly Dictionary<KeyCode, int> s_keysDown = new Dictionary<KeyCode, int>();

		public static bool multiTouchEnabled { get; set; } = true;

		/// <summary>Stand-in only: the named virtual button (such as "Cancel", Back on Android) goes down in the next frame.</summary>
		public static void PressButton(string buttonName) { s_buttonsDown[buttonName] = Time.frameCount + 1; }
		/// <summary>Stand-in only: the key goes down in the next frame.</summary>
		public static void PressKey(KeyCode key) { s_keysDown[key] = Time.frameCount + 1; }

		public static bool GetButtonDown(string buttonName) { return s_buttonsDown.TryGetValue(buttonName, out var frame) && frame == Time.frameCount; }
		public static bool GetKeyDown(KeyCode key) { return s_keysDown.TryGetValue(key, out var frame) && frame == Time.frameCount; }

		/// <summary>Forgets presses at EngineLoop.Reset: frame numbers start again, so an old press would go down anew.</summary>
		internal static void ResetInput() { s_buttonsDown.Clear(); s_keysDown.Clear(); }
	}
}
