/*
 * Defines the JSON save record exchanged with the backend: raw save bytes with an optional hash, a
 * base64 text form split into string chunks, and a metadata block covering progress, device,
 * purchases, player, file sizes, format version, upload time and build flags. Unity's JsonUtility
 * converts the whole record, or the metadata on its own, to and from JSON. EncodedData.Decode
 * turns the chunk form back into a DecodedData. SetUploadTime and SetUploadReason fill in metadata
 * before upload, creating the sub-objects they need but doing nothing when meta itself is absent.
 * Every class compares by field values, and most hash codes repeatedly multiply by 397 and xor in
 * the next field.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;

/// <summary>
///     Json format for save data transferred to the backend
/// </summary>
[Serializable]
public class BackendSave
{
    public const int CURRENT_VERSION = 1;

    public const int MAX_CHUNK_SIZE = 9999;

    /// <summary>
    /// Upper bound on the number of EncodedData chunks a request for the chunk keys names, since
    /// the online chunk count is not known before the metadata has been read.
    /// </summary>
    public const int MAX_CHUNK_COUNT = 100;

    /// <summary>
    /// The online keys of a save that a request names: Key is the metadata entry, Keys are the
    /// entries of the encoded data chunks.
    /// </summary>
    [Flags]
    public enum Meta
    {
        /// <summary>
        /// Distinct bits so the two can be combined: Key | Keys has the value 3 and names both the
        /// metadata entry and the chunk entries.
        /// </summary>
        Key = 1 << 0,
        Keys = 1 << 1,
    }


    public DecodedData decoded;

    public EncodedData encoded;

    /// <summary>
    /// A null meta turns SetUploadTime and SetUploadReason into no-ops and makes IsForcedOverwrite
    /// false.
    /// </summary>
    public Metadata meta;

    public override string ToString()
    {
        // Indented JSON; ToJSON gives the same content without indentation.
        return JsonUtility.ToJson(this, true);
    }
    public string ToJSON()
    {
        return JsonUtility.ToJson(this);
    }

    /// <summary>
    /// Builds a new instance from JSON; fields absent from the text keep their default values.
    /// </summary>
    public static BackendSave FromJSON(string jsonString)
    {
        return JsonUtility.FromJson<BackendSave>(jsonString);
    }

    public override bool Equals(object obj)
    {
        // Requiring the exact same runtime type means an instance of a derived class is never
        // equal to a plain BackendSave.
        if (obj is null || GetType() != obj.GetType()) return false;
        var other = (BackendSave)obj;
        return Equals(other);
    }

    protected bool Equals(BackendSave other)
    {
        if ((meta is null && other.meta is null && decoded is null && other.decoded is null) &&
            (encoded is null && other.encoded is null))
            return true;
        // A section present on one side and missing on the other makes the records unequal before
        // any content is compared.
        if (meta is null && other.meta != null || meta != null && other.meta is null) return false;
        if (decoded is null && other.decoded != null || decoded != null && other.decoded is null) return false;
        if (encoded is null && other.encoded != null || encoded != null && other.encoded is null) return false;
        // The two-argument Equals is object.Equals, which returns true for two nulls and otherwise
        // calls the section's own Equals override.
        var a = Equals(meta, other.meta);
        var a1 = Equals(encoded, other.encoded);
        var a2 = Equals(decoded, other.decoded);
        return a & a1 & a2;
    }

    public override int GetHashCode()
    {
        // Combines the three sections with the multiply-by-397-and-xor scheme, using 0 for a
        // missing section, so a record with all three sections null hashes to 0.
        return (((decoded != null ? decoded.GetHashCode() : 0) * 397) ^
                (encoded != null ? encoded.GetHashCode() : 0)) * 397 ^
               (meta != null ? meta.GetHashCode() : 0);
    }

    public void SetUploadTime(DateTime? time)
    {
        // Without metadata there is nowhere to store the time, so the call is silently ignored.
        if (meta is null) return;
        if (meta.timeData is null) meta.timeData = new Metadata.TimeData();
        // An explicit time wins; otherwise the current UTC time from AM.Singleton<MetaTimeManager>
        // is used when that instance exists, and 0 ticks when it does not.
        var ticks = time.HasValue
            ? time.Value.Ticks
            : AM.Singleton<MetaTimeManager>.Instantiated
                ? AM.Singleton<MetaTimeManager>.EarlyInstance.utcNow.Ticks
                : 0;
        meta.timeData.uploadTime = ticks;
        // The ticks are labelled UTC whatever the Kind of the passed time; for 0 ticks the string
        // reads 0001-01-01 00:00:00.000. The invariant culture keeps the digits and separators
        // independent of the device's locale.
        meta.timeData.uploadTimeString = new DateTime(ticks, DateTimeKind.Utc)
            .ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
    }

    public void SetUploadReason(string uploadReason)
    {
        // Like SetUploadTime, does nothing without metadata and creates the development section on
        // first use.
        if (meta is null) return;
        if (meta.development is null) meta.development = new Metadata.DevelopmentData();
        meta.development.uploadReason = uploadReason;
    }

    /// <summary>
    /// False whenever meta or its development section is missing.
    /// </summary>
    public bool IsForcedOverwrite => meta != null && meta.development != null && meta.development.isForcedOverwrite;

    /// <summary>
    ///     Information about the serialized data for retrieving
    /// </summary>
    [Serializable]
    public class Metadata
    {
        public ProgressData progress;
        public DeviceData device;
        public MonetizationData monetization;
        public PlayerData player;
        public FileData file;
        public Serialization serialization;
        public TimeData timeData;
        public DevelopmentData development;

        public override string ToString()
        {
            return JsonUtility.ToJson(this, true);
        }
        public string ToJSON()
        {
            return JsonUtility.ToJson(this);
        }

        public static Metadata FromJSON(string jsonString)
        {
            return JsonUtility.FromJson<Metadata>(jsonString);
        }

        public override bool Equals(object obj)
        {
            if (obj is null || GetType() != obj.GetType()) return false;
            var other = (Metadata)obj;
            return Equals(other);
        }

        protected bool Equals(Metadata other)
        {
            // All eight sections must match; through object.Equals a null section equals only
            // another null section.
            return Equals(progress, other.progress) && Equals(device, other.device) &&
                   Equals(monetization, other.monetization) && Equals(player, other.player) &&
                   Equals(file, other.file) && Equals(serialization, other.serialization) &&
                   Equals(timeData, other.timeData) && Equals(development, other.development);
        }

        public override int GetHashCode()
        {
            // Each step multiplies the running hash by 397 and xors in the next section, so the
            // same values in a different field order give a different hash; int multiplication
            // wraps in the default unchecked context.
            var hashCode = progress != null ? progress.GetHashCode() : 0;
            hashCode = (hashCode * 397) ^ (device != null ? device.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (monetization != null ? monetization.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (player != null ? player.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (file != null ? file.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (serialization != null ? serialization.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (timeData != null ? timeData.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (development != null ? development.GetHashCode() : 0);
            return hashCode;
        }

        [Serializable]
        public class ProgressData
        {
            public int coins;
            public int flames;

            public int level;

            public override bool Equals(object obj)
            {
                if (obj is null || GetType() != obj.GetType()) return false;
                var other = (ProgressData)obj;
                return Equals(other);
            }

            protected bool Equals(ProgressData other)
            {
                return coins == other.coins && flames == other.flames && level == other.level;
            }

            public override int GetHashCode()
            {
                // For example coins 1, flames 2, level 3: 1*397 = 397, xor 2 = 399, times 397 =
                // 158403, xor 3 = 158400.
                return (((coins * 397) ^ flames) * 397) ^ level;
            }
        }

        [Serializable]
        public class PlayerData
        {
            public string appVersion;

            public string userID;

            public override bool Equals(object obj)
            {
                if (obj is null || GetType() != obj.GetType()) return false;
                var other = (PlayerData)obj;
                return Equals(other);
            }

            protected bool Equals(PlayerData other)
            {
                // String == compares by ordinal content, and two null strings are equal.
                return userID == other.userID && appVersion == other.appVersion;
            }

            public override int GetHashCode()
            {
                return ((userID != null ? userID.GetHashCode() : 0) * 397) ^
                       (appVersion != null ? appVersion.GetHashCode() : 0);
            }
        }

        [Serializable]
        public class DeviceData
        {
            public string uniqueIdentifier;
            public string graphicsDeviceType;
            public string graphicsDeviceVersion;
            public string model;
            public string name;
            public string operatingSystem;
            public string processor;

            public override bool Equals(object obj)
            {
                if (obj is null || GetType() != obj.GetType()) return false;
                var other = (DeviceData)obj;
                return Equals(other);
            }

            protected bool Equals(DeviceData other)
            {
                // Compares all seven device strings; the order of these checks differs from the
                // order in GetHashCode, which does not change the result.
                return uniqueIdentifier == other.uniqueIdentifier && name == other.name && model == other.model &&
                       processor == other.processor && operatingSystem == other.operatingSystem &&
                       graphicsDeviceType == other.graphicsDeviceType &&
                       graphicsDeviceVersion == other.graphicsDeviceVersion;
            }

            public override int GetHashCode()
            {
                var hashCode = name != null ? name.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (uniqueIdentifier != null ? uniqueIdentifier.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (model != null ? model.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (processor != null ? processor.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (operatingSystem != null ? operatingSystem.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (graphicsDeviceType != null ? graphicsDeviceType.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (graphicsDeviceVersion != null ? graphicsDeviceVersion.GetHashCode() : 0);
                return hashCode;
            }
        }

        [Serializable]
        public class Serialization
        {
            public int Version;

            public override bool Equals(object obj)
            {
                if (obj is null || GetType() != obj.GetType()) return false;
                var other = (Serialization)obj;
                return Equals(other);
            }

            protected bool Equals(Serialization other)
            {
                return Version == other.Version;
            }

            public override int GetHashCode()
            {
                // The version number serves as its own hash.
                return Version;
            }
        }

        [Serializable]
        public class TimeData
        {
            public long uploadTime;

            public string uploadTimeString;

            public override bool Equals(object obj)
            {
                if (obj is null || GetType() != obj.GetType()) return false;
                var other = (TimeData)obj;
                return Equals(other);
            }

            protected bool Equals(TimeData other)
            {
                // Both forms written by SetUploadTime must match, so two records stamped with the
                // same ticks compare equal.
                return uploadTime == other.uploadTime && uploadTimeString == other.uploadTimeString;
            }

            public override int GetHashCode()
            {
                return (uploadTime.GetHashCode() * 397) ^
                       (uploadTimeString != null ? uploadTimeString.GetHashCode() : 0);
            }
        }

        [Serializable]
        public class FileData
        {
            // Total number of chunks across all files
            public int chunkCount;

            // Max size of a chunk in bytes
            public long chunkSize;

            // Total size of data written to file in bytes
            public long decodedSize;

            // Total size of chunk data in bytes
            public long encodedSize;

            // Hash describing the entire dataset
            public string hash;

            public override bool Equals(object obj)
            {
                if (obj is null || GetType() != obj.GetType()) return false;
                var other = (FileData)obj;
                return Equals(other);
            }

            protected bool Equals(FileData other)
            {
                // All five size and hash fields must match; the hash string is compared as text,
                // not decoded.
                return hash == other.hash && encodedSize == other.encodedSize && decodedSize == other.decodedSize &&
                       chunkSize == other.chunkSize && chunkCount == other.chunkCount;
            }

            public override int GetHashCode()
            {
                var hashCode = hash != null ? hash.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ encodedSize.GetHashCode();
                hashCode = (hashCode * 397) ^ decodedSize.GetHashCode();
                hashCode = (hashCode * 397) ^ chunkSize.GetHashCode();
                hashCode = (hashCode * 397) ^ chunkCount;
                return hashCode;
            }
        }

        [Serializable]
        public class MonetizationData
        {
            public int iapPurchaseCount;
            public string lastPurchasedIAP;
            public long lastPurchasedIAPTime;
            public string lastPurchasedIAPTimeString;

            public override bool Equals(object obj)
            {
                if (obj is null || GetType() != obj.GetType()) return false;
                var other = (MonetizationData)obj;
                return Equals(other);
            }

            protected bool Equals(MonetizationData other)
            {
                return iapPurchaseCount == other.iapPurchaseCount && lastPurchasedIAP == other.lastPurchasedIAP &&
                       lastPurchasedIAPTime == other.lastPurchasedIAPTime &&
                       lastPurchasedIAPTimeString == other.lastPurchasedIAPTimeString;
            }

            public override int GetHashCode()
            {
                return ((((iapPurchaseCount * 397) ^ (lastPurchasedIAP != null ? lastPurchasedIAP.GetHashCode() : 0)) * 397 ^
                         lastPurchasedIAPTime.GetHashCode()) * 397) ^
                       (lastPurchasedIAPTimeString != null ? lastPurchasedIAPTimeString.GetHashCode() : 0);
            }
        }

        [Serializable]
        public class DevelopmentData
        {
            public bool isDevelopmentBuild;

            public bool isDebugBuild;

            public bool isForcedOverwrite;

            public string uploadReason;

            public override bool Equals(object obj)
            {
                if (obj is null || GetType() != obj.GetType()) return false;
                var other = (DevelopmentData)obj;
                return Equals(other);
            }

            protected bool Equals(DevelopmentData other)
            {
                // uploadReason, set by SetUploadReason, takes part in equality, so two saves that
                // differ only in that text are unequal.
                return isDevelopmentBuild == other.isDevelopmentBuild && isDebugBuild == other.isDebugBuild &&
                       isForcedOverwrite == other.isForcedOverwrite && uploadReason == other.uploadReason;
            }

            public override int GetHashCode()
            {
                return (((((isDevelopmentBuild.GetHashCode() * 397) ^ isDebugBuild.GetHashCode()) * 397) ^
                         isForcedOverwrite.GetHashCode()) * 397) ^ (uploadReason != null ? uploadReason.GetHashCode() : 0);
            }
        }
    }

    /// <summary>
    ///     Base64-encoded and compressed data broken into chunks of maximum size of 9999 bytes
    /// </summary>
    [Serializable]
    public class EncodedData
    {
        /// <summary>
        /// Base64 text pieces that form valid data only when joined in this order.
        /// </summary>
        public string[] chunks;

        public override bool Equals(object obj)
        {
            if (obj is null || GetType() != obj.GetType()) return false;
            var other = (EncodedData)obj;
            return Equals(other);
        }

        protected bool Equals(EncodedData other)
        {
            // Two missing chunk arrays are equal; a missing array never equals a present one, even
            // an empty one.
            if (chunks is null && other.chunks is null) return true;
            if (chunks is null && other.chunks != null || chunks != null && other.chunks is null) return false;
            // Chunks compare in order by text, so the same content split at different points is
            // unequal even though Decode would give the same bytes.
            if (chunks.Length != other.chunks.Length) return false;
            return chunks.SequenceEqual(other.chunks);
        }

        public override int GetHashCode()
        {
            if (chunks is null) return 0;
            return chunks.GetHashCode();
        }

        public DecodedData Decode(string encodedHash = null)
        {
            // Joins the chunks in array order with no separator before decoding, so a chunk
            // boundary may fall anywhere inside the base64 text; for example chunks "QU" and "JD"
            // join to "QUJD" and decode to the three bytes of ABC. No decompression happens here.
            // A null chunks array makes string.Join throw ArgumentNullException, and text that is
            // not valid base64 makes Convert throw FormatException.
            var bytes = Convert.FromBase64String(string.Join("", chunks));
            byte[] hash = null;

            // The hash is optional and arrives base64-encoded; when encodedHash is null the
            // result's hash stays null, which DecodedData.Equals then skips.
            if (!(encodedHash is null)) hash = Convert.FromBase64String(encodedHash);
            return new DecodedData {bytes = bytes, hash = hash};
        }
    }

    [Serializable]
    public class DecodedData
    {
        /// <summary>
        /// The base64-decoded bytes when built by EncodedData.Decode.
        /// </summary>
        public byte[] bytes;

        public byte[] hash;

        public override bool Equals(object obj)
        {
            if (obj is null || GetType() != obj.GetType()) return false;
            var other = (DecodedData)obj;
            return Equals(other);
        }

        protected bool Equals(DecodedData other)
        {
            if (hash is null && other.hash is null && bytes is null && other.bytes is null) return true;
            // bytes and hash must each be present on both sides or missing on both.
            if (bytes is null && other.bytes != null || bytes != null && other.bytes is null) return false;
            if (hash is null && other.hash != null || hash != null && other.hash is null) return false;
            // By this point a non-null hash means the other hash is non-null too, so reading its
            // Length cannot fail; lengths are checked before the element-by-element comparison.
            if (bytes.Length != other.bytes.Length || hash != null && hash.Length != other.hash.Length) return false;
            return bytes.SequenceEqual(other.bytes) && (hash is null || hash.SequenceEqual(other.hash));
        }

        public override int GetHashCode()
        {
            return ((bytes != null ? bytes.GetHashCode() : 0) * 397) ^ (hash != null ? hash.GetHashCode() : 0);
        }
    }
}
