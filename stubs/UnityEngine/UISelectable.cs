// Stand-in for the value types of Unity's Selectable (UnityEngine.UI): ColorBlock, SpriteState, AnimationTriggers,
// Navigation, and ToggleGroup (one toggle on at a time). Plain holders of their values.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.UI
{
	/// <summary>
	/// ToggleGroup.NotifyToggleOn in this stub turns off the group's other toggles for any toggle
	/// passed in, without checking that the toggle belongs to the group, unlike Unity, which throws
	/// ArgumentException for a toggle that is not part of the group.
	/// </summary>
	[Serializable]
	public struct ColorBlock : IEquatable<ColorBlock>
	{
		public Color normalColor { get; set; }
		public Color highlightedColor { get; set; }
		public Color pressedColor { get; set; }
		public Color selectedColor { get; set; }
		public Color disabledColor { get; set; }
		public float colorMultiplier { get; set; }
		public float fadeDuration { get; set; }
		public static ColorBlock defaultColorBlock
		{
			get
			{
				return new ColorBlock
				{
					normalColor = new Color(1f, 1f, 1f, 1f), highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					pressedColor = new Color(0.78f, 0.78f, 0.78f, 1f), selectedColor = new Color(0.96f, 0.96f, 0.96f, 1f),
					disabledColor = new Color(0.78f, 0.78f, 0.78f, 0.5f), colorMultiplier = 1f, fadeDuration = 0.1f
				};
			}
		}
		public bool Equals(ColorBlock o) { return normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor && selectedColor == o.selectedColor && disabledColor == o.disabledColor && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration; }
		public override bool Equals(object obj) { return obj is ColorBlock c && Equals(c); }
		public override int GetHashCode() { return normalColor.GetHashCode(); }
	}

	[Serializable]
	public struct SpriteState
	{
		public Sprite highlightedSprite { get; set; }
		public Sprite pressedSprite { get; set; }
		public Sprite selectedSprite { get; set; }
		public Sprite disabledSprite { get; set; }
	}

	[Serializable]
	public class AnimationTriggers
	{
		public string normalTrigger { get; set; } = "Normal";
		public string highlightedTrigger { get; set; } = "Highlighted";
		public string pressedTrigger { get; set; } = "Pressed";
		public string selectedTrigger { get; set; } = "Selected";
		public string disabledTrigger { get; set; } = "Disabled";
	}

	[Serializable]
	public struct Navigation
	{
		[Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
		public Mode mode { get; set; }
		public bool wrapAround { get; set; }
		public Selectable selectOnUp { get; set; }
		public Selectable selectOnDown { get; set; }
		public Selectable selectOnLeft { get; set; }
		public Selectable selectOnRight { get; set; }
		public static Navigation defaultNavigation { get { return new Navigation { mode = Mode.Automatic }; } }
	}

	/// <summary>Toggles in a group: turning one on turns the others off; with allowSwitchOff false one stays on.</summary>
	public class ToggleGroup : EventSystems.UIBehaviour
	{
		List<Toggle> m_Toggles = new List<Toggle>();
		public bool allowSwitchOff { get; set; }
		internal void Register(Toggle toggle) { if (!m_Toggles.Contains(toggle)) m_Toggles.Add(toggle); }
		internal void Unregister(Toggle toggle) { m_Toggles.Remove(toggle); }
		public void RegisterToggle(Toggle toggle) { Register(toggle); }
		public void UnregisterToggle(Toggle toggle) { Unregister(toggle); }
		public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
		{
			foreach (var t in m_Toggles.ToList())
				if (t != toggle) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
		}
		public bool AnyTogglesOn() { return m_Toggles.Any(t => t.isOn); }
		public IEnumerable<Toggle> ActiveToggles() { return m_Toggles.Where(t => t.isOn); }
		public Toggle GetFirstActiveToggle() { return ActiveToggles().FirstOrDefault(); }
		public void SetAllTogglesOff(bool sendCallback = true)
		{
			bool old = allowSwitchOff; allowSwitchOff = true;
			foreach (var t in m_Toggles.ToList()) { if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false); }
			allowSwitchOff = old;
		}
		internal bool AllowsOff(Toggle toggle) { return allowSwitchOff || m_Toggles.Any(t => t != toggle && t.isOn); }
	}
}
