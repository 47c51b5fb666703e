/*
 * Gives the fish orb a flight look and a blow-up look. Flying hides the normal sprite, shows the
 * flight sprite and effect, and plays a sound. Destruction plays the blow-up sound and particles.
 * ResetView restores the idle state.
 */
using AM.AudioSystem;
using M3_Utils;
using System.Collections;
using UnityEngine;
using Utils;

public class M3_FishOrbView : M3_SpecialOrbView
{
	[SerializeField] GameObject m_flightSprite;
	[SerializeField] GameObject m_flightFX;
	[SerializeField] AudioSample m_flightSound;
	[SerializeField] GameObject m_blowUpFX;
	[SerializeField] AudioSample m_blowUpSound;

	[Header("Wings Anim")]
	[SerializeField] SpriteRenderer m_leftWing;
	[SerializeField] SpriteRenderer m_rightWing;

	TrailRenderer m_trailRenderer;

	protected override void Awake()
	{
		base.Awake();

		// Looked up once, and it may be missing, which is why ResetView checks it for null.
		m_trailRenderer = GetComponentInChildren<TrailRenderer>();
	}

	public override void ResetView()
	{
		base.ResetView();

		Helpers.SetActive(this.m_sprite.gameObject, true);
		Helpers.SetActive(m_flightSprite.gameObject, false);
		Helpers.SetActive(m_flightFX.gameObject, false);
		m_blowUpFX.SetParticlesActive(false);

		transform.localScale = Vector3.one;

		if (m_trailRenderer != null)
		{
			// Clearing drops the points left by an earlier flight, so the next flight starts
			// without an old trail.
			m_trailRenderer.Clear();
		}

		// The wings go back to a tilt of -30° and 30° around Z.
		m_leftWing.transform.rotation = Quaternion.Euler(m_leftWing.transform.rotation.x, m_leftWing.transform.rotation.y, -30);
		m_rightWing.transform.rotation = Quaternion.Euler(m_leftWing.transform.rotation.x, m_leftWing.transform.rotation.y, 30);
	}

	protected override IEnumerator StandardDestroyAnim()
	{
		// The base animation runs as its own coroutine. The enumerator returned here waits only on
		// the blow-up particles, so a caller that yields on it waits for those particles.
		StartCoroutine(base.StandardDestroyAnim());

		M3_LowPriorityAudio.TryPlayOnce(m_blowUpSound);
		m_blowUpFX.SetParticlesActive(true);

		Helpers.SetActive(m_flightFX.gameObject, false);
		return m_blowUpFX.WaitForParticlesComplete();
	}

	public override float FishFlyToTarget(Vector2 targetPosition, bool shiftTargetUp, float duration, System.Action onEndAction)
	{
		Helpers.SetActive(this.m_sprite.gameObject, false);
		Helpers.SetActive(m_flightSprite.gameObject, true);
		Helpers.SetActive(m_flightFX.gameObject, true);

		M3_LowPriorityAudio.TryPlayOnce(m_flightSound);

		return base.FishFlyToTarget(targetPosition, shiftTargetUp, duration, onEndAction);
	}
}
