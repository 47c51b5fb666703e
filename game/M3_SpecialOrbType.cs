/*
 * Special orb kinds; None is last, so it is not the default zero value.
 */
using UnityEngine;

public enum M3_SpecialOrbType
{
	Fish,
	Line_Horizontal,
	Line_Vertical,
	Bomb,
	PaintBomb,
	ColorBomb,
	None
}
