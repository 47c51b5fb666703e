// Stand-in for Spine's Unity runtime (namespace Spine.Unity): SkeletonAnimation, the component holding a skeleton and its
// AnimationState, which it advances by Time.deltaTime in its Update while enabled and active; and the [SpineAnimation]
// inspector marker.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonAnimation : MonoBehaviour
	{
		[NonSerialized] Skeleton m_skeleton;
		[NonSerialized] Spine.AnimationState m_state;

		// Made when first asked for, so that callers in Awake or Start find them whatever the order of components.
		void Initialize()
		{
			if (m_skeleton != null) return;
			var data = new SkeletonData();
			m_skeleton = new Skeleton(data);
			m_state = new Spine.AnimationState(data);
		}

		public Spine.AnimationState state { get { Initialize(); return m_state; } }
		public Spine.AnimationState AnimationState { get { return state; } }
		public Skeleton Skeleton { get { Initialize(); return m_skeleton; } }

		void Update()
		{
			if (m_state != null) m_state.Update(Time.deltaTime);
		}
	}

	/// <summary>Inspector marker: the string field names an animation of the skeleton.</summary>
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
	public class SpineAnimationAttribute : PropertyAttribute
	{
		public string startsWith;
		public string dataField;
		public bool includeNone;
		public bool fallbackToTextField;

		public SpineAnimationAttribute(string startsWith = "", string dataField = "", bool includeNone = true, bool fallbackToTextField = false)
		{
			this.startsWith = startsWith;
			this.dataField = dataField;
			this.includeNone = includeNone;
			this.fallbackToTextField = fallbackToTextField;
		}
	}
}
