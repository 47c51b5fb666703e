/*
 * Condition that becomes true once an assigned match-3 level is finished. If the level is already
 * finished at initialization the result is set at once. Otherwise a dependency on the level's
 * Finished property is registered and removed at the first notification that finds it finished.
 */
using AM.MetaSystem;
using AM.SaveSystem;
using JetBrains.Annotations;
using UniRx;
using UnityEngine;

public class MetaConditionLevel : MetaModel.MetaCondition
{
	[SerializeField] private MetaMatch3Level m_level;

	public bool IsLevelFinished => m_level != null && m_level.Finished;

	public string LevelNumber => m_level != null ? m_level.Number.ToString() : string.Empty;

	protected override void OnInitialize()
	{
		if (m_level == null)
		{
			Debug.LogWarning($"No level assigned, condition {name} will always be false.", this);
			IsTrue.Value = false;
			return;
		}

		if (IsLevelFinished)
		{
			IsTrue ??= new ReactiveProperty<bool>();
			IsTrue.Value = true;
		}
		else
		{
			MetaDispatcher.AddObjectPropertyDependency(m_level, MetaProperties.Finished, OnStateChanged);
		}
	}

	private void OnStateChanged()
	{
		IsTrue ??= new ReactiveProperty<bool>();
		if (IsLevelFinished)
		{
			IsTrue.Value = true;
			// Removing the listener means that once true, the condition stays true.
			MetaDispatcher.RemObjectPropertyDependency(m_level, MetaProperties.Finished, OnStateChanged);
		}
	}
}
