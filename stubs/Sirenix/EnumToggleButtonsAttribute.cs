// Stand-in for Odin Inspector's [EnumToggleButtons] (Sirenix.OdinInspector): an inspector marker only.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class EnumToggleButtonsAttribute : Attribute
	{
	}
}
