/*
 * Attribute for fields and properties that stores an optional default value and a count, both
 * fixed at construction.
 */
using System;

namespace AM.MetaSystem
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class MetaDataAttribute : Attribute
    {
        public object DefaultValue { get; }
        public int Count { get; }

        public MetaDataAttribute(object initial = null, int count = 0)
        {
            DefaultValue = initial;
            Count = count;
        }
    }
}
