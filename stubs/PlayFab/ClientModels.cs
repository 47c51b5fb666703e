// Stand-in for the PlayFab SDK's PlayFab.ClientModels: the requests and results of the client calls in
// PlayFabClientAPI.cs (sign-in by custom id, unlinking it, user data read and write).
using System;
using System.Collections.Generic;

namespace PlayFab.ClientModels
{
	public class LoginWithCustomIDRequest
	{
		public string CustomId;
		/// <summary>Creates the player when no player has this id yet; otherwise such a sign-in fails.</summary>
		public bool? CreateAccount;
	}

	public class LoginResult
	{
		public string PlayFabId;
		public string SessionTicket;
		public bool NewlyCreated;
	}

	public class UnlinkCustomIDRequest
	{
		public string CustomId;
	}

	public class UnlinkCustomIDResult
	{
	}

	public class GetUserDataRequest
	{
		/// <summary>The keys to read; null reads every key.</summary>
		public List<string> Keys;
		/// <summary>Another player to read; null reads the signed-in player.</summary>
		public string PlayFabId;
	}

	public class UserDataRecord
	{
		public string Value;
		public DateTime LastUpdated;
	}

	public class GetUserDataResult
	{
		/// <summary>The stored keys that were asked for (keys that hold nothing are left out).</summary>
		public Dictionary<string, UserDataRecord> Data;
		public uint DataVersion;
	}

	public class UpdateUserDataRequest
	{
		/// <summary>Keys to write; a key with a null value is removed.</summary>
		public Dictionary<string, string> Data;
		public List<string> KeysToRemove;
	}

	public class UpdateUserDataResult
	{
		public uint DataVersion;
	}
}
