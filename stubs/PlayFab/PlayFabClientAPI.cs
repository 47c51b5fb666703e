// Stand-in for the PlayFab SDK's PlayFab.PlayFabClientAPI, the client of a sign-in service and game server. Not rebuilt:
// a plain server in memory (PlayFabServer.cs). Sign-in by custom id (the game's device sign-in uses the device id as
// one) finds the player with that id, or creates one when CreateAccount is set, and returns its PlayFabId and a new
// SessionTicket; unlinking takes the id off the player; user data is read and written for the signed-in player. Like
// the SDK, a call returns at once and its callback runs later: on the next frame of the frame loop.
using System;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
	public static class PlayFabClientAPI
	{
		static string s_playFabId;
		static string s_sessionTicket;

		/// <summary>Signs the client out (the server keeps the player and its data).</summary>
		internal static void SignOut() { s_playFabId = null; s_sessionTicket = null; }

		public static void LoginWithCustomID(LoginWithCustomIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			const string api = "/Client/LoginWithCustomID";
			if (string.IsNullOrEmpty(request?.CustomId)) { Answer<LoginResult>(api, null, resultCallback, errorCallback, Error(api, PlayFabErrorCode.InvalidParams, "A custom id is required")); return; }
			var player = PlayFabServer.SignIn("custom:" + request.CustomId, request.CreateAccount == true, out bool created);
			if (player == null) { Answer<LoginResult>(api, null, resultCallback, errorCallback, Error(api, PlayFabErrorCode.AccountNotFound, "User not found")); return; }
			s_playFabId = player.PlayFabId;
			s_sessionTicket = player.PlayFabId + "-" + Guid.NewGuid().ToString("N");
			Answer(api, new LoginResult { PlayFabId = player.PlayFabId, SessionTicket = s_sessionTicket, NewlyCreated = created }, resultCallback, errorCallback, null);
		}

		/// <summary>Removes a custom id from the signed-in player: that id signs in to it no more.</summary>
		public static void UnlinkCustomID(UnlinkCustomIDRequest request, Action<UnlinkCustomIDResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			const string api = "/Client/UnlinkCustomID";
			if (s_sessionTicket == null) { Answer<UnlinkCustomIDResult>(api, null, resultCallback, errorCallback, NotSignedIn(api)); return; }
			if (!PlayFabServer.Unlink("custom:" + request?.CustomId, s_playFabId))
			{
				Answer<UnlinkCustomIDResult>(api, null, resultCallback, errorCallback, Error(api, PlayFabErrorCode.AccountNotLinked, "The custom id is not linked to this player"));
				return;
			}
			Answer(api, new UnlinkCustomIDResult(), resultCallback, errorCallback, null);
		}

		public static void GetUserData(GetUserDataRequest request, Action<GetUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			const string api = "/Client/GetUserData";
			if (s_sessionTicket == null) { Answer<GetUserDataResult>(api, null, resultCallback, errorCallback, NotSignedIn(api)); return; }
			var player = PlayFabServer.Find(request?.PlayFabId ?? s_playFabId);
			if (player == null) { Answer<GetUserDataResult>(api, null, resultCallback, errorCallback, Error(api, PlayFabErrorCode.AccountNotFound, "User not found")); return; }
			Answer(api, player.Read(request?.Keys), resultCallback, errorCallback, null);
		}

		public static void UpdateUserData(UpdateUserDataRequest request, Action<UpdateUserDataResult> resultCallback, Action<PlayFabError> errorCallback)
		{
			const string api = "/Client/UpdateUserData";
			if (s_sessionTicket == null) { Answer<UpdateUserDataResult>(api, null, resultCallback, errorCallback, NotSignedIn(api)); return; }
			if (request == null || ((request.Data == null || request.Data.Count == 0) && (request.KeysToRemove == null || request.KeysToRemove.Count == 0)))
			{
				Answer<UpdateUserDataResult>(api, null, resultCallback, errorCallback, Error(api, PlayFabErrorCode.InvalidParams, "Nothing to update"));
				return;
			}
			var result = PlayFabServer.Find(s_playFabId).Write(request.Data, request.KeysToRemove);
			Answer(api, result, resultCallback, errorCallback, null);
		}

		static PlayFabError NotSignedIn(string api) { return Error(api, PlayFabErrorCode.NotAuthenticated, "Must be logged in to call this method"); }

		static PlayFabError Error(string api, PlayFabErrorCode code, string message)
		{
			return new PlayFabError { ApiEndpoint = api, Error = code, ErrorMessage = message };
		}

		// The callback runs on the next frame: the result when there is one, else the error.
		static void Answer<T>(string api, T result, Action<T> resultCallback, Action<PlayFabError> errorCallback, PlayFabError error) where T : class
		{
			EngineLoop.Post(() =>
			{
				if (result != null) resultCallback?.Invoke(result);
				else errorCallback?.Invoke(error ?? Error(api, PlayFabErrorCode.Unknown, "Unknown error"));
			});
		}
	}
}
