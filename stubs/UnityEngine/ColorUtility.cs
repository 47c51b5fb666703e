// Stand-in for Unity's ColorUtility: colours as HTML hex strings.
namespace UnityEngine
{
	public static class ColorUtility
	{
		/// <summary>"RRGGBBAA", upper-case hex of the colour's 8-bit channels.</summary>
		public static string ToHtmlStringRGBA(Color color)
		{
			Color32 c = color;
			return string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
		}
	}
}
