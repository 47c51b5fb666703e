/*
 * Implemented by types that pass their own state through an archive.
 */
namespace AM.SaveSystem
{
	public interface ISavable
	{
		bool Serialize(IArchive archive);
	}
}
