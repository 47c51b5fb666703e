/*
 * Pairs a board field with move data and a priority; compares entries by ascending Priority.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class M3_LinkData : IComparer
{
	public M3_Field Field;
	public int Priority;
	public M3_MoveData MoveData;
	public int Compare(object x, object y) { return (int)((M3_LinkData)x).Priority - (int)((M3_LinkData)y).Priority; }
}
