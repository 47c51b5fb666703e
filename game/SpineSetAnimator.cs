/*
 * Plays a three-stage Spine sequence on track 0: each start animation in order, then randomly
 * chosen middle animations until a timer expires, then each end animation. Play can be triggered
 * from the inspector button, or automatically in Start when m_autoStart is set.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Sirenix.OdinInspector;
using Spine;
using Spine.Unity;
using UnityEngine;

public class SpineSetAnimator : MonoBehaviour
{
	[Header("Configuration")]
	[SerializeField]
	private bool m_autoStart;

	[Header("Animations")]
	[SerializeField]
	[SpineAnimation]
	private List<string> m_animationStart;

	[SerializeField]
	[SpineAnimation]
	private List<string> m_animationMiddleLooped;

	[SerializeField]
	[SpineAnimation]
	private List<string> m_animationEnd;

	[SerializeField]
	private float m_middleLoopDuration = 5.0f;

	private SkeletonAnimation m_skeletonAnimation;

	[Button]
	public void Play()
	{
		StartCoroutine(AnimationSequenceCoroutine());
	}

	private void Start()
	{
		m_skeletonAnimation = GetComponent<SkeletonAnimation>();
		if (m_autoStart)
		{
			Play();
		}
	}

	private IEnumerator AnimationSequenceCoroutine()
	{
		TrackEntry trackEntry = null;

		foreach (string animationName in m_animationStart)
		{
			if (!string.IsNullOrEmpty(animationName))
			{
				// The first animation replaces whatever is on the track, and later ones are queued
				// behind the current entry with no delay.
				if (trackEntry != null)
				{
					trackEntry = m_skeletonAnimation.state.AddAnimation(0, animationName, false, 0.0f);
				}
				else
				{
					trackEntry = m_skeletonAnimation.state.SetAnimation(0, animationName, false);
				}
			}

			// Each entry must complete before the next is queued; an empty name keeps the previous
			// entry, which is already complete.
			while (trackEntry != null && !trackEntry.IsComplete)
			{
				yield return null;
			}
		}

		if (m_animationMiddleLooped.Count > 0)
		{
			bool timeOut = false;
			// When the duration is zero or less, the timer is never started and the middle stage
			// keeps looping.
			if (m_middleLoopDuration > 0.0f)
			{
				// The final argument makes the delay ignore Time.timeScale.
				DOVirtual.DelayedCall(m_middleLoopDuration, () => timeOut = true, true);
			}

			while (!timeOut)
			{
				if (trackEntry != null && !trackEntry.IsComplete)
				{
					yield return null;
				}
				else
				{
					if (trackEntry != null)
					{
						trackEntry = m_skeletonAnimation.state.AddAnimation(0, m_animationMiddleLooped[Random.Range(0, m_animationMiddleLooped.Count)], false, 0.0f);
					}
					else
					{
						trackEntry = m_skeletonAnimation.state.SetAnimation(0, m_animationMiddleLooped[Random.Range(0, m_animationMiddleLooped.Count)], false);
					}

					if (trackEntry != null)
					{
						yield return null;
					}
				}
			}
		}

		foreach (string animationName in m_animationEnd)
		{
			if (!string.IsNullOrEmpty(animationName))
			{
				if (trackEntry != null)
				{
					trackEntry = m_skeletonAnimation.state.AddAnimation(0, animationName, false, 0.0f);
				}
				else
				{
					trackEntry = m_skeletonAnimation.state.SetAnimation(0, animationName, false);
				}
			}

			while (trackEntry != null && !trackEntry.IsComplete)
			{
				yield return null;
			}
		}
	}
}
