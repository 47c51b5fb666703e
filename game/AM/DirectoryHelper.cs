using System.IO;

namespace AM
{
    public static class DirectoryHelper
    {
        /// <summary>
        /// Creates the directory path names, or, when isDirectory is false, the directory that holds
        /// the file path names. Existing directories are left as they are.
        /// </summary>
        public static void EnsureDirectoryExists(string path, bool isDirectory)
        {
            var directory = isDirectory ? path : Path.GetDirectoryName(path);
            // A bare file name has no directory part to create.
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }
    }
}
