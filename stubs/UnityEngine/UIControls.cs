// Stand-in for more of Unity's UnityEngine.UI controls: Slider and Scrollbar (a value kept in range, onValueChanged
// when it changes), RawImage, Mask, the Shadow/Outline effects, and DefaultControls (builds a button object like
// Unity's menu does). Plain holders of their values: nothing is drawn or dragged.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		float m_Value, m_MinValue, m_MaxValue = 1f;
		bool m_WholeNumbers;
		public SliderEvent onValueChanged { get; set; } = new SliderEvent();
		/// <summary>
		/// fillRect and handleRect are never moved or resized when the value changes, unlike
		/// Unity's Slider.
		/// </summary>
		public RectTransform fillRect { get; set; }
		public RectTransform handleRect { get; set; }
		public Direction direction { get; set; }
		public float minValue { get { return m_MinValue; } set { m_MinValue = value; Set(m_Value, true); } }
		public float maxValue { get { return m_MaxValue; } set { m_MaxValue = value; Set(m_Value, true); } }
		public bool wholeNumbers { get { return m_WholeNumbers; } set { m_WholeNumbers = value; Set(m_Value, true); } }
		/// <summary>The value, kept between minValue and maxValue (rounded if wholeNumbers); onValueChanged fires when it changes.</summary>
		public virtual float value { get { return m_WholeNumbers ? Mathf.Round(m_Value) : m_Value; } set { Set(value, true); } }
		public float normalizedValue
		{
			get { return Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.InverseLerp(m_MinValue, m_MaxValue, value); }
			set { this.value = Mathf.Lerp(m_MinValue, m_MaxValue, value); }
		}
		public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
		void Set(float input, bool notify)
		{
			float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
			if (m_WholeNumbers) v = Mathf.Round(v);
			if (m_Value == v) return;
			m_Value = v;
			if (notify) onValueChanged.Invoke(v);
		}
	}

	public class Scrollbar : Selectable
	{
		public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
		[Serializable] public class ScrollEvent : UnityEvent<float> { }

		float m_Value, m_Size = 0.2f;
		public ScrollEvent onValueChanged { get; set; } = new ScrollEvent();
		public RectTransform handleRect { get; set; }
		public Direction direction { get; set; }
		public int numberOfSteps { get; set; }
		public float size { get { return m_Size; } set { m_Size = Mathf.Clamp01(value); } }
		/// <summary>The position (0..1, in steps if numberOfSteps > 1); onValueChanged fires when it changes.</summary>
		public float value { get { return m_Value; } set { Set(value, true); } }
		public virtual void SetValueWithoutNotify(float input) { Set(input, false); }
		void Set(float input, bool notify)
		{
			float v = Mathf.Clamp01(input);
			if (numberOfSteps > 1) v = Mathf.Round(v * (numberOfSteps - 1)) / (numberOfSteps - 1);
			if (m_Value == v) return;
			m_Value = v;
			if (notify) onValueChanged.Invoke(v);
		}
		/// <summary>
		/// includeRectLayouts is ignored and nothing is flipped; only direction is stored, where
		/// Unity can also mirror the rect layouts.
		/// </summary>
		public void SetDirection(Direction direction, bool includeRectLayouts) { this.direction = direction; }
	}

	public class RawImage : MaskableGraphic
	{
		public Texture texture { get; set; }
		public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
		public override Texture mainTexture { get { return texture; } }
		public override void SetNativeSize() { if (texture != null) rectTransform.sizeDelta = new Vector2(texture.width * uvRect.width, texture.height * uvRect.height); }
	}

	public class Mask : UIBehaviour
	{
		public bool showMaskGraphic { get; set; } = true;
		public Graphic graphic { get { return GetComponent<Graphic>(); } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
		public virtual bool MaskEnabled() { return isActiveAndEnabled && graphic != null; }
	}

	public abstract class BaseMeshEffect : UIBehaviour
	{
		public abstract void ModifyMesh(VertexHelper vh);
	}
	public class Shadow : BaseMeshEffect
	{
		public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
		public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
		public bool useGraphicAlpha { get; set; } = true;
		/// <summary>
		/// Empty here: no shadow vertices are added, unlike Unity, so Shadow and Outline leave the
		/// mesh as it is.
		/// </summary>
		public override void ModifyMesh(VertexHelper vh) { }
	}
	public class Outline : Shadow { }

	/// <summary>Builds UI objects like Unity's GameObject/UI menu (here: their objects and components, nothing drawn).</summary>
	public static class DefaultControls
	{
		public struct Resources
		{
			public Sprite standard, background, inputField, knob, checkmark, dropdown, mask;
		}

		public static GameObject CreateButton(Resources resources)
		{
			// Unity's builder also makes the image Sliced and styles and stretches the label; here
			// only the objects, sprite, size and text are set.
			var root = new GameObject("Button", typeof(RectTransform));
			((RectTransform)root.transform).sizeDelta = new Vector2(160f, 30f);
			var image = root.AddComponent<Image>();
			image.sprite = resources.standard;
			var button = root.AddComponent<Button>();
			button.targetGraphic = image;
			var label = new GameObject("Text", typeof(RectTransform));
			label.transform.SetParent(root.transform, false);
			var text = label.AddComponent<Text>();
			text.text = "Button";
			text.alignment = TextAnchor.MiddleCenter;
			return root;
		}
		public static GameObject CreateText(Resources resources)
		{
			var go = new GameObject("Text", typeof(RectTransform));
			go.AddComponent<Text>().text = "New Text";
			return go;
		}
		public static GameObject CreateImage(Resources resources)
		{
			var go = new GameObject("Image", typeof(RectTransform));
			go.AddComponent<Image>();
			return go;
		}
		public static GameObject CreatePanel(Resources resources)
		{
			var go = new GameObject("Panel", typeof(RectTransform));
			go.AddComponent<Image>().sprite = resources.background;
			return go;
		}
	}
}
