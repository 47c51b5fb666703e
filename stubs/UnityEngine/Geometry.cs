// Stand-in for Unity's geometry helpers: Plane and Ray (real maths), GeometryUtility (frustum planes from a matrix and
// the planes-against-bounds test), and RectTransformUtility (screen points to and from rect transforms, through the
// camera stand-in's screen mapping).
using System;

namespace UnityEngine
{
	public struct Ray
	{
		Vector3 m_Origin, m_Direction;
		public Ray(Vector3 origin, Vector3 direction) { m_Origin = origin; m_Direction = direction.normalized; }
		public Vector3 origin { get { return m_Origin; } set { m_Origin = value; } }
		public Vector3 direction { get { return m_Direction; } set { m_Direction = value.normalized; } }
		public Vector3 GetPoint(float distance) { return m_Origin + m_Direction * distance; }
		public override string ToString() { return "Origin: " + m_Origin + ", Dir: " + m_Direction; }
	}

	/// <summary>A plane: the points p with Dot(normal, p) + distance = 0.</summary>
	public struct Plane
	{
		Vector3 m_Normal;
		float m_Distance;
		public Plane(Vector3 inNormal, Vector3 inPoint) { m_Normal = inNormal.normalized; m_Distance = -Vector3.Dot(m_Normal, inPoint); }
		public Plane(Vector3 inNormal, float d) { m_Normal = inNormal.normalized; m_Distance = d; }
		public Plane(Vector3 a, Vector3 b, Vector3 c) { m_Normal = Vector3.Cross(b - a, c - a).normalized; m_Distance = -Vector3.Dot(m_Normal, a); }
		public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
		public float distance { get { return m_Distance; } set { m_Distance = value; } }
		public Plane flipped { get { return new Plane(-m_Normal, -m_Distance); } }
		public void SetNormalAndPosition(Vector3 inNormal, Vector3 inPoint) { this = new Plane(inNormal, inPoint); }
		public void Set3Points(Vector3 a, Vector3 b, Vector3 c) { this = new Plane(a, b, c); }
		public void Flip() { m_Normal = -m_Normal; m_Distance = -m_Distance; }
		public void Translate(Vector3 translation) { m_Distance -= Vector3.Dot(m_Normal, translation); }
		public static Plane Translate(Plane plane, Vector3 translation) { plane.Translate(translation); return plane; }
		public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(m_Normal, point) + m_Distance; }
		public bool GetSide(Vector3 point) { return GetDistanceToPoint(point) > 0f; }
		public bool SameSide(Vector3 a, Vector3 b) { return GetSide(a) == GetSide(b); }
		public Vector3 ClosestPointOnPlane(Vector3 point) { return point - m_Normal * GetDistanceToPoint(point); }
		/// <summary>Where the ray meets the plane: enter is the distance along it (0 if parallel; negative if behind, then false).</summary>
		public bool Raycast(Ray ray, out float enter)
		{
			float vdot = Vector3.Dot(ray.direction, m_Normal), ndot = -Vector3.Dot(ray.origin, m_Normal) - m_Distance;
			if (Mathf.Approximately(vdot, 0f)) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	public static class GeometryUtility
	{
		/// <summary>The six planes (left, right, bottom, top, near, far; normals inward) of a world-to-projection matrix.</summary>
		public static void CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix, Plane[] planes)
		{
			var m = worldToProjectionMatrix;
			Vector4 r0 = m.GetRow(0), r1 = m.GetRow(1), r2 = m.GetRow(2), r3 = m.GetRow(3);
			planes[0] = Make(r3 + r0); planes[1] = Make(r3 - r0);
			planes[2] = Make(r3 + r1); planes[3] = Make(r3 - r1);
			planes[4] = Make(r3 + r2); planes[5] = Make(r3 - r2);
		}
		public static Plane[] CalculateFrustumPlanes(Matrix4x4 worldToProjectionMatrix) { var p = new Plane[6]; CalculateFrustumPlanes(worldToProjectionMatrix, p); return p; }
		public static Plane[] CalculateFrustumPlanes(Camera camera) { return CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix); }
		public static void CalculateFrustumPlanes(Camera camera, Plane[] planes) { CalculateFrustumPlanes(camera.projectionMatrix * camera.worldToCameraMatrix, planes); }
		static Plane Make(Vector4 v)
		{
			var n = new Vector3(v.x, v.y, v.z);
			float len = n.magnitude;
			return len > 0 ? new Plane(n / len, v.w / len) : new Plane(Vector3.up, 0f);
		}

		/// <summary>True if the bounds are at least partly on the inner side of every plane.</summary>
		public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
		{
			foreach (var p in planes)
			{
				var n = p.normal;
				var far = new Vector3(n.x >= 0 ? bounds.max.x : bounds.min.x, n.y >= 0 ? bounds.max.y : bounds.min.y, n.z >= 0 ? bounds.max.z : bounds.min.z);
				if (p.GetDistanceToPoint(far) < 0f) return false;
			}
			return true;
		}
	}

	public static class RectTransformUtility
	{
		static Vector3 ToWorld(Camera cam, Vector2 screenPoint) { return cam != null ? cam.ScreenToWorldPoint(new Vector3(screenPoint.x, screenPoint.y, 0f)) : new Vector3(screenPoint.x, screenPoint.y, 0f); }

		public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
		{
			if (cam == null) return new Vector2(worldPoint.x, worldPoint.y);
			var s = cam.WorldToScreenPoint(worldPoint);
			return new Vector2(s.x, s.y);
		}
		/// <summary>
		/// Always returns true here: the screen point is taken to world space at depth 0 through
		/// the camera's ScreenToWorldPoint, or used as a world point when cam is null. Unity
		/// instead casts a ray from the camera onto the rect's plane and returns false when it
		/// misses. ScreenPointToWorldPointInRectangle below takes the same path.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			var world = ToWorld(cam, screenPoint);
			var local = rect.InverseTransformPoint(world);
			localPoint = new Vector2(local.x, local.y);
			return true;
		}
		public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
		{
			worldPoint = ToWorld(cam, screenPoint);
			worldPoint = rect.TransformPoint(Vector3.Scale(rect.InverseTransformPoint(worldPoint), new Vector3(1, 1, 0)));
			return true;
		}
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) { return RectangleContainsScreenPoint(rect, screenPoint, null); }
		public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
		{
			ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local);
			return rect.rect.Contains(local);
		}
		public static Ray ScreenPointToRay(Camera cam, Vector2 screenPos)
		{
			return cam != null ? cam.ScreenPointToRay(screenPos) : new Ray(new Vector3(screenPos.x, screenPos.y, 0f), Vector3.forward);
		}
		/// <summary>
		/// Both pixel helpers ignore the canvas and return their input unchanged, whereas Unity
		/// snaps the rect or point to whole pixels when the canvas is pixel perfect.
		/// </summary>
		public static Rect PixelAdjustRect(RectTransform rectTransform, Canvas canvas) { return rectTransform.rect; }
		public static Vector2 PixelAdjustPoint(Vector2 point, Transform elementTransform, Canvas canvas) { return point; }
	}
}
