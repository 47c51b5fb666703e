/*
 * Converts object references to string keys and back again.
 */
namespace AM.SaveSystem
{
	public interface IReferenceResolver
	{
		object KeyToReference(string key);
		string ReferenceToKey(object obj);
	}
}
