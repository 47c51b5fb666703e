// Stand-in for Unity's rendering types that the game holds: SpriteRenderer, TrailRenderer, LineRenderer, MeshRenderer,
// RenderTexture (and its temporary pool), Graphics.Blit, CanvasRenderer, ShaderVariantCollection and the render enums.
// Plain holders of their values: nothing is drawn, a blit copies nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum SpriteDrawMode { Simple, Sliced, Tiled }
	public enum SpriteMaskInteraction { None, VisibleInsideMask, VisibleOutsideMask }
	public enum SpriteSortPoint { Center, Pivot }
	public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8, DefaultHDR = 9, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, RGB111110Float = 22 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }
	public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
		public bool flipX { get; set; }
		public bool flipY { get; set; }
		public SpriteDrawMode drawMode { get; set; }
		public Vector2 size { get; set; } = Vector2.one;
		public SpriteMaskInteraction maskInteraction { get; set; }
		public SpriteSortPoint spriteSortPoint { get; set; }
		public float adaptiveModeThreshold { get; set; } = 0.5f;
		/// <summary>The sprite's bounds placed at the renderer's position and scale.</summary>
		public new Bounds bounds
		{
			get
			{
				if (sprite == null) return new Bounds(transform.position, Vector3.zero);
				var b = sprite.bounds;
				return new Bounds(transform.TransformPoint(b.center), Vector3.Scale(b.size, transform.lossyScale));
			}
		}
	}

	public sealed class TrailRenderer : Renderer
	{
		public float time { get; set; } = 5f;
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool emitting { get; set; } = true;
		public bool autodestruct { get; set; }
		public float minVertexDistance { get; set; } = 0.1f;
		/// <summary>
		/// Always 0 in this stub, unlike Unity, which reports how many points the trail currently
		/// holds.
		/// </summary>
		public int positionCount { get { return 0; } }
		/// <summary>
		/// Does nothing here, unlike Unity, where Clear removes every point of the trail.
		/// </summary>
		public void Clear() { }
	}

	public sealed class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[0];
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float widthMultiplier { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public Color endColor { get; set; } = Color.white;
		public bool useWorldSpace { get; set; } = true;
		public bool loop { get; set; }
		public LineTextureMode textureMode { get; set; }
		public int positionCount { get { return m_positions.Length; } set { Array.Resize(ref m_positions, Math.Max(0, value)); } }
		public void SetPosition(int index, Vector3 position) { m_positions[index] = position; }
		public Vector3 GetPosition(int index) { return m_positions[index]; }
		public void SetPositions(Vector3[] positions) { m_positions = (Vector3[])positions.Clone(); }
		public int GetPositions(Vector3[] positions) { Array.Copy(m_positions, positions, Math.Min(positions.Length, m_positions.Length)); return m_positions.Length; }
	}

	public class MeshRenderer : Renderer { }

	public class RenderTexture : Texture
	{
		static readonly List<RenderTexture> s_pool = new List<RenderTexture>();
		static RenderTexture s_active;

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width; this.height = height; this.depth = depth; this.format = format;
		}
		/// <summary>
		/// The readWrite argument is ignored in this stub, whereas Unity uses it to choose linear
		/// or sRGB colour conversion.
		/// </summary>
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }

		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public bool useMipMap { get; set; }
		public bool autoGenerateMips { get; set; } = true;
		public int antiAliasing { get; set; } = 1;
		public bool enableRandomWrite { get; set; }
		public bool IsCreated() { return m_created; }
		bool m_created;
		public bool Create() { m_created = true; return true; }
		public void Release() { m_created = false; }
		public void DiscardContents() { }
		public static RenderTexture active { get { return s_active; } set { s_active = value; } }

		/// <summary>A texture of that size from the pool of released temporaries, or a new one.</summary>
		public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
		{
			var t = s_pool.Find(r => r && r.width == width && r.height == height && r.depth == depthBuffer && r.format == format);
			if (t != null) { s_pool.Remove(t); return t; }
			return new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
		}
		public static void ReleaseTemporary(RenderTexture temp) { if (temp && !s_pool.Contains(temp)) s_pool.Add(temp); }
	}

	public static class Graphics
	{
		public static void Blit(Texture source, RenderTexture dest) { }
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
		public static void Blit(Texture source, Material mat, int pass = -1) { }
	}

	public enum CanvasUpdate { Prelayout, Layout, PostLayout, PreRender, LatePreRender, MaxUpdateValue }

	public sealed class CanvasRenderer : Component
	{
		Color m_color = Color.white;
		float m_alpha = 1f;
		public bool cull { get; set; }
		/// <summary>
		/// Always false here, while Unity reports whether the renderer moved since the last canvas
		/// update.
		/// </summary>
		public bool hasMoved { get { return false; } }
		public int materialCount { get; set; }
		public void SetColor(Color color) { m_color = color; }
		public Color GetColor() { return m_color; }
		public void SetAlpha(float alpha) { m_alpha = alpha; }
		public float GetAlpha() { return m_alpha; }
		/// <summary>
		/// Does nothing in this stub, unlike Unity, where Clear removes the renderer's geometry.
		/// </summary>
		public void Clear() { }
	}

	public sealed class ShaderVariantCollection : Object
	{
		/// <summary>
		/// Both counts are fixed at 0 here, while Unity counts what the collection holds.
		/// </summary>
		public int shaderCount { get { return 0; } }
		public int variantCount { get { return 0; } }
		public bool isWarmedUp { get; private set; }
		/// <summary>
		/// Only sets the flag here, whereas Unity compiles the collection's variants.
		/// </summary>
		public void WarmUp() { isWarmedUp = true; }
	}
}
