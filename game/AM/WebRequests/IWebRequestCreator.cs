/*
 * Contract that builds a UnityWebRequest for a given URL string.
 */
using UnityEngine.Networking;

namespace AM.WebRequests
{
	public interface IWebRequestCreator
	{
		UnityWebRequest Create(string url);
	}
}
