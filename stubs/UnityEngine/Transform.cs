// Stand-in for Unity's Transform and RectTransform: hierarchy, and positions kept as plain values composed through the parents.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum Space { World, Self }

	public class Transform : Component, IEnumerable
	{
		[NonSerialized] internal Transform m_parent;
		[NonSerialized] internal readonly List<Transform> m_children = new List<Transform>();
		[NonSerialized] internal Vector3 m_localPosition;
		[NonSerialized] internal Quaternion m_localRotation = Quaternion.identity;
		[NonSerialized] internal Vector3 m_localScale = Vector3.one;

		public Transform parent { get { return m_parent; } set { SetParent(value, true); } }
		public Transform root { get { var t = this; while (t.m_parent != null) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int index) { return m_children[index]; }
		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
		/// <summary>
		/// Only changes when set by hand here, unlike Unity, which sets it to true whenever the
		/// transform changes.
		/// </summary>
		public bool hasChanged { get; set; }

		internal void SetParentRaw(Transform p)
		{
			if (m_parent != null) m_parent.m_children.Remove(this);
			else EngineLoop.RemoveRoot(gameObject);
			m_parent = p;
			if (p != null) p.m_children.Add(this);
		}
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == m_parent) return;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			SetParentRaw(p);
			if (p == null) EngineLoop.AddRoot(gameObject);
			if (worldPositionStays)
			{
				position = pos; rotation = rot;
				var ps = p == null ? Vector3.one : p.lossyScale;
				m_localScale = new Vector3(ps.x == 0 ? 0 : scale.x / ps.x, ps.y == 0 ? 0 : scale.y / ps.y, ps.z == 0 ? 0 : scale.z / ps.z);
			}
			EngineLoop.RefreshState(gameObject);
		}
		public void DetachChildren() { foreach (var c in m_children.ToArray()) c.SetParent(null); }
		public bool IsChildOf(Transform p) { for (var t = this; t != null; t = t.m_parent) if (t == p) return true; return false; }
		/// <summary>
		/// Root objects always report 0 here, while Unity gives their index among the scene's root
		/// objects.
		/// </summary>
		public int GetSiblingIndex() { return m_parent != null ? m_parent.m_children.IndexOf(this) : 0; }
		public void SetSiblingIndex(int index)
		{
			// Root objects are left as they are here, while in Unity this reorders them among the
			// scene's root objects.
			if (m_parent == null) return;
			m_parent.m_children.Remove(this);
			m_parent.m_children.Insert(Mathf.Clamp(index, 0, m_parent.m_children.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }
		public Transform Find(string n)
		{
			Transform t = this;
			foreach (var part in n.Split('/'))
			{
				if (part.Length == 0) continue;
				Transform next = null;
				foreach (var c in t.m_children) if (c.name == part) { next = c; break; }
				if (next == null) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild(string n) { return Find(n); }

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
		public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); } }
		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
		public Matrix4x4 localToWorldMatrix { get { var local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale); return m_parent == null ? local : m_parent.localToWorldMatrix * local; } }
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 TransformPoint(float x, float y, float z) { return TransformPoint(new Vector3(x, y, z)); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			var s = lossyScale; var v = Quaternion.Inverse(rotation) * (p - position);
			return new Vector3(s.x == 0 ? 0 : v.x / s.x, s.y == 0 ? 0 : v.y / s.y, s.z == 0 ? 0 : v.z / s.z);
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public Vector3 InverseTransformDirection(Vector3 d) { return Quaternion.Inverse(rotation) * d; }
		public Vector3 TransformVector(Vector3 v) { return rotation * Vector3.Scale(lossyScale, v); }
		public Vector3 InverseTransformVector(Vector3 v) { var s = lossyScale; v = Quaternion.Inverse(rotation) * v; return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z); }
		public void Translate(Vector3 t, Space relativeTo = Space.Self) { position += relativeTo == Space.Self ? TransformDirection(t) : t; }
		public void Translate(float x, float y, float z, Space relativeTo = Space.Self) { Translate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 euler, Space relativeTo = Space.Self)
		{
			var q = Quaternion.Euler(euler);
			if (relativeTo == Space.Self) m_localRotation = m_localRotation * q; else rotation = q * rotation;
		}
		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }
		public void Rotate(Vector3 axis, float angle, Space relativeTo = Space.Self) { var q = Quaternion.AngleAxis(angle, axis); if (relativeTo == Space.Self) m_localRotation = m_localRotation * q; else rotation = q * rotation; }
		public void RotateAround(Vector3 point, Vector3 axis, float angle) { var q = Quaternion.AngleAxis(angle, axis); position = point + q * (position - point); rotation = q * rotation; }
		public void LookAt(Vector3 worldPosition) { var d = worldPosition - position; if (d != Vector3.zero) rotation = Quaternion.LookRotation(d); }
		/// <summary>
		/// The worldUp argument is ignored here, whereas Unity uses it to pick the up direction of
		/// the rotation.
		/// </summary>
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { LookAt(worldPosition); }
		public void LookAt(Transform target) { LookAt(target.position); }
	}

	public sealed class RectTransform : Transform
	{
		public enum Axis { Horizontal, Vertical }
		public enum Edge { Left, Right, Top, Bottom }
		[NonSerialized] Vector2 m_sizeDelta = new Vector2(100, 100);
		public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
		public Vector2 sizeDelta { get { return m_sizeDelta; } set { m_sizeDelta = value; } }
		public Vector2 anchoredPosition { get { return new Vector2(m_localPosition.x, m_localPosition.y); } set { m_localPosition = new Vector3(value.x, value.y, m_localPosition.z); } }
		public Vector3 anchoredPosition3D { get { return m_localPosition; } set { m_localPosition = value; } }
		public Vector2 offsetMin { get { return anchoredPosition - Vector2.Scale(m_sizeDelta, pivot); } set { var d = value - offsetMin; m_sizeDelta -= d; anchoredPosition += Vector2.Scale(d, Vector2.one - pivot); } }
		public Vector2 offsetMax { get { return anchoredPosition + Vector2.Scale(m_sizeDelta, Vector2.one - pivot); } set { var d = value - offsetMax; m_sizeDelta += d; anchoredPosition += Vector2.Scale(d, pivot); } }
		public Rect rect
		{
			get
			{
				var parentSize = m_parent is RectTransform pr ? pr.rect.size : Vector2.zero;
				var size = Vector2.Scale(parentSize, anchorMax - anchorMin) + m_sizeDelta;
				return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
			}
		}
		public void SetSizeWithCurrentAnchors(Axis axis, float size)
		{
			var parentSize = m_parent is RectTransform pr ? pr.rect.size : Vector2.zero;
			int i = (int)axis; var sd = m_sizeDelta; sd[i] = size - parentSize[i] * (anchorMax[i] - anchorMin[i]); m_sizeDelta = sd;
		}
		public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
		{
			int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
			bool end = edge == Edge.Top || edge == Edge.Right;
			var min = anchorMin; var max = anchorMax; min[axis] = max[axis] = end ? 1 : 0; anchorMin = min; anchorMax = max;
			var sd = m_sizeDelta; sd[axis] = size; m_sizeDelta = sd;
			var ap = anchoredPosition; ap[axis] = end ? -inset - size * (1 - pivot[axis]) : inset + size * pivot[axis]; anchoredPosition = ap;
		}
		public void GetLocalCorners(Vector3[] corners)
		{
			var r = rect;
			corners[0] = new Vector3(r.xMin, r.yMin); corners[1] = new Vector3(r.xMin, r.yMax);
			corners[2] = new Vector3(r.xMax, r.yMax); corners[3] = new Vector3(r.xMax, r.yMin);
		}
		public void GetWorldCorners(Vector3[] corners) { GetLocalCorners(corners); for (int i = 0; i < 4; i++) corners[i] = TransformPoint(corners[i]); }
		public void ForceUpdateRectTransforms() { }
		internal void CopyFrom(RectTransform o) { anchorMin = o.anchorMin; anchorMax = o.anchorMax; pivot = o.pivot; m_sizeDelta = o.m_sizeDelta; }
	}
}
