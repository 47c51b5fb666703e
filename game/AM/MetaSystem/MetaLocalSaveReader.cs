/*
 * Finds a loadable local save by trying files in a fixed order: the override save, then the
 * current save, its backup and the copy kept for the running app version. The first archive that
 * opens and is not the legacy version goes to the callback and ends the search. If none qualifies,
 * the callback receives null. Each file needs a companion hash file. The save's bytes must match
 * that hash, except for the override save, whose check is skipped. A frame is yielded between the
 * later attempts. A used override is copied over the current save and its folder is deleted, so it
 * is applied once.
 */
using AM.SaveSystem;
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using UnityEngine;

namespace AM.MetaSystem
{
	public class MetaLocalSaveReader : MetaSaveReader
	{
		/// <summary>
		/// Any archive that reports this version is disposed and skipped at every step, and loading
		/// falls through to the next file.
		/// </summary>
		private readonly ArchiveVersion m_legacyVersion = new ArchiveVersion(0, 1, 0);

		protected override IEnumerator CreateArchive(IReferenceResolver referenceResolver, Action<LoadingArchive> callback)
		{
			LoadingArchive archive;

			// First load the override save file.
			// In this archive hash check is skipped so that all remnants of save corruption is removed via override save.
			if (File.Exists(MetaLocalSaveWriter.SaveFileOverridePath))
			{
				Debug.Log("Overwrite save file exists. Attempting to create archive.");
				archive = TryCreateArchive(
					MetaLocalSaveWriter.SaveFileOverridePath,
					MetaLocalSaveWriter.SaveFileOverrideHashPath,
					referenceResolver,
					skipHashCheck: true);
				if (archive == null && File.Exists(MetaLocalSaveWriter.SaveFileOverridePath))
				{
					Debug.LogError("Failed to create archive from override save file.");
				}
				// The callback receives the archive first. The override file and its hash then
				// replace the current save, so later launches load that copy through the normal
				// hash-checked path.
				if (archive != null && archive.Version != m_legacyVersion)
				{
					Debug.Log("Loaded override save file.");
					callback(archive);
					CopyOverrideSave();
					RemoveOverrideSave();
					yield break;
				}
				// An override that opened but has the legacy version is deleted so it is not
				// retried. A null archive leaves the override files in place.
				if (archive != null)
				{
					archive.Dispose();

					// Couldn't use override save file, remove files so it doesn't get loaded again.
					RemoveOverrideSave();
				}
			}

			// Next attempt to load the current save file.
			DevelopmentBase<Development>.Log("Attempting to load current save file.");
			archive = TryCreateArchive(
				MetaLocalSaveWriter.SaveFileCurrentPath,
				MetaLocalSaveWriter.SaveFileCurrentHashPath,
				referenceResolver,
				skipHashCheck: false);
			if (archive != null && archive.Version != m_legacyVersion)
			{
				callback(archive);
				yield break;
			}
			if (archive != null)
			{
				archive.Dispose();
			}
			// A frame passes before the next file is tried, so the attempts run on separate
			// frames.
			yield return null;

			// If that save file is corrupted, try the backup save file.
			DevelopmentBase<Development>.Log("Attempting to load backup save file.");
			archive = TryCreateArchive(
				MetaLocalSaveWriter.SaveFileCurrentBakPath,
				MetaLocalSaveWriter.SaveFileCurrentBakHashPath,
				referenceResolver,
				skipHashCheck: false);
			if (archive != null && archive.Version != m_legacyVersion)
			{
				callback(archive);
				yield break;
			}
			if (archive != null)
			{
				archive.Dispose();
			}
			yield return null;

			// If that save fails too, try the old save format.
			DevelopmentBase<Development>.Log("Attempting to load version save file.");
			archive = TryCreateArchive(
				MetaLocalSaveWriter.SaveFileVersionPath,
				MetaLocalSaveWriter.SaveFileVersionHashPath,
				referenceResolver,
				skipHashCheck: false);
			if (archive != null && archive.Version != m_legacyVersion)
			{
				callback(archive);
				yield break;
			}
			if (archive != null)
			{
				archive.Dispose();
			}

			// No suitable data to load is available.
			DevelopmentBase<Development>.LogWarning("Failed to load any save file.");
			// A null archive makes MetaSaveReader.Load report failure through its own null check.
			callback(null);
		}

		/// <summary>
		/// Returning true lets MetaSaveReader.Load report success after the archive has loaded.
		/// </summary>
		protected override bool OnComplete()
		{
			// Loaded data is completely intact from the beginning, so nothing needs to be saved.
			return true;
		}

		/// <summary>
		/// Deletes the whole meta folder, including the current, backup and version saves with
		/// their hashes. Any exception, such as a missing folder, is only logged.
		/// </summary>
		protected override void RemoveSave()
		{
			try
			{
				Directory.Delete(MetaLocalSaveWriter.SaveDir, recursive: true);
				DevelopmentBase<Development>.Log("Local save deleted.");
			}
			catch (Exception)
			{
				DevelopmentBase<Development>.Log("Local save not found - can't delete.'");
			}
		}

		/// <summary>
		/// The folder is created first because File.Copy needs the destination directory to exist.
		/// Both the save and its hash are overwritten, and any failure is logged and ignored.
		/// </summary>
		private void CopyOverrideSave()
		{
			try
			{
				var dirPath = Path.GetDirectoryName(MetaLocalSaveWriter.SaveFileCurrentPath);
				if (dirPath != null && !Directory.Exists(dirPath))
				{
					Directory.CreateDirectory(dirPath);
				}
				File.Copy(MetaLocalSaveWriter.SaveFileOverridePath, MetaLocalSaveWriter.SaveFileCurrentPath, overwrite: true);
				File.Copy(MetaLocalSaveWriter.SaveFileOverrideHashPath, MetaLocalSaveWriter.SaveFileCurrentHashPath, overwrite: true);
				Debug.Log("Current save replaced with override save.");
			}
			catch (Exception)
			{
				Debug.LogWarning("Override save deleted save not found - can't delete.'");
			}
		}

		public static void RemoveOverrideSave()
		{
			try
			{
				Directory.Delete(MetaLocalSaveWriter.OverrideSaveDir, recursive: true);
				Debug.Log("Override save deleted.");
			}
			catch (Exception)
			{
				Debug.LogWarning("Override save deleted save not found - can't delete.'");
			}
		}

		/// <summary>
		/// Returns null when the hash file is missing or empty, when the hashes differ and the
		/// check is not skipped, or when any exception is thrown. Even with skipHashCheck the hash
		/// file must exist and be non-empty.
		/// </summary>
		public static LoadingArchive TryCreateArchive(string savePath, string hashPath, IReferenceResolver referenceResolver, bool skipHashCheck = false)
		{
			try
			{
				var hash = TryLoadHash(hashPath);
				if (string.IsNullOrEmpty(hash))
				{
					Debug.Log("Hash file does not exist: " + hashPath);
					return null;
				}

				using (var fs = File.Open(savePath, FileMode.Open, FileAccess.Read))
				{
					// The hash is computed over the compressed bytes. CalculateHash restores the
					// stream position, so decompression starts from the beginning of the file.
					var hashOnFile = MetaLocalSaveWriter.CalculateHash(fs);

					// The match is exact and case-sensitive against the 64 lowercase hex
					// characters that CalculateHash produces.
					if (!skipHashCheck && hash != hashOnFile)
					{
						Debug.LogError("Hash file does not match: " +
							Environment.NewLine + "Expected: " + hash +
							Environment.NewLine + "Calculated: " + hashOnFile +
							Environment.NewLine + "Application.identifier=" + Application.identifier +
							Environment.NewLine + "SavePath=" + savePath +
							Environment.NewLine + "HashPath=" + hashPath);
						return null;
					}

					using (var gzip = new GZipStream(fs, CompressionMode.Decompress))
					{
						using (var sw = new StreamReader(gzip))
						{
							Debug.Log("Successfully created loading archive from file: " + savePath);
							return new JsonNetLoadingArchive(sw, referenceResolver);
						}
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Only the first line is returned. An empty file gives null from ReadLine, and any I/O
		/// error gives null through the catch.
		/// </summary>
		private static string TryLoadHash(string hashPath)
		{
			try
			{
				using (var fs = File.Open(hashPath, FileMode.Open, FileAccess.Read))
				{
					using (var hr = new StreamReader(fs))
					{
						return hr.ReadLine();
					}
				}
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
