/*
 * Wraps a single-asset Unity AssetBundleRequest, completing the bundle request on Unity's
 * completed event and returning the asset only once done, otherwise null.
 */
using UnityEngine;
using AM.WebRequests;

namespace AM.BundleSystem
{
	public abstract class BundleLoadRequest : BundleRequest
	{
		public abstract UnityEngine.Object Asset { get; }
	}
	
	public sealed class BundleLoadDefaultRequest : BundleLoadRequest
	{
		private AssetBundleRequest m_request;

		public override UnityEngine.Object Asset => IsDone ? m_request.asset : null;

		internal BundleLoadDefaultRequest(AssetBundleRequest request)
		{
			m_request = request;
			m_request.completed += r => Complete();
		}
	}
}
