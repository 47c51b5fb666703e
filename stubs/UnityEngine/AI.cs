// Stand-in for Unity's navigation (UnityEngine.AI): NavMeshAgent and NavMesh. Plain holders: no navigation mesh is
// baked in the stand-in's world, so, as in Unity without one, no path is found (SetDestination and SamplePosition
// fail, the agent has no path and stays where it is); Warp places the agent's object.
namespace UnityEngine.AI
{
	public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }
	public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

	public struct NavMeshHit
	{
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public int mask { get; set; }
		public bool hit { get; set; }
	}

	public sealed class NavMeshPath
	{
		public Vector3[] corners { get; } = new Vector3[0];
		public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
		public void ClearCorners() { }
	}

	public static class NavMesh
	{
		public const int AllAreas = -1;
		/// <summary>No navigation mesh here: no point is found.</summary>
		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
		{
			hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
			return false;
		}
		public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path) { return false; }
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask) { hit = new NavMeshHit(); return false; }
	}

	public sealed class NavMeshAgent : Behaviour
	{
		public Vector3 destination { get; set; }
		public float speed { get; set; } = 3.5f;
		public float angularSpeed { get; set; } = 120f;
		public float acceleration { get; set; } = 8f;
		public float stoppingDistance { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public float baseOffset { get; set; }
		public bool autoBraking { get; set; } = true;
		public bool autoRepath { get; set; } = true;
		public bool autoTraverseOffMeshLink { get; set; } = true;
		public bool updatePosition { get; set; } = true;
		public bool updateRotation { get; set; } = true;
		public bool updateUpAxis { get; set; } = true;
		public bool isStopped { get; set; }
		public int avoidancePriority { get; set; } = 50;
		public int areaMask { get; set; } = -1;
		public ObstacleAvoidanceType obstacleAvoidanceType { get; set; } = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
		public Vector3 velocity { get; set; }
		public Vector3 desiredVelocity { get { return Vector3.zero; } }
		/// <summary>
		/// Setting nextPosition is ignored in this stub; in Unity it sets the agent's simulated
		/// position.
		/// </summary>
		public Vector3 nextPosition { get { return transform.position; } set { } }
		public Vector3 steeringTarget { get { return transform.position; } }
		public bool hasPath { get { return false; } }
		public bool pathPending { get { return false; } }
		public bool isPathStale { get { return false; } }
		public bool isOnNavMesh { get { return false; } }
		public NavMeshPathStatus pathStatus { get { return NavMeshPathStatus.PathInvalid; } }
		public float remainingDistance { get { return float.PositiveInfinity; } }
		public NavMeshPath path { get; set; } = new NavMeshPath();

		/// <summary>Keeps the destination; no path is found without a navigation mesh.</summary>
		public bool SetDestination(Vector3 target) { destination = target; return false; }
		/// <summary>
		/// Warp always moves the transform and returns true here; Unity returns false when the new
		/// position is not near a navigation mesh.
		/// </summary>
		public bool Warp(Vector3 newPosition) { transform.position = newPosition; return true; }
		public void ResetPath() { }
		public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) { return false; }
		public bool SetPath(NavMeshPath path) { return false; }
		/// <summary>
		/// Move shifts the transform by the full offset; Unity keeps the move on the navigation
		/// mesh and needs the agent placed on one.
		/// </summary>
		public void Move(Vector3 offset) { transform.position += offset; }
	}
}
