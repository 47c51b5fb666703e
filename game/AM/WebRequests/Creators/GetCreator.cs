/*
 * Builds a bare GET request; the WebRequest calling it attaches its own download handler
 * afterwards.
 */
using UnityEngine.Networking;

namespace AM.WebRequests.Creators
{
    public class GetCreator : IWebRequestCreator
    {
        public UnityWebRequest Create(string url)
        {
            return new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET);
        }
    }
}
