/*
 * Condition that compares the current canvas screen's runtime class name with a configured name,
 * ignoring case; an empty or whitespace name always passes.
 */
using System;
using AM.ActionSystem;
using Sirenix.OdinInspector;
using UnityEngine;

namespace AM.ActionSystem
{
	public class ActionConditionCanvasScreenCurrent : ActionCondition
	{
		[BoxGroup( CONDITION_GROUP_NAME )]
		[SerializeField]
		public string m_type;

		protected override bool IsTrue()
		{
			if ( string.IsNullOrWhiteSpace( m_type ) )
			{
				return true;
			}
			if ( !CanvasScreenManager.Instantiated )
			{
				return false;
			}
			var current = CanvasScreenManager.EarlyInstance.Current;
			if ( current == null )
			{
				return false;
			}
			// Only the short type name is compared, so same-named classes in different namespaces
			// both match.
			return current.GetType().Name.Equals( m_type, StringComparison.OrdinalIgnoreCase );
		}
	}
}
