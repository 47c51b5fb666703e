/*
 * Turns Unity asset paths into paths relative to a Resources folder. A path counts as a Resources
 * path if it has a "/Resources/" segment. The converted path keeps only the text after the last
 * such segment, with the extension dropped.
 */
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
        public static string ToResourcePath(string assetPath)
        {
            if (string.IsNullOrEmpty(assetPath))
            {
                return null;
            }
            int startIndex = 0;
            int length = assetPath.Length;
            // The last match, ignoring case, is used so that nested folders resolve to the
            // innermost Resources folder. With no match the path is kept from its start.
            int resourcesIndex = assetPath.LastIndexOf(ResourcesPattern, System.StringComparison.OrdinalIgnoreCase);
            if (resourcesIndex >= 0)
            {
                startIndex = resourcesIndex + ResourcesPattern.Length;
            }
            // For example, in "Assets/Resources/UI/icon.png" the start is 17 and the dot is at 24,
            // giving "UI/icon".
            int extensionIndex = assetPath.LastIndexOf(".");
            if (extensionIndex >= 0)
            {
                length = extensionIndex;
            }
            return assetPath.Substring(startIndex, length - startIndex);
        }
    }
}
