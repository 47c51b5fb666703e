/*
 * Extension that reads a typed value under a key of a JSON property, using a default when the key
 * is absent.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

[System.Obsolete()]
static class SaveReaderUtils
{
	public static T GetValue<T>(this JProperty prop, string key, T defaultValue)
	{
		try
		{
			return prop.Value[key] != null ? prop.Value.Value<T>(key) : defaultValue;
		}
		catch (System.Exception e)
		{
			// Conversion errors are logged and not rethrown, so the caller still gets the default.
			Debug.LogErrorFormat("ConvertSparkSaveToUnitySave, GetValue(name: {0}, key: {1}): {2}", prop.Name, key, e.ToString());
			return defaultValue;
		}
	}
}
