// Stand-in for TextMesh Pro's input controls (TMPro): TMP_InputField (text with onValueChanged on each change,
// onEndEdit/onSubmit when editing ends, onSelect/onDeselect) and TMP_Dropdown (options and a selected index,
// onValueChanged when it changes). Plain holders of their values: nothing is drawn or typed by a user.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
	public class TMP_InputField : Selectable
	{
		public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
		public enum InputType { Standard, AutoCorrect, Password }
		public enum CharacterValidation { None, Digit, Integer, Decimal, Alphanumeric, Name, Regex, EmailAddress, CustomValidator }
		public enum LineType { SingleLine, MultiLineSubmit, MultiLineNewline }
		[Serializable] public class SubmitEvent : UnityEvent<string> { }
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		[Serializable] public class SelectionEvent : UnityEvent<string> { }
		[Serializable] public class TextSelectionEvent : UnityEvent<string, int, int> { }
		[Serializable] public class TouchScreenKeyboardEvent : UnityEvent<TouchScreenKeyboard.Status> { }

		[SerializeField] string m_Text = "";
		public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
		public SubmitEvent onSubmit { get; set; } = new SubmitEvent();
		public SelectionEvent onSelect { get; set; } = new SelectionEvent();
		public SelectionEvent onDeselect { get; set; } = new SelectionEvent();
		public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
		public TMP_Text textComponent { get; set; }
		public Graphic placeholder { get; set; }
		public RectTransform textViewport { get; set; }
		public int characterLimit { get; set; }
		public ContentType contentType { get; set; }
		public InputType inputType { get; set; }
		public LineType lineType { get; set; }
		public CharacterValidation characterValidation { get; set; }
		public TouchScreenKeyboardType keyboardType { get; set; }
		public bool readOnly { get; set; }
		public bool richText { get; set; } = true;
		public bool shouldHideMobileInput { get; set; }
		public bool resetOnDeActivation { get; set; } = true;
		public bool restoreOriginalTextOnEscape { get; set; } = true;
		public float pointSize { get; set; } = 14f;
		public TMP_FontAsset fontAsset { get; set; }
		public int caretPosition { get; set; }
		public int stringPosition { get; set; }
		public int selectionAnchorPosition { get; set; }
		public int selectionFocusPosition { get; set; }
		public bool isFocused { get; private set; }
		public bool multiLine { get { return lineType != LineType.SingleLine; } }

		/// <summary>Setting the text (cut to the character limit) fires onValueChanged when it changes.</summary>
		public string text { get { return m_Text; } set { SetText(value, true); } }
		public void SetTextWithoutNotify(string input) { SetText(input, false); }
		void SetText(string value, bool notify)
		{
			value = value ?? "";
			if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
			if (m_Text == value) return;
			m_Text = value;
			if (textComponent != null) textComponent.text = value;
			if (notify) onValueChanged.Invoke(value);
		}

		/// <summary>
		/// Focus and onSelect come at once here, whereas TMP_InputField only marks the field for
		/// activation and activates it on its next LateUpdate.
		/// </summary>
		public void ActivateInputField()
		{
			if (!IsInteractable() || isFocused) return;
			isFocused = true;
			onSelect.Invoke(m_Text);
		}
		/// <summary>Ends editing: onEndEdit with the text, then onDeselect, if the field was being edited.</summary>
		public void DeactivateInputField(bool clearSelection = false)
		{
			// clearSelection is ignored in this stub.
			if (!isFocused) return;
			isFocused = false;
			onEndEdit.Invoke(m_Text);
			onDeselect.Invoke(m_Text);
		}
		/// <summary>What the return key does in a single-line field: onSubmit, then the end of editing.</summary>
		public void Submit()
		{
			onSubmit.Invoke(m_Text);
			DeactivateInputField();
		}
		public void ForceLabelUpdate() { if (textComponent != null) textComponent.text = m_Text; }
		/// <summary>
		/// The shift argument is ignored: caret and string position both move and no selection is
		/// kept, whereas TMP_InputField with shift true moves only the selection's moving end and
		/// so extends the selection.
		/// </summary>
		public void MoveTextEnd(bool shift) { caretPosition = stringPosition = m_Text.Length; }
		public void MoveTextStart(bool shift) { caretPosition = stringPosition = 0; }
	}

	public class TMP_Dropdown : Selectable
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
		public TMP_Text captionText { get; set; }
		public Image captionImage { get; set; }
		public Graphic placeholder { get; set; }
		public TMP_Text itemText { get; set; }
		public Image itemImage { get; set; }
		public bool IsExpanded { get; private set; }

		/// <summary>The selected option's index (kept within the options); onValueChanged fires when it changes.</summary>
		public int value { get { return m_Value; } set { Set(value, true); } }
		public void SetValueWithoutNotify(int input) { Set(input, false); }
		void Set(int input, bool notify)
		{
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
		/// Only IsExpanded is set; no list is built from the template or drawn, unlike
		/// TMP_Dropdown's Show.
		/// </summary>
		public void Show() { if (IsInteractable()) IsExpanded = true; }
		public void Hide() { IsExpanded = false; }
	}
}
