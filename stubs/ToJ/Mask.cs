// Stand-in for ToJ Alpha Mask's ToJ.Mask: a component masking its children by a texture's alpha; here a plain holder of
// the mask texture and its offset (nothing is drawn).
using UnityEngine;

namespace ToJ
{
	public class Mask : MonoBehaviour
	{
		public Texture MainTex { get; set; }
		public Vector2 MainTexOffset { get; set; }
	}
}
