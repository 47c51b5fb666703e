/*
 * A three-byte major.minor.patch version that saves as three named fields and orders
 * lexicographically. Equality, hashing and all six comparison operators go through the same three
 * bytes, so they always agree.
 */
using System;

namespace AM.SaveSystem
{
    // Version of save data archive.
    public struct ArchiveVersion : ISavable, IComparable<ArchiveVersion>, IEquatable<ArchiveVersion>
    {
        private byte m_major;
        private byte m_minor;
        private byte m_patch;

        #region Properties
        public byte Major => m_major;
        public byte Minor => m_minor;
        public byte Patch => m_patch;
        #endregion

        public ArchiveVersion(byte major, byte minor, byte patch)
        {
            m_major = major;
            m_minor = minor;
            m_patch = patch;
        }

        public override string ToString() => $"{Major}.{Minor}.{Patch}";

        #region ISavable
        /// <summary>
        /// Explicit interface member, reachable only through ISavable; each byte is passed by ref
        /// under its own key, and the method always returns true.
        /// </summary>
        bool ISavable.Serialize(IArchive archive)
        {
            archive.Serialize("major", ref m_major);
            archive.Serialize("minor", ref m_minor);
            archive.Serialize("patch", ref m_patch);
            return true;
        }
        #endregion

        #region IComparable
        /// <summary>
        /// Major decides first, then minor, then patch: 1.2.9 &lt; 1.3.0 because 2 &lt; 3 at minor
        /// settles it before patch is looked at.
        /// </summary>
        public int CompareTo(ArchiveVersion other)
        {
            int ret = Major.CompareTo(other.Major);
            if (ret != 0)
                return ret;
            ret = Minor.CompareTo(other.Minor);
            if (ret !=0)
                return ret;
            return Patch.CompareTo(other.Patch);
        }
        #endregion

        #region IEquatable
        public override bool Equals(object other)
        {
            if (!(other is ArchiveVersion))
                return false;
            return Equals((ArchiveVersion)other);
        }

        /// <summary>
        /// Two versions are equal only when all three bytes match, since CompareTo returns 0 only
        /// then.
        /// </summary>
        public bool Equals(ArchiveVersion other) => CompareTo(other) == 0;
        #endregion

        /// <summary>
        /// Mixes the same three bytes that equality compares, so equal versions hash alike.
        /// </summary>
        public override int GetHashCode() => ((unchecked(-2128823829 * 16775849) ^ Major) * 16775849 ^ Minor) * 16775849 ^ Patch;

        #region Operators
        public static bool operator ==(ArchiveVersion a, ArchiveVersion b) => a.CompareTo(b) == 0;

        public static bool operator !=(ArchiveVersion a, ArchiveVersion b) => a.CompareTo(b) != 0;

        public static bool operator <(ArchiveVersion a, ArchiveVersion b) => a.CompareTo(b) < 0;

        public static bool operator >(ArchiveVersion a, ArchiveVersion b) => a.CompareTo(b) > 0;

        public static bool operator <=(ArchiveVersion a, ArchiveVersion b) => a.CompareTo(b) <= 0;

        public static bool operator >=(ArchiveVersion a, ArchiveVersion b) => a.CompareTo(b) >= 0;
        #endregion
    }
}
