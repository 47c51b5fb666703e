// Stand-in for Odin Inspector's [ShowIf] (Sirenix.OdinInspector): an inspector marker only; the condition names a member.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class ShowIfAttribute : Attribute
	{
		public string Condition;
		public bool Animate;

		public ShowIfAttribute(string condition, bool animate = true)
		{
			Condition = condition;
			Animate = animate;
		}
	}
}
