// Stand-in for Unity's Canvas and CanvasGroup: plain holders of their values.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public bool overrideSorting { get; set; }
		public RenderMode renderMode { get; set; }
		public Camera worldCamera { get; set; }
		public float planeDistance { get; set; } = 100f;
		public float scaleFactor { get; set; } = 1f;
		public float referencePixelsPerUnit { get; set; } = 100f;
		public bool pixelPerfect { get; set; }
		public int targetDisplay { get; set; }
		public bool isRootCanvas { get { var p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; } }
		public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var pc = t.GetComponent<Canvas>(); if (pc != null) c = pc; } return c; } }
		public Rect pixelRect { get { return new Rect(0, 0, Screen.width, Screen.height); } }
		/// <summary>
		/// Does nothing in this stub, while Unity rebuilds the layout and geometry of every canvas.
		/// </summary>
		public static void ForceUpdateCanvases() { }
	}

	/// <summary>Alpha, interactability and raycast blocking for a group of UI objects (plain values).</summary>
	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
		public bool interactable { get; set; } = true;
		public bool blocksRaycasts { get; set; } = true;
		public bool ignoreParentGroups { get; set; }
	}
}
