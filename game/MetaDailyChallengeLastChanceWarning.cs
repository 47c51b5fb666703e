/*
 * Fades one set of canvas groups out and another in, once, to warn before a level of a listed path
 * type when the faked lives count is zero. Ready lets callers wait until the warning has been
 * shown. AnimateWarning starts the fades, and Ready flips only when a show fade completes.
 */
using System;
using System.Linq;
using DG.Tweening;
using UnityEngine;

public class MetaDailyChallengeLastChanceWarning : MonoBehaviour
{
	[SerializeField] private MetaLevelPathType[] m_warnForTypes;

	[SerializeField] private CanvasGroup[] m_hideGroups;
	[SerializeField] private CanvasGroup[] m_showGroups;

	[SerializeField] private MetaResourceFakeView m_fakeLivesView;
	
	[SerializeField] private float m_showTime;
	[SerializeField] private float m_showDelay;
	[SerializeField] private float m_hideTime;
	[SerializeField] private float m_hideDelay;

	private bool m_ready;
	private bool m_animTriggered;

	public void Awake()
	{
		// Show groups start invisible and non-blocking, so the warning cannot catch clicks before
		// it fades in.
		if (m_showGroups != null && m_showGroups.Length > 0)
		{
			foreach (var showGroup in m_showGroups)
			{
				showGroup.blocksRaycasts = false;
				showGroup.alpha = 0f;
			}
		}
	}

	public bool Ready
	{
		get
		{
			// Missing configuration or no lives object means no warning is needed, so Ready is
			// true.
			if (m_warnForTypes == null || m_fakeLivesView == null || m_fakeLivesView.GetObject() == null)
			{
				return true;
			}
			return !m_warnForTypes.Contains(MetaMatch3Level.CurrentLevel.Path.PathType)
			    || m_fakeLivesView.GetObject().Count != 0
			    || m_ready;
		}
	}

	public void AnimateWarning()
	{
		// Repeat calls are ignored, so the tweens start only once per instance.
		if (m_animTriggered)
			return;

		m_animTriggered = true;

		if (m_hideGroups != null && m_hideGroups.Length > 0)
		{
			foreach (var hideGroup in m_hideGroups)
			{
				hideGroup.blocksRaycasts = false;
				hideGroup.DOFade(0, m_hideTime).SetDelay(m_hideDelay);
			}
		}

		if (m_showGroups != null && m_showGroups.Length > 0)
		{
			foreach (var showGroup in m_showGroups)
			{
				showGroup.DOFade(1, m_showTime).SetDelay(m_showDelay).OnComplete(() =>
				{
					// Ready becomes true when the first show fade completes. The group check
					// guards against the group having been destroyed during the tween.
					m_ready = true;
					if (showGroup)
					{
						showGroup.blocksRaycasts = true;
					}
				});
			}
		}
	}
}
