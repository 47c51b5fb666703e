// Stand-in for Unity's Mesh and MeshFilter: plain holders of vertices, uvs, colours and triangles; bounds are computed
// from the vertices. Nothing is uploaded or drawn.
using System;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		public Mesh() { }
		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector4[] tangents { get; set; } = new Vector4[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public int vertexCount { get { return m_vertices.Length; } }
		public int subMeshCount { get; set; } = 1;
		public Bounds bounds { get; set; }
		public bool isReadable { get { return true; } }
		public void SetVertices(System.Collections.Generic.List<Vector3> inVertices) { vertices = inVertices.ToArray(); }
		/// <summary>
		/// The submesh argument is ignored and the whole triangle array is replaced; Unity sets
		/// only that submesh's triangles.
		/// </summary>
		public void SetTriangles(int[] tris, int submesh) { triangles = tris; }
		public void SetUVs(int channel, System.Collections.Generic.List<Vector2> uvs) { if (channel == 0) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
		public void SetColors(System.Collections.Generic.List<Color> inColors) { colors = inColors.ToArray(); }
		public void Clear() { Clear(true); }
		public void Clear(bool keepVertexLayout) { m_vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0]; triangles = new int[0]; bounds = new Bounds(); }
		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0) { bounds = new Bounds(); return; }
			var b = new Bounds(m_vertices[0], Vector3.zero);
			foreach (var v in m_vertices) b.Encapsulate(v);
			bounds = b;
		}
		/// <summary>
		/// Normals are left unchanged; Unity computes them from the triangles.
		/// </summary>
		public void RecalculateNormals() { }
		public void MarkDynamic() { }
		public void UploadMeshData(bool markNoLongerReadable) { }
	}

	public sealed class MeshFilter : Component
	{
		public Mesh sharedMesh { get; set; }
		/// <summary>
		/// Gives the shared mesh itself; Unity copies it into a per-filter instance on first read.
		/// </summary>
		public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
	}
}
