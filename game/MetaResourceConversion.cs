/*
 * Maps a resource's current count to an equivalent product, using count thresholds paired by index
 * with products. Also adds extensions that fetch a resource's controller from MetaControllers. The
 * lookup uses the first conversion found for the resource and returns null when the manager isn't
 * initialized or no usable conversion exists.
 */
using System;
using System.Linq;
using AM;
using AM.MetaSystem;
using AM.Workbook;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using UnityEngine;

[WorkbookLoad("ResourceConversion")]
[WorkbookAssetPath("Res")]
public class MetaResourceConversion : MetaObject
{
	[SerializeField] private MetaModel.MetaResource m_resource;
	[SerializeField] private System.Collections.Generic.List<int> m_ranges;
	[SerializeField, ValidateInput("@m_products.Count == m_ranges.Count")]
	private System.Collections.Generic.List<MetaModel.MetaProduct> m_products;

	[CanBeNull]
	public static MetaModel.MetaProduct GetEquivalentTo(MetaModel.MetaResource resource)
	{
		if (resource == null || !Singleton<MetaManager>.Initialized)
		{
			return null;
		}

		var conversion = Singleton<MetaManager>.Instance.FindObjects<MetaResourceConversion>()
			.FirstOrDefault(rc => rc.m_resource == resource);

		if (conversion == null || conversion.m_ranges.IsNullOrEmpty() || conversion.m_products.IsNullOrEmpty())
		{
			return null;
		}

		var resourceCount = resource.Count;
		int matchRangeIndex = -1;
		// Thresholds are read as ascending lower bounds. With ranges [0, 100, 500] and a count of
		// 250, index 1 is matched and the loop stops at 500. A count below the first range returns
		// null.
		for (int i = 0; i < conversion.m_ranges.Count; i++)
		{
			if (conversion.m_ranges[i] > resourceCount)
			{
				break;
			}

			matchRangeIndex = i;
		}

		return matchRangeIndex != -1 ? conversion.m_products[matchRangeIndex] : null;
	}

	[CanBeNull]
	public static MetaModel.MetaProduct GetEquivalentTo(ResourceController resourceController)
	{
		return GetEquivalentTo(resourceController.GetObject());
	}
}

public static class MetaResourceExtension
{
	public static ResourceController GetController(this MetaModel.MetaResource resource)
	{
		if (Singleton<MetaControllers>.Initialized)
		{
			return Singleton<MetaControllers>.Instance.Get(resource.Type);
		}

		// Throws rather than returning null when controllers are not initialized.
		throw new NullReferenceException("MetaControllers not initialized");
	}

	public static T GetController<T>(this MetaModel.MetaResource resource) where T : ResourceController
	{
		if (Singleton<MetaControllers>.Initialized)
		{
			return Singleton<MetaControllers>.Instance.Get<T>(resource.Type);
		}

		throw new NullReferenceException("MetaControllers not initialized");
	}
}
