// Stand-in for Unity Analytics' UnityEngine.Analytics.DataPrivacy (the data privacy plug-in): fetching the player's
// privacy page URL asks Unity's analytics server, a server that can't be had here, so the fetch fails, on the next frame
// of the frame loop, with the reason.
using System;

namespace UnityEngine.Analytics
{
	public static class DataPrivacy
	{
		public static void FetchPrivacyUrl(Action<string> success, Action<string> failure)
		{
			EngineLoop.Post(() => failure?.Invoke("Unity's data privacy service can't be reached"));
		}
	}
}
