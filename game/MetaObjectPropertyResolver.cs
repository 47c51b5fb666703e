/*
 * Registers a resolver with the locale system that maps keys like "Object.Property" to a value
 * read by reflection from the first meta object with exactly that name. Results are cached per
 * key. A leading "!" marks the key as mutable, which bypasses the cache and reads the value fresh
 * each time. Resolution waits until the locale system is initialized.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AM;
using AM.MetaSystem;
using UnityEngine;

public class MetaObjectPropertyResolver : MonoBehaviour
{
	private readonly Dictionary<string, object> m_cache = new Dictionary<string, object>(20);

	private IEnumerator Start()
	{
		yield return Singleton<AM.LocaleSystem.LocaleSystem>.WaitUntilInitialized();
		Singleton<AM.LocaleSystem.LocaleSystem>.Instance.AddResolver(Resolver);
	}

	public object Resolver(string key, out bool mutable)
	{
		mutable = false;
		if (string.IsNullOrEmpty(key))
		{
			return null;
		}

		int dotIndex = key.IndexOf(".", StringComparison.Ordinal);
		if (dotIndex < 0)
		{
			return null;
		}

		int startIndex = 0;
		if (key[0].Equals('!'))
		{
			startIndex = 1;
			mutable = true;
		}

		string cacheKey = key.Substring(startIndex, key.Length - startIndex);
		object value = null;
		if (!mutable && m_cache.TryGetValue(cacheKey, out value))
		{
			return value;
		}

		// The split happens at the first dot; for "!Hero.Level", startIndex is 1 and dotIndex is
		// 5, giving object "Hero" and property "Level". Any further dots stay in the property
		// name.
		string objectName = key.Substring(startIndex, dotIndex - startIndex);
		string propertyName = key.Substring(dotIndex + 1, key.Length - dotIndex - 1);

		MetaObject metaObject = Singleton<MetaManager>.Instance.FindObjects<MetaObject>()
			.Where(t => t.name.Equals(objectName, StringComparison.Ordinal))
			.FirstOrDefault();
		if (metaObject == null)
		{
			return null;
		}

		value = GetPropertyValue(metaObject, propertyName);
		if (!mutable)
		{
			// A null property value is cached too, while a missing object returns before this
			// point, so its key is retried on the next call.
			m_cache.Add(cacheKey, value);
		}
		return value;
	}

	private object GetPropertyValue(MetaObject obj, string metaProperty)
	{
		Type type = obj.GetType();
		const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.IgnoreCase;

		// Public instance properties are checked before fields of the same name, and case is
		// ignored for both.
		PropertyInfo property = type.GetProperty(metaProperty, flags);
		if (property != null)
		{
			return property.GetValue(obj, null);
		}

		FieldInfo field = type.GetField(metaProperty, flags);
		if (field != null)
		{
			return field.GetValue(obj);
		}

		return null;
	}
}
