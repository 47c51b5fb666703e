/*
 * Coroutine that gets an archive from a subclass, checks it, loads the root into it, disposes it,
 * then runs the subclass's OnComplete. The callback receives true only when every step succeeds.
 */
using AM.SaveSystem;
using System;
using System.Collections;
using UnityEngine;

namespace AM.MetaSystem
{
	public abstract class MetaSaveReader : MonoBehaviour
	{
		internal IEnumerator Load(ArchiveVersion currentVersion, IReferenceResolver referenceResolver, ISavable root, Action<bool> callback)
		{
			LoadingArchive archive = null;
			// The nested coroutine runs to completion before this one continues. The archive stays
			// null if the callback is never invoked.
			yield return CreateArchive(referenceResolver, (LoadingArchive a) => archive = a);
			// A using block accepts a null archive, so the null reaches CheckArchive without an
			// exception.
			using (archive)
			{
				if (!CheckArchive(currentVersion, referenceResolver, archive))
				{
					callback(false);
					yield break;
				}

				if (!archive.Load(root))
				{
					callback(false);
					yield break;
				}
			}

			if (!OnComplete())
			{
				callback(false);
				yield break;
			}

			callback(true);
		}

		internal void Remove()
		{
			RemoveSave();
		}

		private static bool CheckArchive(ArchiveVersion currentVersion, IReferenceResolver referenceResolver, Archive archive)
		{
			if (archive == null)
			{
				return false;
			}

			// Saves written by a newer version are rejected. Older or equal versions are accepted.
			if (currentVersion < archive.Version)
			{
				return false;
			}

			if (referenceResolver != archive.ReferenceResolver)
			{
				return false;
			}

			return true;
		}

		protected abstract IEnumerator CreateArchive(IReferenceResolver referenceResolver, Action<LoadingArchive> callback);
		protected abstract bool OnComplete();
		protected abstract void RemoveSave();
	}
}
