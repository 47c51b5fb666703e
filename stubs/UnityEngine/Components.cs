// Stand-in for Unity's rendering, physics and animation components: plain holders of their values.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
	public sealed class Camera : Behaviour
	{
		/// <summary>
		/// Returns whichever camera FindObjectOfType finds, with no tag check, while Unity returns
		/// the first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main { get { return Object.FindObjectOfType<Camera>(); } }
		public int cullingMask { get; set; } = -1;
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public Color backgroundColor { get; set; }
		public float depth { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public bool orthographic { get; set; }
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		/// <summary>
		/// Fixed at 16:9 unless set, while Unity derives it from the camera's pixel width and
		/// height.
		/// </summary>
		public float aspect { get; set; } = 16f / 9f;
		public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
		public int pixelWidth { get { return Screen.width; } }
		public int pixelHeight { get { return Screen.height; } }
		/// <summary>
		/// A flat offset from the camera's local space, with no projection, while Unity projects
		/// the point through the camera's projection.
		/// </summary>
		public Vector3 WorldToScreenPoint(Vector3 p) { var l = transform.InverseTransformPoint(p); return new Vector3(l.x + Screen.width / 2f, l.y + Screen.height / 2f, l.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p) { return transform.TransformPoint(new Vector3(p.x - Screen.width / 2f, p.y - Screen.height / 2f, p.z)); }
		public Vector3 WorldToViewportPoint(Vector3 p) { var s = WorldToScreenPoint(p); return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z); }
		public Vector3 ViewportToWorldPoint(Vector3 p) { return ScreenToWorldPoint(new Vector3(p.x * Screen.width, p.y * Screen.height, p.z)); }
		public Vector3 ScreenToViewportPoint(Vector3 p) { return new Vector3(p.x / Screen.width, p.y / Screen.height, p.z); }
		public Vector3 ViewportToScreenPoint(Vector3 p) { return new Vector3(p.x * Screen.width, p.y * Screen.height, p.z); }
		/// <summary>The ray from the screen point (mapped like ScreenToWorldPoint) along the camera's forward direction.</summary>
		public Ray ScreenPointToRay(Vector3 p) { return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, 0f)), transform.forward); }
		public Ray ViewportPointToRay(Vector3 p) { return ScreenPointToRay(ViewportToScreenPoint(p)); }
		public RenderTexture targetTexture { get; set; }
		/// <summary>
		/// The setter ignores its value in this stub, and the getter always gives the full screen.
		/// </summary>
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } set { } }
		public int eventMask { get; set; } = -1;
		public bool allowHDR { get; set; }
		public bool allowMSAA { get; set; }
		public bool useOcclusionCulling { get; set; } = true;
		/// <summary>
		/// Same as main here, while Unity gives the camera that is rendering at that moment and
		/// null otherwise.
		/// </summary>
		public static Camera current { get { return main; } }
		public static Camera[] allCameras { get { return Object.FindObjectsOfType<Camera>(); } }
		public static int allCamerasCount { get { return allCameras.Length; } }
		/// <summary>The projection: orthographic (half-height orthographicSize) or perspective (fieldOfView), unless set.</summary>
		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_projection.HasValue) return m_projection.Value;
				return orthographic ? Matrix4x4.Ortho(-orthographicSize * aspect, orthographicSize * aspect, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane)
					: Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set { m_projection = value; }
		}
		Matrix4x4? m_projection;
		public void ResetProjectionMatrix() { m_projection = null; }
		/// <summary>World to camera space (the camera looks down its negative z, like OpenGL).</summary>
		public Matrix4x4 worldToCameraMatrix { get { return Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix; } }
		public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }
		/// <summary>Nothing is drawn: rendering does nothing.</summary>
		public void Render() { }
	}
	public class Renderer : Component
	{
		[NonSerialized] bool m_enabled = true;
		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool isVisible { get { return m_enabled && gameObject.activeInHierarchy; } }
		public Material sharedMaterial { get; set; }
		/// <summary>
		/// Gives the shared material itself, while Unity makes a copy for this renderer on first
		/// access.
		/// </summary>
		public Material material { get { return sharedMaterial; } set { sharedMaterial = value; } }
		public Material[] sharedMaterials { get; set; } = new Material[0];
		/// <summary>
		/// Gives the shared array itself, while Unity makes per-renderer copies of the materials.
		/// </summary>
		public Material[] materials { get { return sharedMaterials; } set { sharedMaterials = value; } }
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		/// <summary>
		/// A zero-size box at the transform position, while Unity's bounds enclose the rendered
		/// geometry.
		/// </summary>
		public Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}
	public class Collider : Component
	{
		[NonSerialized] bool m_enabled = true;
		public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
		public bool isTrigger { get; set; }
		/// <summary>The world box around the collider (a point at its position unless the collider has a shape).</summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
		public Vector3 ClosestPoint(Vector3 position) { return bounds.ClosestPoint(position); }
		public Vector3 ClosestPointOnBounds(Vector3 position) { return bounds.ClosestPoint(position); }
	}
	public sealed class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();
		public float speed { get; set; } = 1f;
		public void SetBool(string name, bool value) { m_parameters[name] = value; }
		public bool GetBool(string name) { return m_parameters.TryGetValue(name, out var v) && (bool)v; }
		public void SetInteger(string name, int value) { m_parameters[name] = value; }
		public int GetInteger(string name) { return m_parameters.TryGetValue(name, out var v) ? (int)v : 0; }
		public void SetFloat(string name, float value) { m_parameters[name] = value; }
		public float GetFloat(string name) { return m_parameters.TryGetValue(name, out var v) ? (float)v : 0f; }
		public void SetTrigger(string name) { m_parameters[name] = true; }
		public void ResetTrigger(string name) { m_parameters.Remove(name); }
		public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { m_parameters["$state"] = stateName; }
		public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = 0f) { m_parameters["$state"] = stateName; }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f) { m_parameters["$state"] = stateNameHash; }
		public void PlayInFixedTime(int stateNameHash, int layer = -1, float fixedTime = 0f) { m_parameters["$state"] = stateNameHash; }
		public void Rebind() { m_parameters.Clear(); }
		/// <summary>
		/// Does nothing in this stub, while Unity steps the animator by deltaTime.
		/// </summary>
		public void Update(float deltaTime) { }
		/// <summary>Clips are not written: a played state is reported at its end (normalizedTime 1).</summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return m_parameters.TryGetValue("$state", out var s) ? new AnimatorStateInfo { fullPathHash = s is int h ? h : StringToHash((string)s), normalizedTime = 1f } : new AnimatorStateInfo(); }
		/// <summary>
		/// Uses string.GetHashCode, which need not equal Unity's hash for the same name, so hashes
		/// taken from Unity will not match.
		/// </summary>
		public static int StringToHash(string name) { return name.GetHashCode(); }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = 3 }
	public static class Screen
	{
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 326f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;
		public static int sleepTimeout { get; set; }
		public static bool fullScreen { get; set; } = true;
		public static Rect safeArea { get { return new Rect(0, 0, width, height); } }
	}
	public static class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }
}
