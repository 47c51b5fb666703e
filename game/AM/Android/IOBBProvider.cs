/*
 * Contract that reports an OBB path and starts a fetch for a key.
 */
using System;
using UnityEngine.Networking;

namespace AM.Android
{
	public interface IOBBProvider
	{
		String GetOBBPath();

		void Fetch(String key);
	}
}
