// Stand-in for TextMesh Pro's text data and settings (TMPro): the enums (TextAlignmentOptions, FontStyles,
// TextOverflowModes ...), TMP_FontAsset, VertexGradient, and the laid-out text (TMP_TextInfo with its
// TMP_CharacterInfo, TMP_MeshInfo, TMP_LineInfo and TMP_LinkInfo), which the stand-in's plain layout fills.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TMPro
{
	public enum TextAlignmentOptions
	{
		TopLeft = 257, Top = 258, TopRight = 260, TopJustified = 264, TopFlush = 272, TopGeoAligned = 288,
		Left = 513, Center = 514, Right = 516, Justified = 520, Flush = 528, CenterGeoAligned = 544,
		BottomLeft = 1025, Bottom = 1026, BottomRight = 1028, BottomJustified = 1032, BottomFlush = 1040, BottomGeoAligned = 1056,
		BaselineLeft = 2049, Baseline = 2050, BaselineRight = 2052, BaselineJustified = 2056, BaselineFlush = 2064, BaselineGeoAligned = 2080,
		MidlineLeft = 4097, Midline = 4098, MidlineRight = 4100, MidlineJustified = 4104, MidlineFlush = 4112, MidlineGeoAligned = 4128,
		CaplineLeft = 8193, Capline = 8194, CaplineRight = 8196, CaplineJustified = 8200, CaplineFlush = 8208, CaplineGeoAligned = 8224,
		Converted = 65535
	}
	[Flags] public enum FontStyles { Normal = 0, Bold = 1, Italic = 2, Underline = 4, LowerCase = 8, UpperCase = 16, SmallCaps = 32, Strikethrough = 64, Superscript = 128, Subscript = 256, Highlight = 512 }
	public enum FontWeight { Thin = 100, ExtraLight = 200, Light = 300, Regular = 400, Medium = 500, SemiBold = 600, Bold = 700, Heavy = 800, Black = 900 }
	public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate, ScrollRect, Page, Linked }
	[Flags] public enum TMP_VertexDataUpdateFlags { None = 0, Vertices = 1, Uv0 = 2, Uv2 = 4, Uv4 = 8, Colors32 = 16, All = 255 }

	public struct VertexGradient
	{
		public Color topLeft, topRight, bottomLeft, bottomRight;
		public VertexGradient(Color color) { topLeft = topRight = bottomLeft = bottomRight = color; }
		public VertexGradient(Color color0, Color color1, Color color2, Color color3) { topLeft = color0; topRight = color1; bottomLeft = color2; bottomRight = color3; }
	}

	public abstract class TMP_Asset : ScriptableObject
	{
		public int hashCode;
		public Material material;
	}

	public class TMP_FontAsset : TMP_Asset
	{
		public List<TMP_FontAsset> fallbackFontAssetTable { get; set; } = new List<TMP_FontAsset>();
		/// <summary>
		/// Every character counts as present here, with no glyph table or fallback consulted,
		/// whereas TMP_FontAsset answers from its character table.
		/// </summary>
		public bool HasCharacter(char character) { return true; }
		public bool HasCharacters(string text) { return true; }
	}

	public struct TMP_CharacterInfo
	{
		public char character;
		public int index;
		public int stringLength;
		public bool isVisible;
		public int lineNumber;
		public int pageNumber;
		public int vertexIndex;
		public int materialReferenceIndex;
		public float pointSize;
		public float scale;
		public float baseLine;
		public float ascender;
		public float descender;
		public float xAdvance;
		public float origin;
		public float aspectRatio;
		public Vector3 bottomLeft, topLeft, topRight, bottomRight;
		public Color32 color;
		public FontStyles style;
	}

	public struct TMP_MeshInfo
	{
		public Mesh mesh;
		public int vertexCount;
		public Vector3[] vertices;
		public Vector3[] normals;
		public Vector2[] uvs0;
		public Vector2[] uvs2;
		public Color32[] colors32;
		public int[] triangles;
		public Material material;
	}

	public struct TMP_LineInfo
	{
		public int characterCount;
		public int visibleCharacterCount;
		public int firstCharacterIndex;
		public int lastCharacterIndex;
		public float ascender;
		public float baseline;
		public float descender;
		public float lineHeight;
		public float width;
	}

	public struct TMP_LinkInfo
	{
		public TMP_Text textComponent;
		public int hashCode;
		public int linkIdFirstCharacterIndex;
		public int linkIdLength;
		public int linkTextfirstCharacterIndex;
		public int linkTextLength;
		internal string m_id, m_text;
		public string GetLinkID() { return m_id ?? ""; }
		public string GetLinkText() { return m_text ?? ""; }
	}

	public struct TMP_WordInfo
	{
		public int firstCharacterIndex;
		public int lastCharacterIndex;
		public int characterCount;
	}

	public class TMP_TextInfo
	{
		public TMP_Text textComponent;
		public int characterCount;
		public int spriteCount;
		public int spaceCount;
		public int wordCount;
		public int linkCount;
		public int lineCount;
		public int pageCount = 1;
		public int materialCount = 1;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_WordInfo[] wordInfo = new TMP_WordInfo[0];
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
		public TMP_MeshInfo[] meshInfo = new TMP_MeshInfo[0];
		internal Bounds m_bounds;

		public TMP_TextInfo() { }
		public TMP_TextInfo(TMP_Text textComponent) { this.textComponent = textComponent; }
		/// <summary>
		/// Empty here: nothing is cleared, whereas TMP_TextInfo clears the vertex data of its
		/// meshes.
		/// </summary>
		public void ClearMeshInfo(bool updateMesh) { }
		public TMP_MeshInfo[] CopyMeshInfoVertexData()
		{
			var copy = new TMP_MeshInfo[meshInfo.Length];
			for (int i = 0; i < meshInfo.Length; i++)
			{
				copy[i] = meshInfo[i];
				// Only vertices and colors32 are cloned; uvs0, uvs2 and the other arrays stay
				// shared with meshInfo, whereas TMP also copies the UV arrays.
				copy[i].vertices = (Vector3[])meshInfo[i].vertices?.Clone();
				copy[i].colors32 = (Color32[])meshInfo[i].colors32?.Clone();
			}
			return copy;
		}
	}

	/// <summary>The stand-in's text parsing and plain layout.</summary>
	internal static class TMP_TextParser
	{
		internal struct Link { public string id; public int first, length; }
		internal struct Parsed { public string text; public List<Link> links; }

		/// <summary>The text without its rich-text tags (when rich text is on), with the links' character ranges.</summary>
		internal static Parsed Parse(string source, bool richText)
		{
			source = source ?? "";
			var links = new List<Link>();
			if (!richText) return new Parsed { text = source, links = links };
			var sb = new System.Text.StringBuilder();
			string openId = null; int openAt = 0;
			for (int i = 0; i < source.Length; i++)
			{
				char c = source[i];
				if (c == '<')
				{
					int end = source.IndexOf('>', i + 1);
					if (end > i)
					{
						string tag = source.Substring(i + 1, end - i - 1);
						string lower = tag.ToLowerInvariant();
						if (lower.StartsWith("link"))
						{
							int eq = tag.IndexOf('=');
							openId = eq >= 0 ? tag.Substring(eq + 1).Trim().Trim('"', '\'') : "";
							openAt = sb.Length;
						}
						else if (lower == "/link" && openId != null)
						{
							links.Add(new Link { id = openId, first = openAt, length = sb.Length - openAt });
							openId = null;
						}
						else if (lower == "br") sb.Append('\n');
						// Only link and br tags take effect; every other tag, styling or unknown,
						// is dropped without effect, while TMP applies its styling tags and shows
						// a tag it does not recognize as text.
						i = end;
						continue;
					}
				}
				sb.Append(c);
			}
			return new Parsed { text = sb.ToString(), links = links };
		}

		internal static Vector2 Size(string parsed, float fontSize)
		{
			float width = 0; int lines = 1, current = 0;
			foreach (var c in parsed) { if (c == '\n') { lines++; current = 0; } else { current++; width = Math.Max(width, current * fontSize * 0.5f); } }
			return new Vector2(width, parsed.Length == 0 ? 0 : lines * fontSize * 1.2f);
		}

		internal static string Format(string format, float a0, float a1, float a2)
		{
			if (format == null) return "";
			var args = new[] { a0, a1, a2 };
			var sb = new System.Text.StringBuilder();
			for (int i = 0; i < format.Length; i++)
			{
				if (format[i] == '{')
				{
					int end = format.IndexOf('}', i);
					if (end > i)
					{
						var spec = format.Substring(i + 1, end - i - 1).Split(':');
						if (int.TryParse(spec[0], out int n) && n >= 0 && n < 3)
						{
							int decimals = spec.Length > 1 && int.TryParse(spec[1], out int d) ? d : 0;
							sb.Append(args[n].ToString("F" + decimals, System.Globalization.CultureInfo.InvariantCulture));
							i = end;
							continue;
						}
					}
				}
				sb.Append(format[i]);
			}
			return sb.ToString();
		}

		/// <summary>Lays the text out: each character a quad half the font size wide and one font size tall, lines 1.2 font sizes apart.</summary>
		internal static TMP_TextInfo Layout(TMP_Text t)
		{
			var parsed = Parse(t.text, t.richText);
			string s = parsed.text;
			float size = t.fontSize, advance = size * 0.5f, lineHeight = size * 1.2f;
			var rt = t.transform as RectTransform;
			var rect = rt != null ? rt.rect : new Rect(0, 0, 0, 0);
			float left = rect.xMin, top = rect.yMax;
			var info = new TMP_TextInfo(t) { characterCount = s.Length, characterInfo = new TMP_CharacterInfo[s.Length] };
			var vertices = new Vector3[s.Length * 4];
			var colors = new Color32[s.Length * 4];
			var lines = new List<TMP_LineInfo>();
			int line = 0, column = 0, lineStart = 0, visible = 0, words = 0, spaces = 0;
			bool inWord = false, any = false;
			var bounds = new Bounds();
			for (int i = 0; i < s.Length; i++)
			{
				char c = s[i];
				// Lines break only at a newline and every character gets the same advance, unlike
				// TMP, which can wrap words to the rect and places glyphs by their font metrics;
				// with font size 20, the third character of a line sits at left + 20 and the
				// second line's baseline at top - 44.
				float x = left + column * advance, baseline = top - line * lineHeight - size;
				var ci = new TMP_CharacterInfo
				{
					character = c, index = i, stringLength = 1, lineNumber = line, vertexIndex = i * 4, materialReferenceIndex = 0,
					pointSize = size, scale = 1f, baseLine = baseline, ascender = baseline + size, descender = baseline - size * 0.2f,
					xAdvance = x + advance, origin = x, aspectRatio = 0.5f, color = t.color,
					isVisible = !char.IsWhiteSpace(c) && visible < t.maxVisibleCharacters
				};
				ci.bottomLeft = new Vector3(x, ci.descender); ci.topLeft = new Vector3(x, ci.ascender);
				ci.topRight = new Vector3(x + advance, ci.ascender); ci.bottomRight = new Vector3(x + advance, ci.descender);
				vertices[i * 4] = ci.bottomLeft; vertices[i * 4 + 1] = ci.topLeft; vertices[i * 4 + 2] = ci.topRight; vertices[i * 4 + 3] = ci.bottomRight;
				for (int k = 0; k < 4; k++) colors[i * 4 + k] = ci.color;
				if (!char.IsWhiteSpace(c)) visible++;
				if (ci.isVisible)
				{
					if (!any) { bounds = new Bounds(ci.bottomLeft, Vector3.zero); any = true; }
					bounds.Encapsulate(ci.bottomLeft); bounds.Encapsulate(ci.topRight);
				}
				if (char.IsWhiteSpace(c)) { spaces += c == ' ' ? 1 : 0; inWord = false; } else if (!inWord) { inWord = true; words++; }
				info.characterInfo[i] = ci;
				if (c == '\n' || i == s.Length - 1)
				{
					lines.Add(new TMP_LineInfo { firstCharacterIndex = lineStart, lastCharacterIndex = i, characterCount = i - lineStart + 1, baseline = baseline, ascender = baseline + size, descender = baseline - size * 0.2f, lineHeight = lineHeight, width = (column + 1) * advance });
					lineStart = i + 1;
				}
				if (c == '\n') { line++; column = 0; } else column++;
			}
			info.lineInfo = lines.ToArray();
			info.lineCount = lines.Count;
			info.wordCount = words;
			info.spaceCount = spaces;
			info.meshInfo = new[] { new TMP_MeshInfo { vertices = vertices, colors32 = colors, vertexCount = vertices.Length, uvs0 = new Vector2[vertices.Length], material = t.fontSharedMaterial } };
			info.linkInfo = parsed.links.ConvertAll(l => new TMP_LinkInfo
			{
				textComponent = t, m_id = l.id, m_text = s.Substring(l.first, l.length), linkTextfirstCharacterIndex = l.first, linkTextLength = l.length,
				linkIdLength = l.id.Length, hashCode = l.id.GetHashCode()
			}).ToArray();
			info.linkCount = info.linkInfo.Length;
			info.m_bounds = any ? bounds : new Bounds(Vector3.zero, Vector3.zero);
			return info;
		}
	}
}
