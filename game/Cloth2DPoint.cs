/*
 * Holds cloth points: a serializable description of per-axis amplitude, speed and phase shift, and
 * a point class that pairs a 3D position with its index in the input list, or -1 for added points.
 * The 2D coordinates fill X and Z, and Y stays zero. Static helpers compare positions with a
 * tolerance and sort points into rows by Z, then by X.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct Cloth2DPointDescription
{
	public Vector2 RelativePosition;
	public Vector2 Amplitude;
	public Vector2 Speed;
	public Vector2 PhaseShift;

	public Cloth2DPointDescription(Vector2 relativePosition, Vector2 amplitude, Vector2 speed, Vector2 phaseShift)
	{
		RelativePosition = relativePosition;
		Amplitude = amplitude;
		Speed = speed;
		PhaseShift = phaseShift;
	}
}

[System.Serializable]
public class Cloth2DPoint
{
	public Vector3 Position;
	public Cloth2DPointDescription PointDescription;
	public int IndexInOriginalBuffer = -1;

	public Cloth2DPoint(Vector3 position, int index = -1)
	{
		Position = position;
		IndexInOriginalBuffer = index;

		PointDescription = new Cloth2DPointDescription
		{
			RelativePosition = Vector2.zero,
			Amplitude = Vector2.zero,
			Speed = Vector2.zero,
			PhaseShift = Vector2.zero
		};
	}
	
	public Cloth2DPoint(Cloth2DPointDescription pointDescription, int index = -1)
	{
		// The 2D Y maps to Z so the point lies in the XZ plane; for example, relative (0.5, 0.25)
		// becomes (0.5, 0, 0.25).
		Position = new Vector3(pointDescription.RelativePosition.x, 0.0f, pointDescription.RelativePosition.y);
		IndexInOriginalBuffer = index;
		PointDescription = pointDescription;
	}

	public static IComparer<Cloth2DPoint> GetComparer(VertexComparerType vc)
	{
		if (vc == VertexComparerType.PositionXZAscending)
		{
			return new Comparer_PositionXZAscending();
		}
		return null;
	}

	public bool IsPositionEqual(Cloth2DPoint v)
	{
		// A squared distance under 0.1 means points about 0.316 units apart or closer count as the
		// same position.
		if ((Position - v.Position).sqrMagnitude < 0.1f)
		{
			return true;
		}
		return false;
	}

	public static bool IsPositionComponentEqual(float a, float b, float maxValue)
	{
		if (a == b)
		{
			return true;
		}
		// Values exactly on 0 or on maxValue match only themselves, so edge rows and columns never
		// merge with a neighbour; for example, (0, 0.05) is unequal but (0.3, 0.35) is equal.
		if (a == 0.0f || b == 0.0f)
		{
			return false;
		}
		if (a == maxValue || b == maxValue)
		{
			return false;
		}
		return Mathf.Abs(a - b) < 0.1f;
	}
	
	public static readonly Cloth2DPoint Zero = new Cloth2DPoint(Vector3.zero, -1);

	private class Comparer_PositionXZAscending : IComparer<Cloth2DPoint>
	{
		public int Compare(Cloth2DPoint v1, Cloth2DPoint v2)
		{
			// Z values within 0.01 count as one row and are ordered by X. Otherwise ordering is by
			// Z, so a sort yields rows of ascending Z, each running left to right.
			if (Mathf.Abs(v1.Position.z - v2.Position.z) < 0.01f)
			{
				if (Mathf.Abs(v1.Position.x - v2.Position.x) < 0.01f)
				{
					return 0;
				}
				if (v1.Position.x > v2.Position.x)
				{
					return 1;
				}
				if (v1.Position.x < v2.Position.x)
				{
					return -1;
				}
			}
			if (v1.Position.z > v2.Position.z)
			{
				return 1;
			}
			if (v1.Position.z < v2.Position.z)
			{
				return -1;
			}
			return 0;
		}
	}

	public enum VertexComparerType
	{
		PositionXZAscending = 0,
	}

	public enum VertexEqualityComparerType
	{
		Position = 0,
	}
}
