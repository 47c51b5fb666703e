// Stand-in for Odin Inspector's [DisableIf] (Sirenix.OdinInspector): an inspector marker only; the condition names a member.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = true, Inherited = true)]
	public class DisableIfAttribute : Attribute
	{
		public string Condition;

		public DisableIfAttribute(string condition)
		{
			Condition = condition;
		}
	}
}
