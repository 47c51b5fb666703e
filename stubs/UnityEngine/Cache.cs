// Stand-in for Unity's Cache (a store of downloaded asset bundle versions): the folder where Caching keeps them, with
// its space used and free read from the disk.
using System;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public struct Cache : IEquatable<Cache>
	{
		readonly string m_path;
		internal Cache(string path) { m_path = path; }

		public string path { get { return m_path; } }
		public int index { get { return m_path == null ? -1 : 0; } }
		public bool valid { get { return m_path != null; } }
		public bool ready { get { return valid; } }
		/// <summary>
		/// Fixed at false in this stub, while Unity reports true for a cache added read-only
		/// through Caching.AddCache.
		/// </summary>
		public bool readOnly { get { return false; } }
		public int expirationDelay { get; set; }
		public long maximumAvailableStorageSpace { get; set; }
		public long spaceOccupied
		{
			get { return m_path != null && Directory.Exists(m_path) ? Directory.GetFiles(m_path, "*", SearchOption.AllDirectories).Sum(f => new FileInfo(f).Length) : 0L; }
		}
		public long spaceFree
		{
			get
			{
				try { return m_path != null ? new DriveInfo(Path.GetPathRoot(Path.GetFullPath(m_path))).AvailableFreeSpace : 0L; }
				catch (Exception) { return 0L; }
			}
		}
		public bool ClearCache() { if (m_path != null && Directory.Exists(m_path)) Directory.Delete(m_path, true); return true; }
		public bool ClearCache(int expiration) { return Caching.ClearCache(expiration); }

		public static bool operator ==(Cache lhs, Cache rhs) { return lhs.Equals(rhs); }
		public static bool operator !=(Cache lhs, Cache rhs) { return !lhs.Equals(rhs); }
		public bool Equals(Cache other) { return m_path == other.m_path; }
		public override bool Equals(object other) { return other is Cache c && Equals(c); }
		public override int GetHashCode() { return m_path?.GetHashCode() ?? 0; }
	}
}
