// Stand-in for Odin Inspector's [DontApplyToListElements] (Sirenix.OdinInspector): put on an attribute class so that
// the inspector applies it to a list as a whole and not to each element; a marker only.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
	public class DontApplyToListElementsAttribute : Attribute
	{
	}
}
