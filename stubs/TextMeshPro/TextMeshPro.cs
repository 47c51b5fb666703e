// Stand-in for TextMesh Pro (TMPro): TMP_Text and TextMeshProUGUI (screen-space) / TextMeshPro (world-space), plain
// holders of their text and settings (nothing is drawn). Rich-text tags are parsed out of the text, and a text's
// textInfo (characters, their quads, lines and links) is laid out plainly: each character half the font size wide,
// lines 1.2 font sizes apart, from the rect's top-left corner; ForceMeshUpdate lays it out again after a change.
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : MaskableGraphic, ILayoutElement
	{
		[SerializeField] protected string m_text = "";
		[NonSerialized] TMP_TextInfo m_textInfo;
		[NonSerialized] bool m_layoutDirty = true;

		public virtual string text { get { return m_text; } set { m_text = value ?? ""; m_layoutDirty = true; } }
		public void SetText(string sourceText) { text = sourceText; }
		public void SetText(string sourceText, bool syncTextInputBox) { text = sourceText; }
		public void SetText(StringBuilder sourceText) { text = sourceText?.ToString(); }
		public void SetText(char[] sourceText) { text = sourceText == null ? "" : new string(sourceText); }
		/// <summary>TextMesh Pro's formatting: {0}, {1}, {2} (with an optional :N decimals) take the numbers.</summary>
		public void SetText(string sourceText, float arg0) { SetText(sourceText, arg0, 0f, 0f); }
		public void SetText(string sourceText, float arg0, float arg1) { SetText(sourceText, arg0, arg1, 0f); }
		public void SetText(string sourceText, float arg0, float arg1, float arg2) { text = TMP_TextParser.Format(sourceText, arg0, arg1, arg2); }

		public TMP_FontAsset font { get; set; }
		public virtual Material fontSharedMaterial { get; set; }
		public virtual Material fontMaterial { get { return fontSharedMaterial; } set { fontSharedMaterial = value; } }
		public virtual Material[] fontSharedMaterials { get { return fontSharedMaterial != null ? new[] { fontSharedMaterial } : new Material[0]; } set { fontSharedMaterial = value != null && value.Length > 0 ? value[0] : null; } }
		public float fontSize { get { return m_fontSize; } set { m_fontSize = value; m_layoutDirty = true; } }
		float m_fontSize = 36f;
		public float fontSizeMin { get; set; } = 18f;
		public float fontSizeMax { get; set; } = 72f;
		public bool enableAutoSizing { get; set; }
		public FontStyles fontStyle { get; set; }
		public FontWeight fontWeight { get; set; } = FontWeight.Regular;
		public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;
		public bool enableWordWrapping { get; set; } = true;
		public TextOverflowModes overflowMode { get; set; }
		public bool richText { get; set; } = true;
		public bool isRightToLeftText { get; set; }
		public bool enableKerning { get; set; } = true;
		public bool extraPadding { get; set; }
		public bool parseCtrlCharacters { get; set; } = true;
		public bool autoSizeTextContainer { get; set; }
		public float characterSpacing { get; set; }
		public float wordSpacing { get; set; }
		public float lineSpacing { get; set; }
		public float paragraphSpacing { get; set; }
		public Vector4 margin { get; set; }
		public Color32 faceColor { get; set; } = new Color32(255, 255, 255, 255);
		public Color32 outlineColor { get; set; } = new Color32(0, 0, 0, 255);
		public float outlineWidth { get; set; }
		public bool enableVertexGradient { get; set; }
		public VertexGradient colorGradient { get; set; }
		/// <summary>How many characters show (the rest stay hidden).</summary>
		public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; m_layoutDirty = true; } }
		int m_maxVisibleCharacters = 99999;
		public int maxVisibleWords { get; set; } = 99999;
		public int maxVisibleLines { get; set; } = 99999;
		public int firstVisibleCharacter { get; set; }
		public int pageToDisplay { get; set; } = 1;
		public TMP_Text linkedTextComponent { get; set; }
		public bool havePropertiesChanged { get { return m_layoutDirty; } set { if (value) m_layoutDirty = true; } }
		public bool isTextOverflowing { get { return false; } }
		public int firstOverflowCharacterIndex { get { return -1; } }

		/// <summary>The laid-out characters, lines and links of the text (laid out again if the text changed).</summary>
		public TMP_TextInfo textInfo { get { if (m_textInfo == null || m_layoutDirty) ForceMeshUpdate(); return m_textInfo; } }
		public void ForceMeshUpdate() { ForceMeshUpdate(false, false); }
		public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false)
		{
			m_textInfo = TMP_TextParser.Layout(this);
			m_layoutDirty = false;
		}
		/// <summary>Nothing is drawn: edited vertices stay in textInfo.</summary>
		public void UpdateVertexData() { }
		public void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }
		public void UpdateMeshPadding() { }
		public string GetParsedText() { return TMP_TextParser.Parse(m_text, richText).text; }

		/// <summary>The box around the visible characters, in the text's local space.</summary>
		public Bounds bounds { get { return textInfo.m_bounds; } }
		public Bounds textBounds { get { return bounds; } }
		public Vector2 GetPreferredValues() { return new Vector2(preferredWidth, preferredHeight); }
		public Vector2 GetPreferredValues(string text) { var p = TMP_TextParser.Parse(text, richText); return TMP_TextParser.Size(p.text, fontSize); }
		public Vector2 GetPreferredValues(float width, float height) { return GetPreferredValues(); }
		public Vector2 GetRenderedValues() { var b = bounds; return new Vector2(b.size.x, b.size.y); }
		public Vector2 GetRenderedValues(bool onlyVisibleCharacters) { return GetRenderedValues(); }
		public virtual float preferredWidth { get { return GetPreferredValues(m_text).x; } }
		public virtual float preferredHeight { get { return GetPreferredValues(m_text).y; } }
		public float renderedWidth { get { return GetRenderedValues().x; } }
		public float renderedHeight { get { return GetRenderedValues().y; } }
		public virtual float minWidth { get { return 0; } }
		public virtual float minHeight { get { return 0; } }
		public virtual float flexibleWidth { get { return -1; } }
		public virtual float flexibleHeight { get { return -1; } }
		public virtual int layoutPriority { get { return 0; } }
		public virtual void CalculateLayoutInputHorizontal() { }
		public virtual void CalculateLayoutInputVertical() { }
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}

	/// <summary>World-space text (drawn by a mesh renderer in Unity; here a plain holder like the UI text).</summary>
	public class TextMeshPro : TMP_Text
	{
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
	}
}
