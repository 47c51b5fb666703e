// Stand-in for TextMesh Pro (TMPro): TMP_Text and TextMeshProUGUI, plain holders of their text (nothing is drawn).
using UnityEngine.UI;

namespace TMPro
{
	public abstract class TMP_Text : Graphic
	{
		public virtual string text { get; set; }
	}

	public class TextMeshProUGUI : TMP_Text
	{
	}
}
