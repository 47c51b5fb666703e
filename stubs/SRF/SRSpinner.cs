// Stand-in for SRF's SRF.UI.SRSpinner: a UI control dragged or clicked to step a value; here a plain Selectable.
using UnityEngine.UI;

namespace SRF.UI
{
	public class SRSpinner : Selectable
	{
	}
}
