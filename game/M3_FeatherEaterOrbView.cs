/*
 * Animates the owl orb's body and wings from its orb callbacks. The owl sleeps from the start,
 * wakes on the first incoming feather, squashes on each eaten feather, flaps while moving up and
 * bounces when blocked. A blocked owl can also hit the blocking orb's field, either at once or
 * after a delay. Most callbacks first run AnimsReset, which kills every stored DOTween sequence
 * and snaps the transforms back to the rest pose. That way the next animation always starts from
 * the same pose, even when an earlier one was cut off midway.
 */
using DG.Tweening;
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using Utils;
using M3_Utils;
using AM.AudioSystem;

public class M3_FeatherEaterOrbView : M3_OrbView
{
	[Header("Owl Anims")]
	[SerializeField] Transform m_body;
	[SerializeField] Transform m_wingLeft;
	[SerializeField] Transform m_wingRight;
	[SerializeField] GameObject m_eyes;
	[SerializeField] GameObject m_sleepingFX;
	[SerializeField] GameObject m_blockedFX;
	[SerializeField] bool m_hitsBlockingOrb = true;
	[SerializeField, Range(0, 1.5f)] float m_hitDelay = 0.35f;

	/// <summary>
	/// Starts true and is cleared on the first OnWillReceiveFeather, so the wake-up sequence and
	/// the eye-blink coroutine are started only once.
	/// </summary>
	bool sleeping = true;
	Sequence sleepingAnimSequence;
	Sequence wakeUpAnimSequence;
	Sequence eatFeatherAnimSequence;
	Sequence moveUpAnimSequence;
	Sequence moveUpBlockedAnimSequence;

	//OrbActionListener
	public void OnWillReceiveFeather(bool canFlyUpAfterReceiving)
	{
		// Later feathers arriving on an awake owl change nothing here; their animation comes from
		// OnReceivedFeather.
		if (sleeping)
		{
			AnimsReset();
			AnimWakeUp();
			M3_Helpers.SetParticlesActive(m_sleepingFX, false);
			StartCoroutine(EyesWink());
			sleeping = false;
		}
	}

	//OrbActionListener
	public void OnReceivedFeather(int currentIncomingFeathersCount, int consumedFeathersCount)
	{
		AnimsReset();
		AnimEatFeather();
	}

	//OrbActionListener
	public void OnWillStartMovingUp(int fieldsToMoveUp)
	{
		AnimsReset();
		AnimMoveUp();
	}

	//OrbActionListener
	public void OnWillFinishMovingUp()
	{
		AnimsReset();
	}

	//OrbActionListener
	public void OnBlocked(M3_Orb blockingOrb)
	{
		// The blocked effect is switched off first and switched on again at the end of
		// AnimMoveUpBlocked.
		M3_Helpers.SetParticlesActive(m_blockedFX, false);
		AnimMoveUpBlocked();

		if (m_hitsBlockingOrb && blockingOrb != null)
		{
			// The field is captured rather than the orb, so the check when the hit fires applies
			// to whatever orb occupies that field at that moment.
			M3_Field blockingField = blockingOrb.Field;

			Action hitAction = () =>
			{
				// Checked again when the hit fires because during the delay the field or its orb
				// can turn busy or empty; in that case the hit is dropped.
				if (blockingField != null && !blockingField.Busy && blockingField.Orb != null && !blockingField.Orb.Busy)
				{
					blockingField.Hit(true);
				}
			};

			// The default of 0.35 s equals the first half of the blocked bounce, so the hit lands
			// when the body reaches its highest point.
			if (m_hitDelay > 0)
			{
				Observable.Timer(TimeSpan.FromSeconds(m_hitDelay)).Subscribe(_ => hitAction());
			}
			else
			{
				hitAction();
			}
		}
	}

	//OrbActionListener
	public void OnWillBeDestroyed()
	{
		AnimsReset();
	}

	/// <summary>
	/// Waits one frame before resetting the pose and starting the endless sleep loop.
	/// </summary>
	IEnumerator Start()
	{
		yield return null;
		AnimsReset();
		AnimSleeping();
	}

	private void AnimsReset()
	{
		sleepingAnimSequence.Kill();
		sleepingAnimSequence = null;
		wakeUpAnimSequence.Kill();
		wakeUpAnimSequence = null;
		eatFeatherAnimSequence.Kill();
		eatFeatherAnimSequence = null;
		moveUpAnimSequence.Kill();
		moveUpAnimSequence = null;
		moveUpBlockedAnimSequence.Kill();
		moveUpBlockedAnimSequence = null;

		//case when owl gets destroyed while these values are not default
		m_body.localScale = Vector3.one;
		m_body.localPosition = new Vector3(0, -40, 0);
		m_wingLeft.localRotation = Quaternion.identity;
		m_wingRight.localRotation = Quaternion.identity;
	}

	private void AnimSleeping()
	{
		sleepingAnimSequence = DOTween.Sequence();
		sleepingAnimSequence.SetEase(Ease.OutQuad);

		// One loop lasts 5 s: 2 s stretched to 0.9 by 1.1, then 2 s to 1.01 by 0.99, then 1 s back
		// to 1 by 1.
		sleepingAnimSequence
			.Append(m_body.DOScaleX(0.9f, 2f))
			.Join(m_body.DOScaleY(1.1f, 2f));
		sleepingAnimSequence
			.Append(m_body.DOScaleX(1.01f, 2f))
			.Join(m_body.DOScaleY(0.99f, 2f));
		sleepingAnimSequence
			.Append(m_body.DOScaleX(1f, 1f))
			.Join(m_body.DOScaleY(1f, 1f));

		// -1 loops forever; only AnimsReset stops it.
		sleepingAnimSequence.SetLoops(-1);
		sleepingAnimSequence.Play();

		m_sleepingFX.SetParticlesActive(true);
	}

	private void AnimWakeUp()
	{
		wakeUpAnimSequence = DOTween.Sequence();
		wakeUpAnimSequence.SetEase(Ease.OutQuad);

		// Three 0.25 s steps, 0.75 s in all: stretch with wings spread to ±25°, slight squash with
		// wings closed, then settle at scale 1.
		wakeUpAnimSequence
			.Append(m_body.DOScaleX(0.8f, 0.25f))
			.Join(m_body.DOScaleY(1.2f, 0.25f))
			.Join(m_wingLeft.DOLocalRotate(new Vector3(0, 0, -25f), 0.25f))
			.Join(m_wingRight.DOLocalRotate(new Vector3(0, 0, 25f), 0.25f));

		wakeUpAnimSequence
			.Append(m_body.DOScaleX(1.05f, 0.25f))
			.Join(m_body.DOScaleY(0.95f, 0.25f))
			.Join(m_wingLeft.DOLocalRotate(new Vector3(0, 0, 0f), 0.25f))
			.Join(m_wingRight.DOLocalRotate(new Vector3(0, 0, 0f), 0.25f));

		wakeUpAnimSequence
			.Append(m_body.DOScaleX(1f, 0.25f))
			.Join(m_body.DOScaleY(1f, 0.25f));

		wakeUpAnimSequence.Play();

		Utils.Helpers.SetActive(m_eyes, true);
	}

	private void AnimEatFeather()
	{
		eatFeatherAnimSequence = DOTween.Sequence();
		eatFeatherAnimSequence.SetEase(Ease.OutQuad);

		// Same shape as the wake-up, with a smaller stretch and the wings raised only ±10°.
		eatFeatherAnimSequence
			.Append(m_body.DOScaleX(0.9f, 0.25f))
			.Join(m_body.DOScaleY(1.1f, 0.25f))
			.Join(m_wingLeft.DOLocalRotate(new Vector3(0, 0, -10f), 0.25f))
			.Join(m_wingRight.DOLocalRotate(new Vector3(0, 0, 10f), 0.25f));

		eatFeatherAnimSequence
			.Append(m_body.DOScaleX(1.02f, 0.25f))
			.Join(m_body.DOScaleY(0.98f, 0.25f))
			.Join(m_wingLeft.DOLocalRotate(new Vector3(0, 0, 0f), 0.25f))
			.Join(m_wingRight.DOLocalRotate(new Vector3(0, 0, 0f), 0.25f));

		eatFeatherAnimSequence
			.Append(m_body.DOScaleX(1f, 0.25f))
			.Join(m_body.DOScaleY(1f, 0.25f));

		eatFeatherAnimSequence.Play();
	}

	private void AnimMoveUp()
	{
		moveUpAnimSequence = DOTween.Sequence();
		moveUpAnimSequence.SetEase(Ease.OutQuad);

		// The wings beat between ±100° and ±50° every 0.1 s and loop until AnimsReset runs, for
		// example from OnWillFinishMovingUp.
		moveUpAnimSequence
			.Append(m_wingLeft.DOLocalRotate(new Vector3(0, 0, -100f), 0.1f))
			.Join(m_wingRight.DOLocalRotate(new Vector3(0, 0, 100f), 0.1f));
		moveUpAnimSequence
			.Append(m_wingLeft.DOLocalRotate(new Vector3(0, 0, -50f), 0.1f))
			.Join(m_wingRight.DOLocalRotate(new Vector3(0, 0, 50f), 0.1f));

		moveUpAnimSequence.SetLoops(-1);
		moveUpAnimSequence.Play();
	}

	private void AnimMoveUpBlocked()
	{
		moveUpBlockedAnimSequence = DOTween.Sequence();
		moveUpBlockedAnimSequence.SetEase(Ease.OutQuad);

		// The body rises from y -40 to 0 while squashing to 1.3 by 0.7, then returns over another
		// 0.35 s.
		moveUpBlockedAnimSequence
			.Append(m_body.DOLocalMove(new Vector3(0, 0, 0), 0.35f))
			.Join(m_body.DOScaleX(1.3f, 0.35f))
			.Join(m_body.DOScaleY(0.7f, 0.35f));
		moveUpBlockedAnimSequence
			.Append(m_body.DOLocalMove(new Vector3(0, -40, 0), 0.35f))
			.Join(m_body.DOScaleX(1f, 0.35f))
			.Join(m_body.DOScaleY(1f, 0.35f));

		moveUpBlockedAnimSequence.Play();
		m_blockedFX.SetParticlesActive(true);
	}

	private IEnumerator EyesWink()
	{
		while (true)
		{
			// After a random 2 to 6 s wait, the eyes hide for 0.1 s; this repeats for as long as
			// the object runs coroutines.
			yield return new WaitForSeconds(UnityEngine.Random.Range(2f, 6f));
			Utils.Helpers.SetActive(m_eyes, false);
			yield return new WaitForSeconds(0.1f);
			Utils.Helpers.SetActive(m_eyes, true);
		}
	}
}
