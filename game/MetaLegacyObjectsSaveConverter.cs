/*
 * Looks for a gzip-compressed JSON save at up to four paths in a fixed order (override, current,
 * current backup, version). From the first one that parses, it copies counts of a few legacy
 * power-up entries under its "data" object into MetaPreferences.LegacyObjectsRuntime.
 * TryOpenArchive turns each path into a parsed token or null, CreateArchive walks the paths and
 * waits a frame before each of the last two attempts, and CatchLegacyObjects filters and stores
 * the entries. Only when no path yields a token is callback invoked, with null, and RemoveSave
 * deletes nothing.
 */
using AM.BundleSystem;
using AM.MetaSystem;
using AM.SaveSystem;
using AM;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.IO;
using System.Linq;
using UnityEngine;
using static AM.MetaSystem.MetaLocalSaveWriter;
using MetaModel;

/// <summary>
/// Get legacy objects counts from `Tools Legacy` save.
/// </summary>
public class MetaLegacyObjectsSaveConverter : MetaSaveReader
{
	private const string DataKey = "data";

	/// <summary>
	/// Only properties with exactly these names directly under "data" are read; all other
	/// properties are ignored.
	/// </summary>
	private static readonly string[] HandledLegacyToolsKeys =
	{
		"PU_DestroyColumn",
		"PU_DestroyRow",
		"PU_Shuffle",
	};

	private const string LogFormat = "[LegacyToolsSaveConverter] {0}";

	protected override IEnumerator CreateArchive(IReferenceResolver referenceResolver, Action<LoadingArchive> callback)
	{
		JToken save;

		// The first path that returns a token wins, and the later paths are never opened.
		save = TryOpenArchive(SaveFileOverridePath);
		if (save != null)
		{
			CatchLegacyObjects(save);

			yield break;
		}

		save = TryOpenArchive(SaveFileCurrentPath);
		if (save != null)
		{
			CatchLegacyObjects(save);

			yield break;
		}

		// Yields one frame, so the remaining file reads run on later frames.
		yield return null;

		save = TryOpenArchive(SaveFileCurrentBakPath);
		if (save != null)
		{
			CatchLegacyObjects(save);

			yield break;
		}

		yield return null;

		save = TryOpenArchive(SaveFileVersionPath);
		if (save != null)
		{
			CatchLegacyObjects(save);

			yield break;
		}

		callback(null);
	}

	protected override bool OnComplete()
	{
		return true;
	}

	protected override void RemoveSave()
	{
		// Does nothing
	}

	private JToken TryOpenArchive(string savePath)
	{
		if (!File.Exists(savePath))
		{
			return null;
		}
		try
		{
			using (FileStream fileStream = File.Open(savePath, FileMode.Open, FileAccess.Read))
			{
				using (GZipStream zipStream = new GZipStream(fileStream, CompressionMode.Decompress))
				{
					using (StreamReader sr = new StreamReader(zipStream))
					{
						using (JsonTextReader jsonTextReader = new JsonTextReader(sr))
						{
							// Keeps date-like strings as plain strings instead of converting them
							// to DateTime values.
							jsonTextReader.DateParseHandling = DateParseHandling.None;

							JsonLoadSettings jsonSettings = new JsonLoadSettings
							{
								CommentHandling = CommentHandling.Ignore,
								LineInfoHandling = LineInfoHandling.Ignore
							};

							return JToken.ReadFrom(jsonTextReader, jsonSettings);
						}
					}
				}
			}
		}
		catch (Exception exception)
		{
			// Any open, decompression or parse failure is logged and treated like a missing file,
			// so CreateArchive moves on to the next path.
			Debug.LogException(exception);
		}
		return null;
	}

	private void CatchLegacyObjects(JToken save)
	{
		List<JProperty> saveProperties = ((JObject)save[DataKey]).Properties().ToList();
		MetaPreferences preferences = MetaManager.EarlyInstance.FindObjects<MetaPreferences>().FirstOrDefault();
		IEnumerable<JProperty> legacyObjectProperties = saveProperties.Where(p => HandledLegacyToolsKeys.Contains(p.Name));

		if (legacyObjectProperties.Any())
		{
			// The dictionary is replaced only when at least one handled key is present; otherwise
			// whatever it held before stays.
			preferences.LegacyObjectsRuntime = new Dictionary<string, int>(legacyObjectProperties.Count());
		}

		foreach (JProperty legacyObject in legacyObjectProperties)
		{
			bool locked = SaveReaderUtils.GetValue<bool>(legacyObject, "locked", false);
			int count = SaveReaderUtils.GetValue<int>(legacyObject, "count", 0);

			// Locked entries need a count of at least 3 to be kept: locked with 2 is dropped,
			// while locked with 3 is stored as 3. Unlocked entries are stored whenever their count
			// is 1 or more.
			if (locked && count <= 2)
			{
				continue;
			}

			if (count <= 0)
			{
				continue;
			}

			preferences.LegacyObjectsRuntime.Add(legacyObject.Name, count);
		}
	}
}
