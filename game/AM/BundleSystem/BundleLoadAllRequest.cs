/*
 * Wraps a Unity AssetBundleRequest that loads many assets as a bundle request, which completes
 * when Unity's operation fires completed and exposes the assets only after that.
 */
using System;
using UnityEngine;
using AM.WebRequests;

namespace AM.BundleSystem
{
	public abstract class BundleLoadAllRequest : BundleRequest
	{
		public abstract UnityEngine.Object[] Assets { get; }
	}

	public sealed class BundleLoadAllDefaultRequest : BundleLoadAllRequest
	{
		private AssetBundleRequest m_request;

		public override UnityEngine.Object[] Assets => IsDone ? m_request.allAssets : null;

		internal BundleLoadAllDefaultRequest(AssetBundleRequest request)
		{
			m_request = request;
			m_request.completed += r => Complete();
		}
	}
}
