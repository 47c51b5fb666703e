// Stand-in for Odin Inspector's InlineEditorObjectFieldModes (Sirenix.OdinInspector): how [InlineEditor] draws the object field.
namespace Sirenix.OdinInspector
{
	public enum InlineEditorObjectFieldModes
	{
		Boxed,
		Foldout,
		Hidden,
		CompletelyHidden
	}
}
