/*
 * Bootstrap step that checks the device against minimum requirements: system memory in megabytes,
 * the maximum texture size, and support for two crunched ETC texture formats when the check is
 * enabled. Each failed check only logs an error, so startup continues on devices that fall short.
 * For example, a device with 768 memory against the default 1000 logs one error and goes on.
 */
using System.Collections;
using System.Collections.Generic;
using AM;
using UnityEngine;

public class RequirementsBootstrap : BootstrapElement
{
	[SerializeField] private int m_requiredMemory = 1000;
	[SerializeField] private int m_requiredTextureSize = 1024;
	
	[SerializeField] private bool m_checkTextureSupport = true;
	
	protected override void Initialize()
	{
	}

	protected override IEnumerator Invoke()
	{
		int memSize = SystemInfo.systemMemorySize;
		if (memSize < m_requiredMemory)
		{
			Development.LogError($"SystemMemorySize: {memSize}, required: {m_requiredMemory}");
		}

		int texSize = SystemInfo.maxTextureSize;
		if (texSize < m_requiredTextureSize)
		{
			Development.LogError($"MaxTextureSize: {texSize}, required: {m_requiredTextureSize}");
		}

		if (m_checkTextureSupport)
		{
			// Only these two formats are checked; any format missing from the list is never
			// tested.
			List<TextureFormat> requiredTextureFormats = new List<TextureFormat>(3)
			{
				TextureFormat.ETC2_RGBA8Crunched,
				TextureFormat.ETC_RGB4Crunched,
			};

			foreach (var format in requiredTextureFormats)
			{
				if (!SystemInfo.SupportsTextureFormat(format))
				{
					Debug.LogError($"Unsupported texture format: {format}");
				}
			}
		}
		
		// Completes right away because all the checks run synchronously.
		yield break;
	}
}
