// Stand-in for Odin Inspector's [HideIf] (Sirenix.OdinInspector): an inspector marker only; the condition names a member.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class HideIfAttribute : Attribute
	{
		public string Condition;
		public bool Animate;

		public HideIfAttribute(string condition, bool animate = true)
		{
			Condition = condition;
			Animate = animate;
		}
	}
}
