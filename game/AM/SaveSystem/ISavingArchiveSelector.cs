/*
 * Disposable source of the root saving archive and archives chosen by keys.
 */
using System;
using System.Collections.Generic;

namespace AM.SaveSystem
{
	public interface ISavingArchiveSelector : System.IDisposable
	{
		SavingArchive GetRootSavingArchive();
		SavingArchive GetSavingArchiveForKeys(IReadOnlyCollection<string> keys);
	}
}
