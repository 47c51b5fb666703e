/*
 * Condition that holds when the level-explore window above this object is showing the configured
 * match-3 level data; the resolved level data is cached on first use.
 */
using AM.ActionSystem;
using LandaBex;
using LazyUtils;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionConditionCurrentMatch3LevelData : ActionCondition
	{
		[BoxGroup( CONDITION_GROUP_NAME )]
		[SerializeField]
		private LazyMetaObject m_lazyMatch3LevelData;

		private M3_LevelData _level;
		private M3_LevelData Level
		{
			get
			{
				if ( _level == null )
				{
					// Resolved once and then cached; a null result is retried on every read.
					_level = m_lazyMatch3LevelData.GetMetaObject<M3_LevelData>();
				}
				return _level;
			}
		}

		protected override bool IsTrue()
		{
			if ( Level == null )
				return false;
			
			// Searches this object and its parents, so the condition must sit inside that window's
			// hierarchy to ever be true.
			var levelExplore = gameObject.GetComponentInParent<MetaWindow_LevelExplore>();
			if ( levelExplore )
			{
				return levelExplore.LevelToExplore && levelExplore.LevelToExplore.m_levelData == Level;
			}
			else
			{
				Debug.LogWarning( "ActionConditionCurrentMatch3LevelData works only on MetaWindow_LevelExplore." );
				return false;
			}
		}
	}
}
