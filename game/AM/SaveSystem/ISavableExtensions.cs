/*
 * Extension methods that load an ISavable from, or save it to, JSON archives. The overloads are
 * layered so each wraps its input and hands it to the next: a file path opens a stream, a stream
 * is wrapped in gzip and a text reader or writer, and text is handled by the Json.NET archive.
 * Every overload catches any exception and returns false, so callers see only success or failure,
 * never the cause.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace AM.SaveSystem
{
    public static class ISavableExtensions
    {
        #region Load
        // Load data from archive into self.
        public static bool Load<T>(this T self, LoadingArchive archive)
            where T : ISavable
        {
            try
            {
                return archive.Load(self);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Load data from text reader into self.
        public static bool Load<T>(this T self, TextReader reader, IReferenceResolver referenceResolver = null)
            where T : ISavable
        {
            try
            {
                // The whole document is parsed when this archive is constructed, so malformed JSON
                // throws here and yields false.
                using (var jsonReader = new JsonNetLoadingArchive(reader, referenceResolver))
                    return self.Load(jsonReader);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Load data from gzip compressed archive from stream into self.
        public static bool Load<T>(this T self, Stream stream, IReferenceResolver referenceResolver = null)
            where T : ISavable
        {
            try
            {
                // Input must be gzip-compressed; plain JSON bytes fail in decompression and return
                // false. Disposing the GZipStream also closes the caller's stream.
                using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress))
                using (var textReader = new StreamReader(gzipStream))
                    return self.Load(textReader, referenceResolver);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Load data from gzip compressed archive into self.
        public static bool Load<T>(this T self, byte[] data, IReferenceResolver referenceResolver = null)
            where T : ISavable
        {
            try
            {
                // Read-only wrapper over the array; the bytes must be a gzip archive, as for the
                // stream overload.
                using (var memoryStream = new MemoryStream(data, false))
                    return self.Load(memoryStream, referenceResolver);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Load data from gzip compressed archive from file into self.
        public static bool Load<T>(this T self, string path, IReferenceResolver referenceResolver = null)
            where T : ISavable
        {
            try
            {
                using (var file = File.Open(path, FileMode.Open, FileAccess.Read))
                    return self.Load(file, referenceResolver);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Save
        // Save data from self into archive.
        public static bool Save<T>(this T self, SavingArchive archive)
            where T : ISavable
        {
            try
            {
                return archive.Save(self);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Save data from self into text writer.
        public static bool Save<T>(this T self, TextWriter writer, ArchiveVersion version, IReferenceResolver referenceResolver = null)
            where T : ISavable
        {
            try
            {
                // The archive is built with the given version; disposing it at the end of this
                // using closes the JSON writer, which flushes the text.
                using (var jsonWriter = new JsonNetSavingArchive(writer, version, referenceResolver))
                    return self.Save(jsonWriter);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Save data from self into gzip compressed archive to stream.
        public static bool Save<T>(this T self, Stream stream, ArchiveVersion version, IReferenceResolver referenceResolver = null)
            where T : ISavable
        {
            try
            {
                // Nested usings dispose in reverse order. The StreamWriter flushes into the
                // GZipStream first, then the GZipStream finishes its compressed data and closes
                // the caller's stream, so the output is complete only after both have been
                // disposed.
                using (GZipStream gzipStream = new GZipStream(stream, CompressionMode.Compress))
                using (TextWriter writer = new StreamWriter(gzipStream))
                    return self.Save(writer, version, referenceResolver);
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Save data from self into gzip compressed archive to file.
        public static bool Save<T>(this T self, string path, ArchiveVersion version, IReferenceResolver referenceResolver = null)
            where T : ISavable
        {
            try
            {
                // Creates the target's directory before opening it; FileMode.Create truncates an
                // existing file before writing.
                DirectoryHelper.EnsureDirectoryExists(path, false);
                using (FileStream file = File.Open(path, FileMode.Create, FileAccess.Write))
                    return self.Save(file, version, referenceResolver);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
