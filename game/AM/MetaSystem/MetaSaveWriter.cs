/*
 * Component base that saves a root object into an archive created by a subclass, then runs that
 * subclass's completion step.
 */
using AM.SaveSystem;
using UnityEngine;

namespace AM.MetaSystem
{
	[DisallowMultipleComponent]
	public abstract class MetaSaveWriter : MonoBehaviour
	{
		/// <summary>
		/// The force flag from the latest Save call, which subclasses can read.
		/// </summary>
		protected bool IsForced { get; private set; }

		internal bool Save(ArchiveVersion archiveVersion, IReferenceResolver referenceResolver, ISavable root, bool forced)
		{
			IsForced = forced;

			// The archive is disposed before OnComplete runs, so file-based writers have their
			// data flushed to disk before completing.
			using (var archive = CreateArchive(archiveVersion, referenceResolver))
			{
				if (archive == null)
				{
					return false;
				}

				if (archiveVersion != archive.Version)
				{
					return false;
				}

				if (referenceResolver != archive.ReferenceResolver)
				{
					return false;
				}

				if (!archive.Save(root))
				{
					return false;
				}
			}

			if (!OnComplete())
			{
				return false;
			}

			return true;
		}

		protected abstract SavingArchive CreateArchive(ArchiveVersion archiveVersion, IReferenceResolver referenceResolver);
		protected abstract bool OnComplete();
	}
}
