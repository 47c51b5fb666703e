using UnityEngine.UI;

namespace AM.Utils
{
	/// <summary>
	/// graphic which is not drawing
	/// </summary>
	public class NonDrawingGraphic : Graphic
	{
		/// <summary>
		/// Dirty calls are ignored, so this graphic never rebuilds and only serves as an invisible
		/// raycast target.
		/// </summary>
		public override void SetMaterialDirty()
		{
		}

		public override void SetVerticesDirty()
		{
		}

		protected override void OnPopulateMesh(VertexHelper vh)
		{
			// The mesh is emptied so nothing is drawn.
			vh.Clear();
		}
	}
}
