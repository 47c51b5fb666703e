/*
 * Declares combinable bundle error bits, where the aliases reuse the same bits
 * (OutOfSpace|ServerError is 5), plus the callbacks the bundle manager raises around each bundle
 * request.
 */
namespace AM.BundleSystem
{
	[System.Flags]
	public enum BundleErrorFlags
	{
		None			= 0,
		OutOfSpace		= 1 << 0,
		NoConnection	= 1 << 1,
		ServerError		= 1 << 2,
		ErrorFlag_RestoreSkipped	= 1 << 3,

		Unspecified		= 1 << 30,

		ConnectionError	= NoConnection,
		OutOfSpaceError	= OutOfSpace,
		DownloadError	= ServerError,
		Hash128Error	= Unspecified,
		ErrorFlag_ConnectionError		= NoConnection,
		ErrorFlag_OutOfSpace			= OutOfSpace,
		ErrorFlag_BundleDownloadError	= ServerError
	}
	
	public interface IBundleManagerCallbacks
	{
		void WillRequest(LazyBundle lazyBundle);
		void FailedRequest(LazyBundle lazyBundle);
		void DidRequest(LazyBundle lazyBundle);
	}
}
