/*
 * Wraps a Unity AssetBundleRequest for an asset plus its sub-assets, completing on Unity's
 * completed event; Assets stays null until then, after which it returns allAssets.
 */
using System;
using UnityEngine;
using AM.WebRequests;

namespace AM.BundleSystem
{
	public abstract class BundleLoadWithSubRequest : BundleRequest
	{
		public abstract UnityEngine.Object[] Assets { get; }
	}

	public sealed class BundleLoadWithSubDefaultRequest : BundleLoadWithSubRequest
	{
		private AssetBundleRequest m_request;

		public override UnityEngine.Object[] Assets => IsDone ? m_request.allAssets : null;

		internal BundleLoadWithSubDefaultRequest(AssetBundleRequest request)
		{
			m_request = request;
			m_request.completed += r => Complete();
		}
	}
}
