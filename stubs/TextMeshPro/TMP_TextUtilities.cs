// Stand-in for TextMesh Pro's TMP_TextUtilities: which character, word or link of a text lies under a screen point,
// found on the stand-in's plain layout of the text (screen points mapped into the text's local space through the
// camera stand-in).
using UnityEngine;

namespace TMPro
{
	public static class TMP_TextUtilities
	{
		static Vector3 Local(TMP_Text text, Vector3 position, Camera camera)
		{
			var rt = text.rectTransform;
			if (rt == null) return position;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, position, camera, out var local);
			return local;
		}
		static bool Inside(TMP_CharacterInfo c, Vector3 p) { return p.x >= c.bottomLeft.x && p.x <= c.topRight.x && p.y >= c.bottomLeft.y && p.y <= c.topRight.y; }

		/// <summary>The index of the link whose characters lie under the point, or -1.</summary>
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
		{
			var info = text.textInfo;
			var p = Local(text, position, camera);
			for (int i = 0; i < info.linkCount; i++)
			{
				var link = info.linkInfo[i];
				for (int k = link.linkTextfirstCharacterIndex; k < link.linkTextfirstCharacterIndex + link.linkTextLength && k < info.characterCount; k++)
					if (Inside(info.characterInfo[k], p)) return i;
			}
			return -1;
		}
		/// <summary>The index of the visible character under the point, or -1.</summary>
		public static int FindIntersectingCharacter(TMP_Text text, Vector3 position, Camera camera, bool visibleOnly)
		{
			var info = text.textInfo;
			var p = Local(text, position, camera);
			for (int i = 0; i < info.characterCount; i++)
				if ((!visibleOnly || info.characterInfo[i].isVisible) && Inside(info.characterInfo[i], p)) return i;
			return -1;
		}
		public static int FindNearestLink(TMP_Text text, Vector3 position, Camera camera)
		{
			var info = text.textInfo;
			var p = Local(text, position, camera);
			int best = -1; float bestDistance = float.MaxValue;
			for (int i = 0; i < info.linkCount; i++)
			{
				var link = info.linkInfo[i];
				for (int k = link.linkTextfirstCharacterIndex; k < link.linkTextfirstCharacterIndex + link.linkTextLength && k < info.characterCount; k++)
				{
					var c = info.characterInfo[k];
					float d = (((c.bottomLeft + c.topRight) * 0.5f) - p).sqrMagnitude;
					if (d < bestDistance) { bestDistance = d; best = i; }
				}
			}
			return best;
		}
		public static bool IsIntersectingRectTransform(RectTransform rectTransform, Vector3 position, Camera camera)
		{
			return RectTransformUtility.RectangleContainsScreenPoint(rectTransform, position, camera);
		}
	}
}
