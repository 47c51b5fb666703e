/*
 * Simpler flight to a serialized Transform. It uses the same straight blendable move and the same
 * perpendicular arc that goes out and back over the flight, without a canvas-space start or
 * exposed-object lookup.
 */
using AM;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using Unity.Linq;

public class FlyTo_2 : MonoBehaviour
{
	[Header("Fly")]
	[SerializeField] private float m_flyTime = .5f;
	[SerializeField] private float m_delay = 0;
	
	[SerializeField] Transform m_target;
	[SerializeField] private Ease m_flyEase = Ease.InSine;
	[SerializeField] private bool m_flyOnActive = true;
	[SerializeField] private float m_curveMagnitude = 0.2f;

	public UnityEvent OnFlyStart;
	public UnityEvent OnFlyEnd;

	private void OnEnable()
	{
		if (!m_flyOnActive)
		{
			return;
		}

		FlyStart();
	}

	public void FlyStart()
	{

		var from = GetComponent<Transform>();
		if (m_target == null || from == null)
		{
			return;
		}

		// The offset is taken once, so a target that moves during the flight is not followed. When
		// the target sits at this object's position, the offset is zero and no arc appears.
		var s = m_target.position - from.position;

		from.DOBlendableMoveBy(s, m_flyTime)
			.SetEase(m_flyEase)
			.SetDelay(m_delay)
			.OnStart(() => OnFlyStart.Invoke())
			.OnComplete(() => OnFlyEnd.Invoke());

		if (m_curveMagnitude != 0f)
		{
			var c = new Vector2(-s.y, s.x);

			c.Normalize();
			c *= s.magnitude * m_curveMagnitude;

			from.DOBlendableMoveBy(c, m_flyTime * .5f).SetEase(Ease.OutSine)
				.SetDelay(m_delay)
				.SetLoops(2, LoopType.Yoyo);
		}
	}

	/// <summary>
	/// Includes the delay, so this is the time until OnFlyEnd is invoked.
	/// </summary>
	public float GetFlyTime()
	{
		return m_flyTime + m_delay;
	}

	public void SetFlightTarget(Transform target)
	{
		m_target = target;
	}
}
