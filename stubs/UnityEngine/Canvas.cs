// Stand-in for Unity's Canvas and CanvasGroup: plain holders of their values.
namespace UnityEngine
{
	public sealed class Canvas : Behaviour
	{
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public bool overrideSorting { get; set; }
	}

	public sealed class CanvasGroup : Behaviour
	{
		public float alpha { get; set; } = 1f;
	}
}
