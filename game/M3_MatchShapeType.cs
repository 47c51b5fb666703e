/*
 * Named shapes a match can form, from Shape_5 down to Shape_3.
 */
using UnityEngine;

public enum M3_MatchShapeType
{
	Shape_5,
	Shape_4_3_T,
	Shape_3_L,
	Shape_3_T,
	Shape_4,
	Shape_3_Square,
	Shape_Square,
	Shape_3
}
