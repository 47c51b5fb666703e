/*
 * Extends the level view by passing the level's number and the challenge manager's
 * animate-progress flag to every slot each time the level changes, so the slots follow progress
 * through the challenge.
 */
using AM.MetaSystem;
using MetaModel;
using UnityEngine;

public class MetaDailyChallengeMatch3LevelView : MetaMatch3LevelView
{
	[SerializeField] private MetaDailyChallengeLevelSlot[] m_levelSlots;

	protected override void OnChanged()
	{
		base.OnChanged();
		var metaMatch3Level = GetObject();
		if (metaMatch3Level == null)
		{
			return;
		}

		var animateProgress = MetaDailyChallengeManager.Instance.Object.AnimateProgress;

		foreach (var slot in m_levelSlots)
		{
			slot.SetState(metaMatch3Level.m_number, animateProgress);
		}
	}
}
