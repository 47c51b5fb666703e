// Stand-in for PlayFab's game server behind PlayFabClientAPI: players kept in memory, each found by the ids it signed in
// with, each with its own user data (key -> value, with a version that grows with every write). Not part of the SDK:
// tests may Reset it.
using System;
using System.Collections.Generic;
using System.Linq;
using PlayFab.ClientModels;

namespace PlayFab
{
	public static class PlayFabServer
	{
		internal class Player
		{
			public string PlayFabId;
			public uint DataVersion;
			public readonly Dictionary<string, UserDataRecord> Data = new Dictionary<string, UserDataRecord>();

			public GetUserDataResult Read(List<string> keys)
			{
				var data = new Dictionary<string, UserDataRecord>();
				foreach (var pair in Data)
					if (keys == null || keys.Contains(pair.Key))
						data[pair.Key] = new UserDataRecord { Value = pair.Value.Value, LastUpdated = pair.Value.LastUpdated };
				return new GetUserDataResult { Data = data, DataVersion = DataVersion };
			}

			public UpdateUserDataResult Write(Dictionary<string, string> values, List<string> keysToRemove)
			{
				var now = DateTime.UtcNow;
				if (values != null)
					foreach (var pair in values)
					{
						if (pair.Value == null) Data.Remove(pair.Key);
						else Data[pair.Key] = new UserDataRecord { Value = pair.Value, LastUpdated = now };
					}
				if (keysToRemove != null)
					foreach (var key in keysToRemove) Data.Remove(key);
				return new UpdateUserDataResult { DataVersion = ++DataVersion };
			}
		}

		static readonly Dictionary<string, Player> s_byLogin = new Dictionary<string, Player>();
		static readonly Dictionary<string, Player> s_byId = new Dictionary<string, Player>();
		static readonly Random s_random = new Random();

		internal static Player Find(string playFabId)
		{
			return playFabId != null && s_byId.TryGetValue(playFabId, out var player) ? player : null;
		}

		internal static Player SignIn(string login, bool create, out bool created)
		{
			created = false;
			if (s_byLogin.TryGetValue(login, out var player)) return player;
			if (!create) return null;
			string id;
			do id = s_random.Next(0x10000000, int.MaxValue).ToString("X8") + s_random.Next(0x1000, 0xFFFF).ToString("X4"); while (s_byId.ContainsKey(id));
			player = new Player { PlayFabId = id };
			s_byLogin[login] = player;
			s_byId[id] = player;
			created = true;
			return player;
		}

		internal static bool Unlink(string login, string playFabId)
		{
			if (!s_byLogin.TryGetValue(login, out var player) || player.PlayFabId != playFabId) return false;
			return s_byLogin.Remove(login);
		}

		/// <summary>The user data stored for a player (a copy), or null for an unknown player.</summary>
		public static Dictionary<string, string> GetUserData(string playFabId)
		{
			return Find(playFabId)?.Data.ToDictionary(p => p.Key, p => p.Value.Value);
		}

		/// <summary>Forgets every player and signs the client out.</summary>
		public static void Reset()
		{
			s_byLogin.Clear();
			s_byId.Clear();
			PlayFabClientAPI.SignOut();
		}
	}
}
