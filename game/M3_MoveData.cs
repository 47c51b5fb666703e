using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Describes one orb's path from its field to the next field, as a normal move or a teleport.
/// </summary>
public class M3_MoveData
{
	public enum MoveType
	{
		Normal,
		Teleport
	}

	public MoveType Type;

	public List<Vector2> Waypoints; // points between current field and next field

	public M3_GraphView.TeleportViewPair TeleportView;

	public M3_Orb MovingOrb;
}
