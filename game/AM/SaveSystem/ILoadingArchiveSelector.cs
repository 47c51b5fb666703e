/*
 * Disposable source of the root loading archive and of sub-archives chosen by keys.
 */
using System;
using System.Collections.Generic;

namespace AM.SaveSystem
{
	public interface ILoadingArchiveSelector : System.IDisposable
	{
		LoadingArchive GetRootLoadingArchive();
		IReadOnlyCollection<LoadingArchive> GetSubLoadingArchivesForKeys(IReadOnlyCollection<string> keys);
	}
}
