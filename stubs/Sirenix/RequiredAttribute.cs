// Stand-in for Odin Inspector's [Required] (Sirenix.OdinInspector): an inspector validation marker only.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class RequiredAttribute : Attribute
	{
	}
}
