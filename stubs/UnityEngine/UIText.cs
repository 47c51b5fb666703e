// Stand-in for Unity's UnityEngine.UI text controls: Text (a plain holder of its text and font settings), InputField
// (text with onValueChanged on each change, onEndEdit/onSubmit when editing ends) and Dropdown (options and a selected
// index, onValueChanged when it changes), with Font and the text enums. Nothing is drawn or typed by a user.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public struct TextGenerationSettings
	{
		public Font font;
		public Color color;
		public int fontSize;
		public float lineSpacing;
		public bool richText;
		public float scaleFactor;
		public FontStyle fontStyle;
		public TextAnchor textAnchor;
		public bool alignByGeometry;
		public bool resizeTextForBestFit;
		public int resizeTextMinSize;
		public int resizeTextMaxSize;
		public bool updateBounds;
		public VerticalWrapMode verticalOverflow;
		public HorizontalWrapMode horizontalOverflow;
		public Vector2 generationExtents;
		public Vector2 pivot;
		public bool generateOutOfBounds;
	}

	/// <summary>Text measured plainly: each character half the font size wide, lines one font size (times the spacing) tall.</summary>
	public sealed class TextGenerator
	{
		public int characterCountVisible { get; private set; }
		public int lineCount { get; private set; }
		static string[] Lines(string s) { return (s ?? "").Split('\n'); }
		public float GetPreferredWidth(string str, TextGenerationSettings settings)
		{
			// In this stub the width comes only from character counts and a scale factor of zero
			// or less counts as 1, so "ab\ncde" at font size 20 gives 3 × 20 × 0.5 = 30, unlike
			// Unity, which measures the font's glyphs.
			float w = 0; foreach (var l in Lines(str)) w = Math.Max(w, l.Length * settings.fontSize * 0.5f);
			return w * (settings.scaleFactor > 0 ? settings.scaleFactor : 1f);
		}
		public float GetPreferredHeight(string str, TextGenerationSettings settings)
		{
			return Lines(str).Length * settings.fontSize * (settings.lineSpacing > 0 ? settings.lineSpacing : 1f) * (settings.scaleFactor > 0 ? settings.scaleFactor : 1f);
		}
		/// <summary>
		/// Populate here always returns true and builds no vertices; characterCountVisible is the
		/// full string length, newlines included, and lineCount is one more than the number of
		/// '\n'.
		/// </summary>
		public bool Populate(string str, TextGenerationSettings settings) { characterCountVisible = (str ?? "").Length; lineCount = Lines(str).Length; return true; }
		/// <summary>
		/// Empty in this stub, since nothing is cached.
		/// </summary>
		public void Invalidate() { }
	}

	public sealed class Font : Object
	{
		public Font() { }
		public Font(string name) { this.name = name; }
		public int fontSize { get; set; } = 16;
		public bool dynamic { get { return true; } }
		public static Font CreateDynamicFontFromOSFont(string fontname, int size) { return new Font(fontname) { fontSize = size }; }
		/// <summary>
		/// Always an empty array in this stub, unlike Unity, which lists the fonts installed on the
		/// OS.
		/// </summary>
		public static string[] GetOSInstalledFontNames() { return new string[0]; }
	}
}

namespace UnityEngine.UI
{
	public class MaskableGraphic : Graphic
	{
		public bool maskable { get; set; } = true;
		public bool isMaskingGraphic { get; set; }
	}

	public class Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
		public Font font { get; set; }
		public int fontSize { get; set; } = 14;
		public FontStyle fontStyle { get; set; }
		public TextAnchor alignment { get; set; }
		public bool alignByGeometry { get; set; }
		public bool supportRichText { get; set; } = true;
		public bool resizeTextForBestFit { get; set; }
		public int resizeTextMinSize { get; set; } = 10;
		public int resizeTextMaxSize { get; set; } = 40;
		public float lineSpacing { get; set; } = 1f;
		public HorizontalWrapMode horizontalOverflow { get; set; }
		public VerticalWrapMode verticalOverflow { get; set; }
		/// <summary>A plain estimate: half the font size per character on the longest line, one font size per line.</summary>
		public virtual float preferredWidth { get { float w = 0; foreach (var l in m_Text.Split('\n')) w = Math.Max(w, l.Length * fontSize * 0.5f); return w; } }
		public virtual float preferredHeight { get { return m_Text.Split('\n').Length * fontSize * lineSpacing; } }
		public virtual float minWidth { get { return 0; } }
		public virtual float minHeight { get { return 0; } }
		public virtual float flexibleWidth { get { return -1; } }
		public virtual float flexibleHeight { get { return -1; } }
		public virtual int layoutPriority { get { return 0; } }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
		public TextGenerator cachedTextGenerator { get; } = new TextGenerator();
		public TextGenerator cachedTextGeneratorForLayout { get; } = new TextGenerator();
		/// <summary>
		/// Fixed at 1 in this stub, unlike Unity, which derives it from the canvas scale factor.
		/// </summary>
		public float pixelsPerUnit { get { return 1f; } }
		public TextGenerationSettings GetGenerationSettings(Vector2 extents)
		{
			return new TextGenerationSettings
			{
				font = font, color = color, fontSize = fontSize, lineSpacing = lineSpacing, richText = supportRichText, scaleFactor = 1f,
				fontStyle = fontStyle, textAnchor = alignment, alignByGeometry = alignByGeometry, resizeTextForBestFit = resizeTextForBestFit,
				resizeTextMinSize = resizeTextMinSize, resizeTextMaxSize = resizeTextMaxSize, verticalOverflow = verticalOverflow,
				horizontalOverflow = horizontalOverflow, generationExtents = extents, pivot = rectTransform != null ? rectTransform.pivot : new Vector2(0.5f, 0.5f)
			};
		}
	}

	public class InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum InputType { Standard, AutoCorrect, Password }
		public enum CharacterValidation { None, Integer, Decimal, Alphanumeric, Name, EmailAddress }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class EndEditEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }

		[SerializeField] string m_Text = "";
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public Text textComponent { get; set; }
		public Graphic placeholder { get; set; }
		public int characterLimit { get; set; }
		public ContentType contentType { get; set; }
		public InputType inputType { get; set; }
		public LineType lineType { get; set; }
		public CharacterValidation characterValidation { get; set; }
		public TouchScreenKeyboardType keyboardType { get; set; }
		public bool readOnly { get; set; }
		public bool shouldHideMobileInput { get; set; }
		public int caretPosition { get; set; }
		public bool isFocused { get; private set; }
		public bool multiLine { get { return lineType != LineType.SingleLine; } }

		/// <summary>Setting the text (cut to the character limit) fires onValueChanged when it changes.</summary>
		public string text
		{
			get { return m_Text; }
			set { SetText(value, true); }
		}
		public void SetTextWithoutNotify(string input) { SetText(input, false); }
		void SetText(string value, bool notify)
		{
			value = value ?? "";
			// This stub only cuts to characterLimit (limit 3: "abcdef" becomes "abc"), unlike
			// Unity, which also strips line breaks from single-line fields and applies
			// characterValidation.
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (m_Text == value) return;
			m_Text = value;
			if (textComponent != null) textComponent.text = value;
			if (notify) onValueChanged.Invoke(value);
		}

		/// <summary>
		/// Focus is set at once here, unlike Unity, which activates the field on its next update;
		/// onSubmit is never invoked by this stub.
		/// </summary>
		public void ActivateInputField() { if (IsInteractable()) isFocused = true; }
		/// <summary>Ends editing: fires onEndEdit with the text if the field was being edited.</summary>
		public void DeactivateInputField()
		{
			if (!isFocused) return;
			isFocused = false;
			onEndEdit.Invoke(m_Text);
		}
		public void ForceLabelUpdate() { if (textComponent != null) textComponent.text = m_Text; }
	}

	public class Dropdown : Selectable
	{
		[Serializable]
		public class OptionData
		{
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public OptionData(Sprite image) { this.image = image; }
			public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
			public string text { get; set; }
			public Sprite image { get; set; }
		}
		[Serializable] public class OptionDataList { public List<OptionData> options { get; set; } = new List<OptionData>(); }
		[Serializable] public class DropdownEvent : UnityEvent<int> { }

		int m_Value;
		List<OptionData> m_Options = new List<OptionData>();
		public List<OptionData> options { get { return m_Options; } set { m_Options = value ?? new List<OptionData>(); RefreshShownValue(); } }
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
		public RectTransform template { get; set; }
		public Text captionText { get; set; }
		public Image captionImage { get; set; }
		public Text itemText { get; set; }
		public Image itemImage { get; set; }
		public bool IsExpanded { get; private set; }

		/// <summary>The selected option's index (kept within the options); onValueChanged fires when it changes.</summary>
		public int value { get { return m_Value; } set { Set(value, true); } }
		public void SetValueWithoutNotify(int input) { Set(input, false); }
		void Set(int input, bool notify)
		{
			// With 3 options, 7 clamps to 2 and -1 to 0; with no options the value becomes 0,
			// unlike Unity, which ignores the set while playing when there are no options.
			input = Mathf.Clamp(input, 0, Math.Max(0, m_Options.Count - 1));
			if (m_Value == input) return;
			m_Value = input;
			RefreshShownValue();
			if (notify) onValueChanged.Invoke(m_Value);
		}

		public void RefreshShownValue()
		{
			var option = m_Value >= 0 && m_Value < m_Options.Count ? m_Options[m_Value] : null;
			if (captionText != null) captionText.text = option?.text ?? "";
			if (captionImage != null) captionImage.sprite = option?.image;
		}
		public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
		public void AddOptions(List<string> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
		public void AddOptions(List<Sprite> options) { foreach (var o in options) m_Options.Add(new OptionData(o)); RefreshShownValue(); }
		public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
		/// <summary>
		/// Only marks the dropdown expanded; unlike Unity, no list is built from the template.
		/// </summary>
		public void Show() { if (IsInteractable()) IsExpanded = true; }
		public void Hide() { IsExpanded = false; }
	}
}
