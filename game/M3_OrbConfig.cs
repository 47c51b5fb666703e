/*
 * Holds tunable orb animation values as a Unity asset: timings, speeds, an acceleration curve and
 * a front z value.
 */
using UnityEngine;

[CreateAssetMenu(fileName ="M3OrbConfig", menuName = "M3 Orb Config")]
public class M3_OrbConfig : ScriptableObject
{
	public AnimationCurve AccelerationCurve;

	public float DestroyAnimationTime = 0.25f;

	public float AccelerationTime = 0.5f;

	public float Speed = 1000f;

	public float FishSpeed = 200f;

	public float m_frontZValue = -10f;

	public float FlyToHudSpeed = 700f;
}
