/*
 * Unity property attribute carrying an optional file extension for a custom drawer.
 */
using UnityEngine;

namespace AM
{
    public class SelectFileAttribute : PropertyAttribute
    {
        public string Extension { get; set; }

        public SelectFileAttribute() : base() { }
    }
}
