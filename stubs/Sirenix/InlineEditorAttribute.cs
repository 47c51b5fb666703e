// Stand-in for Odin Inspector's [InlineEditor] (Sirenix.OdinInspector): an inspector marker only.
using System;

namespace Sirenix.OdinInspector
{
	[AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
	public class InlineEditorAttribute : Attribute
	{
		public InlineEditorObjectFieldModes ObjectFieldMode;

		public InlineEditorAttribute(InlineEditorObjectFieldModes objectFieldMode)
		{
			ObjectFieldMode = objectFieldMode;
		}
	}
}
