// Stand-in for Odin Inspector's [Button] (Sirenix.OdinInspector): an inspector marker only.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.Method)]
	public class ButtonAttribute : Attribute
	{
		public string Name;

		public ButtonAttribute() { }
		public ButtonAttribute(string name) { Name = name; }
	}
}
