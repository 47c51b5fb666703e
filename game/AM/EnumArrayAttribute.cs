/*
 * Unity property attribute that stores the Type given to its constructor, for a custom drawer to
 * read.
 */
using UnityEngine;
using System;

namespace AM
{
    public class EnumArrayAttribute : PropertyAttribute
    {
        public Type EnumType;
        
        public EnumArrayAttribute(Type enumType)
        {
            EnumType = enumType;
        }
    }
}
