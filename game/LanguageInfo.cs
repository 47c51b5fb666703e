/*
 * Asset holding language key/value entries as a serialized list and rebuilding a string dictionary
 * from it on every serialization callback.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu]
public class LanguageInfo : ScriptableObject, ISerializationCallbackReceiver
{
	public List<LanguageSet> infos;
	public Dictionary<string, string> dic;

	public void OnBeforeSerialize()
	{
		dic = new Dictionary<string, string>();
		foreach(LanguageSet set in infos)
		{
			// Dictionary.Add throws on a repeated key, so every key in infos must be unique.
			dic.Add(set.key, set.value);
		}
	}

	public void OnAfterDeserialize()
	{
		dic = new Dictionary<string, string>();
		foreach(LanguageSet set in infos)
		{
			dic.Add(set.key, set.value);
		}
	}
}
