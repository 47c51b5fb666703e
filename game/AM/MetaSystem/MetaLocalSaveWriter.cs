/*
 * Writes the save as gzip-compressed JSON to current.save in the meta folder under the platform's
 * hidden persistent data path. Once the archive is written and closed, OnComplete stores an
 * HMAC-SHA256 hex digest of the compressed bytes in a matching .hash file. It then copies the save
 * and hash to the backup and per-app-version files. MetaLocalSaveReader reads these same paths as
 * its fallbacks.
 */
using AM.Android;
using AM.SaveSystem;
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace AM.MetaSystem
{
	public class MetaLocalSaveWriter : MetaSaveWriter
	{
		private const string SaveFolder = "/meta";
		private const string OverrideSaveFolder = "/meta_override";

		private const string SaveExtension = ".save";
		private const string HashExtension = ".hash";

		private const string SaveOverridePath = "/override.save";
		private const string SaveCurrentPath = "/current.save";
		private const string SaveCurrentBakPath = "/current_bak.save";

		public static string SaveDir => Platform.HiddenPersistentDataPath + SaveFolder;
		public static string OverrideSaveDir => Platform.HiddenPersistentDataPath + OverrideSaveFolder;

		public static string SaveFileOverridePath => OverrideSaveDir + SaveOverridePath;
		public static string SaveFileCurrentPath => SaveDir + SaveCurrentPath;
		public static string SaveFileCurrentBakPath => SaveDir + SaveCurrentBakPath;
		/// <summary>
		/// The version save's name includes the running Application.version, giving "v" + version +
		/// ".save". Its hash path appends ".hash", as the other hash paths do.
		/// </summary>
		public static string SaveFileVersionPath => SaveDir + "/v" + Application.version + SaveExtension;

		public static string SaveFileOverrideHashPath => SaveFileOverridePath + HashExtension;
		public static string SaveFileCurrentHashPath => SaveFileCurrentPath + HashExtension;
		public static string SaveFileCurrentBakHashPath => SaveFileCurrentBakPath + HashExtension;
		public static string SaveFileVersionHashPath => SaveFileVersionPath + HashExtension;

		protected override SavingArchive CreateArchive(ArchiveVersion archiveVersion, IReferenceResolver referenceResolver)
		{
			try
			{
				if (!Directory.Exists(SaveDir))
				{
					Directory.CreateDirectory(SaveDir);
				}
				// FileMode.Create truncates any existing current.save. The archive owns the
				// writer, gzip and file chain. MetaSaveWriter.Save disposes it, which flushes the
				// compressed data before OnComplete reads the file back.
				return new JsonNetSavingArchive(new StreamWriter(new GZipStream(File.Open(SaveFileCurrentPath, FileMode.Create, FileAccess.ReadWrite), CompressionMode.Compress)), archiveVersion, referenceResolver);
			}
			catch (Exception ex)
			{
				Debug.LogError("Failed to CreateArchive!", this);
				Debug.LogException(ex);
				return null;
			}
		}

		/// <summary>
		/// The hash is written before the copies, so the backup and version files always get a hash
		/// that matches them. Any failure returns false, although current.save has already been
		/// overwritten.
		/// </summary>
		protected override bool OnComplete()
		{
			try
			{
				using (var fs = File.Open(SaveFileCurrentPath, FileMode.Open, FileAccess.Read))
				{
					using (var hf = File.Open(SaveFileCurrentHashPath, FileMode.Create, FileAccess.ReadWrite))
					{
						using (var hw = new StreamWriter(hf))
						{
							var hash = CalculateHash(fs);
							hw.Write(hash);
						}
					}
				}

				File.Copy(SaveFileCurrentPath, SaveFileCurrentBakPath, overwrite: true);
				File.Copy(SaveFileCurrentHashPath, SaveFileCurrentBakHashPath, overwrite: true);

				File.Copy(SaveFileCurrentPath, SaveFileVersionPath, overwrite: true);
				File.Copy(SaveFileCurrentHashPath, SaveFileVersionHashPath, overwrite: true);

				return true;
			}
			catch (Exception ex)
			{
				Debug.LogError("Failed to make backup files!", this);
				Debug.LogException(ex);
				return false;
			}
		}

		/// <summary>
		/// Hashes the stream from its current position to the end. The position is restored in the
		/// finally block even when hashing fails, and any failure returns null. The key is the
		/// ASCII bytes of Application.identifier in reverse order. The 32-byte digest becomes 64
		/// lowercase hex characters with the dashes removed.
		/// </summary>
		internal static string CalculateHash(Stream stream)
		{
			var position = stream.Position;
			try
			{
				var key = new ASCIIEncoding().GetBytes(Application.identifier);
				Array.Reverse(key);

				using (var hmac = new HMACSHA256(key))
				{
					return BitConverter.ToString(hmac.ComputeHash(stream)).Replace("-", "").ToLower();
				}
			}
			catch (Exception)
			{
				return null;
			}
			finally
			{
				stream.Position = position;
			}
		}
	}
}
