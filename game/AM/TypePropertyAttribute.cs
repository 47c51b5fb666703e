/*
 * Unity property attribute carrying a base type and two flags, all optional settable properties,
 * for a custom drawer to read.
 */
using UnityEngine;
using System;

namespace AM
{
    public class TypePropertyAttribute : PropertyAttribute
    {
        public Type BaseType { get; set; }
        public bool OnlyUserAssemblies { get; set; }
        public bool AllowAbstract { get; set; }

        public TypePropertyAttribute() : base() { }
    }
}
