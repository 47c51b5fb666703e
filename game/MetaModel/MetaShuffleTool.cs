/*
 * A tool subtype that adds a settable tutorial level-data reference.
 */
namespace MetaModel
{
	public class MetaShuffleTool : MetaTool
	{
		public M3_LevelData TutorialDesireSetup { get; set;}
	}
}
