/*
 * Unity property attribute with no data, used only as a marker for a custom drawer.
 */
using UnityEngine;

namespace AM
{
    public class SelectFolderAttribute : PropertyAttribute
    {
        public SelectFolderAttribute() : base() { }
    }
}
