/*
 * Attribute for fields and properties that records one old name string, set at construction.
 */
using System;

namespace AM.MetaSystem
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class MetaDataSerializedAsAttribute : Attribute
    {
        public string OldName { get; }

        public MetaDataSerializedAsAttribute(string oldName)
        {
            OldName = oldName;
        }
    }
}
