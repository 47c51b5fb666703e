// Stand-in for Odin Inspector's [ShowInInspector] (Sirenix.OdinInspector): an inspector marker only (it does not make a member serialized).
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class ShowInInspectorAttribute : Attribute
	{
	}
}
