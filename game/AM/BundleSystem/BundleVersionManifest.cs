/*
 * Holds metadata for each bundle, keyed by bundle name: size, CRC, hash, dependencies and scenes.
 * It reads and writes this data as gzip-compressed JSON through the save-system archives.
 * AddBundle adds entries and Save writes them. Parse restores them and returns null instead of
 * throwing on bad data. GetBundles hands back the live dictionary rather than a copy, so edits to
 * the result change this manifest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using AM.SaveSystem;
using UnityEngine;

namespace AM.BundleSystem {
    public class BundleVersionManifest : ISavable {
        public static readonly ArchiveVersion VersionBasic = new ArchiveVersion(2, 0, 0);
        /// <summary>
        /// The current version is the basic one, and Save stamps it into the archive.
        /// </summary>
        public static readonly ArchiveVersion VersionCurrent = VersionBasic;

        public struct BundleManifest : ISavable {
            public long Size;
            public uint CRC;
            public Hash128 Hash;
            public string[] Dependencies;
            public string[] Scenes;

            public bool Serialize(IArchive archive) {
                archive.Serialize("size", ref Size);
                archive.Serialize("crc", ref CRC);
                // The Hash128 is stored as its string form, so loading parses the string back and
                // saving writes Hash.ToString().
                if (archive.IsLoading) {
                    string hash = null;
                    archive.Serialize("hash", ref hash);
                    Hash = Hash128.Parse(hash);
                } else {
                    var hash = Hash.ToString();
                    archive.Serialize("hash", ref hash);
                }

                archive.Serialize("dependencies", ref Dependencies);
                archive.Serialize("scenes", ref Scenes);
                return true;
            }
        }

        // BundleVersionManifest
        private Dictionary<string, BundleManifest> m_bundles = new Dictionary<string, BundleManifest>();

        // Basics
        public bool ContainsBundle(string bundle) {
            return m_bundles.ContainsKey(bundle);
        }

        // Packing
        public void AddBundle(string name, long size, uint crc, Hash128 hash, string[] dependencies, string[] scenes) {
            // Null dependency or scene arrays become empty arrays, so readers can iterate without
            // null checks. Dictionary.Add throws ArgumentException if the name is already present.
            var data = new BundleManifest() {
                Size = size, CRC = crc, Hash = hash,
                Dependencies = dependencies ?? new string[] {},
                Scenes = scenes ?? new string[] {}
            };
            m_bundles.Add(name, data);
        }

        // Unpacking
        public IDictionary<string, BundleManifest> GetBundles() {
            return m_bundles;
        }

        // ISavable
        public bool Save(Stream stream) {
            try {
                // Disposal runs in reverse order: the archive, then the writer, then the gzip
                // stream, which completes the compressed output. Disposing the GZipStream also
                // closes the caller's stream.
                using (GZipStream zip = new GZipStream(stream, CompressionMode.Compress))
                using (StreamWriter writer = new StreamWriter(zip))
                using (JsonNetSavingArchive archive = new JsonNetSavingArchive(writer, VersionCurrent)) {
                    archive.Save(this);
                }
            } catch (Exception exception) {
                Debug.LogError($"[{nameof(BundleVersionManifest)}.{nameof(Save)}]: {exception}");
                return false;
            }

            return true;
        }

        public static BundleVersionManifest Parse(byte[] data) {
            using (var stream = new MemoryStream(data, false)) {
                return Parse(stream);
            }
        }

        /// <summary>
        /// Any failure, such as data that is not gzip or not valid JSON, is logged and gives null.
        /// </summary>
        public static BundleVersionManifest Parse(Stream stream) {
            try {
                BundleVersionManifest manifest = new BundleVersionManifest();
                using (GZipStream zip = new GZipStream(stream, CompressionMode.Decompress))
                using (StreamReader reader = new StreamReader(zip))
                using (JsonNetLoadingArchive archive = new JsonNetLoadingArchive(reader)) {
                    archive.Load(manifest);
                }

                return manifest;
            } catch (Exception exception) {
                Debug.LogError($"[{nameof(BundleVersionManifest)}.{nameof(Parse)}]: {exception}");
                return null;
            }
        }

        // ISerializable
        public bool Serialize(IArchive archive) {
            // Only the bundle dictionary is archived, under the key "bundles", and it is passed by
            // ref so a loading archive can fill it.
            archive.Serialize("bundles", ref m_bundles);
            return true;
        }
    }
}
