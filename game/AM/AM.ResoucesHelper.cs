using UnityEngine;

namespace AM
{
    public static class ResourcesHelper
    {
        private const string ResourcesPattern = "/Resources/";

        public static bool IsResourcesPath(string assetPath)
        {
            return assetPath.Contains(ResourcesPattern);
        }
        /// <summary>
        /// Strips everything through the last "/Resources/" (matched in any case) and the
        /// extension, e.g. "Assets/Art/Resources/UI/icon.png" gives "UI/icon". Null or empty input
        /// returns null.
        /// </summary>
        public static string ToResourcePath(string assetPath)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                return null;
            }
            int startIndex = 0;
            int length = assetPath.Length;
            int num = assetPath.LastIndexOf(ResourcesPattern, System.StringComparison.OrdinalIgnoreCase);
            if (num >= 0)
            {
                startIndex = num + ResourcesPattern.Length;
            }
            int num2 = assetPath.LastIndexOf(".");
            if (num2 >= 0)
            {
                length = num2;
            }
            return assetPath.Substring(startIndex, length - startIndex);
        }
    }
}
